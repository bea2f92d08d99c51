/*
 * Gathers the results of a task's dependencies. Once every key has reported, it copies them into
 * the task's Dependencies under the task's writer lock and unblocks the task. Cancel only forwards
 * to the task.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Qualara.Threading {
   internal class DependencyLatch<TKey> {
      readonly QualaraTask task;
      readonly IDictionary<TKey, object> dependencies;
      readonly HashSet<TKey> remainingKeys;

      public DependencyLatch(QualaraTask task, IEnumerable<TKey> keys) {
         this.task = task;
         dependencies = new Dictionary<TKey, object>();
         remainingKeys = new HashSet<TKey>();

         // Repeated keys collapse to one entry, so each distinct key needs to report only once.
         foreach (var key in keys) {
            dependencies[key] = null;
            remainingKeys.Add(key);
         }
      }

      public void Collect(TKey key, Object result) {
         if (task.IsCancelled()) {
            return;
         }

         dependencies[key] = result;
         remainingKeys.Remove(key);

         // The copy runs only when the last outstanding key arrives. A key reported twice just
         // overwrites its earlier result.
         if (remainingKeys.Count < 1) {
            task.RwLock.AcquireWriterLock(task.scheduler.Timeout);
            try {
               foreach (var item in dependencies) {
                  task.Dependencies[item.Key] = item.Value;
               }
               task.UnsafeUnblock();
            } finally {
               task.RwLock.ReleaseWriterLock();
            }
         }
      }

      public void Cancel() {
         task.Cancel();
      }
   }
}
