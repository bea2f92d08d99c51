using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.IO;
using JetBrains.Annotations;

using Qualara.Collections.Generic;
using Qualara.Common.Excel;

namespace Qualara.Common
{
	/// <summary>
	/// Loads data from a file stored on disk
	/// </summary>
	[PublicAPI]
	public class QualaraExcel
	{
		/// <summary>
		/// Loaders are kept per lower-case extension, tried in order of registration.
		/// </summary>
		static readonly SafeDictionary<string, List<IDataLoader>>
			DATA_LOADERS = new SafeDictionary<string, List<IDataLoader>> (() => new List<IDataLoader> ());

		private readonly string fileName;
		private readonly Stream fileStream;
		private readonly List<IDataLoader> dataLoaders;

		static QualaraExcel ()
		{
			// Koogra is registered before OleDb, so it is tried first and OleDb is used only when
			// Koogra fails.
			RegisterDataLoader ("xlsx", new Qualara.Common.Excel.KoograDataLoader.XlsxDataLoader ());
			RegisterDataLoader ("xlsx", new Qualara.Common.Excel.OleDbDataLoader.XlsxDataLoader ());

			RegisterDataLoader ("xls", new Qualara.Common.Excel.KoograDataLoader.XlsDataLoader ());
			RegisterDataLoader ("xls", new Qualara.Common.Excel.OleDbDataLoader.XlsDataLoader ());

			//Register CsvDataLoader and TSVDataLoaders
			RegisterDataLoader ("csv", new CsvDataLoader ());
			RegisterDataLoader ("tsv", new TsvDataLoader ());
			RegisterDataLoader ("tab", new TsvDataLoader ());
		}

		/// <summary>
		/// Initializes a new instance of file data loader
		/// </summary>
		/// <param name="fileName">File name to load from</param>
		/// <param name="fileStream">Stream that will be used to read from</param>
		/// <exception cref="FileNotFoundException">File doesn't exist</exception>
		public QualaraExcel (string fileName, Stream fileStream)
		{
			this.fileName = fileName;
			this.fileStream = fileStream;
			// Loaders are resolved and, when no stream is given, the file checked here, so an
			// unsupported or missing file fails at construction rather than at load.
			this.dataLoaders = FindDataLoaders (fileName, fileStream == null);
		}

		/// <summary>
		/// Initializes a new instance of file data loader
		/// </summary>
		/// <param name="fileName">File name to load from</param>
		/// <exception cref="FileNotFoundException">File doesn't exist</exception>
		public QualaraExcel (string fileName) : this (fileName, null)
		{
		}

		/// <summary>
		/// Returns table of contents of the file from the first sheet assuming
		/// that first row contains headers
		/// </summary>
		/// <returns>DataTable containing contents of the file</returns>
		public DataTable GetData ()
		{
			return GetData (null, true);
		}

		/// <summary>
		/// Returns table of contents of the file from the first sheet assuming
		/// that first row contains headers
		/// </summary>
		/// <param name="sheetName">Sheet to return data from</param>
		/// <param name="firstRowHeaders">Should the first row be treated as headers?</param>
		/// <returns>DataTable containing contents of the file</returns>
		public DataTable GetData ([CanBeNull] string sheetName, bool firstRowHeaders)
		{
			// A given stream takes precedence over the file name; the name is then used only to
			// choose loaders.
			return ( DataTable ) (fileStream != null
				                      ? DoGetData (
				                                   dataLoader => dataLoader.LoadData (
				                                                                      fileStream,
				                                                                      sheetName,
				                                                                      firstRowHeaders))
				                      : DoGetData (
				                                   dataLoader => dataLoader.LoadData (
				                                                                      fileName,
				                                                                      sheetName,
				                                                                      firstRowHeaders)));
		}

		/// <summary>
		/// Returns table of contents of the file from the first sheet assuming
		/// that first row contains headers
		/// </summary>
		/// <returns>DataTable containing contents of the file</returns>
		public IQualaraExcelConnection StreamData ()
		{
			return StreamData (null, true);
		}

		/// <summary>
		/// Returns table of contents of the file from the first sheet assuming
		/// that first row contains headers
		/// </summary>
		/// <param name="sheetName">Sheet to return data from</param>
		/// <param name="firstRowHeaders">Should the first row be treated as headers?</param>
		/// <returns>DataTable containing contents of the file</returns>
		public IQualaraExcelConnection StreamData ([CanBeNull] string sheetName, bool firstRowHeaders)
		{
			return ( IQualaraExcelConnection ) (fileStream != null
				                                ? DoGetData (
				                                             dataLoader => dataLoader.StreamData (
				                                                                                  fileStream,
				                                                                                  sheetName,
				                                                                                  firstRowHeaders))
				                                : DoGetData (
				                                             dataLoader => dataLoader
				                                                           .StreamData (
				                                                                        fileName,
				                                                                        sheetName,
				                                                                        firstRowHeaders)));
		}

		/// <summary>
		/// Returns the first loader's result that succeeds; a loader that throws is logged and the
		/// next one is tried.
		/// </summary>
		protected object DoGetData (GetDataInvocation invocation)
		{
			Exception lastEx = null;
			foreach (var dataLoader in dataLoaders)
			{
				try
				{
					return invocation (dataLoader);
				} catch (IOException ioex)
				{
					//These are almost certainly Environmental and not related to Qualara
					Trace.TraceError (
					                  "Error loading file with {0}: {1}", dataLoader,
					                  ioex);
					throw;
				} catch (Exception ex)
				{
					Trace.TraceError (
					                  "Error loading file with {0}: {1}", dataLoader,
					                  ex);
					lastEx = ex;
				}
			}
			// When every loader failed, the last loader's exception is rethrown.
			if (lastEx != null)
			{
				throw lastEx;
			}
			throw new QualaraExcelException ("Error opening file " + fileName);
		}

		protected delegate object GetDataInvocation (IDataLoader dataLoader);

		protected static List<IDataLoader> FindDataLoaders (string fileName)
		{
			return FindDataLoaders (fileName, true);
		}

		private static List<IDataLoader> FindDataLoaders (string fileName, bool checkFileExists)
		{
			// Lower-casing matches the keys stored by RegisterDataLoader.
			var fileNameExtension = fileName.ToLowerInvariant ();
			List<IDataLoader> dataLoaders = null;
			foreach (var subext in fileNameExtension.GetShortExtensionsWithoutLeadingDot ())
			{
				dataLoaders = DATA_LOADERS[subext];
				// The first extension part with registered loaders wins.
				if (dataLoaders != null && dataLoaders.Count > 0)
				{
					break;
				}
			}
			if (dataLoaders == null || dataLoaders.Count < 1)
			{
				throw new UnsupportedFormatException (
				                                      "Unsupported file format for " +
				                                      fileName);
			}
			var nameIsValid = false;
			try
			{
				// Names that FileInfo rejects skip the existence check, so a name used only
				// alongside a stream still gets loaders.
				nameIsValid = !string.IsNullOrEmpty (new FileInfo (fileName).Name);
			}
			catch
			{
			}
			if (checkFileExists && nameIsValid && !File.Exists (fileName))
			{
				throw new QualaraExcelException (
				                             "File " + fileName +
				                             " does not exist");
			}
			return dataLoaders;
		}

		public static void RegisterDataLoader
		(string extension, IDataLoader dataLoader)
		{
			// Extensions are registered without a leading dot; each call appends, so one extension
			// can have several fallback loaders.
			DATA_LOADERS[extension.ToLowerInvariant ()].Add (dataLoader);
		}
	}
}
