/*
 * Base-pair marker that stores its own right end; Length counts both ends.
 */
using Qualara.DataStore;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class LongBpMarker : LightMarkerIntervalModel
    {
        public override int Right { set; get; }

        public override int Length
        {
            get
            {
                // Inclusive span: Left 10 and Right 14 give a Length of 5.
                return Right - Left + 1;
            }
        }

        public LongBpMarker(int left, int right)
            : base(left)
        {
            Right = right;
        }

        public LongBpMarker(NumId mappingId, int left, int right)
            : base(mappingId, left)
        {
            Right = right;
        }

        public LongBpMarker()
        {
        }
    }
}
