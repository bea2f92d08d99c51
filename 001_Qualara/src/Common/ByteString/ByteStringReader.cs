/*
 * Splits a byte stream into lines held as ByteStrings, reading through a reusable buffer whose
 * unconsumed part runs from bufferPos to bufferEnd. ReadLine copies bytes up to each '\n' into a
 * builder, refilling the buffer as often as one line needs, and updates Line and LineNumber on
 * every call. UnReadLine makes the next ReadLine return the last line once more.
 */
using System;
using System.IO;
using Qualara.IO;

namespace Qualara.Common.ByteString {
    /// <summary>
    /// Reads a stream line by line as ByteStrings, without decoding it. Lines end at '\n'; a '\r'
    /// before it is dropped. A UTF-8 byte order mark at the start is skipped when asked.
    /// </summary>
    public class ByteStringReader : ILineReader<ByteString>, IDisposable {
        private Stream stream;
        private readonly byte[] buffer;
        private int bufferPos;
        private int bufferEnd;
        /// <summary>
        /// Stays true until the first fill, so the byte order mark is looked for only once.
        /// </summary>
        private bool atStart = true;
        private readonly bool skipByteOrderMark;
        /// <summary>
        /// Set by UnReadLine so that the next ReadLine returns Line again instead of reading.
        /// </summary>
        private bool unread;

        public ByteStringReader(Stream stream, bool detectEncodingFromByteOrderMarks = true, int bufferSize = 65536) {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            // The buffer is at least 16 bytes, whatever bufferSize asks for.
            buffer = new byte[Math.Max(16, bufferSize)];
            skipByteOrderMark = detectEncodingFromByteOrderMarks;
        }

        public ByteString Line { get; private set; }

        public int LineNumber { get; private set; }

        private bool Fill() {
            // After Dispose nothing more is read, so ReadLine returns only what is already
            // buffered and then null.
            if (stream == null)
                return false;
            bufferPos = 0;
            bufferEnd = stream.Read(buffer, 0, buffer.Length);
            return bufferEnd > 0;
        }

        public ByteString ReadLine() {
            if (unread) {
                unread = false;
                LineNumber++;
                return Line;
            }
            var line = new ByteStringBuilder(128);
            // Tells an empty line apart from the end of the stream: null is returned only when no
            // byte at all was available.
            var any = false;
            while (true) {
                if (bufferPos >= bufferEnd && !Fill())
                    break;
                if (atStart) {
                    atStart = false;
                    // On the first fill bufferPos is 0, so the mark is checked at the start of the
                    // buffer. A first read of fewer than 3 bytes is not checked.
                    if (skipByteOrderMark && bufferEnd - bufferPos >= 3 && buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF)
                        bufferPos += 3;
                }
                any = true;
                var newline = Array.IndexOf(buffer, (byte) '\n', bufferPos, bufferEnd - bufferPos);
                // With no '\n' left in the buffer, the whole rest joins the line and the loop
                // refills. A line can therefore span many fills, and a last line without '\n' is
                // still returned.
                if (newline == -1) {
                    line.Append(buffer, bufferPos, bufferEnd - bufferPos);
                    bufferPos = bufferEnd;
                    continue;
                }
                line.Append(buffer, bufferPos, newline - bufferPos);
                bufferPos = newline + 1;
                break;
            }
            if (!any) {
                Line = null;
                return null;
            }
            var length = line.Length;
            // Only a '\r' at the line's end is dropped, so "a\r\n" gives "a"; a '\r' anywhere else
            // stays.
            if (length > 0 && line[length - 1] == '\r')
                length--;
            Line = new ByteString(line.GetBuffer(), length);
            LineNumber++;
            return Line;
        }

        public void UnReadLine() {
            // Only one line can be pushed back, and only after a line was read; a second call in a
            // row throws.
            if (Line == null || unread)
                throw new InvalidOperationException("Only the line just read can be read again");
            unread = true;
            LineNumber--;
        }

        public void Dispose() {
            stream?.Dispose();
            stream = null;
        }
    }
}
