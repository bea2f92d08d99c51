/*
 * Feeds the quant lane from tiles: the paint request's "tA" entry holds a TileRenderArgs whose
 * tiles a subclass turns into sub-lanes, and each sub-lane's bars or samples are concatenated. The
 * heat-map label adds the largest sample under the hairline, ranked by the panel's comparer.
 * PrepareNucRange does nothing here.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using NorveRel.QuantModels;
using JetBrains.Annotations;
using Garvanor.Elements;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles.Quant;
using Garvanor.Tracks.Quant;

namespace Garvanor.Controls.Collapse
{
	public abstract class CollapseTiledLane : CollapseQuantLane
	{
		protected abstract IEnumerable<QuantSubLane> GetTileSubLanesInRange(IEnumerable<TileInfo> tilesInRange);

		protected CollapseTiledLane(IQuantLaneModel model, [NotNull] CollapseContainerControl parentContainer, string label)
			: base(model, parentContainer, label)
		{
		}

		protected IEnumerable<QuantSubLane> GetTileSubLanesInRange(PaintRequest req)
		{
			// Throws if the "tA" entry is not a TileRenderArgs. A null tile list yields no
			// sub-lanes.
			var matchingTiles = ((TileRenderArgs)req["tA"]).TilesInRange;
			return matchingTiles == null ? Enumerable.Empty<QuantSubLane>() : GetTileSubLanesInRange(matchingTiles);
		}

		protected override IEnumerable<Bar> GetBars(PaintRequest req, double pixPerNuc, Interval clipRange, double nucOffset, float min, float max, int maxBarHeight)
		{
			NormScale scale = new NormScale(min, max);
			return QualaraLinqExtensions.ConcatSequences(GetTileSubLanesInRange(req).Select(l => l.GetBars(pixPerNuc, clipRange, nucOffset, scale, maxBarHeight)));
		}

		protected override IEnumerable<KeyValuePair<int, double>> GetSamples(PaintRequest req, double pixPerNuc, Interval pixRegion, double nucOffset)
		{
			return QualaraLinqExtensions.ConcatSequences(GetTileSubLanesInRange(req).Select(l => l.GetSamples(pixPerNuc, pixRegion, nucOffset)));
		}

		public override void PrepareNucRange(Interval nucRange)
		{
		}

		protected override string GetHeatMapLabel(ColPanelPaintRequest e)
		{
			string label = Model.Name;
			var hairSpanPix = GetHairLineSpanPix(e);
			IComparer<double> c = ((CollapseQuantPanel)ParentPanel).TileProvider.ValueComparer;
			// NaN means no sample seen yet, so with no samples the label stays the bare model
			// name; e.g. samples 3, 7, 5 give the formatted 7 under a default ordering.
			double max = double.NaN;
			foreach (var set in GetSamples(e, e.PixPerNuc, hairSpanPix, e.NucOffset))
			{
				if (double.IsNaN(max) || c.Compare(max, set.Value) < 0)
					max = set.Value;
			}
			if (!double.IsNaN(max))
				label += ": " + Model.FormatMagnitude(max);
			return label;
		}
	}
}
