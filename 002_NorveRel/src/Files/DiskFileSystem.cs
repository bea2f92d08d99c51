using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace NorveRel.Files {
   public class DiskFileSystem : IFileSystem {
      public readonly string Root;
      public readonly char DirectorySeparator;

      private readonly object dirDeleteLock;
      private int dirDeleteCount;
      private bool disposed;

      public DiskFileSystem(string root, char directorySeparator = '\0') {
         Root = root;

         // '\0' means "use the platform separator".
         DirectorySeparator = directorySeparator == '\0' ? Path.DirectorySeparatorChar : directorySeparator;
         dirDeleteLock = new object();
         dirDeleteCount = 0;
         disposed = false;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public string NormalizePath(string path) {
         if (!string.IsNullOrEmpty(Root)) {
            // Path.Combine returns path unchanged when path is rooted, so absolute paths bypass
            // Root.
            path = Path.Combine(Root, path);
         }

         return this.NormalizePath(path, DirectorySeparator);
      }

      public bool FileExists(string path) {
         return File.Exists(NormalizePath(path));
      }

      public bool DirectoryExists(string path) {
         return Directory.Exists(NormalizePath(path));
      }

      public IList<string> ListDirectories(string path) {
         return Directory.GetDirectories(NormalizePath(path));
      }

      public IList<string> ListFiles(string path) {
         return Directory.GetFiles(NormalizePath(path));
      }

      /// <exception cref="ArgumentException">The path is empty, contains only white spaces, or contains one or more of the invalid characters defined in <see cref="System.IO.Path.GetInvalidPathChars"/>. -or-<see cref="F:System.IO.FileMode.Append"/> is specified while <paramref name="access"/> is <see cref="F:System.IO.FileAccess.Read"/>.</exception>
      /// <exception cref="ArgumentNullException"> <paramref name="path"/> is <see langword="null"/>.</exception>
      /// <exception cref="ArgumentOutOfRangeException"><paramref name="fileMode"/> contains an invalid value. </exception>
      /// <exception cref="UnauthorizedAccessException"> Access for the path is denied. -or-The file is an executable file, such as .exe or .com file. To create a file with those extensions, use the <see cref="File.WriteAllBytes(string,byte[])"/> method to write a byte array to the file, then use either the <see cref="File.SetAttributes(string,FileAttributes)"/> method with <see cref="FileAttributes.Normal"/> as the value to set the file attribute or do not specify, since this file attribute is the default value.</exception>
      /// <exception cref="DirectoryNotFoundException">The path specified is invalid, such as being on an unmapped drive.</exception>
      /// <exception cref="PathTooLongException">The specified path, filename, or both exceed the system-defined maximum length. For example, for Windows-based platforms, paths must be 248 characters or less, and file names must be 260 characters or less. </exception>
      /// <exception cref="FileNotFoundException"> The file cannot be found. </exception>
      /// <exception cref="IOException"> <para> An I/O error occurred while opening the file, such as specifying <see cref="FileMode.CreateNew"/> when the file specified by <paramref name="path"/> already exists. </para> <para> -or- </para> <para> The disk is read-only. </para> <para>- or - </para> <para>The file is too large. </para> <para>- or - </para> <para>There are no free handles in the calling process.</para> </exception>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public Stream OpenStream(string path, FileMode fileMode, FileAccess access, FileShare share) {
         path = NormalizePath(path);
         // Parent folders are created for the modes that may create the file, so only Open and
         // Truncate need an existing folder.
         if (fileMode == FileMode.CreateNew || fileMode == FileMode.OpenOrCreate
             || fileMode == FileMode.Create || fileMode == FileMode.Append) {
            DirectoryInfo info = Directory.GetParent(path);
            if (!info.Exists) {
               Directory.CreateDirectory(info.ToString());
            }
         }

         return File.Open(path, fileMode, access, share);
      }

      /// <exception cref="ArgumentException"> <paramref name="path"/> is a zero-length string, contains only white space, or contains one or more of the invalid characters defined in <see cref="Path.GetInvalidPathChars"/>. </exception>
      /// <exception cref="ArgumentNullException"> <paramref name="path"/> is <see langword="null"/>. </exception>
      /// <exception cref="NotSupportedException"> <paramref name="path"/> refers to a non-file device, such as"con:", "com1:", "lpt1:", etc. in an NTFS environment. </exception>
      /// <exception cref="UnauthorizedAccessException"> The caller does not have the required permission. </exception>
      /// <exception cref="PathTooLongException">The specified path, filename, or both exceed the system-defined maximum length. For example, for Windows-based platforms, paths must be 248 characters or less, and file names must be 260 characters or less. </exception>
      /// <exception cref="DirectoryNotFoundException"> The specified path is invalid, such as being on an unmapped drive. </exception>
      /// <exception cref="IOException">There is an open handle on the file, and the operating system is Windows XP or earlier. This open handle can result from enumerating directories and files. For more information, see How to: Enumerate Directories and Files. </exception>
      public bool DeleteFile(string path, bool lenient = true) {
         path = NormalizePath(path);
         if (!File.Exists(path)) {
            if (lenient) {
               return false;
            }

            throw new FileNotFoundException($"File {path} does not exist");
         }

         File.Delete(path);
         return true;
      }

      /// <exception cref="ArgumentException"> <paramref name="path"/> is a zero-length string, contains only white space, or contains one or more of the invalid characters defined in <see cref="Path.GetInvalidPathChars"/> </exception>
      /// <exception cref="ArgumentNullException"> <paramref name="path"/> is <see langword="null"/>. </exception>
      /// <exception cref="FileNotFoundException">The directory specified by path could not be found, and <paramref name="lenient"/> is false.</exception>
      /// <exception cref="IOException"> A file or directory with the same name already exists. -or- The directory specified by <paramref name="path"/> is read-only, or <paramref name="inBackground"/> is <see langword="false"/> and the directory cannot be deleted. </exception>
      /// <exception cref="PathTooLongException">The specified path, filename, or both exceed the system-defined maximum length. For example, for Windows-based platforms, paths must be 248 characters or less, and file names must be 260 characters or less. </exception>
      /// <exception cref="UnauthorizedAccessException"> The caller does not have the required permission. </exception>
      public bool DeleteDirectory(string path, bool inBackground = true, bool lenient = true) {
         path = NormalizePath(path);
         if (!Directory.Exists(path)) {
            if (lenient) {
               return false;
            }

            throw new FileNotFoundException($"Directory {path} does not exist");
         }

         if (!inBackground) {
            DoDeleteDirectory(path);
         } else {
            lock (dirDeleteLock) {
               // After Dispose, deletes run synchronously so Dispose never has to wait on work
               // started later.
               if (disposed) {
                  // don't trigger the lock count or start a task
                  DoDeleteDirectory(path);
                  return true;
               }
               // Explicitly move the directory before spawning the thread
               // in order to avoid the nasty side effect of active directories 
               // becoming temporarily unavailable
               string tempPath = Path.Combine(Directory.GetParent(path).FullName, "del_" + Guid.NewGuid());
               // The move happens synchronously. When this returns true, the original path is
               // already free, and a failed move throws to the caller.
               Directory.Move(path, tempPath);

               // The count is raised under the lock before the task starts, so Dispose's wait
               // cannot miss this task. It is raised only once the move has succeeded, so a failed
               // move leaves no count that no task would lower.
               dirDeleteCount++;

               // Try to ensure that this works, but do it in the background
               Task.Factory.StartNew(() => {
                  try {
                     DoDeleteDirectory(tempPath);
                  } finally {
                     lock (dirDeleteLock) {
                        // The finally block always decrements and wakes Dispose, even when the
                        // delete throws. Such exceptions are not observed.
                        dirDeleteCount--;
                        Monitor.PulseAll(dirDeleteLock);
                     }
                  }
               });
            }
         }

         return true;
      }

      private static void DoDeleteDirectory(string path) {
         Directory.Delete(path, true);
      }

      public void WriteAllBytes(string path, byte[] bytes) {
         path = NormalizePath(path);
         CreateParentDirectory(path);
         File.WriteAllBytes(path, bytes);
      }

      public byte[] ReadAllBytes(string path) {
         return File.ReadAllBytes(NormalizePath(path));
      }

      public void WriteAllText(string path, string text) {
         path = NormalizePath(path);
         CreateParentDirectory(path);
         File.WriteAllText(path, text);
      }

      public string ReadAllText(string path) {
         return File.ReadAllText(NormalizePath(path));
      }

      private void CreateParentDirectory(string path) {
         string parent = Directory.GetParent(path).ToString();
         if (!string.IsNullOrEmpty(parent) && !Directory.Exists(parent)) {
            Directory.CreateDirectory(parent);
         }
      }

      public void Dispose() {
         lock (dirDeleteLock) {
            disposed = true;
            // Blocks until every background delete has finished. Pulses come from the task's
            // finally block.
            while (dirDeleteCount > 0) {
               Monitor.Wait(dirDeleteLock);
            }
         }
      }
   }
}
