/*
 * Wraps the list of Blast hit results for a search and gives it value equality based on the
 * ordered contents of that list.
 */
using System;
using System.Collections.Generic;
using Qualara.Blast;
using Qualara.Collections.Generic;
using Qualara.Common;

namespace NorveRel.Blast
{
    /// <summary>This is the "heavy" part of the blast results, consists of hits.</summary>
    public class BlastResultData
    {
        public IList<Qualara.Blast.Blast> BlastList { get; private set; }

        public BlastResultData(IList<Qualara.Blast.Blast> blastList)
        {
            // A null list is rejected here, so BlastList is never null for the equality and
            // hashing below.
            if (blastList == null) throw new ArgumentNullException("blastList");
            BlastList = blastList;
        }

        public BlastResultData ShallowCopy()
        {
            // Shallow: the copy refers to the same BlastList instance.
            return (BlastResultData)MemberwiseClone();
        }

        protected bool Equals(BlastResultData other)
        {
            // Order matters: the same hits in a different order are unequal, matching the ordered
            // hash code.
            return BlastList.SequencesEqual(other.BlastList);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((BlastResultData) obj);
        }

        public override int GetHashCode()
        {
            return BlastList.GetOrderedHashCode();
        }
    }
}
