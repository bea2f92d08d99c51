/*
 * Runs work items on thread-pool workers grouped into buckets, each bucket capping how many of its
 * workers run at once. EnqueueTask puts an item into one shared list and starts a worker if the
 * bucket has room. Each worker keeps taking the first IDLE item of its own bucket, moves it to the
 * running list and calls its handler. It then routes the result, error or progress to the task's
 * handlers, through the SyncContext when invoking is required. The lists, buckets and suspend
 * count change only under one write lock, and handlers are called after it is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Qualara.Collections.Generic;
using JetBrains.Annotations;

namespace Qualara.Threading {
   public class TaskQueue : ITaskQueue, IDisposable {
      /// <summary>
      /// With NoRecursion, helpers called while the lock is held (DoRun, DoResolveBucket,
      /// CancelAndRemove) must not take it again, or ReaderWriterLockSlim throws.
      /// </summary>
      internal readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
      readonly ICollection<Bucket> buckets;
      /// <summary>
      /// Holds queued items of every bucket. Workers take from the head, so the head runs next.
      /// </summary>
      readonly LinkedList<WorkTaskItem> tasks;
      /// <summary>
      /// Holds items a worker has claimed, so duplicates can be refused and running items
      /// cancelled.
      /// </summary>
      readonly LinkedList<WorkTaskItem> runningTasks;
      readonly Bucket defaultBucket;
      /// <summary>
      /// Nesting depth of Suspend calls; while it is above zero, DoRun starts no workers.
      /// </summary>
      internal int SuspendCount;

      public IBucket DefaultBucket {
         get { return defaultBucket; }
      }

      public TaskQueue() : this(-1) { }

      public TaskQueue(int threadCount) {
         buckets = new List<Bucket>();
         tasks = new LinkedList<WorkTaskItem>();
         runningTasks = new LinkedList<WorkTaskItem>();

         // A value of -1 means the processor count less one, floored at 1. On 8 processors the
         // default bucket allows 7 workers; on 1 processor it allows 1.
         if (threadCount == -1) {
            threadCount = Environment.ProcessorCount - 1;
         }

         defaultBucket = new Bucket(Math.Max(1, threadCount), "Default", null);
         buckets.Add(defaultBucket);
         SuspendCount = 0;
      }

      public bool EnqueueTask(IWorkTaskInfo task, object argument, bool inBackground, IBucket bucket) {
         using (rwLock.AcquireWrite("TaskQueue.EnqueueTask")) {
            if (!task.Unique) {
               //  task is not unique -> Avoid duplicate enqueue SAME task
               for (var item = runningTasks.First; item != null; item = item.Next) {
                  if (item.Value.CompareForEquality(task, argument)) {
                     return false;
                  }
               }

               // A queued duplicate is not added again but moves to the head, whatever
               // inBackground says, and the call still returns false.
               for (var item = this.tasks.First; item != null; item = item.Next) {
                  if (item.Value.CompareForEquality(task, argument)) {
                     tasks.Remove(item);
                     tasks.AddFirst(item);
                     return false;
                  }
               }
            }

            var taskItem = new WorkTaskItem(this, task, argument, DoResolveBucket(bucket));

            // Background items wait behind everything already queued; foreground items go to the
            // head and run next.
            if (inBackground) {
               tasks.AddLast(taskItem);
            } else {
               tasks.AddFirst(taskItem);
            }

            // Asks for one more worker. DoRun adds it only if the queue is not suspended and the
            // bucket is below its limit.
            DoRun((Bucket) taskItem.Bucket, 1);
         }
         // Raised after the lock is released, so an override can call back into the queue without
         // hitting the non-recursive lock.
         OnTaskQueued(task, argument);

         return true;
      }

      protected virtual void OnTaskQueued(IWorkTaskInfo task, object argument) { }

      public IDisposable Suspend() {
         return new SuspendDisposable(this);
      }

      internal class SuspendDisposable : IDisposable {
         readonly TaskQueue queue;

         public SuspendDisposable(TaskQueue queue) {
            this.queue = queue;
            using (queue.rwLock.AcquireWrite("TaskQueue.Suspend")) {
               queue.SuspendCount++;
            }
         }

         public void Dispose() {
            using (queue.rwLock.AcquireWrite("TaskQueue.Resume")) {
               queue.SuspendCount--;

               // Only the outermost resume restarts work: two nested Suspend calls need both
               // disposals, and then every bucket is filled up to its limit.
               if (queue.SuspendCount == 0) {
                  foreach (var bucket in queue.buckets) {
                     queue.DoRun(bucket, int.MaxValue);
                  }
               }
            }
         }
      }

      public bool IsIdle {
         get {
            using (rwLock.AcquireRead("TaskQueue.IsIdle")) {
               return tasks.Count == 0 && runningTasks.Count == 0;
            }
         }
      }

      public int Count {
         get {
            using (rwLock.AcquireRead("TaskQueue.Count")) {
               return tasks.Count;
            }
         }
      }

      public IBucket CreateBucket(int maxThreads, string name, Func<object> createUserData) {
         using (rwLock.AcquireWrite("TaskQueue.CreateBucket")) {
            // The returned bucket is the one DoResolveBucket accepts; buckets not created by this
            // queue are rejected there.
            var bucket = new Bucket(maxThreads, name, createUserData);
            buckets.Add(bucket);
            return bucket;
         }
      }

      public int Cancel() {
         return Cancel<IWorkTaskInfo>(task => true);
      }

      IList<WorkTaskItem> CancelAndRemove<T>(LinkedList<WorkTaskItem> list, Func<T, bool> predicate) where T : IWorkTaskInfo {
         return CancelAndRemove(list, item => item.Task is T && predicate((T) item.Task));
      }

      /// <summary>
      /// Removes every matching item from the list but returns only those this call moved to
      /// CANCELLED, so an item cancelled earlier gets no second event. Runs under the caller's
      /// write lock.
      /// </summary>
      IList<WorkTaskItem> CancelAndRemove(LinkedList<WorkTaskItem> list, Func<WorkTaskItem, bool> predicate) {
         var result = new List<WorkTaskItem>();

         for (var item = list.First; item != null;) {
            var value = item.Value;
            var next = item.Next;

            if (predicate(value)) {
               if (value.TryCancel()) {
                  result.Add(value);
               }

               list.Remove(item);
            }

            item = next;
         }

         return result;
      }

      /// <summary>
      /// Called after the lock is released, so cancel handlers may use the queue. Returns how many
      /// items were cancelled.
      /// </summary>
      int FireCancelledEvents(IList<WorkTaskItem> cancelledItems) {
         if (cancelledItems == null) {
            return 0;
         }
         foreach (var item in cancelledItems) {
            OnTaskCancelled(item.Task, item.Argument);
         }
         return cancelledItems.Count;
      }

      protected virtual void OnTaskCancelled(IWorkTaskInfo task, object argument) {
         task.CancelHandler?.Invoke(argument);
      }

      /// <summary>
      /// Matches on Equals of the task info, so every item of that task is cancelled, whatever its
      /// argument.
      /// </summary>
      public int Cancel(IWorkTaskInfo task) {
         return Cancel<IWorkTaskInfo>(t => Equals(t, task));
      }

      public int Cancel<T>() {
         return Cancel<IWorkTaskInfo>(t => t is T);
      }

      public int Cancel<T>(Func<T, bool> predicate) where T : IWorkTaskInfo {
         IList<WorkTaskItem> cancelledItems;
         using (rwLock.AcquireWrite("TaskQueue.Cancel(predicate)")) {
            cancelledItems = CancelAndRemove(tasks, predicate);
            // Running items leave the running list too. Their handlers keep going, but the later
            // RUNNING to DONE exchange fails, so no completion is delivered.
            cancelledItems.AddRange(CancelAndRemove(runningTasks, predicate));
         }

         return FireCancelledEvents(cancelledItems);
      }

      public int CancelByArgs<T>(Func<T, bool> predicate) {
         var predicateFunc = new Func<WorkTaskItem, bool>(item => item.Argument is T && predicate.Invoke((T) item.Argument));
         IList<WorkTaskItem> cancelledItems;

         using (rwLock.AcquireWrite("TaskQueue.CancelByArgs(predicate)")) {
            cancelledItems = CancelAndRemove(tasks, predicateFunc);
            cancelledItems.AddRange(CancelAndRemove(runningTasks, predicateFunc));
         }

         return FireCancelledEvents(cancelledItems);
      }

      public int Cancel([NotNull] IBucket bucket) {
         if (bucket == null) {
            throw new ArgumentNullException("bucket");
         }

         IList<WorkTaskItem> cancelledItems;
         using (rwLock.AcquireWrite("TaskQueue.Cancel(bucket)")) {
            // A null bucket selects the default bucket; an unknown one throws ArgumentException
            // here, inside the lock.
            var resolvedBucket = DoResolveBucket(bucket);
            var predicate = new Func<WorkTaskItem, bool>(item => item.Bucket == resolvedBucket);
            cancelledItems = CancelAndRemove(tasks, predicate);
            cancelledItems.AddRange(CancelAndRemove(runningTasks, predicate));
         }

         return FireCancelledEvents(cancelledItems);
      }

      public bool MoveToFront(IWorkTaskInfo task) {
         return MoveToFront<IWorkTaskInfo>(t => Equals(t, task)) > 0;
      }

      int MoveToFront(Func<WorkTaskItem, bool> predicate) {
         using (rwLock.AcquireWrite("TaskQueue.MoveToFront(predicate)")) {
            int result = 0;

            // Walks from the tail backwards and stops at the node that was the head on entry, so
            // that node is never tested. Moved nodes land before it, which ends the loop. Example:
            // A B C D with B and D matching becomes D A B C, then B D A C, and returns 2 with the
            // matches in their old order.
            var s = tasks.First;
            var item = tasks.Last;
            while (item != null && item != s) {
               if (predicate.Invoke(item.Value)) {
                  LinkedListNode<WorkTaskItem> prev = item.Previous;

                  tasks.Remove(item);
                  this.tasks.AddFirst(item);

                  item = prev;

                  result++;
               } else {
                  item = item.Previous;
               }
            }

            return result;
         }
      }

      public int MoveToFront<T>(Func<T, bool> predicate) where T : IWorkTaskInfo {
         return MoveToFront(item => item.Task is T && predicate.Invoke((T) item.Task));
      }

      public int MoveToFrontByArgs<T>(Func<T, bool> predicate) {
         return MoveToFront(item => item.Argument is T && predicate.Invoke((T) item.Argument));
      }

      public event ErrorHandler TaskError;

      public void Dispose() {
         // Disposing cancels every queued and running item; handlers already running are not
         // interrupted.
         Cancel();
      }

      /// <summary>
      /// Buckets are matched by reference; the caller must hold the lock.
      /// </summary>
      Bucket DoResolveBucket(IBucket bucket) {
         if (bucket == null) {
            return defaultBucket;
         }

         foreach (var b in buckets) {
            if (b == bucket) {
               return b;
            }
         }

         throw new ArgumentException("No such bucket: " + bucket);
      }

      void DoRun(Bucket bucket, int extraThreadCount) {
         // The count covers all buckets, so a worker may start for a bucket with nothing queued;
         // it finds no item and leaves at once.
         if (SuspendCount > 0 || tasks.Count == 0) {
            return;
         }

         // Example: with MaxThreads 4 and CurrentThreads 3, a request for 1 starts one worker;
         // resume passes int.MaxValue, which fills the bucket to its limit. The count rises before
         // the pool runs the worker, so later calls see the slot as taken.
         for (var i = Math.Min(extraThreadCount, bucket.MaxThreads - bucket.CurrentThreads); i > 0; i--) {
            bucket.CurrentThreads++;
            ThreadPool.QueueUserWorkItem(this_doWork, bucket);
         }
      }

      void this_doWork(object o) {
         var workerBucket = (Bucket) o;
         Thread.CurrentThread.IsBackground = true;

         object workerUserData = null;
         Func<object> userDataCreator = null;
         (workerBucket.UserData as IThreadLocalUserData)?.BeginThread();

         while (true) {
            WorkTaskItem mytask = null;
            IDisposable userDataToBeDisposed = null;
            IThreadLocalUserData tlUserData = null;

            using (rwLock.AcquireWrite("TaskQueue.this_doWork")) {
               // Scans from the head for the first item of this worker's bucket; items of other
               // buckets are left in place.
               var item = tasks.First;

               while (item != null) {
                  var task = item.Value;

                  if (task.Bucket == workerBucket) {
                     LinkedListNode<WorkTaskItem> next = item.Next;
                     // The item is removed even when the exchange fails, so an item that is no
                     // longer IDLE is dropped here without running.
                     bool started = task.ExchangeStatus(WorkTaskItemStatus.IDLE, WorkTaskItemStatus.RUNNING);

                     tasks.Remove(item);
                     item = next;

                     if (!started) {
                        continue;
                     }

                     mytask = task;
                     this.runningTasks.AddLast(task);

                     // With no shared user data yet, this worker builds it after releasing the
                     // lock, where a failing factory is reported as this task's error.
                     if (workerBucket.UserData == null) {
                        userDataCreator = workerBucket.CreateUserData;
                        break; //  create userData in normal thread
                     }
                     userDataCreator = null;
                     workerUserData = workerBucket.UserData;
                     break;
                  }

                  item = item.Next;
               }

               // No item for this bucket, so the worker leaves. The last worker out takes the
               // bucket's user data for disposal and clears it, so a later worker builds fresh
               // data.
               if (mytask == null) {
                  //  leaving thread
                  tlUserData = workerBucket.UserData as IThreadLocalUserData;

                  if (--workerBucket.CurrentThreads == 0) {
                     userDataToBeDisposed = workerBucket.UserData as IDisposable;
                     workerBucket.UserData = null;
                  }
               }
            }

            // Thread-local cleanup and disposal run after the lock is released; their exceptions
            // go through the error path with no task.
            if (tlUserData != null) {
               try {
                  tlUserData.DisposeThread();
               } catch (Exception ex) {
                  ErrorOnCallingThread(null, ex);
               }
            }

            if (userDataToBeDisposed != null) {
               try {
                  userDataToBeDisposed.Dispose();
               } catch (Exception ex) {
                  ErrorOnCallingThread(null, ex);
               }
            }

            if (mytask == null) {
               break;
            }

            try {
               object result;

               if (userDataCreator != null) {
                  try {
                     // If the factory throws, the error is reported for this task and the loop
                     // moves on; the finally below still removes the item from the running list.
                     workerUserData = workerBucket.CreateUserData();
                  } catch (Exception ex) {
                     ErrorOnCallingThread(mytask, ex);
                     continue;
                  }

                  // Stored under the lock so later workers of the bucket reuse it. A null result
                  // leaves the bucket without data, and the next worker calls the factory again.
                  if (workerUserData != null) {
                     using (rwLock.AcquireWrite("TaskQueue.this_doWork")) {
                        workerBucket.UserData = workerUserData;
                     }
                  }
               }

               result = null;

               if (workerUserData != null) {
                  mytask.BucketUserData = workerUserData;
               }

               try {
                  result = mytask.Task.WorkHandler(mytask.Argument, mytask);

                  bool done;
                  using (rwLock.AcquireWrite("TaskQueue.this_doWork")) {
                     // The exchange fails when the item was cancelled while its handler ran; then
                     // no completion is delivered.
                     done = mytask.ExchangeStatus(WorkTaskItemStatus.RUNNING, WorkTaskItemStatus.DONE);
                  }

                  if (done) {
                     CompleteOnCallingThread(mytask, result);
                  }
               } catch (Exception ex) {
                  // A throwing handler marks the item DONE and reports the exception instead of a
                  // completion.
                  mytask.Status = WorkTaskItemStatus.DONE;
                  ErrorOnCallingThread(mytask, ex);
               }
            } finally {
               using (rwLock.AcquireWrite("TaskQueue.this_doWork")) {
                  runningTasks.Remove(mytask);
               }
            }
         }
      }

      void ErrorOnCallingThread(WorkTaskItem item, Exception ex) {
         object args = item == null ? null : item.Argument;
         IWorkTaskInfo task = item == null ? null : item.Task;
         // The action is the task's own ErrorHandler when it has one, and otherwise
         // HandleTaskError, which raises the TaskError event. Errors with no task always go to the
         // event.
         var taskErrorArgs = task == null || task.ErrorHandler == null
            ? new TaskErrorArgs(task, args, ex, ex2 => HandleTaskError(null, ex2))
            : new TaskErrorArgs(task, args, ex, ex2 => task.ErrorHandler(item.Argument, ex2));

         // When the SyncContext requires invoking, the error is handed to it asynchronously;
         // otherwise it is handled on the current worker thread.
         if (task != null && task.SyncContext != null && task.SyncContext.InvokeRequired) {
            task.SyncContext.BeginInvoke(new ParameterizedThreadStart(HandleErrorOnCallingThread), new object[] { taskErrorArgs });
         } else {
            HandleErrorOnCallingThread(taskErrorArgs);
         }
      }

      void HandleErrorOnCallingThread(object o) {
         var args = (TaskErrorArgs) o;
         var action = args.Action;
         if (action == null) {
            throw new Exception(args.Exception.Message, args.Exception);
         }
         action(args.Exception);
         OnTaskError(args.Task, args.Args, args.Exception);
      }

      protected virtual void OnTaskError(IWorkTaskInfo task, object argument, Exception exception) { }

      void CompleteOnCallingThread(WorkTaskItem item, object result) {
         // Without a CompleteHandler nothing is delivered, and OnTaskComplete is not raised
         // either.
         if (item.Task.CompleteHandler == null) {
            return;
         }

         var ctx = item.Task.SyncContext;
         if (ctx != null && ctx.InvokeRequired) {
            var info = new KeyValuePair<WorkTaskItem, object>(item, result);
            ctx.BeginInvoke(new ParameterizedThreadStart(HandleCompleteOnCallingThread), new object[] { info });
         } else {
            item.Task.CompleteHandler(item.Argument, result);
            OnTaskComplete(item.Task, item.Argument);
         }
      }

      void HandleCompleteOnCallingThread(object o) {
         var info = (KeyValuePair<WorkTaskItem, object>) o;
         // Cancellation is checked again on delivery, because the item can be cancelled after it
         // was posted. OnTaskComplete is raised in both cases.
         if (!info.Key.IsCancelled()) {
            info.Key.Task.CompleteHandler(info.Key.Argument, info.Value);
         }
         OnTaskComplete(info.Key.Task, info.Key.Argument);
      }

      protected virtual void OnTaskComplete(IWorkTaskInfo task, object argument) { }

      internal void ProgressOnCallingThread(WorkTaskItem item, ProgressInfo progress) {
         var task = item.Task;
         if (task.ProgressHandler == null) {
            return;
         }

         var info = new KeyValuePair<Action<ProgressInfo>, ProgressInfo>(p => { task.ProgressHandler(item.Argument, p); }, progress);

         if (task.SyncContext != null && task.SyncContext.InvokeRequired) {
            task.SyncContext.BeginInvoke(new ParameterizedThreadStart(HandleProgressOnCallingThread), new object[] { info });
         } else {
            HandleProgressOnCallingThread(info);
         }
      }

      static void HandleProgressOnCallingThread(object o) {
         var p = (KeyValuePair<Action<ProgressInfo>, ProgressInfo>) o;
         p.Key(p.Value);
      }

      protected virtual void HandleTaskError(IWorkTaskInfo task, Exception exception) {
         var handler = TaskError;
         if (handler != null) {
            handler(task, exception);
         }
      }

      class TaskErrorArgs {
         public readonly IWorkTaskInfo Task;
         public readonly object Args;
         public readonly Exception Exception;
         public readonly Action<Exception> Action;

         public TaskErrorArgs(IWorkTaskInfo task, object args, Exception exception, Action<Exception> action) {
            Task = task;
            Args = args;
            Exception = exception;
            Action = action;
         }
      }
   }
}
