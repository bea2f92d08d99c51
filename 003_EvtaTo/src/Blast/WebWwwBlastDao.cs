using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NorveRel.Blast;
using NorveRel.Config;
using Qualara.Common;
using JetBrains.Annotations;
using ServiceStack;
using WwwShared.Blast;
using WwwShared.Dao;

namespace EvtaTo.Blast
{
    /// <summary>
    /// Provides remote access to Blast through web services.
    /// </summary>
    public class WebWwwBlastDao : QualaraWebDao, IWwwBlastDao
    {
        #region Constants

        /// <summary>
        /// Retry count passed to Send for the item list and BLAST run calls.
        /// </summary>
        public const int FAST_RETRY_COUNT = 1;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the blast configuration loader.
        /// </summary>
        /// <value>The blast configuration loader.</value>
        public BlastConfigLoader BlastConfigLoader { get; set; }

        #endregion

        #region Overrides

        /// <summary>
        /// The timeout is applied only when base configuration succeeds.
        /// </summary>
        protected override bool ConfigureClient(ServiceClientBase client, IResourceConfig config)
        {
            if (base.ConfigureClient(client, config))
            {
                var blastConfig = config as BlastResourceConfig;
                // A BLAST-specific config takes precedence, then the loader's config, then 0.
                long timeout = config is BlastResourceConfig ? blastConfig.TimeoutMillis : BlastConfigLoader?.Config?.TimeoutMillis ?? 0;
                // When the timeout is 0 or below, the client's existing timeouts stay in place.
                if ( timeout > 0 )
                {
                    // Long BLAST runs need the read/write timeout raised along with the request
                    // timeout.
                    client.ReadWriteTimeout = client.Timeout = TimeSpan.FromMilliseconds(timeout);
                }

                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Gets the BLAST database list.
        /// </summary>
        /// <param name="maxMapsItems">The maximum maps to retrieve. 0 will retrieve no maps.</param>
        /// <returns>List of BLAST databases, possibly without maps if <paramref name="maxMapsItems"/> is 0.</returns>
        public IList<BlastDbItem> GetBlastDbListWithChromosomes(int maxMapsItems = 100)
        {
            // Only a null Result is replaced; with 0 as the argument, databases come back without
            // maps.
            return Send<GetBlastItemListResponse, GetBlastItemList>(new GetBlastItemList
            {
                MaxMapItemsToRetrieve = maxMapsItems
            }, FAST_RETRY_COUNT).Result ?? new List<BlastDbItem>();
        }

        /// <summary>
        /// Runs the specified sequence program.
        /// </summary>
        /// <param name="sequence">The sequence.</param>
        /// <param name="blastRequestItems">The request items.</param>
        /// <param name="sequenceIsProtein">if set to <c>true</c> [sequence is protein].</param>
        /// <param name="subjectIsProtein">if set to <c>true</c> [subject is protein].</param>
        /// <param name="additionalParams">The additional parameters.</param>
        /// <param name="streamOutput">if set to <c>true</c> [stream output].</param>
        /// <returns>System.String.</returns>
        public BlastRunResult RunBlast(string sequence, IList<BlastRequestItem> blastRequestItems, bool sequenceIsProtein, bool subjectIsProtein, string additionalParams, bool streamOutput = false)
        {
			// The request always goes to the stream route; the streamOutput argument is not read.
			Stream response = Send<Stream, RunBlastStream>(new RunBlastStream
			{
				Sequence = sequence,
				RequestItems = blastRequestItems,
				SequenceIsProtein = sequenceIsProtein,
				SubjectIsProtein = subjectIsProtein,
				AdditionalParams = additionalParams
			}, FAST_RETRY_COUNT);

			// The finally block disposes the response stream even if reading fails.
			try {
				BlastRunResult res = new BlastRunResult();
				// Disposing the reader also closes the response, so the later Dispose runs on a
				// closed stream.
				using (StreamReader reader = new StreamReader(response, Encoding.UTF8))
				{
					res.BlastTextResult = ReadStringSegment(reader);
					res.ConsoleOutput = ReadStringSegment(reader);
					// A missing or non-numeric exit section leaves ExitCode at its default value.
					if ( int.TryParse(ReadStringSegment(reader), out int exitCode))
						res.ExitCode = exitCode;
				}
				return res;
			}
			finally
			{
				response?.Dispose();
            }
        }

        /// <summary>
        /// Reads up to the next separator line or to the end of the stream; the separator itself is
        /// dropped.
        /// </summary>
        private string ReadStringSegment(StreamReader reader)
        {
            StringBuilder sb = new StringBuilder();

			while (reader.ReadLine() is string line)
			{
				if (object.Equals(RunBlastStream.SEPARATOR, line))
					break;

				// AppendLine turns every line ending into Environment.NewLine and adds one after
				// the last line.
				sb.AppendLine(line);
			}

            return sb.ToString();
        }
    }
}
