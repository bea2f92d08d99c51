using System;
using System.Diagnostics;

namespace Qualara.IO
{
    /// <summary>
    /// Progress of a long console job: the title on Start, a dot for every marksPerDot marks,
    /// and on Finish the number of marks and the time taken.
    /// </summary>
    public class ProgressReport
    {
        private readonly string title;
        private readonly int marksPerDot;
        private readonly Stopwatch watch = new Stopwatch();

        public ProgressReport(string title, int marksPerDot)
        {
            this.title = title;
            this.marksPerDot = Math.Max(1, marksPerDot);
        }

        public long Count { get; private set; }

        public void Start()
        {
            Count = 0;
            Console.Write(title + " ");
            watch.Restart();
        }

        public void Mark()
        {
            if (++Count % marksPerDot == 0)
                Console.Write('.');
        }

        public void Finish(string message = null, bool showCount = true)
        {
            watch.Stop();
            Console.WriteLine();
            if (message != null)
                Console.WriteLine(message);
            if (showCount)
                Console.WriteLine("{0:N0} done in {1:N1} s", Count, watch.Elapsed.TotalSeconds);
        }
    }
}
