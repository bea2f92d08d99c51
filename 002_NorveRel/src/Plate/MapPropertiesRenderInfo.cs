/*
 * Pairs map properties with per-method colors, held both as Color values and as integer ARGB
 * values.
 */
using System.Collections.Generic;
using System.Drawing;

namespace NorveRel.Plate
{
    public class MapPropertiesRenderInfo
    {
        public MapPropertiesInfo MapProperties { get; set; }
        public IDictionary<string, Color> MethodColors { get; set; }
        public IDictionary<string, int> MethodColorsArgb { get; set; }
    }
}
