/*
 * Creates QualaraTask objects, runs them through a thread-pool delegate call and reports the
 * outcome through an AsyncOperation. A dependent task is tied to its dependencies by a
 * DependencyLatch. A cancel or failure in any dependency cancels it, and it is unblocked only
 * after all their results are gathered. StartTask captures the AsyncOperation, ExecuteTask moves
 * the task from Created to Running and then to Done or Failed under its writer lock, and the
 * completion callback posts the handler that matches the final state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Qualara.Threading {
   /// <summary>
   /// Runs QualaraTask work on delegate async threads and posts the outcome through the
   /// AsyncOperation captured at start.
   /// </summary>
   public class QualaraTaskScheduler : IQualaraTaskScheduler<QualaraTask> {
      static readonly QualaraTaskScheduler INSTANCE = new QualaraTaskScheduler();

      public readonly Object SyncRoot;

      readonly TimeSpan timeout;
      
      public TimeSpan Timeout {
         get { return timeout; }
      }

      public QualaraTaskScheduler(TimeSpan? timeout = null) {
         SyncRoot = new Object();
         // Without a timeout, every lock wait on a task defaults to one hour.
         this.timeout = (timeout == null) ? new TimeSpan(1, 0, 0) : (TimeSpan) timeout;
      }

      public static QualaraTaskScheduler GetInstance() {
         return INSTANCE;
      }

      public QualaraTask CreateTask(DoWorkHandler workHandler, Object args = null) {
         return new QualaraTask(this, workHandler, args, false);
      }

      public QualaraTask CreateTask<TKey>(DoWorkHandler workHandler, Object args, IDictionary<TKey, IQualaraTask> dependencies) {
         var task = new QualaraTask(this, workHandler, args, true);
         var latch = new DependencyLatch<TKey>(task, dependencies.Keys);

         foreach (var dependency in dependencies) {
            // The key is copied into a local so each callback collects under its own dependency's
            // key.
            var dependKey = dependency.Key;

            dependency.Value.WhenCancelled((tt) => {
               latch.Cancel();
            }).WhenFailed((tt, ex) => {
               latch.Cancel();
            }).WhenDone((tt, o) => {
               latch.Collect(dependKey, o);
            });
         }
         return task;
      }

      delegate void ExecuteTaskHandler(QualaraTask task);

      internal void StartTask(QualaraTask task) {
         // AsyncOperationManager captures the caller's current SynchronizationContext, so the
         // completion posts run there rather than on the pool thread.
         var asyncOp = AsyncOperationManager.CreateOperation(task);
         task.AsyncOperation = asyncOp;
         var taskExecuter = new ExecuteTaskHandler(this.ExecuteTask);
         taskExecuter.BeginInvoke(task,
            TaskCompleteAsyncCallback,
            task
         );
      }

      static void TaskCompleteAsyncCallback(IAsyncResult result) {
         var task = (QualaraTask) result.AsyncState;
         var state = task.State;

         switch (state) {
         case TaskState.Done:
            task.AsyncOperation.PostOperationCompleted(task.OnWorkCompleted, task.Result);
            break;
         case TaskState.Failed:
            task.AsyncOperation.PostOperationCompleted(s => { task.OnWorkFailed((Exception) s); }, task.Exception);
            break;
         case TaskState.Cancelled:
            task.AsyncOperation.PostOperationCompleted(s => { task.OnTaskCancelled(); }, null);
            break;
         default:
            // The task was skipped by this run (already started elsewhere); nothing to post.
            break;
         }
      }

      void ExecuteTask(QualaraTask task) {
         task.RwLock.AcquireWriterLock(timeout);
         try {
            // Only a Created task is run. Otherwise the state is left unchanged and the callback
            // posts according to it: the cancel handler for a Cancelled task, nothing for a
            // Running one.
            if (task.State != TaskState.Created)
               return;

            task.State = TaskState.Running;
         } finally {
            task.RwLock.ReleaseWriterLock();
         }

         try {
            // DoWork runs outside the lock, so a cancel can change the state while it works.
            Object result = task.DoWork(task, task.Args, task.Dependencies);
            task.RwLock.AcquireWriterLock(timeout);
            try {
               // If the task was cancelled meanwhile, it stays Cancelled and the result is
               // discarded.
               if (task.State == TaskState.Running) {
                  task.State = TaskState.Done;
                  task.Result = result;
               }
            } finally {
               task.RwLock.ReleaseWriterLock();
            }
         } catch (Exception e) {
            // A thrown exception marks the task Failed whatever its state was, even after a
            // cancel.
            task.RwLock.AcquireWriterLock(timeout);
            try {
               task.Exception = e;
               task.State = TaskState.Failed;
            } finally {
               task.RwLock.ReleaseWriterLock();
            }
         }
      }
   }
}
