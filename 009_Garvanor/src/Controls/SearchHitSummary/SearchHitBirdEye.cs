/*
 * Fills each search hit's rectangle on a bird's-eye hit map with brushes that are created on first
 * use through overridable factory methods and released in Dispose after the base class is
 * disposed.
 */
using System.Collections.Generic;
using System.Drawing;
using NorveRel.CommonModels;
using NorveRel.Search;
using Garvanor.Controls.BirdEye;
using Garvanor.Tracks;

namespace Garvanor.Controls.SearchHitSummary
{
	public class SearchHitBirdEye : BirdEyeHitMap<SearchHit>
	{
		private Brush elementBrush;
		private Brush selectionBrush;

		/// <summary>
		/// Null when no map is set.
		/// </summary>
		public override string DistanceUnit => Map?.DistanceUnit;

		public SearchHitBirdEye( IMapItem map,
								 IEnumerable<SearchHit> hits,
								 IHitSelector hitSelector )
			: base( map,
					hits,
					hitSelector )
		{}

		protected override void RenderElement( Graphics graphics,
											   SearchHit searchHit,
											   Rectangle safeRect )
		{
			// The brush is created on the first render and reused afterwards while the field holds
			// it, so a subclass factory is not called for every element.
			if (elementBrush == null)
			{
				elementBrush = CreateElementBrush();
			}

			graphics.FillRectangle( elementBrush,
									safeRect );
		}

		protected virtual Brush CreateElementBrush()
		{
			// The default element brush is a shared static, which Dispose leaves alone; any other
			// brush returned here is disposed with the control.
			return BirdEyeChromosome.BLACK_BRUSH;
		}

		protected virtual Brush CreateSelectionBrush()
		{
			// Cyan at alpha 150 out of 255, so whatever is drawn underneath stays partly visible.
			return new SolidBrush( Color.FromArgb( 150, Color.Cyan ) );
		}

		protected override void RenderSelection( Graphics graphics,
												 SearchHit searchHit,
												 Rectangle safeRect )
		{
			if (selectionBrush == null)
			{
				selectionBrush = CreateSelectionBrush();
			}

			// The highlight reaches one pixel above and below the element: a rectangle at Y 10
			// with height 4 is filled from Y 9 with height 6.
			graphics.FillRectangle(selectionBrush,
								   safeRect.X,
								   safeRect.Y - 1,
								   safeRect.Width,
								   safeRect.Height + 2);
		}

		/// <summary>
		/// No track models are produced for this hit map.
		/// </summary>
		protected override IList<TrackModel> DoCreateTrackModels()
		{
			return null;
		}

		public override void Dispose()
		{
			base.Dispose();
			// Either brush may still be null if nothing was ever rendered, which is why both
			// disposals use null-conditional calls.
			selectionBrush?.Dispose();
			if (!ReferenceEquals( elementBrush, BirdEyeChromosome.BLACK_BRUSH ))
			{
				elementBrush?.Dispose();
			}
		}


	}
}
