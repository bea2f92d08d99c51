/*
 * Gene coordinates that also record the NumId of their track.
 */
using Qualara.Db;

namespace EvvoLia.Annotation
{
    public class GeneTrackCoords : GeneCoords
    {
        public NumId TrackId { get; set; }

        public GeneTrackCoords()
            : base()
        { }
    }
}
