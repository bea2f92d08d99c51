/*
 * Helpers over IQualaraTaskScheduler that build the dependency dictionary the scheduler's
 * CreateTask takes and can start the new task at once. A separate check reports whether a task is
 * busy from its state.
 */
using System.Collections.Generic;

namespace Qualara.Threading
{
    public static class QualaraTaskSchedulerExtensions
    {
        /// <summary>
        /// Calls the scheduler's two-argument CreateTask, not the overload that takes dependencies.
        /// </summary>
        public static T StartTask<T>(this IQualaraTaskScheduler<T> scheduler, DoWorkHandler workHandler, object args=null) where T : IQualaraTask
        {
            var task = scheduler.CreateTask(workHandler, args);
            task.Start();
            return task;
        }

        public static T CreateTask<T>(this IQualaraTaskScheduler<T> scheduler, DoWorkHandler workHandler, object args, params IQualaraTask[] dependencies) where T : IQualaraTask
        {
            // Dependencies are keyed by array position, so { a, b } becomes {0: a, 1: b}; a null
            // array gives an empty dictionary, and a repeated task keeps separate keys.
            IDictionary<int,IQualaraTask> deps = new Dictionary<int, IQualaraTask>();
            if (dependencies != null)
            {
                for (var i = 0; i < dependencies.Length; i++)
                {
                    deps[i] = dependencies[i];
                }
            }
            return scheduler.CreateTask(workHandler, args, deps);
        }

        public static T StartTask<T>(this IQualaraTaskScheduler<T> scheduler, DoWorkHandler workHandler, object args,
            params IQualaraTask[] dependencies) where T : IQualaraTask
        {
            var task = CreateTask(scheduler, workHandler, args, dependencies);
            task.Start();
            return task;
        }

        public static T StartTask<T, TKey>(this IQualaraTaskScheduler<T> scheduler, DoWorkHandler workHandler, object args,
            IDictionary<TKey, IQualaraTask> dependencies) where T : IQualaraTask
        {
            var task = scheduler.CreateTask(workHandler, args, dependencies);
            task.Start();
            return task;
        }

        /// <summary>
        /// A plain static method, not an extension, so it is called as
        /// QualaraTaskSchedulerExtensions.IsBusy(task).
        /// </summary>
        public static bool IsBusy(IQualaraTask task)
        {
            var state = task.State;
            // Blocked counts as busy along with Running; any other state is not busy.
            return (TaskState.Running.Equals(state)) || (TaskState.Blocked.Equals(state));
        }
    }
}
