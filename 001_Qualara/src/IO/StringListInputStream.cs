using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Qualara.Threading;

namespace Qualara.IO
{
    /// <summary>
    /// Reads, one at a time, the strings of a stream in the plain format of
    /// <see cref="StringListCompressor"/>: each string followed by a NUL, to the end of the
    /// stream. A last string without its NUL is still read. Enumeration stops early when the task
    /// is cancelled.
    /// </summary>
    public class StringListInputStream : IEnumerable<string>, IDisposable
    {
        private readonly Stream stream;
        private readonly ICancellableTask status;
        private readonly bool streamOwner;

        public StringListInputStream(Stream inputStream, ICancellableTask status = null, bool streamOwner = true)
        {
            stream = inputStream ?? throw new ArgumentNullException(nameof(inputStream));
            this.status = status;
            this.streamOwner = streamOwner;
        }

        public IEnumerator<string> GetEnumerator()
        {
            var reader = new StreamReader(stream, StringListCompressor.DEFAULT_ENCODING, false, 4096, true);
            var buf = new StringBuilder();
            int ch;
            while (status == null || !status.IsCancelled())
            {
                buf.Length = 0;
                while ((ch = reader.Read()) > 0)
                    buf.Append((char) ch);
                if (ch < 0 && buf.Length == 0)
                    yield break;
                yield return buf.ToString();
                if (ch < 0)
                    yield break;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            if (streamOwner)
                stream.Dispose();
        }
    }
}
