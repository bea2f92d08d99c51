/*
 * Builds ProgressInfo objects for parse reports, each carrying a ParseProgress as its UserObject.
 * The ParseProgress tells the receiver what happened: plain progress, a contig update,
 * cancellation, completion or warnings. Setters are internal, so code outside the assembly can
 * only read the values once they are built.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.IO;
using Qualara.Threading;
using Qualara.Common;

namespace NorveRel.Snp
{
    public class ParseProgress
    {
        public int ProgressPct { get; internal set; }
        public string Message { get; internal set; }
        public string UpdatedContigName { get; internal set; }
        public int UpdatedContigSnpCount { get; internal set; }
        /// <summary>
        /// Any non-null name counts as an update, whatever the SNP count, so even a blank name sets
        /// this flag.
        /// </summary>
        public bool ContigUpdated => this.UpdatedContigName != null;
        public bool Cancelled { get; internal set; }
        public bool Complete { get; internal set; }
        public IList<FileParseMessage> Warnings { get; internal set; }

        public static ProgressInfo Signal(int progress, int lineNo, string message = null)
        {
            // With no message given, a lineNo of 12345 shows as "12,345 lines processed" under a
            // culture that groups digits with commas.
            return new ProgressInfo(progress, 100)
            {
                UserObject = new ParseProgress()
                {
                    ProgressPct = progress,
                    Message = message ?? string.Format("{0:n0} lines processed", lineNo)
                }
            };
        }

        public static ProgressInfo SignalContigUpdated(int progress, string contigName, int snpCount, string message = null)
        {
            return new ProgressInfo(progress, 100)
            {
                UserObject = new ParseProgress()
                {
                    ProgressPct = progress,
                    UpdatedContigName = contigName,
                    UpdatedContigSnpCount = snpCount,
                    Message = message
                }
            };
        }

        public static ProgressInfo SignalCancelled()
        {
            // Cancellation reports zero progress rather than keeping the last percentage.
            return new ProgressInfo(0, 100)
            {
                UserObject = new ParseProgress() { ProgressPct = 0, Message = "Cancelled", Cancelled = true }
            };
        }

        public static ProgressInfo SignalComplete(bool updateContigs = false)
        {
            // When updateContigs is true, the name is set to a single space. That makes
            // ContigUpdated true without naming a real contig, so one signal marks both completion
            // and a contig refresh.
            return new ProgressInfo(100, 100)
            {
                UserObject = new ParseProgress() { ProgressPct = 100, Message = "Finished indexing", Complete = true, UpdatedContigName = updateContigs ? " " : null }
            };
        }

        public static ProgressInfo SignalWarning(int pct, IEnumerable<FileParseMessage> warnings)
        {
            // ToList copies the warnings, so later changes to the source sequence don't alter the
            // report, and a null sequence gives null Warnings.
            return new ProgressInfo(pct, 100)
            {
                UserObject = new ParseProgress()
                {
                    Message = "Warning", Warnings = warnings?.ToList()
                }
            };
        }

        public static ProgressInfo SignalWarning(int pct, FileParseMessage warning)
        {
            // A null warning still gives a report with the generic "Warning" message and no list.
            // Otherwise the warning's own message is used unless it is null or empty, and the
            // warning becomes a one-element list.
            ParseProgress pr = warning != null ? new ParseProgress()
            {
                ProgressPct = pct,
                Message = string.IsNullOrEmpty(warning.Message) ? "Warning" : warning.Message,
                Warnings = new[] { warning }
            } :
            new ParseProgress()
            {
                ProgressPct = pct,
                Message = "Warning",
                Warnings = null
            };

            return new ProgressInfo(pct, 100)
            {
                UserObject = pr
            };
        }
    }
}
