/*
 * Splits OGNL path strings into member segments, and compiles typed getter and setter delegates
 * for a named public property or field. Both factories look for a property before a field and
 * throw ArgumentException when neither exists.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Qualara.OGNL
{
    public static class OgnlUtils
    {
        /// <summary>
        /// Brackets count as separators, so an index becomes an ordinary segment.
        /// </summary>
        private static readonly char[] FIELD_SEPARATOR = {'.', '[', ']'};

        /// <summary>
        /// For example, "Tracks[0].Name" splits to {"Tracks","0","Name"}. RemoveEmptyEntries drops
        /// the empty piece between "]" and ".".
        /// </summary>
        public static string[] GetParts(string path)
        {
            return path.Split(FIELD_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
        }


        /// <summary>
        /// Each call builds and compiles a new expression tree, so callers should keep the returned
        /// delegate rather than request it repeatedly.
        /// </summary>
        public static Func<TRecord, TValue> CreatePropertyOrFieldGetter<TRecord, TValue>(string propertyName)
        {
            var type = typeof(TRecord);
            var parameter = Expression.Parameter(type, "record");

            if (type.GetProperty(propertyName) != null)
            {
                return Expression.Lambda<Func<TRecord, TValue>>(Expression.Property(parameter, propertyName), parameter).Compile();
            }

            if (type.GetField(propertyName) != null)
            {
                return Expression.Lambda<Func<TRecord, TValue>>(Expression.Field(parameter, propertyName), parameter).Compile();
            }

            throw new ArgumentException($"Type \"{type.FullName}\" does not contain a readable property or field named \"{propertyName}\"");
        }

        /// <summary>
        /// A property found without a public setter makes GetSetMethod return null, and
        /// Expression.Call then throws.
        /// </summary>
        public static Action<TRecord, TValue> CreatePopertyOrFieldSetter<TRecord, TValue>(string propertyName)
        {
            var type = typeof(TRecord);
            var parameter = Expression.Parameter(type, "record");

            var propertyValue = Expression.Parameter(typeof(TValue), "propValue");

            {
                var property = type.GetProperty(propertyName);
                if (property != null)
                {
                    var setter = property.GetSetMethod();
                    return Expression.Lambda<Action<TRecord, TValue>>(Expression.Call(parameter, setter, propertyValue), parameter, propertyValue).Compile();
                }
            }

            {
                {
                    var field = type.GetField(propertyName);
                    if (field != null)
                    {
                        // Fields are not compiled; each call to the delegate writes through
                        // FieldInfo.SetValue.
                        return (rec, val) => { field.SetValue(rec, val); };
                    }
                }
            }

            throw new ArgumentException($"Type \"{type.FullName}\" does not contain a writable property or field named \"{propertyName}\"");
        }
    }
}
