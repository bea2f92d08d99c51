/*
 * Fills the base class's sequence cache from ISequenceDao, reading the genome DNA fragment between
 * the given positions and recording those same positions as the cached span.
 */
using Qualara.Db;
using NorveRel.Sequence;

namespace NorveRel.Export
{
    public class ExportSequenceFetcher : BaseExportSequenceFetcher
    {
        private readonly ISequenceDao sequenceDao;

        public ExportSequenceFetcher(NumId genomeDnaId, int genomeDnaLength, ISequenceDao sequenceDao) : base(genomeDnaId, genomeDnaLength)
        {
            this.sequenceDao = sequenceDao;
        }

        protected override void ReloadCache(int fetchStart, int fetchEnd)
        {
            cachedSequence = sequenceDao.GetSequenceFragment(genomeDnaId, new Qualara.Common.Interval(fetchStart, fetchEnd));
            cachedStartPosition = fetchStart;
            cachedEndPosition = fetchEnd;
        }
    }
}
