/*
 * Event data for a finished BLAST run: the result text plus the base error, cancel flag and task
 * state.
 */
namespace Garvanor.Blast
{
    using System;
    using System.ComponentModel;

    public class BlastCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly string blastResult;
        public BlastCompletedEventArgs(
            string result,
            Exception e,
            bool canceled,
            object state)
            : base(e, canceled, state)
        {
            this.blastResult = result;
        }

        public string BlastResult
        {
            get
            {
                // Throws when the run failed or was canceled, so callers must check Error and
                // Cancelled before reading this.
                this.RaiseExceptionIfNecessary();
                return this.blastResult;
            }
        }
    }
}
