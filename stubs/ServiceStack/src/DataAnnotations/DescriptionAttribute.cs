// Stand-in for ServiceStack.DataAnnotations' DescriptionAttribute: a description of a type.
using System;

namespace ServiceStack.DataAnnotations
{
    [AttributeUsage(AttributeTargets.All)]
    public class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; set; }
    }
}
