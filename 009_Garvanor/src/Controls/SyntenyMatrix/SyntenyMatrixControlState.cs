/*
 * Orders variety lines and holds the synteny matrix control's settings, which add a plot
 * configuration string to the multi-map clustering options and start with an empty ribbon density
 * map per track type.
 */
using NorveRel.MultiMap;

namespace Garvanor.Controls.SyntenyMatrix {
    internal class VarietyLineOrderComparer : System.Collections.Generic.IComparer<IVarietyLine> {
        public int Compare(IVarietyLine x, IVarietyLine y) {
            if (x == null) return y != null ? 1 : 0;
            if (y == null) return -1;
            int? xOrder = x.OrderNo;
            int? yOrder = y.OrderNo;
            // Lines with an order number come first, ascending; unnumbered lines follow, compared
            // naturally by map name; null lines sort last.
            if (!xOrder.HasValue)
                return !yOrder.HasValue ? Qualara.Common.QualaraUtil.NaturalCompare(x.MapName, y.MapName, true) : 1;
            return !yOrder.HasValue ? -1 : xOrder.Value.CompareTo(yOrder.Value);
        }
    }

    public class SyntenyMatrixControlState : MultiMapClusteringOptions {
        public string MultiPlotConfig { get; set; }

        public SyntenyMatrixControlState()
        {
            RibbonDensity = new System.Collections.Generic.Dictionary<NorveRel.CommonModels.Maps.TrackType, double>();
        }
    }
}
