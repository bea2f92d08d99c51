/*
 * Defines an exception for VCF parsing failures that can carry a warning code along with the usual
 * message and inner exception.
 */
namespace NorveRel.VCF
{

    public class VcfParseException : System.Exception
    {
        /// <summary>
        /// Only the code-taking constructor sets this; every other constructor leaves it at its
        /// default value.
        /// </summary>
        public VcfWarningCode WarningCode { get; private set; }

        public VcfParseException() {}
        public VcfParseException(string message) : base(message) {}
        public VcfParseException(VcfWarningCode warningCode, string message) : base(message) 
        {
            this.WarningCode = warningCode;
        }        
        public VcfParseException(string message, System.Exception innerException) : base(message, innerException) {}
    }
}
