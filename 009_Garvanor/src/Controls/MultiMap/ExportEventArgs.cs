/*
 * Holds the payloads of the multi-map export controller's two events: whether the model is still
 * busy after an update, and export progress with a completion flag. Both also carry any error from
 * the queued work.
 */
using System;
using Qualara.Threading;

namespace Garvanor.Controls.MultiMap
{
    public class ModelChangedEventArgs : EventArgs
    {
        public readonly bool Busy;
        public readonly Exception Error;

        public ModelChangedEventArgs(bool busy, Exception error)
        {
            Busy = busy;
            Error = error;
        }
    }

    public class ExportProgressEventArgs : EventArgs
    {
        public readonly ProgressInfo Progress;
        public readonly bool Complete;
        public readonly Exception Error;

        public ExportProgressEventArgs(ProgressInfo progress, bool complete, Exception error)
        {
            Progress = progress;
            Complete = complete;
            Error = error;
        }
    }
}
