/*
 * Reads and writes public properties by name through reflection, with the same
 * exact-name-then-ToTitleCase lookup as the field accessor. Write failures become false, so
 * ObjectAccessor can fall through to the next accessor.
 */
using System;
using System.Reflection;
using Qualara.Common;

namespace Qualara.OGNL
{
    public class ObjectPropertyAccessor : IPropertyAccessor
    {
        public object GetChild(object parent, string propertyName, bool lenient = true)
        {
            var property = GetProperty(parent, propertyName);
            if (property != null)
            {
                // Exceptions thrown by the getter are not caught here, unlike in SetChild, so they
                // propagate to the caller of GetChild.
                return property.GetValue(parent, null);
            }

            return null;
        }

        public bool SetChild(object parent, string propertyName, object value)
        {
            var property = GetProperty(parent, propertyName);
            if (property != null)
            {
                try
                {
                    // Writing a read-only property, or passing a value of the wrong type, throws;
                    // the catch reports either case as false.
                    property.SetValue(parent, value, null);
                    return true;
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// The exact name is tried first, then the title-cased one. parent must be non-null.
        /// </summary>
        private static PropertyInfo GetProperty(object parent, string propertyName)
        {
            var parentType = parent.GetType();
            return parentType.GetProperty(propertyName) ??
                   parentType.GetProperty(propertyName.ToTitleCase());
        }
    }
}
