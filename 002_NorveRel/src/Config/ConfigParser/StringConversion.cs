using System;
using System.ComponentModel;
using System.Globalization;

namespace NorveRel.Config.ConfigParser
{
    /// <summary>
    /// Turns a config file's literal text into a value of the type that the target member has.
    /// </summary>
    public static class StringConversion
    {
        /// <summary>
        /// The text as a value of the type: strings stay as they are, an empty text gives null for a
        /// nullable type, enums are parsed by name ignoring case, and other types go through their
        /// type converter. Throws when the text doesn't convert.
        /// </summary>
        public static object ConvertString(this string text, Type type, bool invariantCulture)
        {
            if (type == typeof(string) || type == typeof(object))
                return text;

            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (string.IsNullOrEmpty(text))
                    return null;
                type = underlying;
            }

            if (type.IsEnum)
                return Enum.Parse(type, text.Trim(), true);

            var culture = invariantCulture ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
            var converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFromString(null, culture, text.Trim());
            return Convert.ChangeType(text, type, culture);
        }
    }
}
