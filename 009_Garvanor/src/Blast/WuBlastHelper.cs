/*
 * Posts each query of a RealtimeBlast to a WU BLAST web endpoint from a background worker and
 * streams the reply character by character. While reading, it posts a progress event through the
 * AsyncOperation whenever the current line starts with "Searching", which RealtimeBlast uses to
 * step its bar. Replies are concatenated per query, the HTML preamble line is stripped, and the
 * text goes to CompletionMethod together with any exception and the cancel state.
 */
namespace Garvanor.Blast
{
    using System;
    using System.ComponentModel;
    using System.Text;

    using Qualara.Net;

    using IO = System.IO;
    using System.Collections.Generic;

    public class WuBlastHelper : BlastHelper
    {
        public override string FormatPostData(
            string programDir,
            string program,
            string seq,
            string dataFile,
            string param,
            bool isPlusVersion = false,
            string userName = null)
        {
            // The user name fills both {3} slots, the tempseq path and the user field: directory
            // D, program blastn, database X, user u and param P give "seq=S&cmdline=" plus D
            // joined with blastn, then " X tempseq/u P &user=u"; isPlusVersion is not used.
            return string.Format(
                "seq={0}&cmdline={1} {2} tempseq/{3} {4} &user={3}",
                seq,
                IO.Path.Combine(programDir, program),
                dataFile,
                userName,
                param);
        }

        protected override void BlastWorker(RealtimeBlast rb, AsyncOperation asyncOp)
        {
            Exception e = null;
            var sb = new StringBuilder();
            string blastResult;

            try
            {
                // Check that the task is still active.
                if (this.IsCanceled(asyncOp.UserSuppliedState))
                {
                    // Reports a cancel at once if CancelAsync ran before the worker started.
                    this.CompletionMethod(string.Empty, null, true, asyncOp);
                    return;
                }

                // We run the Blast once for each query
                var counter = 0;
                var userName = Environment.UserName;
                // Each query gets its own connection and post.
                foreach (KeyValuePair<string, string> kvp in rb.Queries)
                {
                    var result = new StringBuilder();

                    // Create HTTP Request
                    var postData = this.FormatPostData(
                        rb.Config.ProgramDirectory,
                        rb.Program,
                        kvp.Value,
                        rb.DataFile,
                        rb.BlastParam,
                        false,
                        userName);

                    // Create CrsHTTP object
                    var crsHttp = new QualaraHttp(rb.Config.BlastUrl);

                    // Post the HTTP Request
                    crsHttp.Post(postData);

                    // open response stream
                    crsHttp.OpenResponseStream();

                    // Read character by character from response
                    int nextChar = crsHttp.ReadResponseChar();
                    // Holds the current line's text so far; reset at each newline.
                    var word = new StringBuilder();
                    while (nextChar != -1)
                    {
                        // Check that the task is still active.
                        if (this.IsCanceled(asyncOp.UserSuppliedState))
                            break;


                        char c = Convert.ToChar(nextChar);
                        result.Append(c);

                        if (c == '\n')
                        {
                            word = new StringBuilder();
                        }
                        else
                        {
                            word.Append(c);
                        }

                        // True for the ninth and every later character on a line beginning
                        // "Searching", so each such character posts one step; counter keeps rising
                        // across queries.
                        if (word.ToString().StartsWith("Searching"))
                        {
                            var eventArgs = new ProgressChangedEventArgs(++counter, asyncOp.UserSuppliedState);
                            asyncOp.Post(this.onProgressReportDelegate, eventArgs);
                        }

                        nextChar = crsHttp.ReadResponseChar();
                    }

                    // Reached after a normal end or a cancel break; an exception thrown while
                    // reading skips it.
                    crsHttp.CloseResponseStream();

                    // replace genome_viewer queries with a friendlier name
                    sb.Append(result.Replace("from genome viewer", kvp.Key));

                    // Stop posting further queries once the task is canceled.
                    if (this.IsCanceled(asyncOp.UserSuppliedState))
                        break;
                }
            }
            catch (Exception ex)
            {
                // Text gathered before the failure is still passed on with the error.
                e = ex;
            }

            // Removes every occurrence of the HTML preamble line from the combined text, even
            // after an error.
            blastResult = sb.Replace("<HTML><head></head><pre>\n", string.Empty).ToString();
            this.CompletionMethod(
                blastResult,
                e,
                this.IsCanceled(asyncOp.UserSuppliedState),
                asyncOp);
        }

        /// <summary>
        /// Multiplied by the query count in RealtimeBlast to set the progress bar's maximum.
        /// </summary>
        public static int MaxProgress => 67;
    }
}
