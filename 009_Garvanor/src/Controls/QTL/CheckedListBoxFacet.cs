/*
 * Adapts a checked list box into a facet view around a given facet. Items appear sorted ascending,
 * the checked items serve as the selection, and ItemCheck notifications serve as selection
 * changes. A static factory builds a multi-value or single-value facet from a property path and
 * can set the display member.
 */
using System;
using System.Collections;
using System.Linq;
using Qualara.GUI.Facet;

namespace Garvanor.Controls.QTL
{
    public class CheckedListBoxFacet : TorleNex.DevEx.QuickSearchListEx, IFacetView
    {
        readonly IFacet facet;

        public CheckedListBoxFacet(IFacet facet)
        {
            this.facet = facet;

            SortOrder = System.Windows.Forms.SortOrder.Ascending;

            CheckOnClick = true;
        }

        public IFacet Facet { get { return facet; } }

        #region IFacetView Members

        public ICollection VisibleValues
        {
            get { return Items; }
            set {
                if (value == null) { Items = null; }
				else {
                    // A collection that is already an IList is assigned as is; any other
                    // collection is first copied into a new list of objects.
                    IList ilist = value as IList; Items = ilist ?? value.OfType<object>().ToList();
                }
            }
        }

        public ICollection SelectedValues
        {
            get { return this.CheckedItems; }
            set { this.CheckedItems = value; }
        }

        /// <summary>
        /// Handlers are attached directly to ItemCheck, so they run whenever that event is raised.
        /// </summary>
        public event EventHandler SelectionChanged { add { ItemCheck += value; } remove { ItemCheck -= value; } }

        #endregion

        public static CheckedListBoxFacet Create<TItem,TValue>(string propertyPath, bool multiValue, string displayMember = null)
        {
            // The multiValue flag picks which facet type wraps the property path.
            var view = new CheckedListBoxFacet(multiValue ?
                new MultiValueOgnlFacet<TItem, TValue>(propertyPath) :
                new SingleValueOgnlFacet<TItem, TValue>(propertyPath));
            if (displayMember != null)
                view.DisplayMember = displayMember;
            return view;
        }
    }
}
