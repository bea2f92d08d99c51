/*
 * Turns a raw file source into a source over the files inside it. Each raw file is opened through
 * a decompressor chosen from its file name, and the inner files are exposed as this source's
 * files. PrepareNextFile first asks the current decompressor for its next inner file. When that
 * runs out, it disposes the decompressor, advances the raw source and builds a new decompressor
 * over the raw file's stream, repeating until the raw source is exhausted. Positions and progress
 * are reported both for the decompressed data and, through the Raw members, for the compressed
 * input.
 */
using System;
using System.IO;
using System.IO.Compression;
using Qualara.Common;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Tar;
using JetBrains.Annotations;

namespace Qualara.IO
{
	[PublicAPI]
	public interface IFileSourceWithDecompression : IFileSource
	{
		StreamFileInfo? CurrentRawFileInfo { get; }
		long CurrentRawFilePosition { get; }
		long RawAggregatePosition { get; }
	}

	[PublicAPI]
	public class FileSourceWithDecompression : FileSourceBase, IFileSourceWithDecompression
	{
		[NotNull] protected readonly IFileSource rawFileSource;

		/// <summary>
		/// Source over the contents of the current raw file. It is null before the first file and
		/// after the raw source runs out.
		/// </summary>
		protected IFileSource Decompressor;

		/// <summary>
		/// Declared length of the inner file currently open. It is added to the cumulative total on
		/// the next request. For example, inner files of 100 and 50 bytes, read to position 20 of
		/// the second, give an AggregatePosition of 120.
		/// </summary>
		private long latestDecompressedFileSize;
		private long previouslyDecompressedFilesCumulativeLength;

		public FileSourceWithDecompression([NotNull] IFileSource rawFileSource)
		{
			this.rawFileSource = rawFileSource;
			SourceUri = this.rawFileSource.SourceUri;
		}

		public override void Dispose()
		{
			rawFileSource?.Dispose();
			Decompressor?.Dispose();
		}

		public override int FileCount
		{
			get
			{
				// The inner file count is used only when there is a single raw file, because a
				// decompressor exists only for the current raw file.
				if (rawFileSource.FileCount == 1 && Decompressor != null)
					return Decompressor.FileCount;
				return rawFileSource.FileCount;
			}
		}

		public override Stream CurrentFileStream => Decompressor?.CurrentFileStream;

		public override StreamFileInfo? CurrentFileInfo => Decompressor?.CurrentFileInfo;

		public override long CurrentFilePosition => Decompressor?.CurrentFilePosition ?? 0;

		public override long AggregatePosition =>
			previouslyDecompressedFilesCumulativeLength + (Decompressor?.CurrentFilePosition ?? 0);

		public StreamFileInfo? CurrentRawFileInfo => rawFileSource.CurrentFileInfo;

		public long CurrentRawFilePosition => rawFileSource.CurrentFilePosition;

		public long RawAggregatePosition => rawFileSource.AggregatePosition;

		public override float GetCurrentFileProgress()
		{
			float progress = base.GetCurrentFileProgress();

			var indirectProgress = 0f;
			// Decompressed lengths are often unknown, so progress through the compressed input
			// also counts. For example, 300 of 1200 raw bytes read gives 0.25, and the larger of
			// the two values is returned.
			var rawPosition = CurrentRawFilePosition;
			if ((rawPosition > 0) &&
			    (CurrentRawFileInfo?.FileLength > 0))
			{
				indirectProgress = Math.Min((float)rawPosition / CurrentRawFileInfo.Value.FileLength.Value, 1f);
			}

			return Math.Max(progress, indirectProgress);
		}

		protected override bool PrepareNextFile()
		{
			// Loops because a raw file can yield no inner files, such as an empty archive, and the
			// next raw file is then tried.
			while (true)
			{
				if (LoadNextFileFromDecompressor()) return true;
				if (!LoadNextFileAndCreateDecompressor()) break;
			}

			return false;
		}

