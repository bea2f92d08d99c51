/*
 * Reads and writes public fields by name through reflection. It tries the exact name first and
 * then its ToTitleCase form, and turns write failures into false so that ObjectAccessor can move
 * on to the next accessor.
 */
using System;
using System.Reflection;
using Qualara.Common;

namespace Qualara.OGNL
{
    public class ObjectFieldAccessor : IPropertyAccessor
    {
        public object GetChild(object parent, string propertyName, bool lenient = true)
        {
            var property = GetProperty(parent, propertyName);
            if (property != null)
            {
                // The field value can itself be null, which ObjectAccessor treats the same as a
                // missing field.
                return property.GetValue(parent);
            }

            return null;
        }

        public bool SetChild(object parent, string propertyName, object value)
        {
            var property = GetProperty(parent, propertyName);
            if (property != null)
            {
                // FieldInfo.SetValue throws when the value cannot be assigned to the field type;
                // the empty catch turns that into a false return.
                try
                {
                    property.SetValue(parent, value);
                    return true;
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// GetField without binding flags is case-sensitive, hence the second lookup with the
        /// title-cased name. parent must be non-null, because GetType is called on it.
        /// </summary>
        private static FieldInfo GetProperty(object parent, string propertyName)
        {
            var parentType = parent.GetType();
            return parentType.GetField(propertyName) ??
                   parentType.GetField(propertyName.ToTitleCase());
        }
    }
}
