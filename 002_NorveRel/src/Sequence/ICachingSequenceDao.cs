/*
 * Sequence DAO that exposes a settable interval cache and a settable inner ISequenceDao.
 */
using Qualara.Cache;
using JetBrains.Annotations;

namespace NorveRel.Sequence
{
    public interface ICachingSequenceDao: ISequenceDao
    {
        IIntervalCache Cache { get; set; }
        [UsedImplicitly] ISequenceDao SequenceDao { get; set; }
    }
}
