/*
 * Presents a combo box's selection as a value of enum T, whether the combo holds enum values,
 * SimpleDropdownItem wrappers or plain strings. Reads go through GetObjectValue and ToEnumValue,
 * and writes go through SetObjectValue and GetControlItemIndex; the match rule comes from the type
 * of the first non-null item. For string items, CollectEnumValues pairs each item position that
 * equals some member's integer with its text. InitComboBox builds that map and rebuilds it on each
 * collection change, so a derived constructor must call it once its control is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.GUI;

namespace TorleNex.Common
{
    /// <summary>
    /// A wrapper for different implementations of <see cref="System.Windows.Forms.ComboBox"/>, supporting
    /// Enum types and generics for use in the user interface.
    /// </summary>
    public abstract class AnyEnumComboBoxImpl<T>: IAnyEnumComboBox<T>
    {
        /// <summary>
        /// Boxed members of T in Enum.GetValues order. They are filled once and used to turn
        /// integers and indexes back into enum values, and the (int) casts on them need int as T's
        /// underlying type.
        /// </summary>
        protected readonly IList<object> allEnumValues;

        /// <summary>
        /// Enum.GetValues throws ArgumentException when T is not an enum type, so such a T fails
        /// here.
        /// </summary>
        protected AnyEnumComboBoxImpl()
        {
            allEnumValues = Enumerable.ToList(Enum.GetValues(typeof(T)).Cast<object>());
        }

        #region Control interface

        protected abstract int ControlSelectedIndex { get; set; }
        protected abstract IList<object> ControlItems { get; set; }
        protected abstract object ControlEditValue { get; set; }

        protected abstract void ControlAttachCollectionChanged(Action action);

        #endregion

        public T EnumValue
        {
            // With nothing selected this returns the first entry of allEnumValues instead of null.
            get
            {
                var value = GetObjectValue();
                return value != null ? (T) value : (T) allEnumValues.FirstOrDefault();
            }
            set => SetObjectValue(value);
        }

        public object Value
        {
            get => GetObjectValue();
            set => SetObjectValue(value);
        }

        private object GetObjectValue()
        {
            // A string edit value is resolved through its text or, failing that, the selected
            // index. Any other non-null value goes to ToEnumValue, which throws ArgumentException
            // for types it doesn't know.
            var selectedValue = ControlEditValue;

            // Value for combobox with string items
            if (selectedValue is string)
            {
                return GetEnumValue(ControlSelectedIndex, (string) selectedValue);
            }

            // Enum or number value from SimpleDropdownItem or Dictionary item
            return selectedValue != null ? ToEnumValue(selectedValue) : null;
        }

        private void SetObjectValue(object value)
        {
            // Set Value to null to clear
            if (value == null)
            {
                ControlClear();
                return;
            }

            // ControlItems may build a new list on each read, as in DeExEnumComboBox, so it is
            // read once and passed down.
            var controlItems = ControlItems;
            var controlItemType = GetCollectionItemType(controlItems);
            if (controlItemType == null)
            {
                // No suitable items: Set the object value, maybe use the correct string value if possible
                ControlEditValue = value;
                return;
            }

            // Try to get the enum value and index for the item
            var selectedValue = ToEnumValue(value);
            // If no item matches, GetControlItemIndex returns -1, which clears the selection the
            // same way ControlClear does.
            ControlSelectedIndex = GetControlItemIndex(selectedValue, controlItems, controlItemType);
        }

        /// <summary>
        /// The defaulted arguments let callers pass a list and item type they have already read. A
        /// null list or an unknown item type gives -1.
        /// </summary>
        private int GetControlItemIndex(T value, IList<object> controlItems = null, Type controlItemType = null)
        {
            if (controlItems == null)
            {
                controlItems = ControlItems;
                if (controlItems == null) return -1;
            }

            if (controlItemType == null)
            {
                controlItemType = GetCollectionItemType(controlItems);
                if (controlItemType == null) return -1;
            }

            // Enum type matches exactly: Find the enum value
            if (controlItemType == typeof(T))
            {
                return GetCollectionItemIndex(controlItems, value);
            }

            // Find the value as SimpleDropdownItem.Value or KeyValuePair.Key
            if (controlItemType == typeof(SimpleDropdownItem))
            {
                return GetCollectionItemIndex(controlItems, it => ((SimpleDropdownItem) it).Value, value);
            }

            if (controlItemType == typeof(KeyValuePair<T, string>))
            {
                return GetCollectionItemIndex(controlItems, it => ((KeyValuePair<T, string>) it).Key, value);
            }

            // Find the string value in the indexed collection
            if (controlItemType == typeof(string) && indexToText != null)
            {
                // Example: with items "Low" and "High" for an enum Low = 0, High = 1, indexToText
                // is {0: "Low", 1: "High"}. High maps to "High", and the result is the position of
                // the first item equal to that text, 1.
                if (indexToText.TryGetValue((int) (object) value, out var strValue))
                {
                    return controlItems.IndexOf(it => {
                        return object.Equals(it, strValue);
                    });
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns null for a null or empty list, or one whose items are all null. Otherwise the
        /// type of the first non-null item stands for the whole list.
        /// </summary>
        private Type GetCollectionItemType(IList<object> items)
        {
            var collectionType = items ?.GetType();
            if (collectionType != null && typeof(System.Collections.Generic.ICollection<>).IsAssignableFrom(collectionType))
            {
                // Collection has an item type
                var genericArguments = collectionType.GetGenericArguments();
                return genericArguments?.FirstOrDefault();
            }

            // Pick the type of the first item in the ItemCollection list
            return items != null && items.Count > 0
                ? items.FirstOrDefault(it => it != null)?.GetType()
                : null;
        }

        public int SelectedIndex
        {
            get => ControlSelectedIndex;
            set => ControlSelectedIndex = value;
        }

        /// <summary>
        /// indexToText is cleared first, and the assignment to ControlItems can raise the
        /// collection-changed callback from InitComboBox, which rebuilds the map for the new items.
        /// KeyValuePair&lt;T, string&gt; items become SimpleDropdownItem wrappers, so Name is shown
        /// and Value is matched; a null list leaves the control empty.
        /// </summary>
        public void SetItems<TItem>(IList<TItem> items)
        {
            indexToText = null;
            if (items == null)
            {
                ControlItems = new List<object>();
                return;
            }

            // Special case for SimpleKeyedDropdownItem
            if (typeof(TItem) == typeof(KeyValuePair<T, string>))
            {
                ControlItems = items
                    .Cast<KeyValuePair<T, string>>()
                    .Select(kvp => (object) new SimpleDropdownItem(kvp.Key, kvp.Value))
                    .ToList();
            }
            else
            {
                ControlItems = items.Cast<object>().ToList();
            }
        }

        /// <summary>
        /// Returns false when the item isn't found or the control refuses the removal. When a
        /// removal leaves the selection out of range, the first item is selected.
        /// </summary>
        public bool RemoveItem(T item)
        {
            var currentItems = ControlItems;
            if (ControlItems == null)
            {
                return false;
            }
            // The item is matched the same way as for selection: by enum value,
            // SimpleDropdownItem.Value, key or mapped text.
            var currentItemIndex = GetControlItemIndex(item, currentItems);
            if (currentItemIndex < 0 || currentItemIndex >= currentItems.Count)
            {
                return false;
            }
            if (ControlRemoveItemAt(currentItemIndex))
            {
                var selIndex = ControlSelectedIndex;
                if (selIndex < 0 || selIndex >= ControlItems.Count)
                {
                    ControlSelectedIndex = 0;
                }
                return true;
            }
            return false;
        }

        protected abstract bool ControlRemoveItemAt(int index);

        #region IndexedEnumsCombo stuff

        /// <summary>
        /// Maps item position to text, and is set only when the items are strings. While it is
        /// null, the text lookups in GetEnumValue and GetControlItemIndex are skipped.
        /// </summary>
        private IDictionary<int, string> indexToText;

        /// <summary>
        /// Looks the text up in indexToText first and returns the member whose integer is the
        /// matching key. If that fails, the index itself is read as a member's integer, and an
        /// index matching none, such as -1, throws ArgumentException.
        /// </summary>
        protected T GetEnumValue(int index, string stringValue)
        {
            // Parse the enum value from the index for this value
            if (stringValue != null && indexToText != null)
            {
                foreach (var kvp in indexToText)
                {
                    if (object.Equals(kvp.Value, stringValue))
                    {
                        var enumValue = allEnumValues.FirstOrDefault(v => (int)v == kvp.Key);
                        if (enumValue != null)
                        {
                            return (T) enumValue;
                        }
                    }
                }
            }

            foreach (var itm in allEnumValues)
            {
                if ((int) itm == index)
                {
                    return (T) itm;
                }
            }
            throw new ArgumentException("Enum " + typeof(T).Name + " has no value " + index);
        }

        /// <summary>
        /// Null throws NullReferenceException, so both callers check for null first. A
        /// SimpleDropdownItem yields its Value, and integer types are compared with each member's
        /// int value, throwing ArgumentException when none matches.
        /// </summary>
        protected T ToEnumValue(object value)
        {
            if (value == null)
            {
                throw new NullReferenceException("Control edit value is null");
            }

            if (value is T t)
            {
                return t;
            }

            if (value is SimpleDropdownItem item)
            {
                return item.Value;
            }

            // Int, byte, short and long values are widened to long for the comparison.
            if (value is int || value is Byte || value is short || value is long)
            {
                foreach (var itm in allEnumValues)
                {
                    if ((int)itm == Convert.ToInt64(value))
                    {
                        return (T)itm;
                    }
                }
                throw new ArgumentException("Unexpected enum index " + value + " for " + typeof(T).Name);
            }

            throw new ArgumentException("Unexpected value of type " + value.GetType().Name + ": \"" + value + "\"");
        }

        /// <summary>
        /// Get index of <see cref="itemToFind"/> from its <see cref="object.Equals(object,object)"/>.
        /// </summary>
        protected static int GetCollectionItemIndex<TItem>(ICollection<object> items, TItem itemToFind)
        {
            var index = 0;
            foreach (var item in items)
            {
                if (object.Equals(itemToFind, item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Get index of enum <see cref="enumValue"/> from an extractor of the enum used.
        /// </summary>
        protected static int GetCollectionItemIndex(ICollection<object> items, Func<object, T> extractor, T enumValue)
        {
            var index = 0;
            foreach (var item in items)
            {
                // The extractor casts each item, so an item of a different type from the first one
                // throws InvalidCastException.
                if (object.Equals(extractor(item), enumValue))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Example: for enum A = 0, C = 2 and items "a", "b", "c", only positions 0 and 2 match
        /// members. That gives {0: "a", 2: "c"} and leaves "b" unmapped.
        /// </summary>
        protected void CollectEnumValues()
        {
            // The map is rebuilt from the current items on every collection change.
            indexToText = null;
            var items = ControlItems;
            if (items == null)
            {
                return;
            }
            if (GetCollectionItemType(items) != typeof(string))
            {
                indexToText = null;
                return;
            }
            indexToText = new ArrayListDictionary<int, string>();
            var i = 0;
            foreach (var item in items)
            {
                if (allEnumValues.FirstOrDefault(v => (int)v == i) != null)
                {
                    // Each item is cast to string, so a non-string item after a string first item
                    // throws InvalidCastException.
                    indexToText[i] = (string)item;
                }
                i++;
            }
        }

        protected virtual void ControlClear()
        {
            ControlSelectedIndex = -1;
        }

        /// <summary>
        /// Both calls reach the control through the abstract members, so this must run after the
        /// derived class has its control.
        /// </summary>
        protected void InitComboBox()
        {
            CollectEnumValues();
            ControlAttachCollectionChanged(CollectEnumValues);
        }

        #endregion

        /// <summary>
        /// A simple value-name pair.
        /// </summary>
        public class SimpleDropdownItem: IEquatable<SimpleDropdownItem>
        {
            public T Value { get; set; }
            public string Name { get; set; }

            public SimpleDropdownItem()
            {
            }

            public SimpleDropdownItem(T value, string name)
            {
                Value = value;
                Name = name;
            }

            /// <summary>
            /// A control that displays items by ToString shows Name.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }

            /// <summary>
            /// Equality and the hash use Value only, so two items with the same value but different
            /// names are equal.
            /// </summary>
            public bool Equals(SimpleDropdownItem other)
            {
                if (ReferenceEquals(null, other))
                {
                    return false;
                }
                if (ReferenceEquals(this, other))
                {
                    return true;
                }
                return EqualityComparer<T>.Default.Equals(Value, other.Value);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                // The exact type check keeps a subclass instance from comparing equal to a base
                // instance.
                if (obj.GetType() != GetType())
                {
                    return false;
                }
                return Equals((SimpleDropdownItem) obj);
            }

            public override int GetHashCode()
            {
                return EqualityComparer<T>.Default.GetHashCode(Value);
            }
        }
    }
}