		/// <summary>
		/// The total decompressed size cannot be known in advance, so it is reported as unknown.
		/// </summary>
		protected override long? TotalFilesSizeInBytes => null;

		public override FileSourceProgress GetProgress()
		{
			var rawProgress = rawFileSource.GetProgress();

			var progress = new FileSourceProgress
			{
				ReadBytes = AggregatePosition,
				TotalBytes = null,
				CurrentFileReadBytes = CurrentFilePosition,
				CurrentFileTotalBytes = CurrentFileInfo?.FileLength,
				ReadFilesCount = OpenedFilesCount,
				TotalFilesCount = null,
				ReadRawBytes = rawProgress.ReadBytes,
				TotalRawBytes = rawProgress.TotalBytes,
				ReadRawFilesCount = rawProgress.ReadFilesCount,
				TotalRawFilesCount = rawProgress.TotalRawFilesCount
			};

			return progress;
		}

		private bool LoadNextFileAndCreateDecompressor()
		{
			// The old decompressor is disposed before the raw source moves on, since it reads from
			// the raw file's stream.
			if (Decompressor != null)
			{
				Decompressor.Dispose();
				Decompressor = null;
			}

			if (!rawFileSource.NextFile())
				return false;

			StreamFileInfo? fileInfo = rawFileSource.CurrentFileInfo;
			if (fileInfo == null)
				throw new IOException("Failed to read file info from loader");

			// The decompressor reads from the raw source's current stream, which is why it is
			// rebuilt each time the raw source advances.
			Decompressor = CreateDecompressedSource(fileInfo.Value, rawFileSource.CurrentFileStream);
			return true;
		}

		private bool LoadNextFileFromDecompressor()
		{
			// Runs on every call, even with no decompressor, so each finished inner file's length
			// is added once. A missing length counts as 0.
			previouslyDecompressedFilesCumulativeLength += latestDecompressedFileSize;
			latestDecompressedFileSize = 0;
			if (Decompressor == null)
				return false;
			if (!Decompressor.NextFile())
				return false;
			latestDecompressedFileSize = Decompressor.CurrentFileInfo?.FileLength ?? default;
			return true;
		}

		private IFileSource CreateDecompressedSource([NotNull] StreamFileInfo fileInfo, [NotNull] Stream inStream)
		{
			string name = fileInfo.FileName;
			// The order of the checks matters: ".tar.gz" is tested before ".gz" and ".tar.bz2"
			// before ".bz2", otherwise an archive would be exposed as one stream. Matching is
			// case-sensitive.
			if (name.EndsWith(".tar")) return new TarFileSource(new TarInputStream(inStream));

			if (name.EndsWith(".tar.gz") || name.EndsWith(".tgz"))
				return new TarFileSource(new TarInputStream(new BgzfStream(new PreviewingStream(inStream, 131072))));

			if (name.EndsWith(".gz"))
			{
				// Drops the 3-character ".gz" suffix for the inner name, so "reads.fq.gz" becomes
				// "reads.fq". The length is left unset.
				var newFileInfo = new StreamFileInfo {FileName = name.Remove(name.Length - 3)};
				Stream readAheadStream = new PreviewingStream(inStream, 131072);
				return new SingleStreamFileSource(new BgzfStream(readAheadStream), newFileInfo);
			}

			if (name.EndsWith(".tar.bz2"))
				return new TarFileSource(new TarInputStream(new BZip2InputStream(new BufferedStream(inStream))));

			if (name.EndsWith(".bz2"))
			{
				var newFileInfo = new StreamFileInfo {FileName = name.Remove(name.Length - 4)};
				return new SingleStreamFileSource(new BZip2InputStream(new BufferedStream(inStream)), newFileInfo);
			}

			if (name.EndsWith(".zip")) return new ZipFileSource(inStream);

			// A name with no recognised extension passes through unchanged as a single file.
			return new SingleStreamFileSource(inStream, fileInfo);
		}
	}
}
