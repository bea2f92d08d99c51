/*
 * Combines a find panel with a DevExpress checked list box so the user can filter and highlight
 * items by typed text. Items holds the full source list, and RebuildVisibleItems recreates the
 * visible rows from it whenever Items or DisplayMember changes, the search text changes or Find is
 * clicked. Each row is an ItemWrapper holding the original item, its plain label and a display
 * text with matched spans wrapped in backcolor tags. Checked state is carried across rebuilds by
 * matching original items, and checked items stay listed even when they no longer match the
 * search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Qualara.OGNL;
using DevExpress.XtraEditors.Controls;

namespace TorleNex.DevEx {
    [Description("Provides a searchable check listbox")]
    public partial class QuickSearchListEx : UserControl {
        /// <summary>
        /// Shared read-only empty result, returned by CheckedItems when the list box reports no
        /// checked collection.
        /// </summary>
        readonly static ICollection EMPTY_LIST = new List<object>().AsReadOnly();

        const string HIGHLIGHT_START = "<backcolor='Orange'>";
        const string HIGHLIGHT_END = "</backcolor>";
        /// <summary>
        /// Full unfiltered source; the list box holds wrappers for only the subset currently shown.
        /// Null empties the list box.
        /// </summary>
        IList _allItems;
        /// <summary>
        /// Flipped by each Ctrl+A in ProcessCmdKey to choose between selecting all rows and
        /// dropping selection from unchecked rows.
        /// </summary>
        bool _isAllSelected = false;
        /// <summary>
        /// Null means labels come from each item's ToString.
        /// </summary>
        Qualara.OGNL.OgnlExpression displayMemberOgnl = null;

        [Description("Text to display in text box prompting user for input")]
        public string SearchPrompt {
            get { return findPanelEx.SearchPrompt; }
            set { findPanelEx.SearchPrompt = value; }
        }

        [Description("If true, items will be checked on click")]
        [DefaultValue(false)]
        public bool CheckOnClick {
            get { return checkedListBoxControl.CheckOnClick; }
            set { checkedListBoxControl.CheckOnClick = value; }
        }

        [Description("User entered text to search in check listbox for")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SearchText {
            get { return findPanelEx.SearchText; }
            set { findPanelEx.SearchText = value; }
        }

        [Description("Gets or sets all the items that are currently checked")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ICollection CheckedItems {
            // Unwraps each checked row's ItemWrapper, so callers get back their own objects rather
            // than list box entries.
            get {
                var wrappers = checkedListBoxControl.CheckedItems;
                if (wrappers == null) {
                    return EMPTY_LIST;
                } else {
                    return wrappers.OfType<ListBoxItem>()
                         .Select(it => ((ItemWrapper) it.Value).Item).ToList();
                }
            }
            set {
                // Null or an empty collection unchecks every row.
                if (value == null || value.Count == 0) {
                    checkedListBoxControl.UnCheckAll();
                    return;
                }

                checkedListBoxControl.BeginUpdate();

                // Matching uses the items' own Equals and GetHashCode. Each visible row is checked
                // exactly when its item is in the set, so rows absent from value become unchecked;
                // rows filtered out of view are not touched.
                var chkSet = new HashSet<object>(value.OfType<object>());
                for (int i = 0; i < checkedListBoxControl.Items.Count; i++) {
                    var itWrapper = (ItemWrapper) checkedListBoxControl.Items[i].Value;

                    checkedListBoxControl.SetItemChecked(i, chkSet.Contains(itWrapper.Item));
                }

                checkedListBoxControl.EndUpdate();
            }
        }

        [Description("Contains the name of the property that should act as the label for each item. If null or empty, item.ToString() will be used.")]
        public string DisplayMember {
            get {
                if (displayMemberOgnl != null) {
                    return displayMemberOgnl.PropertyPath;
                }
                return string.Empty;
            }
            set {
                // Rebuilds only when RebuildOgnl reports a change; setting the same path again
                // while the first item's type is unchanged does nothing.
                if (RebuildOgnl(displayMemberOgnl, value, out var newOgnl)) {
                    displayMemberOgnl = newOgnl;
                    RebuildVisibleItems();
                }
            }
        }

        [Description("Items to display in check list box")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList Items {
            get { return _allItems; }
            set {
                // Reference comparison: assigning the same list instance after changing its
                // contents does not rebuild.
                if (_allItems != value) {
                    _allItems = value;
                    RebuildVisibleItems();
                }
            }
        }

        [Description("Sorts items in ascending or descending order")]
        [DefaultValue(SortOrder.None)]
        public SortOrder SortOrder {
            get { return checkedListBoxControl.SortOrder; }
            set { checkedListBoxControl.SortOrder = value; }
        }

        [Description("Shows/hides the loading spinner")]
        [DefaultValue(false)]
        public bool SpinnerVisible {
            get { return spinner.Visible; }
            set { spinner.Visible = value; }
        }

        public void CheckAll() {
            checkedListBoxControl.CheckAll();
        }

        public void UncheckAll() {
            checkedListBoxControl.UnCheckAll();
        }

        [Description("Fires when items are checked or unchecked")]
        public event EventHandler ItemCheck;

        #region ItemWrapper
        /// <summary>
        /// Label is the plain text and DisplayText may carry highlight tags; ToString returns
        /// DisplayText, so that is what the list box shows.
        /// </summary>
        class ItemWrapper {
            public string Label { get; set; }
            public string DisplayText { get; set; }
            public Object Item { get; set; }

            public ItemWrapper() {

            }

            public ItemWrapper(string label, string displayText, object item) {
                this.Label = label;
                this.DisplayText = displayText;
                this.Item = item;
            }

            public override string ToString() {
                return DisplayText;
            }
        }
        #endregion

        #region Constructors
        public QuickSearchListEx() {
            InitializeComponent();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Forwards the list box check event to this control's ItemCheck, passing the DevExpress
        /// arguments through unchanged.
        /// </summary>
        private void checkedListBoxControl_ItemCheck(object sender, DevExpress.XtraEditors.Controls.ItemCheckEventArgs e) {
            OnItemCheck(e);
        }

        protected virtual void OnItemCheck(EventArgs e) {
            ItemCheck?.Invoke(this, e);
        }

        /// <summary>
        /// Recreates every row from _allItems inside BeginUpdate and EndUpdate, applying the
        /// current search text and restoring check states.
        /// </summary>
        private void RebuildVisibleItems() {
            if (_allItems == null) {
                checkedListBoxControl.DataSource = null;
                checkedListBoxControl.Items.Clear();
                return;
            }

            // Must be captured before Items.Clear, which discards the rows and their check states.
            var checkedItems = new HashSet<object>(this.CheckedItems.OfType<object>());
            checkedListBoxControl.BeginUpdate();
            checkedListBoxControl.Items.Clear();

            var searchText = SearchText;
            if (string.IsNullOrEmpty(searchText)) {
                foreach (var item in _allItems) {
                    var label = GetLabel(item);
                    checkedListBoxControl.Items.Add(new ItemWrapper(label, label, item), checkedItems.Contains(item));
                }
            } else {
                // Example with search "an" over Banana, checked Cherry and Apple: Banana is added
                // highlighted, Cherry is kept with its plain label because it is checked, and
                // Apple is dropped.
                foreach (var item in _allItems) {
                    var label = GetLabel(item);
                    var isChecked = checkedItems.Contains(item);
                    if (TryApplySearchFilter(label, searchText, out var htmlLabel)) {
                        checkedListBoxControl.Items.Add(new ItemWrapper(label, htmlLabel, item), isChecked);
                    } else if (isChecked) {
                        // item was checked and SearchText filter no longer applies to it, make sure to still show the item in the control
                        checkedListBoxControl.Items.Add(new ItemWrapper(label, label, item), true);
                    }
                }
            }

            checkedListBoxControl.EndUpdate();
        }

        /// <summary>
        /// A null item, or a display expression that yields null, gives an empty label.
        /// </summary>
        private string GetLabel(object item) {
            if (item == null) {
                return string.Empty;
            }
            if (displayMemberOgnl == null) {
                return item.ToString();
            }
            var result = displayMemberOgnl.Get(item);
            if (result != null) {
                return result.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the runtime type of the first element only; a null or empty list gives object.
        /// </summary>
        private Type GetItemType() {
            if (_allItems == null || _allItems.Count == 0) {
                return typeof(object);
            }

            return _allItems[0].GetType();
        }

        /// <summary>
        /// Returns true when the stored expression must be replaced. An empty value yields no
        /// expression and reports a change only if one existed. Otherwise a new expression is built
        /// when none exists, the path differs, or the first item's type no longer matches its root
        /// type.
        /// </summary>
        private bool RebuildOgnl(
            Qualara.OGNL.OgnlExpression ognlExpression,
            string value,
            out Qualara.OGNL.OgnlExpression newOgnl) {
            if (string.IsNullOrEmpty(value)) {
                newOgnl = null;
                return ognlExpression != null;
            }

            var itemType = GetItemType();
            if (ognlExpression == null
                || !object.Equals(ognlExpression.PropertyPath, value)
                || ognlExpression.RootType != itemType) {
                newOgnl = new Qualara.OGNL.OgnlExpression(GetItemType(), value, true);
                return true;
            }

            newOgnl = ognlExpression;
            return false;
        }

        private static bool TryApplySearchFilter([JetBrains.Annotations.NotNull] string text,
                                      [JetBrains.Annotations.NotNull] string searchText, out string htmlLabel) {
            // Case-insensitive match using the invariant culture; an empty search never reaches
            // here because RebuildVisibleItems takes its other branch.
            var isVisible = text.IndexOf(searchText, 0, StringComparison.InvariantCultureIgnoreCase) > -1;

            var sb = new StringBuilder();
            int index = text.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase);
            // Trace for "Banana" and "an": index 1 appends B plus the tagged "an" and leaves
            // "ana"; index 0 appends the tagged "an" and leaves "a"; no further match, so "a" is
            // appended. Matches do not overlap, and the tagged span keeps the text's own casing.
            while (index > -1) {
                sb.Append(text.Substring(0, index) +
                            HIGHLIGHT_START +
                            text.Substring(index, searchText.Length) +
                            HIGHLIGHT_END);
                text = text.Substring(index + searchText.Length, text.Length - (index + searchText.Length));
                index = text.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase);
            }
            // With no match the loop never runs and htmlLabel equals the input text.
            htmlLabel = sb.Append(text).ToString();
            return isVisible;
        }

        /// <summary>
        /// Shared handler for the find panel's text change and the Find button click.
        /// </summary>
        private void Search(object sender, EventArgs e) {
            RebuildVisibleItems();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            // Alternates on each Ctrl+A: the first press selects every row, the next deselects
            // only unchecked rows so checked rows stay selected. Returning true stops the key from
            // reaching the list box.
            if (keyData == (Keys.Control | Keys.A)) {
                if (!_isAllSelected) {
                    checkedListBoxControl.SelectAll();
                } else {
                    for (int i = 0; i < checkedListBoxControl.Items.Count; i++) {
                        if (checkedListBoxControl.Items[i].CheckState != CheckState.Checked) {
                            checkedListBoxControl.SetSelected(i, false);
                        }
                    }
                }
                _isAllSelected = !_isAllSelected;
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
        #endregion
    }
}
