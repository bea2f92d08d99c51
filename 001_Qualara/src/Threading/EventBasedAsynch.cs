using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace Qualara.Threading
{
    /// <summary>
    /// Event-based async pattern base class. Each running operation is keyed by a unique task id in
    /// UserStateToLifetime; removing the entry marks that operation as cancelled.
    /// </summary>
    public abstract class EventBasedAsynch
    <TParameter, TResult>

    {
        public delegate void CompletedEventHandler(Object sender, CompletedEventArgs<TResult> eventArgs);
        protected delegate void WorkerEventHandler(
        TParameter paramObject,
        AsyncOperation asyncOp);
        public event CompletedEventHandler Completed;
        public event ProgressChangedEventHandler ProgressChanged;
        protected SendOrPostCallback OnProgressReportDelegate;
        protected SendOrPostCallback OnCompletedDelegate;
        protected readonly HybridDictionary UserStateToLifetime = new HybridDictionary();
        protected abstract void Worker(
        TParameter paramObject,
        AsyncOperation asyncOp);

        protected EventBasedAsynch()
        {
            InitializeDelegates();
        }

        protected void InitializeDelegates()
        {
            OnProgressReportDelegate =
               operationState =>
               {
                   var e = operationState as ProgressChangedEventArgs;
                   OnProgressChanged(e);
               };

            OnCompletedDelegate =
              operationState =>
              {
                  var e = operationState as CompletedEventArgs<TResult>;
                  OnCompleted(e);
              };
        }

        public void Async(
        TParameter    paramObject,
        object            taskId)
        {
            // Create an AsyncOperation for taskId.
            AsyncOperation asyncOp =
AsyncOperationManager.CreateOperation(taskId);

            // Multiple threads will access the task dictionary,
            // so it must be locked to serialize access.
            lock (UserStateToLifetime.SyncRoot)
            {
                // Duplicate ids are rejected because the id is also the cancellation key; two live
                // operations sharing one id could not be told apart.
                if (UserStateToLifetime.Contains(taskId))
                {
                    throw new ArgumentException(
                        "Task ID parameter must be unique", "taskId");
                }

                UserStateToLifetime[taskId] = asyncOp;
            }

            // Start the asynchronous operation.
            var workerDelegate = new WorkerEventHandler(Worker);
            // Runs Worker on a thread-pool thread through delegate BeginInvoke; EndInvoke is never
            // called, so Worker must report its own errors through CompletionMethod.
            workerDelegate.BeginInvoke(paramObject, asyncOp, null, null);
        }

        //
        // This is the method to cancel a given ReportsProgress
        // asynchronous operation.
        //
        public void CancelAsync(object taskId)
        {
            // An unknown or already finished id is ignored. The read happens outside the lock,
            // which only guards the removal.
            if (!(UserStateToLifetime[taskId] is AsyncOperation asyncOp))
            {
                return;
            }

            lock (UserStateToLifetime.SyncRoot)
            {
                UserStateToLifetime.Remove(taskId);
            }
        }

        /// <summary>
        /// A null entry means the id was removed by CancelAsync or completion, or was never
        /// registered; all of these count as cancelled.
        /// </summary>
        protected bool IsCanceled(object taskId)
        {
            return UserStateToLifetime[taskId] == null;
        }

        //
        // This is the method that the underlying asynchronous   
        // operation will invoke at its conclusion.  It will invoke
        // the Completed event on the appropriate
        // synchronization context.
        //
        protected void CompletionMethod(
        TResult  result,
        Exception  e,
        bool    canceled,
        AsyncOperation asyncOp)
        {
            // If the task was not previously canceled,
            // remove the task from the lifetime collection.
            if (!canceled)
            {
                lock (UserStateToLifetime.SyncRoot)
                {
                    UserStateToLifetime.Remove(asyncOp.UserSuppliedState);
                }
            }

            // Package the results of the operation in a 
            // CompletedEventArgs.
            var completedEventArgs = new CompletedEventArgs<TResult>(result, e, canceled, asyncOp.UserSuppliedState);

            // End the task. The asyncOp object is responsible 
            // for marshaling the call.
            asyncOp.PostOperationCompleted(
                OnCompletedDelegate,
                completedEventArgs);
        }

        //
        // This method is invoked from the asyncOp.Post delegate to  
        // make the event invocation on the correct thread.
        //
        protected void OnCompleted(CompletedEventArgs<TResult> eventArgs)
        {
            if (Completed == null) return;
            Completed(this, eventArgs);
        }

        protected void OnProgressChanged(ProgressChangedEventArgs e)
        {
            if (ProgressChanged == null)
            {
                return;
            }

            ProgressChanged(this, e);
        }
    }
}
