using System;

namespace Qualara.GenBank
{
    /// <summary>
    /// A GenBank record that cannot be read.
    /// </summary>
    public class GbParseException : Exception
    {
        public GbParseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown by a parse handler that wants the rest of the current GenBank record skipped; the
    /// parser then goes on with the next record.
    /// </summary>
    public class SkipLocusException : Exception
    {
        public SkipLocusException() : base("Locus skipped")
        {
        }
    }
}
