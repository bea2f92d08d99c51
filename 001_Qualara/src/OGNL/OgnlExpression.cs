using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Qualara.Common;

namespace Qualara.OGNL
{
    /// <summary>
    /// A property path on objects of a root type, such as "Gene.Name" or "Exons[0]": its value
    /// type, found from the root type, and a getter and comparisons for the value it reaches. A
    /// lenient expression accepts a path the root type does not show, typed as object.
    /// </summary>
    public class OgnlExpression
    {
        private readonly string[] parts;
        private readonly bool lenient;

        public OgnlExpression(Type rootType, string propertyPath, bool lenient = false)
        {
            RootType = rootType;
            PropertyPath = propertyPath;
            this.lenient = lenient;
            parts = OgnlUtils.GetParts(propertyPath);
            ValueType = FindValueType(rootType, parts, lenient, propertyPath);
            Getter = Get;
        }

        public Type RootType { get; }
        public string PropertyPath { get; }
        public Type ValueType { get; }

        /// <summary>
        /// True for a path of one property, with no dots or indexes.
        /// </summary>
        public bool IsSimple => parts.Length == 1;

        public Func<object, object> Getter { get; }

        public object Get(object root)
        {
            return ObjectAccessor.GetInstance().Get(root, parts, lenient);
        }

        public bool Set(object root, object value)
        {
            return ObjectAccessor.GetInstance().Set(root, parts, value);
        }

        private static Type FindValueType(Type type, string[] parts, bool lenient, string path)
        {
            foreach (var part in parts)
            {
                int index;
                var next = int.TryParse(part, out index) ? ElementType(type) : MemberType(type, part);
                if (next == null)
                {
                    if (lenient)
                    {
                        return typeof(object);
                    }

                    throw new ArgumentException($"Type \"{type.FullName}\" has no property or field for \"{part}\" of \"{path}\"");
                }

                type = next;
            }

            return type;
        }

        private static Type MemberType(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            var property = type.GetProperty(name, flags) ?? type.GetProperty(name.ToTitleCase(), flags);
            if (property != null)
            {
                return property.PropertyType;
            }

            return (type.GetField(name, flags) ?? type.GetField(name.ToTitleCase(), flags))?.FieldType;
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }

            foreach (var i in type.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    return i.GetGenericArguments()[0];
                }
            }

            return typeof(IList).IsAssignableFrom(type) ? typeof(object) : null;
        }

        /// <summary>
        /// Compares two roots by the values the path reaches: text in natural order ignoring case,
        /// other values by their own ordering, and a missing value first.
        /// </summary>
        public Comparison<object> GetComparison(bool ascending)
        {
            Comparison<object> compare = (a, b) => CompareValues(Get(a), Get(b));
            return ascending ? compare : (a, b) => compare(b, a);
        }

        public Comparison<T> GetAscendingComparison<T>()
        {
            var compare = GetComparison(true);
            return (a, b) => compare(a, b);
        }

        public Comparison<T> GetDescendingComparison<T>()
        {
            var compare = GetComparison(false);
            return (a, b) => compare(a, b);
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null)
            {
                return b == null ? 0 : -1;
            }

            if (b == null)
            {
                return 1;
            }

            if (a is string sa && b is string sb)
            {
                return QualaraUtil.NaturalCompare(sa, sb, true);
            }

            return Comparer.Default.Compare(a, b);
        }

        public override string ToString() => PropertyPath;
    }
}
