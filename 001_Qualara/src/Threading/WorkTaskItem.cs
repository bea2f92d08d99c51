/*
 * Holds one queued piece of work: its task info, argument and bucket, plus a status and progress
 * guarded by a lock on the item itself. Workers move the status with ExchangeStatus and
 * cancellation uses TryCancel. Progress reports are stored under the lock and then passed to the
 * queue, which delivers them to the task's progress handler. CompareForEquality decides when the
 * queue treats two enqueues as the same work.
 */
using System;
using System.Runtime.CompilerServices;

namespace Qualara.Threading {
   internal class WorkTaskItem : ITaskStatus, ICancellableTask, IProgress<ProgressInfo> {
      internal readonly IWorkTaskInfo Task;
      internal readonly object Argument;

      readonly TaskQueue queue;

      /// <summary>
      /// Guarded by lock(this). Workers move it from IDLE to RUNNING to DONE, and TryCancel can set
      /// CANCELLED from any other value.
      /// </summary>
      internal WorkTaskItemStatus status;

      internal WorkTaskItemStatus Status {
         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         get {
            lock (this) {
               return status;
            }
         }
         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         set {
            lock (this) {
               status = value;
            }
         }
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public bool IsCancelled() {
         lock (this) {
            return status == WorkTaskItemStatus.CANCELLED;
         }
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public bool Cancel() {
         // Cancels through the queue, so every queued or running item with this task info is
         // cancelled, not just this one, whatever its argument.
         return queue.Cancel(Task) > 0;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      internal bool TryCancel() {
         // Returns true only for the call that first sets CANCELLED, so the queue fires one cancel
         // event per item.
         lock (this) {
            if (status != WorkTaskItemStatus.CANCELLED) {
               status = WorkTaskItemStatus.CANCELLED;
               return true;
            }
            return false;
         }
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public bool ExchangeStatus(WorkTaskItemStatus from, WorkTaskItemStatus to) {
         // Compare-and-set: the status changes only if it still equals from, so a worker start and
         // a cancel cannot both win.
         lock (this) {
            if (status == from) {
               status = to;
               return true;
            }
         }
         return false;
      }

      internal ProgressInfo progress;

      public ProgressInfo Progress {
         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         get {
            lock (this) {
               return progress;
            }
         }
         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         set {
            lock (this) {
               progress = value;
            }
            // Forwarded outside the lock, so the progress handler never runs while the item is
            // locked.
            queue.ProgressOnCallingThread(this, value);
         }
      }

      /// <summary>
      /// Lets the handler poll for cancellation. It returns false once the item is cancelled, and
      /// true otherwise. A non-null p is stored and reported, while null only checks.
      /// </summary>
      public bool CanContinue(ProgressInfo p) {
         bool sendProgress = false;

         lock (this) {
            if (status == WorkTaskItemStatus.CANCELLED) {
               return false;
            }
            if (p != null) {
               progress = p;
               sendProgress = true;
            }
         }
         if (sendProgress) {
            queue.ProgressOnCallingThread(this, p);
         }
         return true;
      }

      public object BucketUserData { get; internal set; }
      public IBucket Bucket { get; internal set; }

      public WorkTaskItem(TaskQueue queue, IWorkTaskInfo task, object argument, Bucket bucket) {
         this.queue = queue;
         Task = task;
         Argument = argument;
         Bucket = bucket;
         status = WorkTaskItemStatus.IDLE;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public void Report(ProgressInfo value) {
         Progress = value;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      internal bool CompareForEquality(WorkTaskItem other) {
         if (other == null)
            return false;

         return CompareForEquality(other.Task, other.Argument);
      }

      internal bool CompareForEquality(IWorkTaskInfo task, object argument) {
         if (task == null || Task == null)
            return false;

         // The arguments must be equal first; when both also implement IArgumentEquatable, equal
         // arguments alone make the items equal.
         if (!object.Equals(this.Argument, argument))
            return false;

         var thisArgUnique = this.Argument as IArgumentEquatable;
         var otherArgUnique = argument as IArgumentEquatable;
         if (thisArgUnique != null && otherArgUnique != null) {
            return true;
         }

         // Only delegate methods are compared, not targets, so the same handler on different
         // instances counts as equal. The handlers as given are compared: the object-typed
         // wrappers that the queue calls share one method for every task of the same types.
         var handlers = this.Task.Handlers;
         var otherHandlers = task.Handlers;
         for (int i = 0; i < handlers.Length; i++) {
            if (!object.Equals(handlers[i]?.Method, otherHandlers[i]?.Method))
               return false;
         }

         // Equal handlers tied to different sync contexts stay separate items.
         if (!object.Equals(this.Task.SyncContext, task.SyncContext))
            return false;

         return true;
      }
   }
}
