/*
 * Combines the progress of the export manager's file-export tasks into one ProgressInfo and raises
 * ProgressChanged whenever that total changes. Each TasksChanged event snapshots the manager's
 * tasks and adds newly seen ones to a tracked set. Tracked tasks that have disappeared count as
 * finished, so the overall maximum never drops while exports remain. The set is cleared once the
 * manager reports no tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Threading;
using NorveRel.Export;

namespace Garvanor.Export
{
  public class ExportTasksProgressTracker
  {
    public event EventHandler<EventArgs> ProgressChanged;

    public ProgressInfo Progress
    {
      get
      {
        lock (syncRoot)
        {
          // Returns a copy made under the lock, so callers never share the stored instance.
          return progress != null ? new ProgressInfo(progress.Progress, progress.Maximum) : null;
        }
      }

      private set
      {
        // Avoids raising ProgressChanged when the total has not changed.
        if (Equals(progress, value))
          return;
        progress = value;
        OnProgressChanged();
      }
    }
    private readonly object syncRoot = new object();
    private ProgressInfo progress = null;
    private readonly HashSet<ExportTask> exportTasks;
    private readonly ExportManager exportManager;

    public ExportTasksProgressTracker(ExportManager exportManager)
    {
      this.exportManager = exportManager;
      this.exportManager.TasksChanged += ExportManager_TasksChanged;
      this.exportTasks = new HashSet<ExportTask>();
    }

    private void ExportManager_TasksChanged(object sender, EventArgs e)
    {
      // Snapshot of the current tasks and their progress; a task whose Progress is null adds 0 to
      // the total but still adds 100 to the maximum.
      Dictionary<ExportTask, ProgressInfo> tasksWithProgress = new Dictionary<ExportTask, ProgressInfo>(
        exportManager.ExportToFileTasks.ToDictionary(et => et, et => et.Progress));

      HashSet<ExportTask> copyExportTasks;
      lock (syncRoot)
      {
        copyExportTasks = new HashSet<ExportTask>(this.exportTasks);
      }

      // Example: A and B are tracked, B has left, A is at 40 and the new task C is at 10, giving
      // 40 + 100 + 10 = 150 out of 300.
      if (tasksWithProgress.Count > 0)
      {
        // These are tasks we used to have in toal
        int total = 0;
        int totalMax = 0;
        foreach (var task in copyExportTasks)
        {
          ProgressInfo info;
          if (!tasksWithProgress.TryGetValue(task, out info))
          {
            // We used to have this task, but we don't anymore.
            // Assume 100% complete for progress calculation so
            // progress bar won't "shrink" to make it look like
            // we're running less tasks than before
            total += 100;
            totalMax += 100;
          }
          else
          {
            if (info != null)
            {
              total += info.ProgressPercentage;              
            }
            totalMax += 100;
          }
        }

        // These are new tasks for which we haven't started counting their percent done yet
        foreach (var kvp in tasksWithProgress)
        {
          if (!copyExportTasks.Contains(kvp.Key))
          {
            lock (syncRoot)
            {
              this.exportTasks.Add(kvp.Key);
            }
            if (kvp.Value != null)
            {
              total += kvp.Value.ProgressPercentage;
            }
            totalMax += 100;
          }
        }
        Progress = new ProgressInfo(total, totalMax);
      }
      else if (copyExportTasks.Count > 0)
      {
        // No tasks remain but some were tracked, so the progress is cleared and counting starts
        // afresh.
        Progress = null;
        lock (syncRoot)
        {
          this.exportTasks.Clear();
        }
      }
    }

    private void OnProgressChanged()
    {
      ProgressChanged?.Invoke(this, EventArgs.Empty);
    }

  }
}
