/*
 * Gives derived classes a string-keyed dictionary of string qualifiers, kept by reference as
 * passed in and replaceable through the property.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Qualara.Db.Query
{
    public abstract class StringQualifierEnabled : IQualifierEnabled<string>
    {
        protected IDictionary<string, string> qualifiers;

        protected StringQualifierEnabled(Dictionary<string, string> qualifiers)
        {
            this.qualifiers = qualifiers;
        }

        protected StringQualifierEnabled()
            : this(new Dictionary<string, string>())
        {
        }

        #region IQualifierEnabled<string> Members

        /// <summary>
        /// Hidden from designer property grids; the setter swaps in the whole dictionary rather
        /// than copying its entries.
        /// </summary>
        [Browsable(false)]
        public virtual IDictionary<string, string> Qualifiers
        {
            get { return qualifiers; }
            set { qualifiers = value; }
        }

        #endregion
    }
}
