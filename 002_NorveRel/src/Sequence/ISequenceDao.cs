using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Sequence
{
    public interface ISequenceDao : IDao
    {
        /// <summary>
        /// Gets the sequence fragments. 
        /// Each interval is matched with its sequence fragment.
        /// </summary>
        /// <param name="genomeDnaId">The gDNA id.</param>
        /// <param name="intervals">A collection of sequence intervals.</param>
        /// <returns>A collection of unsorted KeyValuePairs with the interval and its fragment.</returns>
        ICollection<KeyValuePair<Interval, string>> GetDirectSequenceFragments(NumId genomeDnaId, ICollection<Interval> intervals);

        /// <summary>
        /// Returns the length of the gDNA sequence as an int.
        /// </summary>
        int GetSequenceLength(NumId genomeDnaId);
    }
}
