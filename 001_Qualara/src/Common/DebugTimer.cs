using System;
using System.Diagnostics;

namespace Qualara.Common
{
    /// <summary>
    /// Times the block of a using statement and writes its name and the elapsed time to the debug
    /// output when the block ends.
    /// </summary>
    public sealed class DebugTimer : IDisposable
    {
        private readonly string name;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public DebugTimer(string name)
        {
            this.name = name;
        }

        public TimeSpan Elapsed => stopwatch.Elapsed;

        public void Dispose()
        {
            stopwatch.Stop();
            Debug.WriteLine("{0}: {1:0.000} s", name, stopwatch.Elapsed.TotalSeconds);
        }
    }
}
