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
        public override string ToString()
        {
            using (var reader = new StreamReader(new MemoryStream(ToArray(), false), Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
