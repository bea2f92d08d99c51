using System;

namespace Garvanor.Elements.Tracks
{
    /// <summary>
    /// Attribute used to decorate Track classes
    /// to enforce the initial track width - some track types
    /// (gene, transcript and exon) shouln't be assigned default
    /// widths - for all the others default width is 20.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface,
        AllowMultiple = false, Inherited = true)]
    public class DefaultWidthAttribute : Attribute
    {
        /// <summary>
        /// This is zero when the attribute was built with a width function name instead.
        /// </summary>
        public int DefaultWidth { get; private set; }

        /// <summary>
        /// This is null when the attribute was built with a fixed width; exactly one of the two
        /// constructors sets a value.
        /// </summary>
        public string WidthFunctionName { get; private set; }

        public DefaultWidthAttribute(int defaultWidth)
        {
            DefaultWidth = defaultWidth;
        }

        public DefaultWidthAttribute(string widthFunctionName)
        {
            WidthFunctionName = widthFunctionName;
        }

    }
}
