/*
 * Holds what a quick-search grid displays (items, item type, column list, optional column tree and
 * row-color settings) and turns changes in any of them into events. From the column list and item
 * type it builds OGNL expressions that read column values from items, rebuilding them when either
 * changes. Hooks on the items, color source and tree nodes are kept as delegate lists, so each can
 * be detached when its source is replaced. Per-column row-color specs are cached until the items
 * or colors change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Qualara;
using Qualara.Collections;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.OGNL;
using JetBrains.Annotations;
using TorleNex.Common;

namespace TorleNex.Grid
{
    public class QuickSearchDataSourceEx
    {
        public Type ItemType
        {
            get { return this.itemType; }
            // A new type rebuilds the expressions and raises FieldsChanged with the same list as
            // both old and new, so listeners refresh although the columns are not replaced.
            set
            {
                if (this.itemType == value) {
                    return;
                }

                this.itemType = value;
                this.RebuildFields();
                this.OnFieldsChanged(new FieldsChangedEventArgs(this.fields, this.fields));
            }
        }

        /// <summary>
        /// Gets or sets the collection object that serves as the grid's data source.
        /// The value must be a System.Collections.IEnumerable type, and will be treated
        /// as a IBindingList.
        /// </summary>
        public object Items
        {
            get { return this.items; }
            set
            {
                if (this.items == value) {
                    return;
                }

                // Old hooks come off before the new collection is stored. The color cache is
                // cleared because its specs were computed from the old items.
                this.DetachEvents(this.items);
                this.items = value;
                this.rowColorCache.Clear();
                // The type is inferred from the first element only while it is unset or object.
                // Example: a list whose first element is an Order sets ItemType to Order, which
                // itself rebuilds and raises FieldsChanged. An empty list or a null first element
                // leaves the type unchanged, and a concrete type already set is not replaced here.
                if (this.itemType == null || this.itemType == typeof(object)) {
                    if (this.items != null) {
                        if (this.items is IEnumerable enumerable) {
                            var enumerator = enumerable.GetEnumerator();
                            if (enumerator.MoveNext() && enumerator.Current != null) {
                                this.ItemType = enumerator.Current.GetType();
                            }
                        }
                    }
                }
                this.RebuildFields();
                this.AttachEvents(this.items);
                this.OnDataSourceChanged();
            }
        }

        public FieldList Fields
        {
            get { return this.fields; }
            set
            {
                if (this.fields == value) {
                    return;
                }

                // The old list is kept so FieldsChanged can report both lists.
                var originalList = this.fields;
                this.DetachFieldEvents(this.fields);
                this.fields = value;
                // This resolves to the FieldList overload of AttachEvents, which subscribes only
                // to FieldsChanged.
                this.AttachEvents(this.fields);
                this.RebuildFields();
                this.OnFieldsChanged(new FieldsChangedEventArgs(originalList, value));
            }
        }


        /// <summary>
        /// Gets or sets the data source used in populating field lists.
        /// NOTE: this property takes precendence over the Fields property.
        /// </summary>
        public FieldTree FieldTree
        {
            get { return this.fieldTree; }
            set
            {
                if (this.fieldTree == value) {
                    return;
                }

                this.DetachTreeEvents(this.fieldTree);
                this.fieldTree = value;
                this.AttachTreeEvents(this.fieldTree);

                // Raises FieldTreeChanged as a Reset with index -1. The OGNL expressions are not
                // rebuilt here.
                this.OnFieldTreeChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
        }

        public IList<OgnlExpression> OgnlExpressions
        {
            // Returns a copy, so callers cannot change the internal list.
            get { return this.ognlExpressions.ToList(); }
        }

        public IRowColorSourceEx RowColorSource
        {
            get { return this.rowColorSource; }
            set
            {
                if (this.rowColorSource == value) {
                    return;
                }

                // List-changed hooks are moved only when the source is also an IList. The cache is
                // cleared because its specs came from the old source.
                this.DetachEvents(this.rowColorSource);
                this.rowColorSource = value;
                this.rowColorCache.Clear();
                this.AttachEvents(value);
            }
        }

        public string RowColorColumnName
        {
            get { return this.rowColorColumnName; }
            set
            {
                if (Equals(this.rowColorColumnName, value)) {
                    return;
                }

                // The cache needs no clearing here because it is keyed by column name.
                this.rowColorColumnName = value;
                this.OnRowColorsChanged();
            }
        }

        public IRowColorSpecEx RowColorSpec
        {
            get { return this.GetRowColorSpec(this.rowColorColumnName); }
        }

        public event EventHandler<FieldsChangedEventArgs> FieldsChanged;
        public event ListChangedEventHandler FieldTreeChanged;
        public event EventHandler DataSourceChanged;
        public event ListChangedEventHandler ItemsListChanged;
        public event EventHandler<ListItemChangedEventArgs> ListItemPropertyChanged;
        public event EventHandler RowColorsChanged;

        /// <summary>
        /// itemType starts as object so the first Items assignment can infer a concrete type. The
        /// empty field list and ObservableList are stored and hooked directly, bypassing the
        /// setters and their events.
        /// </summary>
        public QuickSearchDataSourceEx()
        {
            this.rowColorCache = new Dictionary<string, IRowColorSpecEx>();
            this.itemType = typeof(object);
            this.ognlExpressions = new List<OgnlExpression>();
            this.listChangedDelegates = new List<Delegate>();
            this.colorSourceChangedDelegates = new List<Delegate>();
            this.fieldTreeChangedDelegates = new List<Delegate>();
            this.fields = new FieldList();
            this.AttachEvents(this.fields);
            this.items = new ObservableList<object>();
            this.AttachEvents(this.items);
        }

        /// <summary>
        /// Returns null when the color source, items or fields are missing, or when the name is
        /// empty. Otherwise it returns the cached spec, or asks the color source for one built from
        /// the items and the expression whose PropertyPath equals the name. A column with no such
        /// expression caches null, so later calls for it return null from the cache until the cache
        /// is cleared.
        /// </summary>
        public IRowColorSpecEx GetRowColorSpec(string columnName)
        {
            if ((this.rowColorSource == null) || (this.items == null) || (this.fields == null) ||
                string.IsNullOrEmpty(columnName)) {
                return null;
            }

            if (this.rowColorCache.TryGetValue(columnName, out var colorSpec)) {
                return colorSpec;
            }

            if (!(this.items is IEnumerable enumerable)) {
                return null;
            }

            var ognlExp = this.ognlExpressions.FirstOrDefault(o => Equals(o.PropertyPath, columnName));
            if (ognlExp != null) {
                colorSpec = this.rowColorSource.GetColorSpec(enumerable, ognlExp.Get, ognlExp.ValueType);
            }

            this.rowColorCache[columnName] = colorSpec;
            return colorSpec;
        }

        /// <summary>
        /// Drops every cached spec and tells listeners that colors changed.
        /// </summary>
        public void RefreshColors()
        {
            this.rowColorCache.Clear();
            this.OnRowColorsChanged();
        }

        /// <summary>
        /// Recomputes the expressions from the current fields and item type.
        /// </summary>
        private void RebuildFields()
        {
            this.ognlExpressions = GridUtils.BuildOgnlExpressions(this.fields, this.itemType);
        }

        #region Events

        /// <summary>
        /// Skipped in design mode. Removes exactly the list-changed delegates recorded by
        /// AttachEvents, then the property-changed hook on the items.
        /// </summary>
        private void DetachEvents(object dataSource)
        {
            if (GuiUtils.IsDesignMode()) {
                return;
            }

            EventUtils.DetachListChangedEvents(dataSource, this.listChangedDelegates);
            this.listChangedDelegates.Clear();
            EventUtils.DetachPropertyChangedEvents(dataSource, this.item_PropertyChanged);
        }

        private void AttachEvents(object dataSource)
        {
            if (GuiUtils.IsDesignMode()) {
                return;
            }

            // The handler is named with nameof, and the delegates EventUtils returns are stored so
            // DetachEvents can remove them later.
            this.listChangedDelegates.AddRange(
                EventUtils.AttachListChangedEvents(dataSource, this,
                                                   nameof(this.items_ListChanged)));
            EventUtils.AttachPropertyChangedEvents(dataSource, this.item_PropertyChanged);
        }

        private void DetachFieldEvents(FieldList fieldsList)
        {
            fieldsList.FieldsChanged -= this.fieldsList_FieldsChanged;
        }

        private void AttachEvents(FieldList fieldsList)
        {
            fieldsList.FieldsChanged += this.fieldsList_FieldsChanged;
        }

        private void DetachEvents(IRowColorSourceEx colorSource)
        {
            if (GuiUtils.IsDesignMode()) {
                return;
            }

            if (!(colorSource is IList dataSource)) {
                return;
            }
            EventUtils.DetachListChangedEvents(dataSource, this.colorSourceChangedDelegates);
            this.colorSourceChangedDelegates.Clear();
        }

        private void AttachEvents(IRowColorSourceEx colorSource)
        {
            if (GuiUtils.IsDesignMode()) {
                return;
            }

            if (!(colorSource is IList dataSource)) {
                return;
            }
            this.colorSourceChangedDelegates
                .AddRange(EventUtils.AttachListChangedEvents(dataSource, this,
                                                             nameof(this.rowColorSource_ListChanged)));
        }

        /// <summary>
        /// The delegate list is cleared here rather than in DetachTreeEvents, so it holds only the
        /// hooks for the current tree.
        /// </summary>
        private void AttachTreeEvents(FieldTree fTree)
        {
            if (fTree?.Nodes == null) {
                return;
            }
            this.fieldTreeChangedDelegates.Clear();
            this.fieldTreeChangedDelegates.AddRange
                (EventUtils.AttachListChangedEvents(fTree.Nodes, this, nameof(this.fieldTree_ListChanged)));
        }

        private void DetachTreeEvents(FieldTree fTree)
        {
            if (fTree?.Nodes == null) {
                return;
            }
            EventUtils.DetachListChangedEvents(fTree.Nodes, this.fieldTreeChangedDelegates);
        }

        private void fieldsList_FieldsChanged(FieldList sender, EventArgs e)
        {
            this.RebuildFields();
        }

        /// <summary>
        /// Marked UsedImplicitly because it is reached through the name passed to EventUtils, not
        /// through a direct reference.
        /// </summary>
        [UsedImplicitly]
        private void items_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Property-changed hooks are attached again so that items added to the list also
            // report property changes.
            EventUtils.AttachPropertyChangedEvents(this.items, this.item_PropertyChanged);
            this.rowColorCache.Clear();
            this.OnItemsListChanged(e);
        }

        [UsedImplicitly]
        private void rowColorSource_ListChanged(object sender, ListChangedEventArgs e)
        {
            this.rowColorCache.Clear();
            this.OnRowColorsChanged();
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnListItemPropertyChanged(new ListItemChangedEventArgs(sender, e.PropertyName));
        }

        [UsedImplicitly]
        private void fieldTree_ListChanged(object sender, ListChangedEventArgs e)
        {
            this.OnFieldTreeChanged(e);
        }

        #endregion

        #region Protected Event Wrappers

        /// <summary>
        /// Each wrapper is protected virtual so subclasses can override it, and raises nothing when
        /// no handler is attached.
        /// </summary>
        protected virtual void OnDataSourceChanged()
        {
            this.DataSourceChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnItemsListChanged(ListChangedEventArgs e)
        {
            this.ItemsListChanged?.Invoke(this, e);
        }

        protected virtual void OnListItemPropertyChanged(ListItemChangedEventArgs e)
        {
            this.ListItemPropertyChanged?.Invoke(this, e);
        }

        protected virtual void OnFieldsChanged(FieldsChangedEventArgs e)
        {
            this.FieldsChanged?.Invoke(this, e);
        }

        protected virtual void OnRowColorsChanged()
        {
            this.RowColorsChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnFieldTreeChanged(ListChangedEventArgs e)
        {
            this.FieldTreeChanged?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// Delegates attached to the items, kept so DetachEvents can remove the same ones.
        /// </summary>
        private readonly IList<Delegate> listChangedDelegates;
        private readonly IList<Delegate> colorSourceChangedDelegates;
        private readonly IList<Delegate> fieldTreeChangedDelegates;
        private Type itemType;
        private object items;
        private IList<OgnlExpression> ognlExpressions;
        private FieldList fields;
        private FieldTree fieldTree;
        /// <summary>
        /// Color specs per column name; an entry may be null for a column without an expression.
        /// </summary>
        private readonly IDictionary<string, IRowColorSpecEx> rowColorCache;
        private IRowColorSourceEx rowColorSource;
        private string rowColorColumnName;
    }
}
