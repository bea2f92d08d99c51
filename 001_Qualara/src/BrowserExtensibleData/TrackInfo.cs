/*
 * Holds track line settings: name, description, type, display mode, colours and whether scores are
 * used. ToString returns only the text "track " and takes none of these properties into account.
 */
using System.Drawing;
using System.Text;

namespace Qualara.BrowserExtensibleData
{
    public class TrackInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public TrackType Type { get; set; }

        public TrackDisplayMode DisplayMode { get; set; }

        public Color Color { get; set; }

        public Color PositiveStrandColor { get; set; }

        public Color NegativeStrandColor { get; set; }

        public bool UseScore { get; set; }

        public override string ToString()
        {
            return new StringBuilder("track ").ToString();
        }
    }
}
