using System.IO;

using Qualara.IO;
using Qualara.Threading;

namespace NorveRel.Orth {
    /// <summary>
    /// Setting ErrorLogger before calling Parse gives parse errors somewhere to go.
    /// </summary>
    public interface IOrthParser {
        /// <summary>
        /// Sets an object to receive errors that occur during parsing.
        /// </summary>
        IErrorLogger ErrorLogger { set; }
        /// <summary>
        /// Parses the stream containing ortholog results for this organism pair
        /// </summary>
        /// <param name="inputStream">The FASTA and ortholog-spreadsheet-formatted input stream containing the ortholog results</param>
        /// <param name="handler">An IOrthHandler implementation which will receive the track statistics, header, and track blocks for processing after each track.</param>
        /// <param name="status">A CancellableTask that represents the instigating operation for this operation, if applicable.</param>
        /// <returns><code>true</code> if parsing completed successfully, <code>false</code> if an stream read error occurred, the parsing was canceled.</returns>
        bool Parse(Stream inputStream, IOrthHandler handler, ICancellableTask status = null);
    }

}
