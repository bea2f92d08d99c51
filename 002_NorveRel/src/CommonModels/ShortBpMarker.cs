/*
 * A base-pair marker covering a single position: Right always mirrors Left, and Length is fixed at
 * 1.
 */
using Qualara.DataStore;

namespace NorveRel.CommonModels
{
    public class ShortBpMarker : LightMarkerIntervalModel
    {
        /// <summary>
        /// Assignments to Right are ignored, so setting Right cannot widen this marker.
        /// </summary>
        public override int Right
        {
            get { return Left; }
            // ReSharper disable once ValueParameterNotUsed
            set
            {
            }
        }

        public override int Length
        {
            get { return 1; }
        }

        public ShortBpMarker(Qualara.Db.NumId mappingId, int left)
            : base(mappingId, left)
        {
        }

        public ShortBpMarker()
        {
        }

        public ShortBpMarker(int left)
            : base(left)
        {
        }
    }
}
