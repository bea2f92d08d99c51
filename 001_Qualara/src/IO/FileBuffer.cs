/*
 * Provides two buffers that are written once and then read, behind IFileBuffer. One keeps the
 * bytes in memory and the other writes to a file at a given path. Extension methods wrap their
 * streams as QualaraInFile and QualaraOutFile. A buffer accepts one OpenWrite. The first OpenRead
 * ends the writing phase by closing the output stream, and from then on OpenWrite throws
 * FileBufferModeException until Clear resets the buffer. Streams returned by OpenRead are not
 * tracked, so the caller must dispose them.
 */
using Qualara.Exceptions;
using System.IO;

namespace Qualara.IO
{
	public class FileBufferModeException : QualaraException
	{
		public FileBufferModeException(string message) : base(message) { }
	}

	/// <summary>
	/// Holds a binary stream without associated file.
	/// Can be used to test things that work with files but
	/// do not benefit from writing to disk.
	/// </summary>
	public class InMemoryBuffer : IFileBuffer
    {
        /// <summary>
        /// Non-null only during the writing phase. It is the same stream the caller received from
        /// OpenWrite.
        /// </summary>
        private MemoryStream outputStream;
        /// <summary>
        /// Holds the contents taken by the first OpenRead. Once set, it blocks OpenWrite until
        /// Clear, and later reads see this same content.
        /// </summary>
        private byte[] bytes;

        public InMemoryBuffer()
        {
            this.outputStream = null;
            this.bytes = null;
        }

        public Stream OpenWrite()
        {
            if (this.bytes != null) throw new FileBufferModeException("The stream is already open for reading.");
            if (this.outputStream != null) throw new FileBufferModeException("The stream is already open for writing.");
            this.outputStream = new MemoryStream();
            return this.outputStream;
        }

        public Stream OpenRead()
        {
            if (this.outputStream != null)
            {
                // MemoryStream.ToArray still works after Close, so the written bytes are copied
                // out after the writer is closed.
                this.outputStream.Close();
                this.bytes = this.outputStream.ToArray();
                this.outputStream.Dispose();
                this.outputStream = null;
            }
            else if (this.bytes == null) // If no data has been written, then create an empty array.
            {
                // Reading before any write yields an empty stream. Reading again after a read
                // returns the content that was frozen by the first read.
                this.bytes = new byte[0];
            }
            // Each read gets a new stream over the shared array, so several readers can each start
            // at position 0.
            return new MemoryStream(this.bytes);
        }

        public void Clear()
        {
            if (this.outputStream != null)
            {
                this.outputStream.Dispose();
                this.outputStream = null;
            }
            this.bytes = null;
        }

        public void Dispose()
        {
            this.Clear();
        }
    }

	/// <summary>
	/// Holds a binary stream in a temporary file
	/// </summary>
	public class FileStreamBuffer : IFileBuffer
    {
        private readonly string filePath;
        private Stream outputStream;
        /// <summary>
        /// Set by OpenRead and reset by Clear. While set, OpenWrite refuses to start, so a file
        /// being read is not recreated.
        /// </summary>
        private bool isReading;

        public FileStreamBuffer(string filePath)
        {
            this.filePath = filePath;
            this.outputStream = null;
            this.isReading = false;
        }

        private void DeleteFile()
        {
            if (File.Exists(this.filePath)) File.Delete(this.filePath);
        }

        public Stream OpenWrite()
        {
            if (this.isReading) throw new FileBufferModeException("The file is already open for reading.");
            if (this.outputStream != null) throw new FileBufferModeException("The file is already open for writing.");
            // FileMode.Create truncates an existing file at the path, so a new write replaces any
            // earlier content.
            this.outputStream = new FileStream(this.filePath, FileMode.Create, FileAccess.Write);
            return this.outputStream;
        }

        private void CloseOutputStream()
        {
            if (this.outputStream != null)
            {
                this.outputStream.Close();
                this.outputStream.Dispose();
                this.outputStream = null;
            }
        }

        public Stream OpenRead()
        {
            // Closing the writer first puts its data in the file before it is opened for reading.
            // Calling OpenRead again just opens another reader on the same file.
            this.CloseOutputStream();
            this.isReading = true;
            return new FileStream(this.filePath, FileMode.Open, FileAccess.Read);
        }

        public void Clear()
        {
            this.CloseOutputStream();
            this.isReading = false;
        }

        public void Dispose()
        {
            this.Clear();
            this.isReading = false;
        }
    }

	public static class FileBufferExtensions
    {
        public static QualaraInFile OpenQualaraInFile(this IFileBuffer buffer)
        {
            return new QualaraInFile(buffer.OpenRead());
        }
        public static QualaraOutFile OpenQualaraOutFile(this IFileBuffer buffer)
        {
            return new QualaraOutFile(buffer.OpenWrite());
        }
    }
}
