using System.IO;

namespace Qualara.IO
{
    /// <summary>
    /// A stream whose written data takes effect only when it is closed with commit; closing
    /// without commit (or disposing before closing) throws the data away.
    /// </summary>
    public abstract class CommittableStream : Stream
    {
        public abstract void Close(bool commit);
    }

    /// <summary>
    /// Writes to a temporary file beside the target, and on commit puts it in the target's place,
    /// so a reader never sees a half-written file.
    /// </summary>
    public class CommittableFileStream : CommittableStream
    {
        private readonly string filePath;
        private readonly string tempPath;
        private readonly FileStream inner;
        private bool closed;

        public CommittableFileStream(string filePath)
        {
            this.filePath = filePath;
            tempPath = filePath + ".tmp";
            inner = new FileStream(tempPath, FileMode.Create, FileAccess.ReadWrite);
        }

        public override void Close(bool commit)
        {
            if (closed)
                return;
            closed = true;
            inner.Dispose();
            if (commit)
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
                File.Move(tempPath, filePath);
            }
            else
            {
                File.Delete(tempPath);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !closed)
                Close(false);
            base.Dispose(disposing);
        }

        public override bool CanRead => inner.CanRead;
        public override bool CanSeek => inner.CanSeek;
        public override bool CanWrite => inner.CanWrite;
        public override long Length => inner.Length;

        public override long Position
        {
            get => inner.Position;
            set => inner.Position = value;
        }

        public override void Flush() => inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
        public override void SetLength(long value) => inner.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
    }
}
