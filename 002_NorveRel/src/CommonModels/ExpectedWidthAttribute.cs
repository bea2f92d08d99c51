using System;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// The width, in characters, that a property's values are expected to take when shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExpectedWidthAttribute : Attribute
    {
        public int Width { get; }

        public ExpectedWidthAttribute(int width)
        {
            Width = width;
        }
    }
}
