/*
 * Two read-only streams over one column of the data reader's current row. The blob stream reads
 * bytes through GetBytes at its own running position on each Read, so it can only move forward.
 * The clob stream reads the whole string when it is built and keeps its UTF-8 bytes in memory.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Text;

namespace Qualara.Db
{
    /// <summary>
    /// A binary column of the current row read as a stream, in chunks through the reader.
    /// </summary>
    public class QualaraDbBlob : Stream
    {
        private readonly DbDataReader reader;
        private readonly int ordinal;
        private long position;

        public QualaraDbBlob(DbDataReader reader, int ordinal)
        {
            this.reader = reader;
            this.ordinal = ordinal;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // A null column reads as an empty stream, since returning 0 tells callers the end is
            // reached.
            if (reader.IsDBNull(ordinal))
                return 0;
            // Each call continues from position; e.g. after two reads of 4096 bytes, the next asks
            // from offset 8192.
            var n = (int) reader.GetBytes(ordinal, position, buffer, offset, count);
            position += n;
            return n;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        /// <summary>
        /// A null buffer makes GetBytes return the field's total length in bytes.
        /// </summary>
        public override long Length => reader.IsDBNull(ordinal) ? 0 : reader.GetBytes(ordinal, 0, null, 0, 0);

        public override long Position
        {
            get => position;
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }

    /// <summary>
    /// A text column of the current row read as a stream of its UTF-8 bytes.
    /// </summary>
    public class QualaraDbClob : MemoryStream
    {
        /// <summary>
        /// The false argument makes the memory stream read-only.
        /// </summary>
        public QualaraDbClob(DbDataReader reader, int ordinal)
            : base(reader.IsDBNull(ordinal) ? new byte[0] : Encoding.UTF8.GetBytes(reader.GetString(ordinal)), false)
        {
        }
    }
}
