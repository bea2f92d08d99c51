using System.IO;
using System.Text;

namespace Qualara.IO
{
    /// <summary>
    /// A memory stream whose text, read as UTF-8 (or as its byte order mark says), is given by
    /// ToString; it can still be read after the writer that filled it has closed it.
    /// </summary>
    public class StringStream : MemoryStream
    {
        public StringStream()
        {
        }

        /// <summary>
        /// A stream to read the text from, as UTF-8 bytes.
        /// </summary>
        public StringStream(string text) : base(Encoding.UTF8.GetBytes(text ?? string.Empty))
        {
        }

        public override string ToString()
        {
            using (var reader = new StreamReader(new MemoryStream(ToArray(), false), Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
