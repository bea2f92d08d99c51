/*
 * Tracks the files of a source and the bytes read from them. NextFile asks the subclass to open
 * the next file and counts it, and progress is built from the subclass's positions and lengths.
 * LocalFilesSource provides these for one local file or a directory. It opens one file at a time
 * and adds each closed file's length to a running total.
 */
using System;
using System.IO;

namespace Qualara.IO
{
	/// <summary>
	/// What every file source shares: counting the files opened, and progress from positions and
	/// lengths. A subclass moves to its next file in PrepareNextFile.
	/// </summary>
	public abstract class FileSourceBase : IFileSource
	{
		public string SourceUri { get; protected set; }
		public int OpenedFilesCount { get; private set; }

		public abstract void Dispose();
		public abstract int FileCount { get; }
		public abstract Stream CurrentFileStream { get; }
		public abstract StreamFileInfo? CurrentFileInfo { get; }
		public abstract long CurrentFilePosition { get; }
		public abstract long AggregatePosition { get; }

		/// <summary>
		/// The length of all files together, or null when it is not known.
		/// </summary>
		protected abstract long? TotalFilesSizeInBytes { get; }

		protected abstract bool PrepareNextFile();

		public bool NextFile()
		{
			if (!PrepareNextFile())
				return false;
			// Only files the subclass actually opened are counted, so a false return leaves the
			// count unchanged.
			OpenedFilesCount++;
			return true;
		}

		public virtual float GetCurrentFileProgress()
		{
			var length = CurrentFileInfo?.FileLength;
			if (length == null || length <= 0)
				return 0f;
			// Progress is 0 with no file or an empty one, and is capped at 1; 150 bytes read of a
			// 100-byte file reports 1.
			return Math.Min((float) CurrentFilePosition / length.Value, 1f);
		}

		public virtual FileSourceProgress GetProgress()
		{
			var total = TotalFilesSizeInBytes;
			// A file count of 0 is reported as an unknown total; the raw figures repeat the same
			// numbers.
			var fileCount = FileCount;
			return new FileSourceProgress
			{
				ReadBytes = AggregatePosition,
				TotalBytes = total,
				CurrentFileReadBytes = CurrentFilePosition,
				CurrentFileTotalBytes = CurrentFileInfo?.FileLength,
				ReadFilesCount = OpenedFilesCount,
				TotalFilesCount = fileCount > 0 ? fileCount : null,
				ReadRawBytes = AggregatePosition,
				TotalRawBytes = total,
				ReadRawFilesCount = OpenedFilesCount,
				TotalRawFilesCount = fileCount > 0 ? fileCount : null
			};
		}
	}

	/// <summary>
	/// Local files: one file, or every file of a directory in name order.
	/// </summary>
	public class LocalFilesSourceLoader : IFileSourceLoader
	{
		public IFileSource CreateFileSource(string url)
		{
			return new LocalFilesSource(url);
		}

		public IFileSource CreateFileSource(string url, System.Net.ICredentials credentials)
		{
			// Credentials are ignored for local paths.
			return CreateFileSource(url);
		}
	}

	public class LocalFilesSource : FileSourceBase
	{
		private readonly FileInfo[] files;
		/// <summary>
		/// Stays at -1 until the first NextFile, so CurrentFileInfo is null until then.
		/// </summary>
		private int index = -1;
		private ReadStatisticsStreamWrapper stream;
		private long previousFilesLength;

		public LocalFilesSource(string url)
		{
			var path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
			SourceUri = url;
			if (Directory.Exists(path))
			{
				files = new DirectoryInfo(path).GetFiles();
				// Ordinal name order keeps the sequence independent of culture; only the
				// directory's top-level files are included.
				Array.Sort(files, (a, b) => string.CompareOrdinal(a.Name, b.Name));
			}
			else if (File.Exists(path))
				files = new[] {new FileInfo(path)};
			else
				throw new FileSourceException($"No such file or directory: '{path}'");
		}

		public override void Dispose()
		{
			stream?.Dispose();
			stream = null;
		}

		public override int FileCount => files.Length;
		public override Stream CurrentFileStream => stream;

		public override StreamFileInfo? CurrentFileInfo => index >= 0 && index < files.Length
			? new StreamFileInfo {FileName = files[index].Name, FileLength = files[index].Length, ModificationTime = files[index].LastWriteTime, CreationTime = files[index].CreationTime}
			: null;

		public override long CurrentFilePosition => stream?.Position ?? 0;
		/// <summary>
		/// With files of 100 and 50 bytes and 20 bytes read of the second, this is 100 + 20 = 120.
		/// </summary>
		public override long AggregatePosition => previousFilesLength + CurrentFilePosition;

		protected override long? TotalFilesSizeInBytes
		{
			get
			{
				long total = 0;
				foreach (var file in files)
					total += file.Length;
				return total;
			}
		}

		protected override bool PrepareNextFile()
		{
			if (stream != null)
			{
				// The closed file's full length is added even if it was not read to the end.
				previousFilesLength += files[index].Length;
				stream.Dispose();
				stream = null;
			}
			if (++index >= files.Length)
				return false;
			stream = new ReadStatisticsStreamWrapper(files[index].OpenRead());
			return true;
		}
	}
}
