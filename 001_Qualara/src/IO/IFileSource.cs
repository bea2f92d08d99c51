using System;
using System.IO;

namespace Qualara.IO
{
	/// <summary>
	/// Name, length and time of one file of a file source; a length that is not known is null.
	/// </summary>
	public struct StreamFileInfo
	{
		public string FileName { get; set; }
		public long? FileLength { get; set; }
		public DateTime? ModificationTime { get; set; }
		public DateTime? CreationTime { get; set; }
	}

	/// <summary>
	/// How far a file source has read, in bytes and files; totals that are not known are null.
	/// The raw figures count the files as stored, before decompression.
	/// </summary>
	public class FileSourceProgress
	{
		public long ReadBytes { get; set; }
		public long? TotalBytes { get; set; }
		public long CurrentFileReadBytes { get; set; }
		public long? CurrentFileTotalBytes { get; set; }
		public int ReadFilesCount { get; set; }
		public int? TotalFilesCount { get; set; }
		public long ReadRawBytes { get; set; }
		public long? TotalRawBytes { get; set; }
		public int ReadRawFilesCount { get; set; }
		public int? TotalRawFilesCount { get; set; }
	}

	/// <summary>
	/// One or more files read one after another: NextFile moves to the next file, whose content is
	/// then read from CurrentFileStream.
	/// </summary>
	public interface IFileSource : IDisposable
	{
		string SourceUri { get; }

		/// <summary>
		/// The number of files, or 0 when it is not known in advance.
		/// </summary>
		int FileCount { get; }

		int OpenedFilesCount { get; }
		Stream CurrentFileStream { get; }
		StreamFileInfo? CurrentFileInfo { get; }
		long CurrentFilePosition { get; }

		/// <summary>
		/// The bytes read from all files so far.
		/// </summary>
		long AggregatePosition { get; }

		/// <summary>
		/// False when there is no further file.
		/// </summary>
		bool NextFile();

		/// <summary>
		/// The part of the current file read so far, from 0 to 1.
		/// </summary>
		float GetCurrentFileProgress();

		FileSourceProgress GetProgress();
	}

	/// <summary>
	/// Opens the file sources of one kind of URL.
	/// </summary>
	public interface IFileSourceLoader
	{
		IFileSource CreateFileSource(string url);
		IFileSource CreateFileSource(string url, System.Net.ICredentials credentials);
	}

	/// <summary>
	/// Names the URL protocol that a file source loader serves, such as "s3" for "s3://...".
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class UrlProtocolAttribute : Attribute
	{
		public string UrlProtocol { get; }

		public UrlProtocolAttribute(string urlProtocol)
		{
			UrlProtocol = urlProtocol;
		}
	}

	public class FileSourceException : Qualara.Exceptions.QualaraException
	{
		public FileSourceException(string message) : base(message)
		{
		}

		public FileSourceException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
