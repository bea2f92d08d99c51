using System;
using System.IO;
using System.Text;

namespace Qualara.IO
{
    /// <summary>
    /// A text file read line by line, with the current line kept in Line and one line of push-back.
    /// </summary>
    public class QualaraInFile : ILineReader<string>, IDisposable
    {
        private TextReader reader;
        private bool unread;

        public QualaraInFile(TextReader reader)
        {
            this.reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        public QualaraInFile(Stream stream) : this(new StreamReader(stream, Encoding.UTF8, true))
        {
        }

        public QualaraInFile(string fileName) : this(new StreamReader(fileName, Encoding.UTF8, true))
        {
            Name = fileName;
        }

        public QualaraInFile(FileInfo file) : this(file.FullName)
        {
        }

        /// <summary>
        /// The file name, when read from a file.
        /// </summary>
        public string Name { get; }

        public string Line { get; private set; }

        public int LineNumber { get; private set; }

        public string ReadLine()
        {
            if (unread)
            {
                unread = false;
                LineNumber++;
                return Line;
            }
            Line = reader?.ReadLine();
            if (Line != null)
                LineNumber++;
            return Line;
        }

        public void UnReadLine()
        {
            if (Line == null || unread)
                throw new InvalidOperationException("Only the line just read can be read again");
            unread = true;
            LineNumber--;
        }

        public void Dispose()
        {
            reader?.Dispose();
            reader = null;
        }
    }

    /// <summary>
    /// A text file written in UTF-8.
    /// </summary>
    public class QualaraOutFile : StreamWriter
    {
        public QualaraOutFile(string fileName, bool append) : base(fileName, append, new UTF8Encoding(false))
        {
        }

        public QualaraOutFile(Stream stream) : base(stream, new UTF8Encoding(false))
        {
        }
    }
}
