namespace Garvanor.Blast
{
    using System;
    using System.ComponentModel;
    using System.Text;

    using Qualara.Net;

    using log4net;

    public class NcbiBlastHelper : BlastHelper
    {
        /// <summary>
        /// Full post data, including the query sequence and user parameters, is logged at debug
        /// level.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(NcbiBlastHelper));

        public override string FormatPostData(string programDir, string program, string seq, string dataFile, string param, bool isPlusVersion = false, string userName = null)
        {
            // Values are inserted without URL encoding, so an "&" or "=" in a sequence or
            // parameter string changes the form fields.
            string postData = $"seq={seq}&datafile={dataFile}&prog={program}&param={param}&path={programDir}";

            if (isPlusVersion)
            {
                postData += "&isplus=1";
            }

            return postData;
        }

        protected override void BlastWorker(
            RealtimeBlast rb,
            AsyncOperation asyncOp)
        {
            Exception e = null;
            var sb = new StringBuilder();

            try
            {
                // Check that the task is still active.

                if (this.IsCanceled(asyncOp.UserSuppliedState))
                {
                    this.CompletionMethod(string.Empty, null, true, asyncOp);
                    return;
                }

                // We run the Blast once for each query
                foreach (var kvp in rb.Queries)
                {
                    // Create HTTP Request
                    var postData = this.FormatPostData(
                        rb.Config.ProgramDirectory,
                        rb.Program,
                        kvp.Value,
                        rb.DataFile,
                        rb.BlastParam,
                        rb.Config.IsPlusVersion,
                        Environment.UserName);


                    // Create CrsHTTP object
                    var crsHttp = new QualaraHttp(rb.Config.BlastUrl);


                    // Post the HTTP Request
                    LOG.Debug(postData);
                    crsHttp.Post(postData);

                    // Open response stream
                    crsHttp.OpenResponseStream();

                    // Read line by line from response
                    var responseLine = crsHttp.ReadResponseLine();
                    while (responseLine != null)
                    {
                        // Check that the task is still active.
                        if (this.IsCanceled(asyncOp.UserSuppliedState))
                            break;

                        if (responseLine == "<HTML><head></head><pre>")
                        {
                            // NCBI HTTP response will put some html tags at the
                            // beginning of the result, so we filter it out.
                        }
                        else
                        {
                            // replace genome_viewer queries with a friendlier name
                            if (responseLine.StartsWith("Query="))
                            {
                                // The whole Query= line is replaced with the query key from the
                                // input dictionary.
                                responseLine = "Query= " + kvp.Key;
                            }

                            sb.Append(responseLine);
                            // Lines are re-joined with "\n" whatever the server used, so line ends
                            // are uniform for parsing.
                            sb.Append('\n');
                        }

                        responseLine = crsHttp.ReadResponseLine();
                    }

                    // An extra blank line separates the reports of consecutive queries.
                    sb.Append('\n');
                    crsHttp.CloseResponseStream();

                    // Stop posting further queries once the task is canceled.
                    if (this.IsCanceled(asyncOp.UserSuppliedState))
                        break;
                }
            }
            catch (Exception ex)
            {
                e = ex;
            }

            this.CompletionMethod(
                sb.ToString(),
                e,
                this.IsCanceled(asyncOp.UserSuppliedState),
                asyncOp);
        }
    }
}
