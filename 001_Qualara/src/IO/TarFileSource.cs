/*
 * Walks the file entries of a tar stream, skips directory entries, and exposes the current entry's
 * name, size and modification time along with a stream for its content. One read-statistics
 * wrapper over the tar stream is created on first use and reused for every entry. Dispose releases
 * both the tar stream and the wrapper.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Tar;

namespace Qualara.IO
{
  public class TarFileSource : FileSourceBase
  {
    private readonly TarInputStream tarStream;
    private Stream streamWrapper;
    private TarEntry currentEntry;
    private StreamFileInfo? currentEntryInfo;
    private long processedFilesCumulativeLength;

    public TarFileSource(TarInputStream tarStream)
    {
      this.tarStream = tarStream;
    }

    public override void Dispose()
    {
      this.tarStream.Dispose();
      this.streamWrapper?.Dispose();
    }

    public override int FileCount => 0;

    /// <summary>
    /// Returns null until an entry has been found. Because CurrentFilePosition reads this property,
    /// asking for the position can also create the wrapper.
    /// </summary>
    public override Stream CurrentFileStream => this.currentEntry == null ? null : this.streamWrapper ?? (this.streamWrapper = new IndisposableWithReadStatisticsStreamWrapper(this.tarStream));

    public override StreamFileInfo? CurrentFileInfo => this.currentEntryInfo;

    public override long CurrentFilePosition => this.CurrentFileStream?.Position ?? 0L;

    public override long AggregatePosition => this.processedFilesCumulativeLength;

    protected override bool PrepareNextFile()
    {
      // AggregatePosition grows only here, by the full size of the entry being left. The first
      // call adds 0; after entries of 100 and 50 bytes, moving to the third makes it 150.
      this.processedFilesCumulativeLength += this.currentEntryInfo?.FileLength.GetValueOrDefault() ?? 0L;
      do
      {
        this.currentEntry = this.tarStream.GetNextEntry();
        if (this.currentEntry == null)
          return false;
      }
      while (this.currentEntry.IsDirectory);
      this.currentEntryInfo = new StreamFileInfo?(new StreamFileInfo()
      {
        FileName = this.currentEntry.Name,
        FileLength = this.currentEntry.Size,
        ModificationTime = this.currentEntry.ModTime
      });
      return true;
    }

    /// <summary>
    /// A length is only available from a seekable tar stream; otherwise the total is reported as
    /// unknown.
    /// </summary>
    protected override long? TotalFilesSizeInBytes => this.tarStream.CanSeek ? this.tarStream.Length : null;
  }
}
