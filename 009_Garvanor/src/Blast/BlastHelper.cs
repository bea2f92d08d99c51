namespace Garvanor.Blast
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Threading;

    /// <summary>
    /// Event-based async pattern: each task ID maps to an AsyncOperation in userStateToLifetime,
    /// and removing that entry marks the task cancelled.
    /// </summary>
    public abstract class BlastHelper
    {
        protected SendOrPostCallback onProgressReportDelegate;
        protected SendOrPostCallback onCompletedDelegate;
        public abstract string FormatPostData(
            string programDir,
            string program,
            string seq,
            string dataFile,
            string param,
            bool isPlusVersion = false,
            string userName = null);
        protected abstract void BlastWorker(
            RealtimeBlast rb,
            AsyncOperation asyncOp);

        public event BlastCompletedEventHandler BlastCompleted;

        public event ProgressChangedEventHandler ProgressChanged;

        protected BlastHelper()
        {
            this.InitializeDelegates();
        }

        /// <summary>
        /// Keyed by task ID; an entry exists only while its task is running and not cancelled.
        /// </summary>
        protected readonly HybridDictionary userStateToLifetime = new HybridDictionary();
        protected void InitializeDelegates()
        {
            this.onProgressReportDelegate = operationState =>
            {
                var e = operationState as ProgressChangedEventArgs;
                this.OnProgressChanged(e);
            };

            this.onCompletedDelegate = operationState =>
            {
                var e = operationState as BlastCompletedEventArgs;
                this.OnBlastCompleted(e);
            };
        }

        // This method starts an asynchronous calculation.
        // First, it checks the supplied task ID for uniqueness.
        // If taskId is unique, it creates a new WorkerEventHandler
        // and calls its BeginInvoke method to start the calculation.
        public void BlastAsync(
            RealtimeBlast rb,
            object taskId)
        {
            // Validated on the caller thread, so these throw to the caller instead of arriving
            // through BlastCompleted.
            if (rb == null)
                throw new ArgumentNullException(nameof(rb));
            if (rb.Config == null)
                throw new Exception("blast config is invalid (check .config or .json file)");

            // Create an AsyncOperation for taskId.
            var asyncOp = AsyncOperationManager.CreateOperation(taskId);

            // Multiple threads will access the task dictionary,
            // so it must be locked to serialize access.
            lock (this.userStateToLifetime.SyncRoot)
            {
                // A duplicate ID throws after the AsyncOperation has been created, and that
                // operation is never completed.
                if (this.userStateToLifetime.Contains(taskId))
                    throw new ArgumentException("Task ID parameter must be unique", nameof(taskId));

                // Add the task to the dictionary using the task ID as the key.
                this.userStateToLifetime[taskId] = asyncOp;
            }

            // Start the asynchronous operation.
            var del = new WorkerEventHandler(this.BlastWorker);
            // Runs BlastWorker on a thread pool thread through delegate BeginInvoke, which is
            // supported only on .NET Framework.
            del.BeginInvoke(
                rb,
                asyncOp,
                null,
                null);
        }

        public void CancelAsync(object taskId)
        {
            // Returns early when the task is unknown or already finished.
            if (this.userStateToLifetime[taskId] as AsyncOperation == null)
                return;

            lock (this.userStateToLifetime.SyncRoot)
            {
                this.userStateToLifetime.Remove(taskId);
            }
        }

        protected bool IsCanceled(object taskId)
        {
            // True both for cancelled tasks and for task IDs that were never added or have already
            // completed.
            return this.userStateToLifetime[taskId] == null;
        }

        protected void CompletionMethod(
            string result,
            Exception e,
            bool canceled,
            AsyncOperation asyncOp)
        {
            // A cancelled task's entry was already removed by CancelAsync, so only non-cancelled
            // tasks are removed here.
            if (!canceled)
            {
                lock (this.userStateToLifetime.SyncRoot)
                {
                    this.userStateToLifetime.Remove(asyncOp.UserSuppliedState);
                }
            }

            var eventArgs = new BlastCompletedEventArgs(
                result,
                e,
                canceled,
                asyncOp.UserSuppliedState);

            // The operation is over.  Invoke BlastCompleted through the AsyncOperation.
            asyncOp.PostOperationCompleted(this.onCompletedDelegate, eventArgs);
        }

        protected void OnBlastCompleted(BlastCompletedEventArgs eventArgs)
        {
            if (this.BlastCompleted == null)
                return;

            // Run each subscriber's code.
            this.BlastCompleted(this, eventArgs);
        }

        protected void OnProgressChanged(ProgressChangedEventArgs e)
        {
            if (this.ProgressChanged == null)
                return;

            // Run each subscriber's code.
            this.ProgressChanged(e);
        }

        protected delegate void WorkerEventHandler(
            RealtimeBlast rb,
            AsyncOperation asyncOp);
    }
}
