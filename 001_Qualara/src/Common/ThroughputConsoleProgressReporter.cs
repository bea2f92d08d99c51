/*
 * Formats console progress as a throughput line when the progress object carries a
 * ThroughputProgressInfo, and otherwise uses the base console formatting.
 */
using Qualara.Threading;

namespace Qualara.Common
{
    #region ThroughputConsoleProgressReporter

    /// <summary>
    /// Class for reporting throughput information (e.g. kB/s) to console.
    /// </summary>
    public class ThroughputConsoleProgressReporter : ConsoleProgressReporter
    {
        public string MeasureUnit { get; set; } // e.g. "item", "kB", etc.

        #region ThroughputConsoleProgressReporter

        public ThroughputConsoleProgressReporter(string prompt)
            : base(prompt, false)
        {
        }

        #endregion

        #region FormatProgress

        protected override string FormatProgress(string prompt, ProgressInfo p)
        {
            // Any other UserObject, including null, falls back to the base format, because an
            // is-check fails on null.
            if (p.UserObject is ThroughputProgressInfo == false)
                return base.FormatProgress(prompt, p); // default behaviour

            ThroughputProgressInfo pp = p.UserObject as ThroughputProgressInfo;
            // MeasureUnit stays null until set and is passed through unchanged.
            return pp.ToString(prompt, this.MeasureUnit);
        }

        #endregion
    }

    #endregion 
}
