/*
 * Builds a panel of generic elements from a track model's marker intervals and renders them in
 * z-list order. If the model is already loaded, only intervals touching the container's range are
 * used. Otherwise the model is first updated for that range and all its intervals are taken.
 * Sequence and range change events are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.CommonModels;
using JetBrains.Annotations;
using Garvanor.Elements.Collapse;
using Garvanor.Tracks;

namespace Garvanor.Controls.Collapse
{
	public class CollapseGenericPanel : CollapsePanel
	{
		public override bool IsStrandAgnostic => true;

		public CollapseGenericPanel(TrackModel model, CollapseContainerControl parentContainer)
			: base(model, parentContainer)
		{
			Name = model.Name;

			IEnumerable<MarkerIntervalModel> intervals;
			if (Model.IsLoaded
				&& Model.Intervals != null)
			{
				intervals = Model.Intervals.Where(i => i.Touches(parentContainer.SeqRange));
			}
			else
			{
				Model.UpdateNucRange(parentContainer.SeqRange);
				intervals = Model.Intervals;
			}
			CreateElements(intervals);
		}

		/// <summary>
		/// Virtual, so a derived panel can supply its own elements; here each interval becomes a
		/// ColGenericElement at level 0.
		/// </summary>
		protected virtual void CreateElements(IEnumerable<MarkerIntervalModel> intervals)
		{
			// Initialize elements list with generic elements
			foreach (MarkerIntervalModel mi in intervals)
			{
				var el = new ColGenericElement(mi, this, ParentContainer);
				zList.AddElement(el, 0, this);
			}
		}

		public override void RenderContents(ColPanelPaintRequest e)
		{
			foreach (ColBaseElement cgBaseEl in zList)
			{
				cgBaseEl.Render(e);
			}
		}

		public override void SequenceChangedHandler(object sender, EventArgs e)
		{}

		public override void SeqRangeChangedHandler(object sender, EventArgs e)
		{ }
	}
}
