using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;

namespace Qualara.IO
{
	/// <summary>
	/// A FileSource giving the files contained in a zip stream.
	/// </summary>
	public class ZipFileSource : FileSourceBase
	{
		private readonly ZipInputStream zipStream;
		private Stream streamWrapper; // Non-null iff CurrentFileStream has been accessed.
		private ZipEntry currentEntry; // Null iff CurrentFileStream == null.
		private StreamFileInfo? currentEntryInfo; // Null iff CurrentFileStream == null.
		private long processedFilesCumulativeLength;

		public ZipFileSource( Stream inStream )
		{
			// With IsStreamOwner set, disposing the zip stream also closes the stream passed in.
			this.zipStream = new ZipInputStream( inStream ) { IsStreamOwner = true };
		}

		#region PrepareStorageSource Methods
		public override void Dispose()
		{
			zipStream.Dispose();
			streamWrapper?.Dispose();
		}
		#endregion

		#region StorageSource Methods
		public override int FileCount
		{
			// Always 0, because a forward-only zip stream cannot count its entries without reading
			// them all.
			get { return 0; }
		}

		public override Stream CurrentFileStream
		{
			get {
				if ( currentEntry == null ) {
					return null;
				}
				// One wrapper is shared by every entry, because each entry is read from the same
				// zip stream. The wrapper cannot be disposed, so callers cannot close the zip
				// stream mid-archive.
				return streamWrapper ?? ( streamWrapper = new IndisposableWithReadStatisticsStreamWrapper( zipStream ) );
			}
		}

		public override StreamFileInfo? CurrentFileInfo
		{
			get
			{
				return this.currentEntryInfo;
			}
		}

		public override long CurrentFilePosition
		{
			// Gives 0 when no entry is current.
			get { return CurrentFileStream?.Position ?? 0; }
		}

		public override long AggregatePosition
		{
			get { return processedFilesCumulativeLength; }
		}

		protected override bool PrepareNextFile()
		{
			// Adds the previous entry's declared size before moving on. AggregatePosition
			// therefore counts only finished entries, and stays 0 until the second call.
			processedFilesCumulativeLength += currentEntryInfo?.FileLength ?? default;
			// Only interested in files (not 'directory entries')
			do {
				// Directory entries are skipped, so a zip holding only directories yields no
				// files.
				currentEntry = zipStream.GetNextEntry();
				if ( currentEntry == null ) {
					// No more files.
					return false;
				}
			} while ( currentEntry.IsDirectory );
			// Entry.Size comes from the zip header and can be -1 when the header gives no size.
			// That value then flows into AggregatePosition.
			currentEntryInfo = new StreamFileInfo { FileName = currentEntry.Name, FileLength = currentEntry.Size, ModificationTime = currentEntry.DateTime };
			return true;
		}

		protected override long? TotalFilesSizeInBytes
		{
			get { return null; } // Expensive; as an unusual feature, don't support it.
		}
		#endregion
	}
}
