/*
 * Binds a ListBox and a search panel to a facet so the user can pick facet values. The list is
 * rebuilt in two stages: the full value list is narrowed to the visible keys through the facet,
 * and that result is then narrowed by case-insensitive matching of the search text against each
 * item's display text. A key or value-list change reruns both stages, while a search-text change
 * reruns only the second, reusing the cached first stage. Selection is restored after each
 * rebuild, and SelectionChanged is raised only for selection changes that happen outside a
 * rebuild. The abstract facet base adds untyped overloads that cast their arguments and delegate
 * to typed abstract members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.OGNL;
using TorleNex.Common;

namespace Garvanor.Controls.QTL
{
    public class FacetController<TItem, TKey, TFacet> : IFacetController
    {
        #region Properties

        public string Name { get; private set; }
        public IFacet Facet { get; private set; }
        public string KeyPropertyName { get; private set; }

        private string _displayTextPropertyName;
        public string DisplayTextPropertyName
        {
            get
            {
                return _displayTextPropertyName;
            }
            set
            {
                _displayTextPropertyName = value;
                // The expression is evaluated against each TFacet to get its display text; a null
                // path makes GetDisplayText fall back to the item itself.
                displayTextExtractor = value == null ? null : new OgnlExpression(typeof(TFacet), _displayTextPropertyName);
            }
        }

        #endregion

        #region Events

        public event EventHandler SelectionChanged;

        #endregion

        #region View members

        ListBox listBox;
        FindPanelEx textBox;

        #endregion

        #region Data members

        /// <summary>
        /// Caches the result of the key-filtering stage so that a search-text change does not
        /// re-run Facet.FilterFacets.
        /// </summary>
        IList<TFacet> filteredItems;
        /// <summary>
        /// False while UpdateItems rebuilds the list, so programmatic selection changes are not
        /// reported as user selections.
        /// </summary>
        bool handleSelection;
        OgnlExpression displayTextExtractor;

        #endregion

        #region Constructors

        public FacetController(string name, ListBox listBox, FindPanelEx textBox, string keyPath, string displayPath, IFacet<TItem, TKey, TFacet> facet)
        {
            this.listBox= listBox;
            this.textBox = textBox;
            Name = name;
            Facet = facet;
            DisplayTextPropertyName = displayPath;
            KeyPropertyName = keyPath;

            // The member names are assigned before any DataSource is set; UpdateItems later binds
            // lists of TFacet, so both paths must name properties of TFacet.
            listBox.Sorted = true;
            listBox.ValueMember = KeyPropertyName;
            listBox.DisplayMember = DisplayTextPropertyName;
            // Typing in the search panel refilters only by text, while key and value-list setters
            // trigger a full refilter.
            textBox.SearchTextChanged += new EventHandler(textBox_SearchTextChanged);
            listBox.SelectedIndexChanged += new EventHandler(listBox_SelectedIndexChanged);
        }

        /// <summary>
        /// Builds a default Facet from the extraction path and the key path, so the same key path
        /// serves both the list binding and the facet.
        /// </summary>
        public FacetController(string name, ListBox listBox, FindPanelEx textBox, string keyPath, string displayPath, string extractPath)
            : this(name, listBox, textBox, keyPath, displayPath, new Facet<TItem, TKey, TFacet>(extractPath, keyPath))
        { }
        #endregion

        #region Methods

        public void ClearSelection()
        {
            listBox.ClearSelected();
        }

        #endregion

        #region Handlers

        void listBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (handleSelection)
            {
                OnSelectionChanged();
            }
        }

        void textBox_SearchTextChanged(object sender, EventArgs e)
        {
            UpdateItems(false);
        }
        #endregion


        #region IFacetController<TItem> Members


        public IEnumerable SelectedFacetKeys
        {
            get
            {
                // Maps each selected list object to its key through the facet; ToList snapshots
                // the keys so later selection changes do not alter the returned sequence.
                return listBox.SelectedItems.Cast<object>().Select(item => Facet.GetKey(item)).ToList();
            }
        }

        public IEnumerable SelectedFacetValues
        {
            get
            {
                return listBox.SelectedItems.Cast<object>().ToList();
            }
        }

        private IList _allFacetValues;

        public IList AllFacetValues
        {
            get
            {
                return _allFacetValues;
            }

            set
            {
                // The comparison is by reference, so assigning the same list instance again does
                // nothing even if its contents changed.
                if (_allFacetValues == value)
                {
                    return;
                }
                _allFacetValues = value;
                UpdateItems(true);
            }
        }

        private ISet<object> visibleFacetKeys;


        public IEnumerable VisibleFacetKeys
        {
            get
            {
                return visibleFacetKeys;
            }
            set
            {
                if (visibleFacetKeys == value)
                {
                    return;
                }
                // The stored set is compared with the next incoming value by reference, and any
                // change triggers a full refilter.
                visibleFacetKeys = QualaraUtil.CastSet<object>(value);
                UpdateItems(true);
            }
        }


        /// <summary>
        /// Update the items in the grid based on the currently selected ones in the grid and the specified filter.
        /// </summary>
        /// <remarks>
        /// This has to be more complicated than you would expect because the grid does not automatically fire 
        /// the selection changed event based on the program itself changing the datasource. 
        /// </remarks>
        private void UpdateItems(bool reFilter)
        {
            // Nothing is shown until a value list is assigned; the AllFacetValues setter is the
            // path that first fills filteredItems, which the text-only branch relies on.
            if (_allFacetValues == null)
            {
                return;
            }

            // The finally block restores handling even if binding throws, otherwise selection
            // events would stay silenced.
            handleSelection = false;
            try
            {

                // Get the current value of the checked items
                var selectedItems = listBox.SelectedItems.OfType<object>().ToList();

                IEnumerable itemSource;

                // Re-Filter the outer set if the outer set changed. Keep the still filtered set if the filter changed. Allows for efficient filter text filter re-evaluation. 
                if (reFilter)
                {   // Build the set of matching facets based on the selected selectedItems
                    // A null or empty key set means no restriction, so every facet value is shown
                    // rather than none.
                    var facetSet = (visibleFacetKeys == null) || (visibleFacetKeys.Count == 0)
                            ? _allFacetValues
                            : Facet.FilterFacets(_allFacetValues, QualaraUtil.CastSet<object>(visibleFacetKeys));
                    itemSource = filteredItems = facetSet.Cast<TFacet>().ToList();
                }
                else
                {
                    itemSource = filteredItems;
                }
                // Matching is case-insensitive and ignores surrounding spaces, for example search
                // text " Wheat " matches the display text "Winter WHEAT".
                string filterText = this.textBox.SearchText.Trim().ToLower();
                if (!string.IsNullOrEmpty(filterText))
                {
                    itemSource = this.filteredItems.Where(item => this.GetDisplayText(item).ToLower().Contains(filterText)).ToList();
                }

                // Set the facet set as the data source for display
                listBox.DataSource = itemSource;

                // Reselect selected items
                listBox.SelectedItems.Clear();
                // Rebinding the DataSource drops the old selection, so the objects captured before
                // the rebind are selected again without raising SelectionChanged.
                foreach (object item in selectedItems)
                {
                    listBox.SelectedItems.Add(item);
                }
            }
            finally
            {
                // Re-enable selection handling
                handleSelection = true;
            }
        }

        private string GetDisplayText(TFacet item)
        {
            object displayTextObject = this.displayTextExtractor == null ? item : this.displayTextExtractor.Get(item);
            // Returns an empty string for a null display value, so the filter's ToLower call never
            // receives null.
            return displayTextObject == null ? string.Empty : displayTextObject.ToString();
        }

        #endregion 

        protected virtual void OnSelectionChanged()
        {
            // Copying to a local keeps the null check and the call on the same delegate even if a
            // handler unsubscribes in between.
            EventHandler method = SelectionChanged;
            if (method != null)
            {
                method(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// A facet implementation maintains the link between facet values and associated items.
    /// </summary>
    public abstract class FacetImpl<TItem, TKey, TFacet> : IFacet<TItem, TKey, TFacet>
    {
        public abstract IEnumerable<TKey> ExtractKeysFromItem(TItem item);

        public abstract TKey GetKey(TFacet facet);

        public abstract IEnumerable<TItem> FilterItems(IEnumerable<TItem> items, IEnumerable<TKey> facetKeys);

        public abstract IEnumerable<TFacet> FilterFacets(IEnumerable<TFacet> facets, IEnumerable<TKey> facetKeys);

        /// <summary>
        /// The untyped overloads cast to the generic types, so passing elements of another type
        /// fails with InvalidCastException.
        /// </summary>
        public virtual IEnumerable ExtractKeysFromItem(object item)
        {
            return ExtractKeysFromItem((TItem)item);
        }

        public virtual object GetKey(object facet)
        {
            return GetKey((TFacet)facet);
        }

        public virtual IEnumerable FilterItems(IEnumerable items, IEnumerable facetKeys)
        {
            // Returns null instead of filtering when either argument is null; a null key list is
            // not treated as match-all.
            return items == null || facetKeys == null
                    ? null
                    : FilterItems(items.Cast<TItem>(), facetKeys.Cast<TKey>());
        }

        public IEnumerable FilterFacets(IEnumerable facets, IEnumerable facetKeys)
        {
            return facets == null || facetKeys == null
                    ? null
                    : FilterFacets(facets.Cast<TFacet>(), facetKeys.Cast<TKey>());
        }
    }
}
