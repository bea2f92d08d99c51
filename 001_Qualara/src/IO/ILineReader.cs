namespace Qualara.IO
{
    /// <summary>
    /// Reads a text line by line, keeping the current line, and can step back one line.
    /// </summary>
    public interface ILineReader<out T>
    {
        /// <summary>
        /// The line that the last ReadLine returned.
        /// </summary>
        T Line { get; }

        /// <summary>
        /// The number of the current line, counting from 1.
        /// </summary>
        int LineNumber { get; }

        /// <summary>
        /// The next line, or null at the end.
        /// </summary>
        T ReadLine();

        /// <summary>
        /// Makes the next ReadLine return the current line again.
        /// </summary>
        void UnReadLine();
    }
}
