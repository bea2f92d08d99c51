/*
 * Presents several ISequenceGcDao instances as one: each GC-content query and the IsGcAvailable
 * flag is wrapped as a lambda over a single dao and handed to the inherited Execute of ChainedDao,
 * which got the daos from the constructor.
 */
using System.Collections.Generic;
using Qualara.Cache;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.Db;
using NorveRel.CommonModels;
using JetBrains.Annotations;

namespace NorveRel.Sequence
{
  public class ChainedSequenceGcDao : ChainedDao<ISequenceGcDao>, ISequenceGcDao
  {
    /// <summary>
    /// There is no parameterless constructor, so the daos are always supplied here.
    /// </summary>
    public ChainedSequenceGcDao([NotNull][ItemNotNull] params ISequenceGcDao[] daos)
      : base(daos)
    {
    }

    /// <summary>
    /// The availability flag goes through Execute as well, the same way as the data queries.
    /// </summary>
    public bool IsGcAvailable { get { return Execute(d => d.IsGcAvailable); } }

    public GcHistogram GetGcContent(NumId genomeDnaId)
    {
      return Execute(d => d.GetGcContent(genomeDnaId));
    }

    public ICollection<GcHistogramWithIds> LoadGcHistogramsForMapSet(NumId mapSetId, bool loadHeadersOnly)
    {
      return Execute(d => d.LoadGcHistogramsForMapSet(mapSetId, loadHeadersOnly));
    }
  }
}
