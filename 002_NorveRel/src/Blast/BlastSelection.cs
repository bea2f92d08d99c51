using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Blast
{
    /// <summary>
    /// A complete selection of blast objects, each of which may or might not be 
    /// selected. 
    /// </summary>
    public struct BlastSelection : ICloneable
    {
        /// <summary>
        /// The IDs for all currently selected alignedSequences.
        /// </summary>
        public ICollection<NumId> SelectedAlignedSeqIds { get; set; }

        /// <summary>
        /// The IDs for all currently selected map items.
        /// </summary>
        public ICollection<NumId> SelectedMapIds { get; set; }

        /// <summary>
        /// The IDs for all currently selected hsps.
        /// </summary>
        public ICollection<NumId> SelectedHspIds { get; set; }

        /// <summary>
        /// returns the id of a selected Hsp. if there is just one in the selection, it retrieves
        /// that one, else it is the first in the list.
        /// </summary>
        public NumId? FirstSelectedHspId
        {
            get
            {
                // Null and empty both give null, so a caller never gets a default NumId that
                // stands for no selection.
                if (SelectedHspIds != null && SelectedHspIds.Count > 0)
                {
                    // Which id counts as first follows the collection's own enumeration order,
                    // which a set need not keep stable.
                    return SelectedHspIds.FirstOrDefault();
                }
                return null;
            }
        }

        /// <summary>
        /// tests for object equality
        /// </summary>
        public bool Equals(BlastSelection other)
        {
            // Compares as sets of members, so the same ids in another order give equal selections.
            return QualaraUtil.ContainsSameElements(SelectedAlignedSeqIds, other.SelectedAlignedSeqIds) 
                && QualaraUtil.ContainsSameElements(SelectedMapIds, other.SelectedMapIds) 
                && QualaraUtil.ContainsSameElements(SelectedHspIds, other.SelectedHspIds);
        }

        /// <summary>
        /// tests for named property equality
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is BlastSelection && Equals((BlastSelection) obj);
        }

        /// <summary>
        /// comp hash code from significant properties
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // Uses an unordered hash to stay consistent with Equals, which ignores order; an
                // ordered hash would split equal selections.
                int hashCode = (SelectedAlignedSeqIds != null ? SelectedAlignedSeqIds.GetUnorderedHashCode() : 0);
                // Multiplying by 397 before the xor keeps the same ids in different categories
                // from giving the same hash.
                hashCode = (hashCode*397) ^ (SelectedMapIds != null ? SelectedMapIds.GetUnorderedHashCode() : 0);
                hashCode = (hashCode*397) ^ (SelectedHspIds != null ? SelectedHspIds.GetUnorderedHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Makes a copy - shallow.
        /// </summary>
        public object Clone()
        {
            // The copy shares the three collections with the source, so changing one copy's set
            // changes the other.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Prints a label and the number of selected items in each type of selection
        /// </summary>
        public override string ToString()
        {
            // Output lists each category under a short label, which log readers may match on.
            var sb = new StringBuilder("BlastSelection: {");
            sb.AppendCollection(" AlSeq", SelectedAlignedSeqIds);
            sb.AppendCollection(" MapIds", SelectedMapIds);
            sb.AppendCollection(" HspIds", SelectedHspIds);
            sb.Append("}");
            return sb.ToString();
        }
        
    }
}
