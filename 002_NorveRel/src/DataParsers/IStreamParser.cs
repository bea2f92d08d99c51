using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace NorveRel.DataParsers
{
    /// <summary>
    /// Interface for object that can parse stream data 
    /// </summary>
    /// <typeparam name="ParseResultObject">Type of parse result object</typeparam>
    public interface IStreamParser<ParseResultObject>
    {
        /// <summary>
        /// Parse data from a stream
        /// </summary>
        /// <param name="inputStream">Input stream</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Sequence of parsed objects</returns>
        IEnumerable<ParseResultObject> ParseFromStream(Stream inputStream, CancellationToken cancellationToken);
    }
}
