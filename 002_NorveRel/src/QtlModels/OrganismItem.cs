/*
 * Dropdown entry that shows the organism name as its label and uses the organism id as its value.
 * Equality and hashing use only OrganismId, so two items with the same id but different names are
 * equal.
 */
using Qualara.Db;
using NorveRel.CommonModels;
using System;

namespace NorveRel.QtlModels
{
    public struct OrganismItem : IDropdownItem
    {
        public string OrganismName { get; set; }
        public NumId OrganismId { get; set; }

        #region IDropdownItem Members

        public string Label
        {
            get { return OrganismName; }
        }

        public object Value
        {
            get { return OrganismId; }
        }

        #endregion IDropdownItem Members

        #region IEquatable<OrganismItem> Members

        public bool Equals(OrganismItem other)
        {
            return other.OrganismId.Equals(this.OrganismId);
        }

        #endregion IEquatable<OrganismItem> Members

        #region Overrides

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The exact type test means only a boxed OrganismItem can be equal; any other type
            // gives false.
            if (obj.GetType() != typeof(OrganismItem))
            {
                return false;
            }
            return Equals((OrganismItem)obj);
        }

        public override int GetHashCode()
        {
            return OrganismId.GetHashCode();
        }

        public override string ToString()
        {
            // Formats the item as "id:name", with the id first.
            return String.Format("{0}:{1}", OrganismId, OrganismName);
        }

        #endregion Overrides
    }
}
