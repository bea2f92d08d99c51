/*
 * An ordered collection of FieldInfo, kept alongside a dictionary from property name to field, so
 * lookups by name are direct and names stay unique. Each structural change sets or clears the
 * fields' Parent, drops the cached DataColumn array and raises FieldsChanged. Fields call the
 * protected internal On methods to raise the per-field events that views such as FieldChooser
 * subscribe to. Visibility is saved and restored as comma-separated "name:bool" pairs. Both the
 * generic and the non-generic IList are implemented; the non-generic members cast to FieldInfo and
 * delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Qualara.Common;
using Qualara.Db;

namespace Qualara.GUI.QuickSearchGrid
{
    [Serializable]
    public class FieldList : IList<FieldInfo>, ISavedStateProvider, IList
    {
        /// <summary>
        /// The list holds the order and the map holds the name lookup. Every mutator updates both,
        /// so they always contain the same fields.
        /// </summary>
        private readonly List<FieldInfo> fields;
        private readonly Dictionary<string, FieldInfo> fieldsMap;

        public FieldList()
        {
            fields = new List<FieldInfo>();
            fieldsMap = new Dictionary<string, FieldInfo>();
        }

        #region DataTable maker

        /// <summary>
        /// Built on first request and reset only by Add, Insert, Remove, RemoveAt, Clear and the
        /// index setter. Property changes on individual fields do not reset it.
        /// </summary>
        private DataColumn[] cachedColumns;

        /// <summary>
        /// The overrides matter only on the call that builds the cache; later calls return the same
        /// array whatever is passed. Without overrides, names come from
        /// QueryUtils.GetCaseSafeColumnNames, keyed by field.
        /// </summary>
        public DataColumn[] ToDataColumnArray(IDictionary<FieldInfo, string> columnNameOverrides=null)
        {
            if (cachedColumns == null)
            {
                var columnNames = columnNameOverrides ?? QueryUtils.GetCaseSafeColumnNames(this, f => f.PropertyName);
                cachedColumns = this.Select(field => field.ToDataColumn(columnNames[field])).ToArray();
            }
            return cachedColumns;
        }

        #endregion

        public bool IsFieldVisible(string name)
        {
            FieldInfo field;
            // Returns false for names that are not in the list.
            return fieldsMap.TryGetValue(name, out field) && field.Visible;
        }

        #region Events

        public event FieldListChangedEventHandler FieldsChanged;
        public event FieldChangedEventHandler FieldVisibilityChanged;
        public event FieldChangedEventHandler FieldBusyStateChanged;
        public event FieldChangedEventHandler FieldValueFormatChanged;
        public event FieldWeightEventHandler FieldWeightPropertyChanged;
        public event FieldWeightEventHandler FieldWeightWeightChanged;
        public event FieldWeightEventHandler FieldWeightMinimumDisplayCharactersChanged;
        public event FieldWeightEventHandler FieldWeightAbsoluteWidthChanged;
        public event FieldChangedEventHandler FieldRepresentativeSampleChanged;

        #endregion

        #region IList wrappers

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<FieldInfo> GetEnumerator()
        {
            return fields.GetEnumerator();
        }

        public void Add(FieldInfo item)
        {
            // A duplicate name throws before anything changes. Handlers then receive null as the
            // event args.
            if (fieldsMap.ContainsKey(item.PropertyName))
                throw new ArgumentException("A field with this name already exists");
            item.Parent = this;
            fields.Add(item);
            fieldsMap[item.PropertyName] = item;
            cachedColumns = null;
            OnFieldsChanged(null);
        }

        /// <summary>
        /// Orders public properties by OrderAttribute.OrderNo, with unmarked properties sorting as
        /// 0; for example, order -1 comes before unmarked properties and order 2 after them.
        /// OrderBy is stable, so ties keep their reflection order. Properties marked
        /// Browsable(false) are skipped. Each field takes its caption from DisplayName or the
        /// property name, and starts visible with no weight.
        /// </summary>
        public static FieldList AddOrderedProperties(Type type)
        {
            FieldList res = new FieldList();
            foreach(PropertyInfo propertyInfo in type.GetProperties().OrderBy(o=>
                {
                    var attribute = (OrderAttribute[]) o.GetCustomAttributes(typeof(OrderAttribute), true);
                    if (!attribute.Any())
                        return 0;
                    return attribute[0].OrderNo;
                }))
            {
                var browseAttr = (BrowsableAttribute[])propertyInfo.GetCustomAttributes(typeof(BrowsableAttribute), true);
                if (browseAttr.Any() && !browseAttr[0].Browsable)
                    continue;
                var nameAttr = (DisplayNameAttribute[])propertyInfo.GetCustomAttributes(typeof(DisplayNameAttribute), true);
                res.Add(new FieldInfo(propertyInfo.Name,
                                      nameAttr.Any() ? nameAttr[0].DisplayName : propertyInfo.Name,
                                      propertyInfo.PropertyType,
                                      true,
                                      null));

            }
            return res;

        }

        public void Clear()
        {
            // Detaches every field first, so removed fields stop notifying this list.
            // FieldsChanged is raised once for the whole clear.
            foreach (FieldInfo field in fields)
                field.Parent = null;
            fields.Clear();
            fieldsMap.Clear();
            cachedColumns = null;
            OnFieldsChanged(null);
        }

        public bool Contains(FieldInfo item)
        {
            // FieldInfo does not override Equals, so this matches by reference; use
            // Contains(string) to match by name.
            return fields.Contains(item);
        }

        public bool Contains(string fieldName)
        {
            return fieldsMap.ContainsKey(fieldName);
        }

        public void CopyTo(FieldInfo[] array, int arrayIndex)
        {
            fields.CopyTo(array, arrayIndex);
        }

        public bool Remove(FieldInfo item)
        {
            bool removed = fields.Remove(item);
            if (removed)
            {
                item.Parent = null;
                fieldsMap.Remove(item.PropertyName);
            }
            // Clears the cache and raises FieldsChanged even when the item was not in the list.
            cachedColumns = null;
            OnFieldsChanged(null);
            return removed;
        }

        public int Count
        {
            get { return fields.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public int IndexOf(FieldInfo item)
        {
            return fields.IndexOf(item);
        }

        public void Insert(int index, FieldInfo item)
        {
            if (fieldsMap.ContainsKey(item.PropertyName))
                throw new ArgumentException("A field with this name already exists");
            item.Parent = this;
            fields.Insert(index, item);
            fieldsMap[item.PropertyName] = item;
            cachedColumns = null;
            OnFieldsChanged(null);
        }

        public void RemoveAt(int index)
        {
            // Detaches and unmaps the field before removing it, since both steps read it through
            // the index.
            fields[index].Parent = null;
            fieldsMap.Remove(fields[index].PropertyName);
            fields.RemoveAt(index);
            cachedColumns = null;
            OnFieldsChanged(null);
        }

        public FieldInfo this[int index]
        {
            get { return fields[index]; }
            set
            {
                // Assigning the same instance is a no-op. Otherwise the old field is detached and
                // unmapped, and the new one is attached and mapped.
                if (fields[index] == value) return;
                fields[index].Parent = null;
                fieldsMap.Remove(fields[index].PropertyName);
                value.Parent = this;
                fields[index] = value;
                fieldsMap[value.PropertyName] = value;
                cachedColumns = null;
                OnFieldsChanged(null);
            }
        }

        public FieldInfo this[string fieldName]
        {
            get
            {
                FieldInfo res;
                // Returns null for an unknown name instead of throwing.
                if (!fieldsMap.TryGetValue(fieldName, out res))
                    return null;
                return res;
            }
        }

        #endregion

        protected internal virtual void OnFieldVisibilityChanged(FieldInfo field)
        {
            // Copies the delegate to a local, so an unsubscribe between the null check and the
            // call cannot cause a null call.
            FieldChangedEventHandler handler = FieldVisibilityChanged;
            if (handler != null) handler(this, field);
        }

        protected internal virtual void OnFieldsChanged(EventArgs e)
        {
            FieldListChangedEventHandler handler = FieldsChanged;
            if (handler != null) handler(this, e);
        }

        protected internal virtual void OnFieldBusyStateChanged(FieldInfo field)
        {
            var handler = FieldBusyStateChanged;
            if (handler != null) handler(this, field);
        }

        protected internal void OnFieldValueFormatChanged(FieldInfo field)
        {
            var handler = FieldValueFormatChanged;
            if (handler != null) handler(this, field);
        }

        protected internal void OnFieldWeightChanged(FieldInfo field)
        {
            FieldWeightPropertyChanged?.Invoke(this, field);
        }

        protected internal void OnFieldRepresentativeSampleChanged(FieldInfo field)
        {
            FieldRepresentativeSampleChanged?.Invoke(this, field);
        }

        protected internal void OnFieldWeightMinimumDisplayCharactersChanged(FieldInfo field)
        {
            FieldWeightMinimumDisplayCharactersChanged?.Invoke(this, field);
        }

        protected internal void OnFieldWeightAbsoluteWidthChanged(FieldInfo field)
        {
            FieldWeightAbsoluteWidthChanged?.Invoke(this, field);
        }

        protected internal void OnFieldWeightWeightChanged(FieldInfo field)
        {
            FieldWeightWeightChanged?.Invoke(this, field);
        }

        #region Visibility string parsing, DB state saving/restoring

        private const char FIELD_SEP = ',';
        private const char VAL_SEP = ':';

        public bool CollectControlState(out object state)
        {
            // Always reports true, with the visibility string as the state.
            state = GetFieldVisibilityString();
            return true;
        }

        public void RestoreControlState(object state)
        {
            // Restores with exact matching, so only exact property names are applied.
            ParseFieldVisibilityString(state as string, true);
        }

        public string GetFieldVisibilityString()
        {
            // Fields Id (visible) and Name (hidden) give "Id:True,Name:False". Boolean.TryParse
            // accepts these on the way back in.
            return QualaraUtil.JoinString(fields.Select(f => f.PropertyName +
                VAL_SEP + f.Visible.ToString()), FIELD_SEP.ToString());
        }

        public void ParseFieldVisibilityString(string str, bool exact=false)
        {
            // Null or empty input leaves every field as it is. Fields not named in the string also
            // keep their current visibility.
            if (string.IsNullOrEmpty(str)) return;
            Dictionary<string, bool> visibilities = new Dictionary<string, bool>();
            foreach(var fieldAndBool in str.Split(FIELD_SEP))
            {
                // Empty tokens are dropped, so an entry of "" or ":" has no tokens and is skipped
                // silently.
                var tokens = fieldAndBool.Split(VAL_SEP, StringSplitOptions.RemoveEmptyEntries);
                switch (tokens.Length)
                {
                    case 0:
                        continue;
                    // A bare name such as "Name" counts as visible. Its break still reaches the
                    // warning below, while a valid pair skips it with continue.
                    case 1:
                        visibilities[tokens[0]] = true;
                        break;
                    case 2:
                        bool value;
                        if (Boolean.TryParse(tokens[1], out value))
                        {
                            visibilities[tokens[0]] = value;
                            continue;
                        }
                        // A value that is not a boolean, such as "Name:maybe", and entries with
                        // three or more tokens are ignored with a warning. A later entry for the
                        // same name overwrites an earlier one.
                        break;
                }

                Trace.TraceWarning("Expected a pair of form \"name:bool\" but got " + fieldAndBool);
            }

            // now configure the fields
            foreach (var kvp in visibilities)
            {
                // Retrieve the field
                FieldInfo field = this[kvp.Key];
                if (field == null && !exact)
                    // Not important if we don't find the field, if it's a minor change in field list making a cmd.UserState string incompatible.
                    field = fields.FirstOrDefault(f => f.PropertyName.StartsWith(kvp.Key));
                if (field != null)
                    field.Visible = kvp.Value;
            }
        }

        #endregion
        #region Implement IList

        public void CopyTo(Array array, int index)
        {
            // Writes the fields in order from the given index onward; Array.SetValue raises its
            // own errors for an index out of range or a wrong element type.
            for (int i = 0; i < fields.Count; i++)
            {
                // Writes starting at position index.
                array.SetValue(fields[i], index + i);
            }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public int Add(object value)
        {
            Add((FieldInfo)value);
            // The field was appended at the end, so its index is Count - 1.
            return Count - 1;
        }

        public bool Contains(object value)
        {
            return Contains((FieldInfo)value);
        }

        public int IndexOf(object value)
        {
            return IndexOf((FieldInfo)value);
        }

        public void Insert(int index, object value)
        {
            Insert(index, (FieldInfo)value);
        }

        public void Remove(object value)
        {
            Remove((FieldInfo)value);
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = (FieldInfo)value;
            }
        }

        public object SyncRoot
        {
            // The list itself serves as the sync root.
            get { return this; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        #endregion
    }
}
