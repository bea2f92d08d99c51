/*
 * Presents several ISequenceDao instances as one ISequenceDao: each call is wrapped as a lambda
 * over a single dao and passed to the inherited Execute of ChainedDao, which got the daos from the
 * constructor.
 */
using System.Collections.Generic;
using Qualara.Cache;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Sequence
{
  public class ChainedSequenceDao : ChainedDao<ISequenceDao>, ISequenceDao
  {
    /// <summary>
    /// Passes nothing to ChainedDao, unlike the params constructor below.
    /// </summary>
    public ChainedSequenceDao()
    {
    }

    /// <summary>
    /// The attributes require both the array and every item to be non-null.
    /// </summary>
    public ChainedSequenceDao([NotNull][ItemNotNull] params ISequenceDao[] daos)
      : base(daos)
    {
    }

    public ICollection<KeyValuePair<Interval, string>> GetDirectSequenceFragments(NumId genomeDnaId, ICollection<Interval> nucRanges)
    {
      return Execute(d => d.GetDirectSequenceFragments(genomeDnaId, nucRanges));
    }

    public int GetSequenceLength(NumId genomeDnaId)
    {
      return Execute(d => d.GetSequenceLength(genomeDnaId));
    }
  }
}
