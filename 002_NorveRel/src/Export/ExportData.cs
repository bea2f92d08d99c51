/*
 * Holds the state of one export task: its start and end row keys, expected row count, retrieved
 * and loaded columns, loaded rows, progress, completion, cancellation and any error. TaskId and
 * IsPreview are fixed at construction, with preview as the default, while the other properties
 * stay settable.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;
using Qualara.Threading;

using JetBrains.Annotations;


namespace NorveRel.Export
{
	public class ExportData
	{
		public NumId TaskId { get; }
		public Tuple<CompositeExportRowKey, CompositeExportRowKey> StartEndId { get; set; }
		public int? ExpectedRowCount { get; set; }
		
		public IList<IExportDataColumn> RetrievedColumns { get; set; }
		public IList<IExportDataColumn> LoadedColumns { get; set; }
		public IList<ExportRow> LoadedRows { get; set; }

		public ProgressInfo Progress { get; set; }
		public bool? Complete { get; set; }
		public bool? Cancelled { get; set; }						
		public Exception Error { get; set; }
		public bool IsPreview { get; }

		public ExportData(NumId taskId, bool isPreview = true)
		{
			TaskId = taskId;
			IsPreview = isPreview;
		}
	}
}
