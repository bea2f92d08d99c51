using System;
using System.Diagnostics;

namespace Qualara.IO
{
    /// <summary>
    /// Reports the progress of a long console job: the job's message when it starts, a running
    /// count every given number of marks, and at the end the count and the time taken.
    /// </summary>
    public class ProgressReport
    {
        private readonly string message;
        private readonly int markInterval;
        private readonly Stopwatch stopwatch = new Stopwatch();
        private long count;

        public ProgressReport(string message, int markInterval)
        {
            this.message = message;
            this.markInterval = Math.Max(1, markInterval);
        }

        public long Count => count;

        public void Start()
        {
            count = 0;
            stopwatch.Restart();
            Console.WriteLine(message);
        }

        public void Mark()
        {
            count++;
            if (count % markInterval == 0)
                Console.Write($"\r{message}: {count:N0}");
        }

        /// <summary>
        /// Writes the final message (the start message when none is given), with the count of
        /// marks when reportCount is set, and the time taken.
        /// </summary>
        public void Finish(string finalMessage = null, bool reportCount = true)
        {
            stopwatch.Stop();
            var text = finalMessage ?? message;
            if (reportCount)
                text += $" {count:N0} done.";
            Console.WriteLine($"\r{text} ({stopwatch.Elapsed.TotalSeconds:F1} s)");
        }
    }
}
