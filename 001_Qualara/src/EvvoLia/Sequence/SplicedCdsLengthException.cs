/*
 * Exception for a spliced CDS whose length is not a multiple of three, and the int constructor
 * builds the warning text itself.
 */
using System;

namespace EvvoLia.Sequence
{
    public class SplicedCdsLengthException : Exception
    {
        public SplicedCdsLengthException(string message) : base(message)
        { }

        public SplicedCdsLengthException(int splicedCdsLength)
            : base("Warning: Length of spliced CDS sequence (" + splicedCdsLength.ToString() + ") not divisible by 3.")
        { }
    }
}
