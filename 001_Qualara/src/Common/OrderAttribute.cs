using System;

namespace Qualara.Common
{
    /// <summary>
    /// Gives a property its place when properties are listed in order (see
    /// ReflectionUtils and FieldList); properties without it count as order 0.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OrderAttribute : Attribute
    {
        public int OrderNo { get; }

        public OrderAttribute(int orderNo)
        {
            OrderNo = orderNo;
        }
    }
}
