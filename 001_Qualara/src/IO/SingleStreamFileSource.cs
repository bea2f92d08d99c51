/*
 * Presents a single stream as a source that holds one file. The stream is wrapped in a
 * ReadStatisticsStreamWrapper, and PrepareNextFile returns true once and false on every later
 * call. Until that first call, the current file info, position and stream read as null or 0.
 * AggregatePosition always reports the wrapper's position.
 */
using System;
using System.IO;
using JetBrains.Annotations;

namespace Qualara.IO
{
  public class SingleStreamFileSource : FileSourceBase
  {
    protected StreamFileInfo FileInfo;
    private bool openedOnce;

    protected ReadStatisticsStreamWrapper BackStream { get; private set; }

    /// <summary>
    /// Derived classes must call SetBackStream before using any member that touches BackStream,
    /// such as Dispose.
    /// </summary>
    protected SingleStreamFileSource()
    {
    }

    public SingleStreamFileSource([NotNull] Stream stream, StreamFileInfo fileInfo)
    {
      if (stream == null)
        throw new ArgumentNullException(nameof (stream));
      this.SetBackStream(stream);
      this.SourceUri = fileInfo.FileName;
      this.FileInfo = fileInfo;
    }

    public override void Dispose()
    {
      this.BackStream.Dispose();
    }

    protected void SetBackStream(Stream stream)
    {
      this.BackStream = new ReadStatisticsStreamWrapper(stream);
    }

    public override int FileCount => 1;

    public override StreamFileInfo? CurrentFileInfo
    {
      get
      {
        if (!this.openedOnce)
          return new StreamFileInfo?();
        return new StreamFileInfo?(this.FileInfo);
      }
    }

    public override long CurrentFilePosition => !this.openedOnce ? 0L : this.BackStream.Position;

    public override Stream CurrentFileStream => !this.openedOnce ? null : this.BackStream;

    public override long AggregatePosition => this.BackStream.Position;

    protected override bool PrepareNextFile()
    {
      if (this.openedOnce)
        return false;
      this.openedOnce = true;
      return true;
    }

    /// <summary>
    /// A seekable stream's own Length is used first; otherwise the length recorded in the file info
    /// is used, which may be null.
    /// </summary>
    protected override long? TotalFilesSizeInBytes => this.BackStream.CanSeek ? this.BackStream.Length : this.FileInfo.FileLength;
  }
}
