/*
 * A scrollable track that places one lane child per lane model, side by side from left to right.
 * Each lane takes its width from GetLaneWidth, which defaults to 15, and a gray flag that
 * alternates from lane to lane. The content width is computed from the lanes once they exist.
 * Inversion and element inversion are passed on to every lane.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using Garvanor.Tracks;
using System.Collections;
using LandaNor;

namespace Garvanor.Elements.Tracks
{
	/// <summary>
	/// A track that shows multiple elements as multiple vertical lanes. Lanes are created according to the
	/// model lane model (<see cref="GetLaneModels"/>).
	/// </summary>
	/// <typeparam name="TLane">The type of the lane.</typeparam>
	/// <typeparam name="TModel">The type of the track model.</typeparam>
	/// <typeparam name="TLaneModel">The type of the lane model.</typeparam>
	public abstract class MultiLaneTrack<TLane, TModel, TLaneModel>
		: ScrollableTrack
		where TLane : BaseElement, ITrackLane
		where TModel : TrackModel
		where TLaneModel : ITrackModel
	{
		/// <summary>
		/// Lanes are the children in zList that are of type TLane.
		/// </summary>
		public virtual IEnumerable<TLane> Lanes => zList.OfType<TLane>();

		public override bool IsInverted
		{
			get => base.IsInverted;
			set
			{
				// Each lane is kept in step with the track's inversion.
				base.IsInverted = value;
				foreach (TLane trackLane in Lanes)
				{
					trackLane.IsInverted = value;
				}
			}
		}

		protected MultiLaneTrack(RectangleF rect, [NotNull] TModel model) : base(rect)
		{
			// These calls run inside the base constructor, so overrides of GetLaneModels,
			// GetLaneWidth, CreateLane and GetContentWidth execute before the derived constructor
			// body and cannot rely on fields it sets.
			this.CreateLanes(model);
			ContentWidth = GetContentWidth(model);
		}


		public override void CreateLowResElements()
		{
			Invalidate();
		}


		protected abstract IEnumerable<TLaneModel> GetLaneModels(TModel trackModel);


		/// <summary>
		/// The width is the largest lane X plus the width of the last enumerated lane plus 1. For
		/// example, three 15-wide lanes at 0, 15 and 30 give 46. With no lanes the width is 1.
		/// </summary>
		protected virtual int GetContentWidth(TModel model)
		{
			TLane lastLane = Lanes.LastOrDefault();
			return lastLane != null
				? (int)(Lanes.MaxOrDefault(l => l.X, 0f) + lastLane.Width + 1)
				: 1;
		}


		protected virtual void CreateLanes(TModel model)
		{
			float xLane = 0;
			bool gray = false;
			foreach (TLaneModel laneModel in GetLaneModels(model))
			{
				// x advances by each created lane's actual Width, and gray flips so that
				// neighbouring lanes alternate.
				RectangleF rectLane = new RectangleF(xLane, 0, GetLaneWidth(laneModel), Height);
				var lane = CreateLane(model, laneModel, rectLane, gray);
				AddChild(lane, 0);
				xLane += lane.Width;
				gray = !gray;
			}
		}


		protected abstract TLane CreateLane(TModel trackModel, TLaneModel laneModel, RectangleF rectInParent, bool gray);


		protected override void InvertElements()
		{
			foreach (TLane trackLane in Lanes)
			{
				trackLane.InvertElements();
			}
		}

		protected virtual int GetLaneWidth(TLaneModel laneModel)
		{
			return 15;
		}
	}
}
