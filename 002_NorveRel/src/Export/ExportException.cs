using Qualara.Exceptions;

namespace NorveRel.Export
{
    /// <summary>
    /// An export failure that keeps the QualaraException type.
    /// </summary>
    public class ExportException : QualaraException
    {
        public ExportException (string message) : base (message) { }
    }
}
