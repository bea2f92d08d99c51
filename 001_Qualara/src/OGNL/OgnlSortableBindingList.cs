/*
 * A BindingList that presents the columns described by OGNL expressions instead of T's own
 * properties, and sorts the list in place by them. The constructor builds one
 * CachedPropertyDescriptor per expression and freezes them into a collection that ITypedList hands
 * to data-bound controls. A sort copies the items, orders the copy with the descriptor's ascending
 * or descending comparison, writes it back slot by slot, then resets bindings. OriginalItems is
 * the snapshot that RemoveSortCore writes back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Annotations;

namespace Qualara.OGNL
{
    [Serializable]
    public class OgnlSortableBindingList<T> : BindingList<T>, ITypedList
    {
        /// <summary>
        /// These fields are NonSerialized, so after deserialization they hold default values rather
        /// than the descriptors and sort state.
        /// </summary>
        [NonSerialized] private readonly PropertyDescriptorCollection pdc;

        [NonSerialized] private readonly IList<CachedPropertyDescriptor<T>> properties;

        [NonSerialized] private IList<T> OriginalItems;
        [NonSerialized] private ListSortDirection sortDirection;
        [NonSerialized] private PropertyDescriptor sortProperty;

        public OgnlSortableBindingList([NotNull] IList<T> list, IEnumerable<OgnlExpression> propertyPaths) : base(list)
        {
            OriginalItems = list;
            properties = new List<CachedPropertyDescriptor<T>>();
            var t = typeof(T);
            EventDescriptor propChangedEvtDescr = null;
            // The PropertyChanged event descriptor is looked up only when T implements
            // INotifyPropertyChanged; otherwise each column receives null.
            if (typeof(INotifyPropertyChanged).IsAssignableFrom(t))
            {
                var eventsCollection = TypeDescriptor.GetEvents(typeof(INotifyPropertyChanged));
                if (eventsCollection != null)
                {
                    propChangedEvtDescr = eventsCollection["PropertyChanged"];
                }
            }

            foreach (var path in propertyPaths)
            {
                properties.Add(new CachedPropertyDescriptor<T>(t, path.PropertyPath, path.ValueType, path.Getter, path.GetAscendingComparison<T>(), path.GetDescendingComparison<T>(), propChangedEvtDescr));
            }


            // Passing true makes the collection read-only, so the column set is fixed after
            // construction.
            pdc = new PropertyDescriptorCollection(properties.Cast<PropertyDescriptor>().ToArray(), true);

            // The initial state has no sort property, so SortPropertyCore is null until the first
            // sort.
            sortDirection = ListSortDirection.Ascending;
            sortProperty = null;
        }

        public OgnlSortableBindingList([NotNull] IList<T> list, params OgnlExpression[] propertyPaths) : this(list, (IEnumerable<OgnlExpression>) propertyPaths)
        {
        }

        /// <summary>
        /// Each string is parsed as an OgnlExpression against typeof(T).
        /// </summary>
        public OgnlSortableBindingList([NotNull] IList<T> list, [NotNull] IEnumerable<string> propertyPaths) : this(list, propertyPaths.Select(p => new OgnlExpression(typeof(T), p)))
        {
        }

        public OgnlSortableBindingList([NotNull] IList<T> list, params string[] propertyPaths) : this(list, (IEnumerable<string>) propertyPaths)
        {
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return typeof(T).Name;
        }

        /// <summary>
        /// A non-empty listAccessors means a nested list bound through a property. That case gets
        /// the item properties of the property's type instead of the OGNL columns.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            if (listAccessors != null && listAccessors.Length != 0)
            {
                return ListBindingHelper.GetListItemProperties(listAccessors[0].PropertyType);
            }

            return pdc;
        }


        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            var path = GetCachedPropertyDescriptor(prop);
            // Sorting a copy leaves Items unchanged until RebuildItems overwrites it position by
            // position.
            var itens = new List<T>(Items);
            itens.Sort(direction == ListSortDirection.Descending ? path.DescComparison : path.AscComparison);
            RebuildItems(itens);

            sortDirection = direction;
            sortProperty = prop;

            // ResetBindings raises a Reset notification, so bound controls reread every row and
            // column.
            ResetBindings();
        }

        protected override void RemoveSortCore()
        {
            RebuildItems(OriginalItems);
        }

        /// <summary>
        /// Overwrites existing slots through SetItem rather than clearing and re-adding, so the
        /// count stays the same. This assumes newItems has no more entries than the list.
        /// </summary>
        private void RebuildItems(IEnumerable<T> newItems)
        {
            var i = 0;
            foreach (var item in newItems)
            {
                SetItem(i++, item);
            }
        }

        protected override bool SupportsSortingCore => true;

        protected override ListSortDirection SortDirectionCore => sortDirection;

        protected override PropertyDescriptor SortPropertyCore => sortProperty;

        /// <summary>
        /// Replaces the snapshot with a copy of the current items before forwarding the
        /// notification.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            OriginalItems = Items.ToList();
            base.OnListChanged(e);
        }

        /// <summary>
        /// Accepts one of the cached descriptors directly, or any descriptor whose Name equals a
        /// cached Path. Any other descriptor throws ArgumentException.
        /// </summary>
        private CachedPropertyDescriptor<T> GetCachedPropertyDescriptor(PropertyDescriptor prop)
        {
            switch (prop)
            {
                case CachedPropertyDescriptor<T> casted:
                    return casted;
                default:
                    foreach (var cachedPropertyDescriptorProp in properties)
                    {
                        if (cachedPropertyDescriptorProp.Path.Equals(prop.Name))
                        {
                            return cachedPropertyDescriptorProp;
                        }
                    }

                    throw new ArgumentException($"Property {prop} (named {prop.Name}) does not exist");
            }
        }
    }
}
