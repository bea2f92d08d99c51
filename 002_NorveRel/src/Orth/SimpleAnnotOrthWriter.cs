/*
 * Writes name pairs in the block format that SimpleAnnotOrthParser reads. The six header
 * directives are written again whenever a pair's header differs from the previous pair's, and each
 * pair gets one 'from, to' line. Progress goes through the optional task as a message with the
 * count and elapsed seconds, and the same task is checked for cancellation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Qualara.Threading;

namespace NorveRel.Orth
{
    /// <summary>
    /// Writes ortholog input files in simple annot format
    /// </summary>
    public class SimpleAnnotOrthWriter
    {
        /// <summary>
        /// interval between progress updates, milliseconds
        /// </summary>
        public int ReportIntervalMillis { get; set; }
        
        public int WriteToFile(Stream outputStream, IEnumerable<AnnotPairInfo> annotPairs, ICancellableTask status = null)
        {
            int annotCount = 0;
            var timer = new Stopwatch();
            timer.Start();
            long lastReportTime = timer.ElapsedMilliseconds;
            ReportProgress(lastReportTime, annotCount, status);
            var lastHeader = new OrthHeader();
            
            // leaveOpen is true, so the caller keeps ownership of outputStream; buffered text is
            // flushed when the writer is disposed after the loop.
            using (var sw = new StreamWriter(outputStream, System.Text.Encoding.UTF8, 1024 * 1024, true))
            {
                foreach (AnnotPairInfo pairInfo in annotPairs)
                {
                    OrthHeader header = pairInfo.Header;
                    // Only consecutive equal headers share a block, so interleaved headers repeat
                    // their directives. lastHeader starts as a fresh OrthHeader, so a first pair
                    // whose header equals that value gets no directive lines.
                    if (!Object.Equals(header, lastHeader))
                    {
                        lastHeader = header;
                        sw.WriteLine("#fromMapSet: " + header.MapSetAccessionFrom);
                        sw.WriteLine("#fromMap: " + header.MapAccessionFrom);
                        sw.WriteLine("#fromTrack: " + header.TrackNameFrom);
                        sw.WriteLine("#toMapSet: " + header.MapSetAccessionTo);
                        sw.WriteLine("#toMap: " + header.MapAccessionTo);
                        sw.WriteLine("#toTrack: " + header.TrackNameTo);
                    }
                    ++annotCount;
                    // and then write the actual annot data
                    sw.WriteLine(pairInfo.Pair.NameFrom + ", " + pairInfo.Pair.NameTo);
                    if (status != null)
                    {
                        // Cancellation is checked after each pair, so the pair just written is
                        // counted and the final report and return still run.
                        if (status.IsCancelled())
                            break;
                        long tmpTime = timer.ElapsedMilliseconds;
                        if (tmpTime - lastReportTime >= ReportIntervalMillis)
                        {
                            lastReportTime = tmpTime;
                            ReportProgress(lastReportTime, annotCount, status);
                        }
                    }
                }
                ReportProgress(timer.ElapsedMilliseconds, annotCount, status);
                return annotCount; // return the number of annots written to the file
            }
        }

        /// <summary>
        /// The progress value is fixed at 0 of 1 and the count goes in the message; seconds are
        /// whole, so 2500 ms shows as 2.
        /// </summary>
        private void ReportProgress(long millis, int totalCount, ICancellableTask status)
        {
            if (status == null)
                return;
            // reporting in seconds
            status.Progress = new Qualara.Threading.ProgressInfo(0, 1, string.Format("Wrote {0:N0} annots in {1:N0} seconds", totalCount, millis / 1000L));
        }

        public SimpleAnnotOrthWriter()
        {
            this.ReportIntervalMillis = 1000;
        }
    }

    /// <summary>
    /// A pair of related names together with the header of the block it belongs to.
    /// </summary>
    public struct AnnotPairInfo
    {
        public readonly OrthHeader Header;
        public readonly OrthNamePair Pair;

        public AnnotPairInfo(OrthHeader header, OrthNamePair pair)
        {
            Header = header;
            Pair = pair;
        }
    }
        
}
