using System;
using System.Collections.Generic;
using System.IO;

namespace NorveRel.Files
{
    /// <summary>
    /// Disposable file access abstraction that takes paths as strings and uses the System.IO mode,
    /// access and share enums.
    /// </summary>
    public interface IFileSystem : IDisposable
    {
        string NormalizePath(string path);

        bool FileExists(string path);

        bool DirectoryExists(string path);

        /// <summary>
        /// Returns an IList of directory paths under path.
        /// </summary>
        IList<string> ListDirectories(string path);

        IList<string> ListFiles(string path);

        /// <summary>
        /// The returned Stream is IDisposable, and the caller closes it once done.
        /// </summary>
        Stream OpenStream(string path, 
                          FileMode fileMode, 
                          FileAccess access, 
                          FileShare share);

        /// <summary>
        /// Delete a single file.
        /// </summary>
        /// <param name="path">Path to a file to delete.</param>
        /// <param name="lenient">If true don't retry and don't throw an exception if deletion is unsuccessful. Make sure 'path' points to a file and not a directory.</param>
        /// <returns></returns>
        bool DeleteFile(string path, bool lenient = true);

        /// <summary>
        /// Delete a directory. May be it size can be very large so the method can return before
        /// the process is over.  
        /// </summary>
        /// <param name="path">Path to a directory to delete.</param>
        /// <param name="inBackground">Delete the files in the background and return immediately. Return false immediately
        /// if inBackground is false and lenient is true and deletion is unsuccessful.</param>
        /// <param name="lenient">If true don't retry and don't throw an exception if deletion is unsuccessful. Return false
        /// immediately if deletion is unsuccessful in this case.</param>
        /// <returns>True when successfull.</returns>
        bool DeleteDirectory(string path, bool inBackground = true, bool lenient = true);

        /// <summary>
        /// Whole-file byte and text helpers that read or write the entire content in one call.
        /// </summary>
        void WriteAllBytes(string path, byte[] bytes);

        byte[] ReadAllBytes(string path);

        void WriteAllText(string path, string text);

        /// <summary>
        /// Counterpart of WriteAllText for reading.
        /// </summary>
        string ReadAllText(string path);
    }
}
