using Qualara.Exceptions;

namespace NorveRel.Export
{
    /// <summary>
    /// An export failure that keeps the CrsException type.
    /// </summary>
    public class ExportException : CrsException
    {
        public ExportException (string message) : base (message) { }
    }
}
