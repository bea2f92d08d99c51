/*
 * Immutable snapshot of one export task: its id, last progress, a message, its status and any
 * error, all fixed when constructed.
 */
using Qualara.Db;
using System;

namespace NorveRel.Export
{
    public struct ExportTaskInfo
    {
        public readonly NumId TaskId;
        public readonly Qualara.Threading.ProgressInfo Progress;
        public readonly string Message;
        public readonly ExportTaskStatus Status;
        public readonly Exception Error;

        public ExportTaskInfo(NumId taskId, Qualara.Threading.ProgressInfo progress, string message, ExportTaskStatus status, Exception error)
        {
            TaskId = taskId;
            Progress = progress;
            Message = message;
            Status = status;
            Error = error;
        }
        
    }

}
