/*
 * Sends a query sequence to a remote runner over HTTP and reads back the output of the command run
 * there. A constructor either loads the query from a FASTA file or takes a ready Seq object. Run
 * must be called before GetResult or GetResultWithProgress, because Run creates the QualaraHttp
 * connection they read from. GetResultWithProgress streams the response character by character and
 * raises ProgressEvent for each one. Once a line starting with "Searching" has arrived, it reads
 * the rest in one block and raises DoneEvent with it.
 */
using System;
using System.Net;
using System.Text;
using Qualara.Net;

namespace Qualara.Blast
{
    public class BlastRunner
    {
        private string linuxBlastLibPath;
        private string localSeqPath;
        private string program;
        private string blastLinuxDirectory;
        private string runnerUrl;
        /// <summary>
        /// Null until Run creates it. Each Run replaces it with a fresh connection to runnerUrl.
        /// </summary>
        private QualaraHttp webConnection;
        public QualaraHttp WebConnection { get { return this.webConnection; } }

        #region Events

        public delegate void OnProgress(char ch);

        public event OnProgress ProgressEvent;

        public delegate void OnDone(string restOfResult);

        public event OnDone DoneEvent;

        #endregion

        private EvvoLia.Sequence.Seq QuerySeq = new EvvoLia.Sequence.Seq();

        public BlastRunner(string linux_blastlib_path, string local_seq_path, string blastn, string blast_directory, string runner_url)
        {
            this.blastLinuxDirectory = blast_directory;
            this.linuxBlastLibPath = linux_blastlib_path;
            this.localSeqPath = local_seq_path;
            // The FASTA file is read once, here, so later changes to the file are not seen by Run.
            this.QuerySeq.ReadFastaFile(this.localSeqPath);
            this.program = blastn;
            this.runnerUrl = runner_url;
        }

        public BlastRunner(string linux_blastlib_path, EvvoLia.Sequence.Seq querySeq, string blastn, string blast_directory, string runner_url)
        {
            this.blastLinuxDirectory = blast_directory;
            this.linuxBlastLibPath = linux_blastlib_path;
            // No local file backs this query; the given Seq object is used as it is.
            this.localSeqPath = "";
            this.QuerySeq = querySeq;
            this.program = blastn;
            this.runnerUrl = runner_url;
        }

        public void Run(string parameters)
        {
            var sb = new StringBuilder();
            var username = System.Environment.GetEnvironmentVariable("username") ?? System.Environment.UserName;
            // Without the environment's user name the process's user name is sent.
            if (username == null)
            {
                Console.WriteLine("Cannot read username from the environment");
                return;
            }
            // The body carries four URL-encoded form fields, in this order: seq, name, user and
            // cmdline.
            sb.Append("seq=" + WebUtility.UrlEncode(Convert.ToString(this.QuerySeq.SeqBuf)));
            sb.Append("&name=" + WebUtility.UrlEncode(this.QuerySeq.Name));
            sb.Append("&user=" + WebUtility.UrlEncode(username));
            // Example: directory "/b", program "blastn", library "lib", user "u1" and parameters
            // "-e 1" give the command line "/b/blastn lib tempseq/u1 -e 1".
            sb.Append("&cmdline=" + WebUtility.UrlEncode(this.blastLinuxDirectory + "/" + this.program + " " + this.linuxBlastLibPath + " tempseq/" + username + " " + parameters));
            webConnection = new QualaraHttp(runnerUrl);
            webConnection.Post(sb.ToString());
        }

        public string GetResult()
        {
            // Reads the full response to the last Run without any progress reporting.
            return webConnection.ReadWholeResponse();
        }

        public string GetResultWithProgress(bool display)
        {
            var res = new StringBuilder();
            webConnection.OpenResponseStream();
            // Becomes true once a completed line starting with "Searching" is seen; from the next
            // pass on, the remainder is read in a single call.
            bool streamSwitchChanged = false;
            var line = new StringBuilder();
            int ch;
            do
            {
                if (streamSwitchChanged)
                {
                    // Everything after the "Searching" line skips the per-character events.
                    // DoneEvent receives only this remainder, while the returned text also holds
                    // the earlier lines.
                    string restOfResult = webConnection.ReadWholeResponse();
                    res.Append(restOfResult);
                    if (this.DoneEvent != null)
                        DoneEvent(restOfResult);
                    if (!display) break;
                    Console.Write(restOfResult);
                    break;
                }
                else
                {
                    ch = webConnection.ReadResponseChar();
                    // Characters build up in line until a newline; the finished line plus "\n" is
                    // then copied into res.
                    if (ch == '\n')
                    {
                        if (line.ToString().StartsWith("Searching"))
                            streamSwitchChanged = true;
                        res.Append(line);
                        res.Append('\n');
                        line = new StringBuilder();
                    }
                    else
                        line.Append((char)ch);
                }
                if (display)
                    Console.Write((char)ch);
                if (this.ProgressEvent != null)
                    this.ProgressEvent((char)ch);
            } while (ch != -1);
            // This is reached both after the break and at the end of the stream.
            webConnection.CloseResponseStream();
            return res.ToString();
        }
    }
}
