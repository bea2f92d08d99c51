/*
 * Pairs an object with a property accessor and a property name, all set once in the constructor as
 * readonly fields.
 */
namespace Qualara.OGNL
{
    public class AccessibleObject
    {
        public readonly IPropertyAccessor Accessor;

        public readonly object Obj;
        public readonly string PropertyName;

        public AccessibleObject(object obj, IPropertyAccessor accessor, string propertyName)
        {
            Obj = obj;
            Accessor = accessor;
            PropertyName = propertyName;
        }
    }
}
