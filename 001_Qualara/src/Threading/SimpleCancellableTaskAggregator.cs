/*
 * Fans cancellation out over a fixed set of child tasks and folds their progress back into an
 * original task. The constructor subscribes to each child's ProgressReported. Each report
 * recomputes the combined value from all children under syncRoot and assigns it to the original
 * task, whose progress this object then exposes. The IList implementation allows only reading and
 * enumerating; members that would change the list throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Threading
{
    public class SimpleCancellableTaskAggregator : CancellableTaskImpl, IList<ICancellableTask>
    {
        private bool isCancelled;

        private readonly object syncRoot = new object();
        /// <summary>
        /// copied from the constructor argument, so later changes to the caller's list are not seen
        /// </summary>
        private readonly IList<ICancellableTask> simpleTasks;
        private readonly ICancellableTask originalTask;

        public override ProgressInfo Progress
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get { return originalTask.Progress; }

            // progress is set only through the children's reports
            set { throw new NotImplementedException(); }
        }

        public SimpleCancellableTaskAggregator(ICancellableTask originalTask, IList<SimpleCancellableTask> simpleTasks)
        {
            if (originalTask == null) throw new ArgumentNullException(nameof(originalTask));
            if (simpleTasks == null) throw new ArgumentNullException(nameof(simpleTasks));

            this.originalTask = originalTask;
            this.simpleTasks = new List<ICancellableTask>();

            if (simpleTasks.Count <= 0) return;
                
            foreach (var task in simpleTasks)
            {
                this.simpleTasks.Add(task);
                task.ProgressReported += SimpleTask_ProgressReported;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void SimpleTask_ProgressReported(object sender, ProgressInfoEventArgs e)
        {
            lock (syncRoot)
            {
                // example: children at 40% and 60% give 100/200 on the original task; recomputing
                // from every child under the lock means the last assignment reflects all values
                // set before it
                originalTask.Progress = AggregateTaskUtils.CalculateProgress(simpleTasks.Select(st => st.Progress));
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public override bool Cancel()
        {
            // cancels every child, then the original task, then sets the local flag; always
            // returns true
            lock (syncRoot)
            {
                foreach (var task in simpleTasks)
                {
                    task.Cancel();
                }

                originalTask.Cancel();
                isCancelled = true;
            }

            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public override bool IsCancelled()
        {
            lock (syncRoot)
            {
                // true when either this aggregator or the original task was cancelled, including a
                // cancellation made directly on the original
                return originalTask.IsCancelled() || isCancelled;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public override bool CanContinue(ProgressInfo progress)
        {
            // the progress argument is ignored
            return !IsCancelled();
        }

        public int Count => simpleTasks.Count;

        /// <summary>
        /// reports read-only; the members below that would change the list throw
        /// NotImplementedException
        /// </summary>
        public bool IsReadOnly => true;

        public ICancellableTask this[int index]
        {
            get { return simpleTasks[index]; }

            set { throw new NotImplementedException(); }
        }

        public int IndexOf(ICancellableTask item)
        {
            return simpleTasks.IndexOf(item);
        }

        public void Insert(int index, ICancellableTask item)
        {
            throw new NotImplementedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotImplementedException();
        }

        public void Add(ICancellableTask item)
        {
            throw new NotImplementedException();
        }

        public void Clear()
        {
            throw new NotImplementedException();
        }

        public bool Contains(ICancellableTask item)
        {
            return simpleTasks.Contains(item);
        }

        public void CopyTo(ICancellableTask[] array, int arrayIndex)
        {
            simpleTasks.CopyTo(array, arrayIndex);
        }

        public bool Remove(ICancellableTask item)
        {
            throw new NotImplementedException();
        }

        public IEnumerator<ICancellableTask> GetEnumerator()
        {
            return simpleTasks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return simpleTasks.GetEnumerator();
        }
    }
}
