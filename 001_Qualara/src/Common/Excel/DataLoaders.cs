/*
 * Loads sheet or CSV data into a DataTable, or exposes it as an IDataReader inside a disposable
 * connection. DataLoaderImpl's file-name overloads open the first file from a file source and pass
 * its stream to the abstract stream overloads. CsvDataLoader parses text with LumenWorks CsvReader
 * and guesses the delimiter when the stream can seek. KoograDataLoader reads xls and xlsx
 * workbooks. It copies non-seekable input to a temporary file first, and it streams by loading the
 * whole sheet and wrapping it in a DataTableReader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.IO;
using JetBrains.Annotations;
using LumenWorks.Framework.IO.Csv;
using Net.SourceForge.Koogra;

namespace Qualara.Common.Excel
{
	public class CsvDataLoader : DataLoaderImpl
	{
		/// <summary>
		/// The sheet name plays no part here. Each guessing attempt gets its own in-memory copy of
		/// the input, and the original is rewound so the real load starts at the beginning.
		/// Unseekable streams load with CsvReader defaults.
		/// </summary>
		public override DataTable LoadData(Stream file, String sheetName, Boolean firstRowHeaders)
		{
			CsvFormatDescriptor? format = null;
			if (file.CanSeek)
			{
				format = GuessFormat(() =>
				{
					var stream = new MemoryStream((int) file.Length);
					file.CopyTo(stream);
					file.Seek(0, SeekOrigin.Begin);
					stream.Seek(0, SeekOrigin.Begin);
					return stream;
				});
			}
			return LoadData(file, format, firstRowHeaders);
		}

		public DataTable LoadData(Stream file, CsvFormatDescriptor? format = null, Boolean firstRowHeaders = true)
		{
			DataTable dataTable = new DataTable();
			CsvReader csv = null;

			try
			{
				csv = CreateReader(file, format, firstRowHeaders);

				// Headers come from the file when the argument and the format both ask for them;
				// otherwise names are generated.
				if (firstRowHeaders && (format == null || format.Value.FirstRowHeaders))
				{
					foreach (string columnHeaderName in csv.GetFieldHeaders())
					{
						dataTable.Columns.Add(columnHeaderName);
					}
				}
				else
				{
					// Names the columns Col001, Col002 and so on, for as many fields as the reader
					// reports.
					AutoGenerateHeaders(dataTable, csv.FieldCount);
				}

				// Read in the rows
				foreach (string[] lineData in csv)
				{
					DataRow row = dataTable.NewRow();
					for (int i = 0; i < lineData.Length; i++)
					{
						row[i] = lineData[i];
					}
					dataTable.Rows.Add(row);
				}
			}
			finally
			{
				// Disposing the reader leaves the caller's stream open, because CreateReader
				// builds the StreamReader with leaveOpen set to true.
				if (csv != null)
				{
					csv.Dispose();
				}
			}

			return dataTable;
		}

		public DataTable LoadData(String fileName, CsvFormatDescriptor? format = null, Boolean firstRowHeaders = true)
		{
			using (var fileSource = FileSourceFactory.GetFileSource(fileName, null))
			{
				// Reads only the first file the source yields and returns null when it yields
				// none.
				return fileSource.NextFile() ? LoadData(fileSource.CurrentFileStream, format, firstRowHeaders) : null;
			}
		}


		public override IQualaraExcelConnection StreamData(Stream file, [CanBeNull] String sheetName, Boolean firstRowHeaders)
		{
			return StreamData(file, null, firstRowHeaders);
		}

		public IQualaraExcelConnection StreamData(Stream file, CsvFormatDescriptor? format = null, Boolean firstRowHeaders = true)
		{
			// The returned connection owns both the stream and the reader and disposes them
			// together.
			return new CsvReaderConnection(file, CreateReader(file, format, firstRowHeaders));
		}

		/// <summary>
		/// Decodes as UTF-8 unless a byte order mark says otherwise. With a format, headers are
		/// read only when both the argument and the format ask for them, and every value is
		/// trimmed.
		/// </summary>
		protected static CsvReader CreateReader(Stream file, CsvFormatDescriptor? format = null, Boolean firstRowHeaders = true)
		{
			if (format == null)
			{
				return new CsvReader(new StreamReader(file, Encoding.UTF8, true, 1024, true), firstRowHeaders);
			}
			else
			{
				var f = format.Value;
				return new CsvReader(new StreamReader(file, Encoding.UTF8, true, 1024, true),
					firstRowHeaders && f.FirstRowHeaders, f.Delimeter, f.Quote, f.Escape, f.Comment, ValueTrimmingOptions.All);
			}
		}

		protected class CsvReaderConnection : IQualaraExcelConnection
		{
			private Stream stream;
			private CsvReader csv;

			public CsvReaderConnection([CanBeNull] Stream stream, CsvReader csv)
			{
				this.stream = stream;
				this.csv = csv;
			}

			/// <summary>
			/// Each field is cleared after disposal, so a second Dispose does nothing.
			/// </summary>
			public void Dispose()
			{
				if (stream != null)
				{
					stream.Dispose();
					stream = null;
				}
				if (csv != null)
				{
					csv.Dispose();
					csv = null;
				}
			}

			public IDataReader Reader { get { return csv; } }
		}

		private static readonly char[] POSSIBLE_DELIMS = new char[] {',', ';', '\t'};
		private static readonly char[] POSSIBLE_QUOTES = new char[] {'"', '\0'};
		private static readonly char[] POSSIBLE_ESCAPES = new char[] {'\\', '\0'};

		/// <summary>
		/// Tries the current culture's list separator first, then comma, semicolon and tab, each on
		/// a fresh stream and with default quote, escape and comment. The candidate with the most
		/// fields wins, ties keep the earlier one, and candidates that throw are skipped. For a;b;c
		/// under a comma culture, comma gives 1 field and semicolon gives 3, so semicolon wins.
		/// Returns null when no candidate finds a field.
		/// </summary>
		public static CsvFormatDescriptor? GuessFormat(Func<Stream> streamFactory)
		{
			var first = new LinkedSet<char>(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
			first.AddRange(POSSIBLE_DELIMS);
			CsvFormatDescriptor best = new CsvFormatDescriptor(first.FirstOrDefault());
			int bestCount = 0;
			foreach (char delim in first)
			{
				using (Stream stream = streamFactory())
				{
					var format = new CsvFormatDescriptor(delim);
					try
					{
						using (var excel = new CsvDataLoader().StreamData(stream, format))
						{
							int count = excel.Reader.FieldCount;
							if (count > bestCount)
							{
								bestCount = count;
								best = format;
							}
						}
					}
					catch
					{
						continue;
					}
				}
			}
			return bestCount > 0 ? best : null;
		}

		/// <summary>
		/// From each row, skips the first rowStartIndexToTest values and takes the next
		/// rowNumberToTest, so the defaults sample the third and fourth cells of every row. Nulls
		/// and empty strings are dropped before QualaraUtil chooses.
		/// </summary>
		public static char GuessDecimalSeparator(DataRowCollection rows, int rowStartIndexToTest = 2, int rowNumberToTest = 2)
		{
			return QualaraUtil.GuessDecimalSeparator(
				rows.Cast<DataRow>()
					.SelectMany(r => r.ItemArray.Skip(rowStartIndexToTest).Take(rowNumberToTest))
					.Where(o => o != null)
					.Select(o => new {o, s = o.ToString()})
					.Where(a => !String.IsNullOrEmpty(a.s))
					.Select(a => a.s)
			);
		}
	}

	public abstract class DataLoaderImpl : IDataLoader
	{
		public abstract DataTable LoadData(Stream file, [CanBeNull] String sheetName, Boolean firstRowHeaders);
		public abstract IQualaraExcelConnection StreamData(Stream file, [CanBeNull] String sheetName, Boolean firstRowHeaders);

		public virtual DataTable LoadData(String fileName, String sheetName, Boolean firstRowHeaders)
		{
			using (var fileSource = FileSourceFactory.GetFileSource(fileName, null))
			{
				return fileSource.NextFile() ? LoadData(fileSource.CurrentFileStream, sheetName, firstRowHeaders) : null;
			}
		}

		/// <summary>
		/// The file source must outlive this method. It is attached only when the connection is a
		/// QualaraExcelConnectionImpl, whose Dispose then closes it. With no file, the source is
		/// disposed and null is returned.
		/// </summary>
		public virtual IQualaraExcelConnection StreamData(String fileName, String sheetName, Boolean firstRowHeaders)
		{
			var fileSource = FileSourceFactory.GetFileSource(fileName, null);
			if (fileSource.NextFile())
			{
				var connection = StreamData(fileSource.CurrentFileStream, sheetName, firstRowHeaders);
				var connectionImpl = connection as QualaraExcelConnectionImpl;
				if (connectionImpl != null)
				{
					connectionImpl.FileSource = fileSource;
				}
				return connection;
			}
			else
			{
				fileSource.Dispose();
				return null;
			}
		}

		/// <summary>
		/// A count of 3 gives Col001, Col002 and Col003.
		/// </summary>
		protected internal virtual void AutoGenerateHeaders(DataTable dataTable, int count)
		{
			for (int i = 0; i < count; ++i)
				dataTable.Columns.Add(string.Format("Col{0:000}", i + 1));
		}

		protected class QualaraExcelConnectionImpl : IQualaraExcelConnection
		{
			private readonly IDataReader reader;
			private readonly Stream stream;
			public IFileSource FileSource { get; set; }

			public QualaraExcelConnectionImpl([CanBeNull] Stream stream, IDataReader reader)
			{
				this.stream = stream;
				this.reader = reader;
				FileSource = null;
			}

			public void Dispose()
			{
				if (stream != null)
				{
					stream.Dispose();
				}
				if (FileSource != null)
				{
					FileSource.Dispose();
				}
			}

			public IDataReader Reader { get { return reader; } }
		}
	}

	public abstract class KoograDataLoader : DataLoaderImpl
	{
		protected abstract IWorkbook OpenWorkbook(Stream file);

		/// <summary>
		/// A null sheet name selects the first worksheet. Non-seekable input is copied to a
		/// temporary file, which is reopened for reading; the finally block closes and deletes it
		/// and ignores deletion failures.
		/// </summary>
		public override DataTable LoadData(Stream file, [CanBeNull] String sheetName, Boolean firstRowHeaders)
		{
			string tmpFile = null;
			if (!file.CanSeek)
			{
				tmpFile = Path.GetTempFileName();
				using (var tmp = File.Create(tmpFile))
				{
					QualaraUtil.CopyStream(tmp, file);
				}
				file = File.OpenRead(tmpFile);
			}
			try
			{
				IWorkbook workBook = OpenWorkbook(file);
				IWorksheet workSheet = sheetName == null ?
					workBook.Worksheets.GetWorksheetByIndex(0) : workBook.Worksheets.GetWorksheetByName(sheetName);
				DataTable dataTable = new DataTable();
				bool isFirst = true;
				uint maxCol = 0;
				for (uint rowIx = workSheet.FirstRow; rowIx <= workSheet.LastRow; rowIx++)
				{
					IRow row = workSheet.Rows.GetRow(rowIx);
					if (isFirst && firstRowHeaders)
					{
						isFirst = false;
						maxCol = workSheet.LastCol;
						for (uint colIx = 0; colIx <= maxCol; colIx++)
						{
							string colName = null;
							// Header cells left of FirstCol count as empty.
							ICell cell = colIx < workSheet.FirstCol ? null : row.GetCell(colIx);
							if (cell != null)
							{
								colName = cell.GetFormattedValue();
							}
							var columnName = colName == null ? "" : colName.Trim();
							if (string.IsNullOrEmpty(columnName))
							{
								// Blank headers become Column plus the zero-padded index. Repeated
								// names get the index appended, so Name in columns 1 and 4 gives
								// Name and Name004.
								columnName = string.Format("Column{0:000}", colIx);
							}
							else if (dataTable.Columns.Contains(columnName))
							{
								columnName = string.Format("{0}{1:000}", columnName, colIx);
							}
							dataTable.Columns.Add(columnName);
						}
					}
					else
					{
						if (isFirst && dataTable.Columns.Count == 0)
						{
							// With no header row, columns are generated from the first data row as
							// LastCol + 1.
							AutoGenerateHeaders(dataTable, (int) workSheet.LastCol + 1);
						}
						DataRow dataRow = dataTable.NewRow();
						maxCol = Math.Max(maxCol, workSheet.LastCol);
						for (uint colIx = workSheet.FirstCol; colIx <= workSheet.LastCol; colIx++)
						{
							ICell cell = row.GetCell(colIx);
							// Cells go to their absolute column index, so columns before FirstCol
							// stay null.
							dataRow[(int)colIx] = cell == null ? null : cell.GetFormattedValue();
						}
						dataTable.Rows.Add(dataRow);
					}
				}
				// Reached only when no row was processed. maxCol is then still 0, which gives a
				// single column, Col001.
				if (isFirst && dataTable.Columns.Count == 0)
				{
					AutoGenerateHeaders(dataTable, (int) maxCol + 1);
				}
				return dataTable;
			}
			finally
			{
				if (tmpFile != null)
				{
					file.Dispose();
					try
					{
						File.Delete(tmpFile);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// The whole sheet is read into memory before returning. The connection disposes the stream
		/// it was given.
		/// </summary>
		public override IQualaraExcelConnection StreamData(Stream file, [CanBeNull] String sheetName, Boolean firstRowHeaders)
		{
			return new QualaraExcelConnectionImpl(
				file,
				new DataTableReader(LoadData(file, sheetName, firstRowHeaders))
			);
		}


		public class XlsDataLoader : KoograDataLoader
		{
			protected override IWorkbook OpenWorkbook(Stream file)
			{
				return WorkbookFactory.GetExcelBIFFReader(file);
			}
		}

		public class XlsxDataLoader : KoograDataLoader
		{
			protected override IWorkbook OpenWorkbook(Stream file)
			{
				return WorkbookFactory.GetExcel2007Reader(file);
			}
		}
	}
}
