/*
 * Represents an export job that can be cancelled and can receive progress reports. It exposes its
 * id, description, ExportTaskStatus and error.
 */
using System;

using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;

using JetBrains.Annotations;

namespace NorveRel.Export
{
    public interface IExportTask : ICancellableTask,
                                           IProgress<ProgressInfo>
    {
        String Description { get; }

        NumId TaskId { get; }

        ExportTaskStatus Status { get; }

        Exception Error { get; }
    }
}
