/*
 * Helpers that open an export target and hand it to a writer. WrapStream turns a raw stream into a
 * UTF-8 text writer that leaves the stream open. The file-path overload creates the file and
 * passes the stream on, disposing it once writing ends.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Qualara.Threading;
using NorveRel.Export;

namespace NorveRel.ExportEngine.IO
{
	/// <summary>
	/// Convenience extension methods for <see cref="IExportWriter{T}"></see> interfaces.
	/// </summary>
	public static class ExportWriterExtensions
	{
		public static TextWriter WrapStream(Stream outputStream)
		{
			// UTF-8 with no byte-order mark that throws on invalid bytes, a 1024-character buffer,
			// and leaveOpen true, so disposing this writer flushes it but leaves outputStream to
			// its owner.
			return new StreamWriter(outputStream, new UTF8Encoding(false, true), 1024, true);
		}

		public static void WriteRows<T>(this IExportWriter<T> exportWriter, string outputFilePath, T options,
			IList<IExportDataColumn> columns, IEnumerable<ExportRow> rows, int expectedRowCount = -1, bool writeIdColumn = true,
			ICancellableTask status = null) where T : ExportFileOptions
		{
			// delegate to more fundamental overload
			using (var outputStream = File.Create(outputFilePath))
			{
				exportWriter.WriteRows(outputStream, options, columns, rows, expectedRowCount, writeIdColumn, status);
			}
		}
	}
}
