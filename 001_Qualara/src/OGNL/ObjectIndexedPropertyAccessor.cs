using System;
using System.Collections;
using System.Reflection;

namespace Qualara.OGNL
{
    /// <summary>
    /// Treats the segment as a string key, first on an IDictionary, then as an index on an IList,
    /// and otherwise on a public indexer named Item that takes a string.
    /// </summary>
    public class ObjectIndexedPropertyAccessor : IPropertyAccessor
    {
        public object GetChild(object parent, string propertyName, bool lenient = true)
        {
            {
                var dict = parent as IDictionary;
                if (dict != null)
                {
                    // A missing key returns null rather than throwing.
                    return dict.Contains(propertyName) ? dict[propertyName] : null;
                }
            }

            // A list takes the segment as its index, as in "TrackColumns[0]".
            if (parent is IList list && int.TryParse(propertyName, out var index))
            {
                return index >= 0 && index < list.Count ? list[index] : null;
            }

            {
                var property = GetProperty(parent);
                try
                {
                    return property?.GetValue(parent, new object[] {propertyName});
                }
                catch (Exception)
                {
                    // An indexer that throws, for example on a missing key, counts as not found.
                    return null;
                }
            }
        }

        /// <summary>
        /// Only the Item indexer is tried here. A non-generic IDictionary without a string indexer
        /// cannot be set.
        /// </summary>
        public bool SetChild(object parent, string propertyName, object value)
        {
            var property = GetProperty(parent);
            if (property != null)
            {
                try
                {
                    property.SetValue(parent, value, new object[] {propertyName});
                    return true;
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        private static PropertyInfo GetProperty(object parent)
        {
            return parent.GetType().GetProperty("Item", null, new[] {typeof(string)});
        }
    }
}
