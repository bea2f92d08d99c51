/*
 * Holds a score and a total whose ratio is exposed as a distance.
 */
using ServiceStack;
using Qualara.Db;
using Garvanor.Elements.Bitmaps;
using Garvanor.Tracks;
using Qualara.Common.ByteString;
using NorveRel;
using NorveRel.Ngs;
using NorveRel.SnpModels;
using Qualara.Threading;

namespace Garvanor.Tiles.Snp
{
    public class SnpDistanceScore
    {
        internal int Score;
        internal int Total;

        /// <summary>
        /// Score 3 over Total 12 gives 0.25, and Total 0 yields 0 rather than dividing by zero.
        /// </summary>
        public float Distance { get { return Total == 0 ? 0 : ((float)Score / Total); } }

        public SnpDistanceScore()
        {
            Score = 0;
            Total = 0;
        }
    }
}
