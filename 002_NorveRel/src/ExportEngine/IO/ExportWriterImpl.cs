/*
 * Base class for export writers that funnels every WriteRows overload into one abstract
 * TextWriter-based method. The two overloads taking ExportFileOptions cast the options to T and
 * call the typed overloads. The typed Stream overload wraps the stream with
 * ExportWriterExtensions.WrapStream and writes through that text writer. Subclasses implement only
 * the TextWriter method, though they may also override the Stream one.
 */
using System.Collections.Generic;
using System.IO;
using Qualara.Threading;
using NorveRel.Export;

namespace NorveRel.ExportEngine.IO
{
	/// <summary>
	/// Base export writer which takes care of some repetitive boilerplate code.
	/// </summary>
	public abstract class ExportWriterImpl<T> : IExportWriter<T>, IExportWriter where T : ExportFileOptions
	{
		/// <summary>
		/// The single method subclasses must implement; every other overload here ends up calling
		/// it with a TextWriter.
		/// </summary>
		public abstract void WriteRows(TextWriter writer, T options,
			IList<IExportDataColumn> columns, IEnumerable<ExportRow> rows, int expectedRowCount = -1, 
			bool writeIdColumn = true, ICancellableTask status = null);

		public void WriteRows(Stream outputStream, ExportFileOptions options, IList<IExportDataColumn> columns,
			IEnumerable<ExportRow> rows, int expectedRowCount = -1, bool writeIdColumn = true, ICancellableTask status = null)
		{
			// The cast throws InvalidCastException when options is not a T, and the typed argument
			// makes this call resolve to the virtual Stream overload below.
			WriteRows(outputStream, (T)options, columns, rows, expectedRowCount, writeIdColumn, status);
		}

		public void WriteRows(TextWriter writer, ExportFileOptions options, IList<IExportDataColumn> columns,
			IEnumerable<ExportRow> rows, int expectedRowCount = -1, bool writeIdColumn = true, ICancellableTask status = null)
		{
			// The cast to T makes this call resolve to the abstract TextWriter overload.
			WriteRows(writer, (T)options, columns, rows, expectedRowCount, writeIdColumn, status);
		}

		public virtual void WriteRows(Stream outputStream, T options, IList<IExportDataColumn> columns,
			IEnumerable<ExportRow> rows, int expectedRowCount = -1, bool writeIdColumn = true, ICancellableTask status = null)
		{
			// Disposing the wrapper flushes buffered text into outputStream but does not close it,
			// so the caller still owns the stream.
			using (var tw = ExportWriterExtensions.WrapStream(outputStream))
			{
				WriteRows(tw, options, columns, rows, expectedRowCount, writeIdColumn, status);
			}
		}
	}
}
