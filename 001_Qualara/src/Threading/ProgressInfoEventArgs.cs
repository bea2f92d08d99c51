using System;

namespace Qualara.Threading
{
    /// <summary>Event argument to report progress info</summary>
    public class ProgressInfoEventArgs : EventArgs
    {
        /// <summary>Constructor</summary>
        public ProgressInfoEventArgs(ProgressInfo progress) { Progress = progress; }
        /// <summary>
        /// Assigned only in the constructor; a null argument is stored unchecked.
        /// </summary>
        public readonly ProgressInfo Progress;
    }
}
