/*
 * Carries a typed result alongside the standard error, cancellation flag and user state of an
 * asynchronous completion.
 */
using System;
using System.ComponentModel;

namespace Qualara.Threading
{
    public class CompletedEventArgs<TResult> : AsyncCompletedEventArgs
    {
        readonly TResult result;
        public CompletedEventArgs(TResult result,
        Exception e, bool canceled, object state)
        : base(e, canceled, state)
        {
            this.result = result;
        }
        public TResult Result
        {
            get
            {
                // Throws when the operation failed or was cancelled, so Result can be read only
                // after a successful run.
                RaiseExceptionIfNecessary();
                return result;
            }
        }
    }
}
