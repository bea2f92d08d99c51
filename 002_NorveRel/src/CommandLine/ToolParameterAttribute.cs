/*
 * Attribute that marks a property or field as a command-line parameter, with its pattern, its
 * description and a settable Required value taken from ISupportsRequired.
 */
using System;

namespace NorveRel.CommandLine
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ToolParameterAttribute : Attribute, ISupportsRequired
    {
        public string Pattern;
        public string Description;
        public string Required { get; set; }

        public ToolParameterAttribute(string pattern, string description)
        {
            Pattern = pattern;
            Description = description;
        }

        /// <summary>
        /// The description is built once with string.Format. Placeholders in descriptionFormat must
        /// match valuesToFormat, or the constructor throws FormatException.
        /// </summary>
        public ToolParameterAttribute(string pattern, string descriptionFormat, params object[] valuesToFormat)
            : this(pattern, string.Format(descriptionFormat, valuesToFormat))
        {
        }
    }
}
