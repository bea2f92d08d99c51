using System;
using System.Collections.Generic;
using System.Threading;

using Qualara.IO;
using Qualara.Threading;

using NorveRel.CommonModels;
using Qualara.Common;

namespace NorveRel.Files
{
    /// <summary>
    /// Defines an object that can track cancellation, progress and errors with 
    /// reporting methods added to support our ImportApp use.
    /// </summary>
    public interface IParseStatus : ICancellableTask,
                                            IProgress<ProgressInfo>
    {
        /// <summary>
        /// Report parse messages.
        /// </summary>
        /// <param name="message">The messages.</param>
        void ReportParseMessages(IEnumerable<FileParseMessage> message);

        /// <summary>
        /// Report progress.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <param name="parsedData">Any data that has been parsed in so far.</param>
        void ReportProgress(ProgressInfo progress, ParsedMapFileResult parsedData = null);

        /// <summary>
        /// A token for CancellationToken-based APIs such as IStreamParser.ParseFromStream, which
        /// takes one directly.
        /// </summary>
        CancellationToken CancellationToken { get; }
    }
}
