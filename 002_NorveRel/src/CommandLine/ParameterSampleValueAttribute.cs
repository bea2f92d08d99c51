/*
 * Attribute that attaches one sample value string to a parameter property or field, kept unchanged
 * in Value.
 */
using System;

namespace NorveRel.CommandLine
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ParameterSampleValueAttribute : Attribute
    {
        public string Value;

        public ParameterSampleValueAttribute(string value)
        {
            Value = value;
        }
    }
}
