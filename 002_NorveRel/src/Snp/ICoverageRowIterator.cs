using System.Collections.Generic;

namespace NorveRel.Snp
{
    // Represents an object that can be used to iterate rows of coverage data.

    public interface ICoverageRowIterator
    {
        /// <summary>
        /// Format tells the caller how to read the rows.
        /// </summary>
        IEnumerable<CoverageRow> ReadRows();
        byte Format { get; }
    }
}
