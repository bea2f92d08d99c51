using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Qualara.Exceptions;
using JetBrains.Annotations;

namespace Qualara.Threading {
    public static class TaskUtils {
        
        /// <summary>
        /// Sets progress in the task; throws <see cref="TaskCancelledException"/> if the task has been cancelled
        /// </summary>
        public static void ReportProgress(ICancellableTask task, int progress) {
            // A null task is ignored, which lets callers run the same code with no task.
            if (task != null) {
                if (task.IsCancelled())
                    throw new TaskCancelledException();
                // The value is given as a percentage; for example, 40 becomes 40 of 100.
                task.Progress = new ProgressInfo(progress, 100);
            }
        }

        /// <summary>
        /// Executes the supplied <paramref name="mapHandler"/> function on the collection in parallel,
        /// then executes the supplied <paramref name="reduceHandler"/> in parallel on each
        /// argument and its result.
        /// </summary>
        public static bool MapReduce<TArg, TResult>(ICollection<TArg> args, Func<TArg, TResult> mapHandler, Action<TArg, TResult> reduceHandler) {
            // False signals that there was no work, so no map or reduce ran.
            if (args == null || args.Count == 0)
                return false;
            try {
                // Map results are streamed from PLINQ into Parallel.ForEach, so reduce can start
                // before every map is done and runs in no fixed order; reduceHandler has to be
                // thread-safe.
                Parallel.ForEach(
                    args.AsParallel().Select(arg => new KeyValuePair<TArg, TResult>(arg, mapHandler(arg))),
                    kvp => reduceHandler(kvp.Key, kvp.Value));
            } catch (AggregateException ex) {
                // Only the first inner failure is kept, unwrapped at most one nested level and
                // wrapped in QualaraException; any further failures are dropped.
                var first = ex.InnerExceptions.FirstOrDefault();
                if (first == null)
                    throw;
                if (first is AggregateException nested)
                    first = nested.InnerExceptions.FirstOrDefault() ?? first;
                throw new QualaraException(first.Message, first);
            }
            return true;
        }
    }
}
