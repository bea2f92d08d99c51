using System.Collections;

namespace Qualara.OGNL
{
    /// <summary>
    /// Reads and writes one named child (a property, field or indexed item) of an object; a
    /// child that an accessor does not know gives null, or false on writing.
    /// </summary>
    public interface IPropertyAccessor
    {
        object GetChild(object parent, string propertyName, bool lenient = true);
        bool SetChild(object parent, string propertyName, object value);
    }

    /// <summary>
    /// The values of a facet of an item.
    /// </summary>
    public delegate IEnumerable FacetExtractor<in TItem>(TItem item);

    /// <summary>
    /// Reads and writes values along dotted property paths such as "Gene.Name" or "Items[2]".
    /// </summary>
    public abstract class ObjectAccessorBase
    {
        public abstract object Get(object parent, string[] path, bool lenient);
        public abstract bool Set(object parent, string[] path, object value);

        public object Get(object parent, string path, bool lenient)
        {
            return Get(parent, OgnlUtils.GetParts(path), lenient);
        }

        public string GetAsString(object parent, string path, bool lenient)
        {
            return Get(parent, path, lenient)?.ToString();
        }

        public bool Set(object parent, string path, object value)
        {
            return Set(parent, OgnlUtils.GetParts(path), value);
        }
    }
}
