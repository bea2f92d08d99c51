/*
 * Exception for a command-line parameter value that could not be accepted. Two constructors build
 * a message naming the parameter, the expected form and the rejected text, one of them also
 * wrapping the underlying error. The third reports an empty list instead and leaves IncorrectValue
 * null.
 */
using System;

namespace NorveRel.CommandLine
{
    public class ParameterFormatException : Exception
    {
        /// <summary>
        /// The rejected raw text as supplied. It is null only when the empty-list constructor was
        /// used.
        /// </summary>
        public readonly string IncorrectValue;

        public ParameterFormatException(string parameterName, string expected, string incorrectValue)
            : base(GenerateMessage(parameterName, expected, incorrectValue))
        {
            IncorrectValue = incorrectValue;
        }
        public ParameterFormatException(string parameterName, string expected, string incorrectValue, Exception innerException)
            : base(GenerateMessage(parameterName, expected, incorrectValue), innerException)
        {
            IncorrectValue = incorrectValue;
        }

        public ParameterFormatException(string parameterName, string what)
            : base("No value was supplied for \"" + parameterName + "\"; the list of " + what + " may not be empty")
        {
            IncorrectValue = null;
        }

        /// <summary>
        /// Example: ("count", "an integer", "abc") gives: Incorrect value for "count": expected an
        /// integer, but got "abc".
        /// </summary>
        private static string GenerateMessage(string parameterName, string expected, string incorrectValue)
        {
            return "Incorrect value for \"" + parameterName + "\": expected " + expected + ", but got \"" + incorrectValue + "\"";
        }
    }
}
