/*
 * Describes a feature on a named map region with its source, feature type, score, direction,
 * reading frame and free key/value attributes, and ToString writes it as one nine-column
 * tab-separated line. Start and End are written as stored, with no one-off shift like the BED
 * items use.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;

namespace Qualara.BrowserExtensibleData
{
    public class GeneFeatureItem : MapRegion
    {
        public GeneFeatureItem(string mapName, int start, int end, ORI direction, string featureType, string source,
            int frame) : base(mapName, start, end)
        {
            Direction = direction;
            FeatureType = featureType;
            Source = source;
            Frame = frame;
            // Attributes starts empty and has a private setter, so callers fill it through the
            // dictionary itself.
            Attributes = new Dictionary<string, string>();
        }

        public string Source { get; set; }

        public string FeatureType { get; set; }

        /// <summary>
        /// The constructor does not set Score, so it stays 0 until assigned.
        /// </summary>
        public double Score { get; set; }

        public ORI Direction { get; set; }

        public int Frame { get; set; }

        public IDictionary<string, string> Attributes { get; private set; }

        private static char OriToStrand(ORI direction)
        {
            switch (direction)
            {
                case ORI.DIR:
                    return '+';
                case ORI.OPP:
                    return '-';
                default:
                    return '.';
            }
        }

        /// <summary>
        /// Attributes are joined as key=value pairs separated by semicolons, in dictionary
        /// enumeration order, for example "ID=g1;Name=abc".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}", MapName, Source, FeatureType, Start,
                End, Score, OriToStrand(Direction), Frame,
                string.Join(";", Attributes.Select(x => string.Format("{0}={1}", x.Key, x.Value))));
        }
    }
}
