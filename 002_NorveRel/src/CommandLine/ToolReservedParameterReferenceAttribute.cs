/*
 * Attribute that binds a property or field to one of the ToolReservedParameters values instead of
 * declaring a new pattern. It can optionally replace the reserved parameter's description, and it
 * carries a settable Required value.
 */
using System;
using Qualara.Common;

namespace NorveRel.CommandLine
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ToolReservedParameterReferenceAttribute : Attribute, ISupportsRequired
    {
        public readonly ToolReservedParameters ReservedParameter;
        /// <summary>
        /// Null when the single-argument constructor is used, which leaves the reserved parameter's
        /// description in place.
        /// </summary>
        public readonly string OverridenDescription;

        public string Required { get; set; }

        public ToolReservedParameterReferenceAttribute(ToolReservedParameters reservedParameter, string description)
        {
            ReservedParameter = reservedParameter;
            OverridenDescription = description;
        }

        public ToolReservedParameterReferenceAttribute(ToolReservedParameters reservedParameter)
            : this(reservedParameter, null)
        {
        }
    }
}
