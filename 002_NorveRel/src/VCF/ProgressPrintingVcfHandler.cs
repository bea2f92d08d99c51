/*
 * VCF handler that accepts every header and line and, when a file source is set, prints percent
 * progress to the console at most once per second.
 */
using Qualara.IO;
using System;
using System.Diagnostics;

namespace NorveRel.VCF
{
    public class ProgressPrintingVcfHandler : ConsoleErrorLogger, IVcfHandler
    {
        private readonly Stopwatch watch;

        public IFileSource FileSource { get; set; }

        public ProgressPrintingVcfHandler()
        {
            watch = new Stopwatch();
            watch.Start();
            Console.Write("\r0% is processed.");
        }

        public bool HandleHeader(VcfHeader header) => true;

        public bool HandleLine(VcfLine line, long lineNo)
        {
            // Progress is printed only when FileSource is set; the stopwatch restarts after each
            // print, and the leading \r overwrites the previous figure, so a progress of 0.456
            // shows 45%.
            if (FileSource != null)//multiple files
            {
                if (watch.Elapsed.TotalSeconds >= 1)
                {
                    Console.Write(
                 "\r{0}% is processed.",
                 (int)(FileSource.GetCurrentFileProgress() * 100));
                    watch.Restart();
                }
            }
            return true;
        }

        public bool HandleError(VcfParsingErrorInfo error)
        {
            // Each parsing error is printed, and returning true lets handling go on.
            Console.WriteLine("Non-critical error: " + error.Message);
            return true;
        }

        public void Dispose()
        {

        }

    }
}
