/*
 * Lets designers and settings turn text into a StringItem, and a StringItem back into its Value;
 * all other conversions go to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Qualara.Common
{
    /// <summary>
    /// Converts string items to and from the text they hold, for property grids and settings.
    /// </summary>
    public class StringItemConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Any string, even an empty one, becomes a new StringItem; other values fall to the
            // base, which throws NotSupportedException.
            return value is string s ? new StringItem(s) : base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only a StringItem going to string yields its Value; every other case is left to the
            // base.
            return destinationType == typeof(string) && value is StringItem item ? item.Value : base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
