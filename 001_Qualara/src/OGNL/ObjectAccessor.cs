/*
 * Resolves a path of member names from a root object one segment at a time, asking each accessor
 * in list order for the next child and keeping the first non-null answer. Set walks every segment
 * but the last, then offers the value to the accessors in the same order until one reports
 * success. The static helpers all go through one shared instance built from the default accessors:
 * property, then field, then string indexer.
 */
using System.Collections.Generic;

namespace Qualara.OGNL
{
    public class ObjectAccessor : ObjectAccessorBase
    {
        /// <summary>
        /// The order sets precedence: a non-null property value is returned before fields are
        /// tried, and the indexer (dictionary key, list index or Item[string]) is consulted last.
        /// </summary>
        private static readonly IList<IPropertyAccessor> DEFAULT_ACCESSORS = new List<IPropertyAccessor>
        {
            new ObjectPropertyAccessor(),
            new ObjectFieldAccessor(),
            new ObjectIndexedPropertyAccessor()
        };

        /// <summary>
        /// Built from the DEFAULT_ACCESSORS list object itself, not a copy.
        /// </summary>
        private static readonly ObjectAccessor DEFAULT_INSTANCE = new ObjectAccessor(DEFAULT_ACCESSORS);
        private IList<IPropertyAccessor> accessors;

        /// <summary>
        /// Stores the caller's list by reference, so later changes to that list change the lookup
        /// order of this instance.
        /// </summary>
        public ObjectAccessor(IList<IPropertyAccessor> accessors)
        {
            this.accessors = accessors;
        }

        public ObjectAccessor(params IPropertyAccessor[] p)
        {
            accessors = new List<IPropertyAccessor>(p);
        }


        /// <summary>
        /// A null result from one accessor counts as "not found here", so a member whose real value
        /// is null falls through to the next accessor. When none yields a value, the result is
        /// null.
        /// </summary>
        protected object DoGet(object parent, string propertyName, bool lenient)
        {
            if (parent == null)
            {
                return null;
            }

            foreach (var accessor in accessors)
            {
                var child = accessor.GetChild(parent, propertyName, lenient);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks only the first `length` segments, which lets Set stop at the parent of the last
        /// segment. Any null along the way ends the walk with null. For example, with path
        /// {"Track","Name"} and length 1, it returns root.Track.
        /// </summary>
        protected object Get(object parent, string[] path, int length, bool lenient)
        {
            for (var i = 0; i < length; i++)
            {
                var p = path[i];
                if (parent == null)
                    return null;
                parent = DoGet(parent, p, lenient);
            }

            return parent;
        }

        public override object Get(object parent, string[] path, bool lenient)
        {
            return Get(parent, path, path.Length, lenient);
        }


        /// <summary>
        /// The accessors turn setter exceptions into false, so false here means that no accessor
        /// could write the member or that parent was null.
        /// </summary>
        protected bool DoSet(object parent, string propertyName, object value)
        {
            if (parent == null)
            {
                return false;
            }

            foreach (var accessor in accessors)
            {
                if (accessor.SetChild(parent, propertyName, value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Intermediate steps are always resolved leniently. For {"Track","Name"}, it resolves
        /// root.Track and sets Name on it; a null Track yields false. An empty path gives lastIndex
        /// -1, and path[-1] then throws IndexOutOfRangeException.
        /// </summary>
        public override bool Set(object parent, string[] path, object value)
        {
            var lastIndex = path.Length - 1;
            parent = Get(parent, path, lastIndex, true);
            return DoSet(parent, path[lastIndex], value);
        }


        public static object GetValue(object parent, string path)
        {
            return DEFAULT_INSTANCE.Get(parent, path, true);
        }

        public static string GetString(object parent, string path)
        {
            return DEFAULT_INSTANCE.GetAsString(parent, path, true);
        }

        public static bool SetValue(object parent, string path, object value)
        {
            return DEFAULT_INSTANCE.Set(parent, path, value);
        }

        public static IList<IPropertyAccessor> GetDefaultAccessors()
        {
            // Returns a new list, so callers can reorder or extend it without affecting the shared
            // default instance.
            return new List<IPropertyAccessor>(DEFAULT_ACCESSORS);
        }

        public static ObjectAccessor GetInstance()
        {
            return DEFAULT_INSTANCE;
        }
    }
}
