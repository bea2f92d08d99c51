using System.IO;
using System.Text;

namespace Qualara.GUI.HugeTextBox
{
    /// <summary>
    /// Implements text providet for large ASCII file
    /// </summary>
    public class FileTextProvider : ITextProvider
    {
        private readonly string fileName;

        private long length;

        /// <summary>
        /// The length is read once here, so growth or truncation of the file afterwards is not
        /// seen.
        /// </summary>
        public FileTextProvider(string fileName)
        {
            this.fileName = fileName;

            using (var fs = new FileStream(this.fileName, FileMode.Open, FileAccess.Read))
            {
                length = fs.Length;
            }
        }

        /// <summary>
        /// Return length of all text
        /// </summary>
        public int TextLength
        {
            // The cast truncates for files of 2 GB or more, so TextLength is only meaningful below
            // int.MaxValue bytes.
            get { return (int) length; }
        }

        /// <summary>
        /// Return text fragment started from start position (at char length)
        /// </summary>
        public string GetSubString(int start, int length)
        {
            //create new fs, because we want to use this method from other thread 
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                fs.Seek(start, SeekOrigin.Begin);
                // One byte per character: positions are byte offsets, which holds only for
                // single-byte ASCII text.
                var bytes = new byte[length];
                // Read may return fewer bytes than asked; the unfilled tail stays zero and decodes
                // as NUL characters.
                fs.Read(bytes, 0, length);
                return Encoding.ASCII.GetString(bytes);
            }
        }
    }
}
