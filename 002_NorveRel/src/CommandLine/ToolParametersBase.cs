/*
 * Base parameter set with four boolean switches, verbose, test, debug and force-yes. Each is bound
 * through ToolReservedParameterReferenceAttribute to a reserved parameter rather than to a pattern
 * of its own. The constants give a default json file name and two help descriptions, one that
 * mentions sample json and one that does not.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace NorveRel.CommandLine
{
    public class ToolParametersBase
    {
        public const string DEFAULT_JSON_FILE = "config.json";
        public const string HELP_PARAM_DESCRIPTION_W_JSON = "Show this message, display sample json and exit";
        public const string HELP_PARAM_DESCRIPTION_NO_JSON = "Show this message and exit";

        /// <summary>
        /// The SuppressMessage attributes here only silence a code analysis rule. They play no part
        /// in binding the switch.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        [ToolReservedParameterReference(ToolReservedParameters.Verbose)]
        public Boolean VerboseMode { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        [ToolReservedParameterReference(ToolReservedParameters.Test)]
        public Boolean TestMode { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        [ToolReservedParameterReference(ToolReservedParameters.Debug)]
        public Boolean DebugMode { get; set; }

        /// <summary>
        /// Like the three switches above, it uses the reserved parameter's own description, since
        /// none is overridden here.
        /// </summary>
        [ToolReservedParameterReference(ToolReservedParameters.ForceYes)]
        public bool ForceYes { get; set; }
    }
}
