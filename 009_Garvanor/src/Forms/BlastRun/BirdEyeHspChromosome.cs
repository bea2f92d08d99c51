/*
 * Draws BLAST HSP hits on a bird-eye chromosome map and builds their track model. Each hit becomes
 * a 10 px translucent white bar with a one-pixel gray line under it. Its opacity is scaled by
 * percent identity from the sequence type's minimum identity upward. Selected hits are filled in
 * gold, and the track model is built from the base class's sorted hits.
 */
using System.Collections.Generic;
using NorveRel.Blast;
using NorveRel.Search;
using Qualara.Common;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.Sequence;
using Garvanor.Blast;
using Garvanor.Controls.BirdEye;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks;
using Qualara.IO;
using System.Linq;
using System.Drawing;
using Garvanor.Config;
using Garvanor.IoC;

namespace Garvanor.Forms.BlastRun {
	public class BirdEyeHspChromosome : BirdEyeHitMap<BlastHspHit> {
		private static readonly Brush SELECTED_HSP_BRUSH = new SolidBrush(Color.FromArgb(192, Color.Gold));
		private readonly IHspSelector hspSelector;
		private readonly double minIdentity;
		private readonly IList<BlastHspResult> exportableHsps;

		#region Brushes

		private const int MIN_ALPHA = 20; // opacity value (0-255)
		private const int MAX_ALPHA = 200; // opacity value (0-255)

		/// <summary>
		/// There is one brush per alpha from 20 to 200, so 181 entries: index 0 is alpha 20 and
		/// index 180 is alpha 200.
		/// </summary>
		private static readonly Brush[] HSP_BRUSH_LIGHT = new Brush[MAX_ALPHA - MIN_ALPHA + 1];
		private static readonly Brush[] HSP_BRUSH_DARK = new Brush[HSP_BRUSH_LIGHT.Length];

		static BirdEyeHspChromosome() {
			int alpha = 0;

			for(int a = MIN_ALPHA; a <= MAX_ALPHA; ++a, ++alpha) {
				HSP_BRUSH_LIGHT[alpha] = new SolidBrush(Color.FromArgb(a, Color.White));
				HSP_BRUSH_DARK[alpha] = new SolidBrush(Color.FromArgb(a, Color.Gray));
			}
		}

		#endregion


		public BirdEyeHspChromosome(SequenceType sequenceType, IMapItem map, IEnumerable<BlastHspHit> hsps, IHspSelector hspSelector, IList<BlastHspResult> exportableHsps) : base(map, hsps, hspSelector) {
			minIdentity = BlastRunUtils.GetMinIdentity(sequenceType);
			this.hspSelector = hspSelector;
			this.exportableHsps = exportableHsps;
		}

		protected override void RenderElement(Graphics graphics, BlastHspHit hit, Rectangle safeRect) {
			// Scale identity
			int alpha = BlastRunUtils.ScaleByIdentity(hit.PercentIdentity, HSP_BRUSH_LIGHT.Length - 1, minIdentity, 0, HSP_BRUSH_LIGHT.Length - 1);

			// The value from ScaleByIdentity is used directly as an array index, so it must stay
			// within 0..180. The light bar starts one pixel above the rectangle and is one pixel
			// taller, and the dark line sits at its bottom edge.
			graphics.FillRectangle(HSP_BRUSH_LIGHT[alpha], safeRect.X, safeRect.Y - 1, 10, safeRect.Height + 1);
			graphics.FillRectangle(HSP_BRUSH_DARK[alpha], safeRect.X, safeRect.Bottom, 10, 1);
		}

		protected override void RenderSelection(Graphics graphics, BlastHspHit hit, Rectangle safeRect) {
			graphics.FillRectangle(SELECTED_HSP_BRUSH, safeRect);
		}

		protected override IList<TrackModel> DoCreateTrackModels() {
			var blastTrack = Utils.CreateBlastTrackModel(hspSelector.BlastRun, sortedHits.Select<BlastHspHit, IBlastHsp>(sh => sh.hspResult).ToList(), Map.MapId, exportableHsps);

			// A null track from CreateBlastTrackModel gives a null list, not an empty one.
			if(blastTrack == null) {
				// No selection so no model
				return null;
			}

			return new TrackModel[] { blastTrack };
		}

		public override string DistanceUnit {
			get {
				return "bp";
			}
		}

		public override IEnumerable<FileParseMessage> Validate() {
			// No validation needed
			return Enumerable.Empty<FileParseMessage>();
		}
	}
}
