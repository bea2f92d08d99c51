/*
 * Wraps another IFileSystem so that most path operations run under a per-path ReaderWriterLock.
 * Reads take a reader lock, while writes and deletes take a writer lock. The lock objects are
 * created on demand and kept in a dictionary guarded by syncRoot. Streams opened through this
 * class hold their lock until closed, and DeleteDirectory write-locks the directory and every
 * tracked path starting with it before deleting. The same object hands out NumIds by counting down
 * from a value stored in a metadata file, saving that file after each allocation.
 */
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace NorveRel.Files
{
  /// <summary>
  /// A simple file system locking structure.
  /// </summary>
  public class SynchronizedFileSystem : IFileSystem, IDisposable, INumIdGenerator
  {
    /// <summary>
    /// Every wait on a ReaderWriterLock is capped at this many milliseconds, and a wait that runs
    /// out throws ApplicationException instead of blocking forever.
    /// </summary>
    internal const int TIMEOUT_MILLIS = 60000; // 60 sec

    /// <summary>
    /// Guards the fileLocks dictionary and the ID metadata; file locks themselves are taken outside
    /// it except in DeleteDirectory.
    /// </summary>
    readonly object syncRoot = new object();

    readonly IFileSystem fileSystem;
    /// <summary>
    /// When true, Dispose also disposes the wrapped file system.
    /// </summary>
    readonly bool fileSystemOwner;

    /// <summary>
    /// Keyed by normalized path. Entries are added on first use and nothing in this class removes
    /// them.
    /// </summary>
    readonly IDictionary<string, ReaderWriterLock> fileLocks;

    /// <summary>
    /// Holds the last NumId handed out, and is replaced as a whole on each allocation because
    /// FileSystemMetaData is immutable.
    /// </summary>
    FileSystemMetaData metadata;

    public SynchronizedFileSystem(IFileSystem fileSystem, bool fileSystemOwner = true)
    {
      this.fileSystem = fileSystem;
      fileLocks = new Dictionary<string, ReaderWriterLock>();
      this.fileSystemOwner = fileSystemOwner;
      // Must run after fileLocks is created, because LoadMetadata reads through ReadAllText, which
      // takes a read lock from that dictionary.
      metadata = LoadMetadata();
    }

    public string NormalizePath(string path)
    {
      return fileSystem.NormalizePath(path);
    }

    public bool FileExists(string path)
    {
      using (AcquireReadLock(path))
        return fileSystem.FileExists(path);
    }

    public bool DirectoryExists(string path)
    {
      using (AcquireReadLock(path))
        return fileSystem.DirectoryExists(path);
    }

    public IList<string> ListDirectories(string path)
    {
      // Listing runs under syncRoot rather than a path lock. It is therefore serialized with lock
      // lookups, ID allocation and DeleteDirectory, which keeps syncRoot for its whole deletion.
      lock (syncRoot)
        return fileSystem.ListDirectories(path);
    }

    public IList<string> ListFiles(string path)
    {
      lock (syncRoot)
        return fileSystem.ListFiles(path);
    }

    public bool DeleteFile(string path, bool lenient = true)
    {
      using (AcquireWriteLock(path))
        return fileSystem.DeleteFile(path, lenient);
    }

    public bool DeleteDirectory(string path, bool inBackground = true, bool lenient = true)
    {
      // The normalized form is used only to match keys in fileLocks, while the wrapped delete
      // still receives the path as passed.
      var normPath = fileSystem.NormalizePath(path);
      lock (syncRoot)
      {
        // Holds the lock entries to take, and acquired counts how many have been write-locked so
        // far.
        var locks = new List<KeyValuePair<string, ReaderWriterLock>>();
        var acquired = 0;
        lock (syncRoot)
        {
          try
          {
            var foundThisPath = false;
            foreach (var kvp in fileLocks)
            {
              // if subtree path locked
              if (kvp.Key.StartsWith(normPath))
                locks.Add(kvp);

              // if current path is locked
              if (kvp.Key.Equals(normPath))
                foundThisPath = true;
            }

            // If no entry exists for the directory itself, one is created and registered so that
            // later operations on that exact path also contend with this delete.
            if (!foundThisPath)
            {
              var rwl = new ReaderWriterLock();
              fileLocks.Add(normPath, rwl);
              locks.Add(new KeyValuePair<string, ReaderWriterLock>(normPath, rwl));
            }

            // sort locks according base to path
            locks.Sort((a, b) => String.Compare(a.Key, b.Key, StringComparison.InvariantCultureIgnoreCase));

            // acquire needed locks
            for (; acquired < locks.Count; acquired++)
              locks[acquired].Value.AcquireWriterLock(TIMEOUT_MILLIS);

            // Deletion runs with every collected writer lock held. If a wait times out midway, the
            // finally block releases only the locks actually taken, in reverse order.
            return fileSystem.DeleteDirectory(path, inBackground, lenient);
          }
          finally
          {
            // release acquired locks
            for (var i = acquired - 1; i >= 0; i--)
              locks[i].Value.ReleaseWriterLock();
          }
        }
      }
    }

    public void WriteAllBytes(string path, byte[] bytes)
    {
      using (AcquireWriteLock(path))
        fileSystem.WriteAllBytes(path, bytes);
    }
    public byte[] ReadAllBytes(string path)
    {
      using (AcquireReadLock(path))
        return fileSystem.ReadAllBytes(path);
    }

    public void WriteAllText(string path, string text)
    {
      using (AcquireWriteLock(path))
        fileSystem.WriteAllText(path, text);
    }
    public string ReadAllText(string path)
    {
      using (AcquireReadLock(path))
        return fileSystem.ReadAllText(path);
    }

    /// <summary>
    /// A read lock is used only for FileMode.Open without write access and with a share mode
    /// lacking Write and Delete. For example, Open, Read and FileShare.Read give a read lock, while
    /// the same call with FileShare.ReadWrite takes a write lock.
    /// </summary>
    public Stream OpenStream(string path, FileMode fileMode, FileAccess access, FileShare share)
    {
      // determines if a write lock will be used
      bool writeLock = (share & (FileShare.Write | FileShare.Delete)) != 0 || fileMode != FileMode.Open || (access & FileAccess.Write) > 0;

      var normPath = fileSystem.NormalizePath(path);
      {
        // The lock is taken before the stream opens. On success the SynchronizedStream owns it,
        // and if opening throws it is released here before rethrowing.
        var rwl = writeLock ? AcquireWriteLock(normPath) : AcquireReadLock(normPath);
        try
        {
          return new SynchronizedStream(fileSystem.OpenStream(path, fileMode, access, share), rwl);
        }
        catch
        {
          rwl.Dispose();
          throw;
        }
      }
    }

    /// <summary>
    /// Finds or creates the path's lock under syncRoot, then waits for it outside syncRoot in the
    /// LockDisposable constructor, so a long wait does not block lookups for other paths.
    /// </summary>
    private IDisposable AcquireReadLock(string path)
    {
      path = fileSystem.NormalizePath(path);
      ReaderWriterLock rwl;
      lock (syncRoot)
      {
        if (!fileLocks.TryGetValue(path, out rwl))
          fileLocks[path] = rwl = new ReaderWriterLock();
      }

      return new LockDisposable(rwl, false);
    }

    /// <summary>
    /// Works the same way as AcquireReadLock but on the writer side, and the caller must dispose
    /// the result to release it.
    /// </summary>
    private IDisposable AcquireWriteLock(string path)
    {
      path = fileSystem.NormalizePath(path);
      ReaderWriterLock rwl;
      lock (syncRoot)
      {
        if (!fileLocks.TryGetValue(path, out rwl))
          fileLocks[path] = rwl = new ReaderWriterLock();
      }

      return new LockDisposable(rwl, true);
    }

    /// <summary>
    /// Releases the tracked locks held by the calling thread and swallows any exception from a
    /// release. It leaves fileLocks in place.
    /// </summary>
    public void Dispose()
    {
      // release all locks
      lock (syncRoot)
      {
        foreach (var rwl in fileLocks.Values)
        {
          try
          {
            // whatever, not checking for recursion
            rwl.ReleaseLock();
          }
          catch
          {
            // don't care
          }
        }

      }

      // if owner dispose file system
      if(fileSystemOwner)
        fileSystem.Dispose();
    }

    /// <summary>
    /// Stream that owns a lock until its closed.
    /// </summary>
    public class SynchronizedStream : Stream
    {
      private readonly Stream stream;
      private readonly IDisposable rwl;
      /// <summary>
      /// Guards the lock release so that repeated Close calls dispose rwl only once.
      /// </summary>
      private bool closed;

      /// <summary>
      /// Takes ownership of both the inner stream and the lock handle, which is released on Close.
      /// </summary>
      public SynchronizedStream(Stream stream, IDisposable rwl)
      {
        this.stream = stream;
        this.rwl = rwl;
      }

      /// <summary>
      /// Every member here forwards to the inner stream unchanged, and only Close adds behaviour.
      /// </summary>
      public override void Flush() => stream.Flush();
      public override long Seek(long offset, SeekOrigin origin) => stream.Seek(offset, origin);
      public override void SetLength(long value) => stream.SetLength(value);
      public override int Read(byte[] buffer, int offset, int count) => stream.Read(buffer, offset, count);
      public override void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);
      public override bool CanRead => stream.CanRead;
      public override bool CanSeek => stream.CanSeek;
      public override bool CanWrite => stream.CanWrite;
      public override long Length => stream.Length;
      public override long Position { get => stream.Position; set => stream.Position = value; }
      /// <summary>
      /// The inner stream is closed on every call but the lock only on the first. Because
      /// Stream.Dispose calls Close, disposing the stream also releases its lock.
      /// </summary>
      public override void Close()
      {
        stream.Close();
        if (closed)
          return;
        closed = true;
        rwl.Dispose();
      }
    }

    /// <summary>
    /// Returned as IDisposable, so each acquisition is boxed. The lock is taken in the constructor,
    /// so the wait and any timeout happen on creation.
    /// </summary>
    internal struct LockDisposable : IDisposable
    {
      private readonly ReaderWriterLock rwl;
      private readonly bool write;

      public LockDisposable(ReaderWriterLock rwl, bool write)
      {
        this.rwl = rwl;
        this.write = write;
        if (write)
          rwl.AcquireWriterLock(TIMEOUT_MILLIS);
        else
          rwl.AcquireReaderLock(TIMEOUT_MILLIS);
      }

      public void Dispose()
      {
        // Releases the same side that the constructor acquired.
        if (write)
          rwl.ReleaseWriterLock();
        else
          rwl.ReleaseReaderLock();
      }
    }
    
    #region Number identifier generation

    const string METADATA_FILE_NAME = ".file.system.meta";

    /// <summary>
    /// Saves file system metadata to a standard file.
    /// </summary>
    /// <param name="md">metadata to save</param>
    internal void SaveMetadata(FileSystemMetaData md)
    {
      // Goes through WriteAllText, so the save takes the file's writer lock. When called from
      // GetNumId, the lock lookup re-enters syncRoot, which Monitor allows on the same thread.
      WriteAllText(METADATA_FILE_NAME, md.ToIni().ToString());
    }

    /// <summary>
    /// Loads file system metadata from a standard file.
    /// </summary>
    /// <returns>loaded metadata or a default one if the file does not exist</returns>
    internal FileSystemMetaData LoadMetadata()
    {
      // Existence is checked on the wrapped file system without a lock. An empty or missing file
      // yields DEFAULT_METADATA, whose CurrentId is -1.
      if (fileSystem.FileExists(METADATA_FILE_NAME))
      {
        var content = ReadAllText(METADATA_FILE_NAME);

        if (!String.IsNullOrEmpty(content))
          using (var reader = new IniReader(new StringStream(content)))
            return new FileSystemMetaData(reader.Read());
      }
      return FileSystemMetaData.DEFAULT_METADATA;
    }

    /// <summary>
    /// Under syncRoot, moves the counter down by one, saves it and then returns it. Starting from
    /// the default -1, the first call returns -2 and the next -3.
    /// </summary>
    public NumId GetNumId()
    {
      lock (syncRoot)
      {
        metadata = metadata.NextId(1);
        SaveMetadata(metadata);
        return metadata.CurrentId;
      }
    }

    /// <summary>
    /// Allocates count IDs in one pass and saves the metadata once. From CurrentId -2, a count of 3
    /// yields -3, -4 and -5, while a count of zero returns an empty array but still rewrites the
    /// file.
    /// </summary>
    public ICollection<NumId> GetNumIds(int count)
    {
      var numIds = new NumId[count];

      lock (syncRoot)
      {
        for (var i = 0; i < count; i++)
        {
          metadata = metadata.NextId(1);
          numIds[i] = metadata.CurrentId;
        }
        
        SaveMetadata(metadata);
        return numIds;
      }
    }

    #endregion
  }


  /// <summary>
  /// Immutable structure for file system read meta data.
  /// </summary>
  [DebuggerDisplay("CurrentId = {CurrentId}")]
  internal struct FileSystemMetaData
  {
    public const string ID_SECTION = "ID";

    /// <summary>
    /// Starting point when no metadata is stored, and IDs are issued downward from here.
    /// </summary>
    public static readonly FileSystemMetaData DEFAULT_METADATA = new FileSystemMetaData(new NumId(-1L));

    public readonly NumId CurrentId;

    public FileSystemMetaData(NumId currentId)
    {
      CurrentId = currentId;
    }

    public FileSystemMetaData(Ini ini)
    {
      var idSection = ini.GetSectionOrNull(ID_SECTION);
      // A missing ID section or CurrentId key falls back to the default of -1.
      CurrentId = (idSection != null ? idSection.GetNullableNumId("CurrentId") : null) ?? DEFAULT_METADATA.CurrentId;
    }

    public Ini ToIni()
    {
      var ini = new Ini();

      // Writes the raw long value under section ID and key CurrentId, which is where the Ini
      // constructor reads it back.
      ini.AddProperty(ID_SECTION, "CurrentId", CurrentId.Value);

      return ini;
    }

    /// <summary>
    /// Returns a new value with CurrentId lowered by count, leaving the receiver unchanged.
    /// </summary>
    public FileSystemMetaData NextId(int count)
    {
      return new FileSystemMetaData(new NumId(CurrentId.Value - count));
    }
  }
}
