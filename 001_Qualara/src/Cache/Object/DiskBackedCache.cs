#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.IO;
using Qualara.IO.Block;
using ByteString = Qualara.Common.ByteString.ByteString;
using SystemClock = Qualara.Common.SystemClock;
using IClock = Qualara.Common.IClock;

#endregion

namespace Qualara.Cache.Object
{
  /// <summary>
  /// Implementation of <see cref="IObjectCache"/> that stores the data on disk.
  /// </summary>
  /// <remarks>
  /// <para>To improve performance, this cache uses a <see cref="IObjectCache">memory cache</see> on top of it;
  /// all frequently accessed objects are cached in memory.
  /// Because of that, the <see cref="IObjectCache">memory cache</see> can be fairly small to use as much disk as possible.</para>
  /// <para>If as much objects get added to the cache as to fill all the disk space available,
  /// the cache removes the ones less frequently used or expired to free up space.
  /// Because of that, it can be dangerous to store large objects in it: the object can be immediately
  /// saved and removed leaving a number of methods with a dangling reference.
  /// The cache tries to set priority on objects based on a few factors (e.g. expiration, usage count),
  /// but it has no way of knowing if an object is used by another thread.</para>
  /// </remarks>
  public class DiskBackedCache : IObjectCache, ICountable, IDisposable
  {
    #region Public Member Properties

    public IClock Clock { get; set; }

    /// <summary>
    /// Logger to send disk cache problems to.
    /// </summary>
    public IErrorLogger ErrorLogger { get; set; }

    /// <summary>
    /// Disk cache configuration that controls such things as expiration policies, cache size and cached object types.
    /// </summary>
    /// <seealso cref="DiskBackedCacheConfig"/>
    public DiskBackedCacheConfig Config { get; set; }

    /// <summary>
    /// Memory cache that caches actual objects as they are used. <seealso cref="IObjectCache"/>
    /// </summary>
    public IObjectCache MemoryCache { get; set; }

    #endregion

    #region Private Member Fields

    private readonly object SyncRoot = new object();
    private StreamBlockStore<string> store;
    private readonly IDictionary<string, CacheEntry> entries;
    private DictionaryBlockStoreIndex<string> index;
    private readonly LinkedList<CacheOperation> opsList;
    private readonly IDictionary<string, LinkedListNode<CacheOperation>> opsMap;
    private readonly CategoryVersionMap versionByCategory;
    private readonly TypeIndexMap typeMap;
    private volatile bool shutdown;
    private Thread workerThread;
    private readonly AutoResetEvent queueGate;
    private Action<DiskBackedCache> initHandler;
    private bool isInitializing;

    #endregion

    private static readonly CacheHeader CURRENT_HEADER = new CacheHeader("Garvanor.Cache", 3, "");
    /// <summary>
    /// This is static and changes the shared header, so it affects every instance. It must be set
    /// before a store is opened for the header comparison to use the new value.
    /// </summary>
    public static ByteString ExeVersion
    {
      get { return CURRENT_HEADER.ExeVersion; }
      set { CURRENT_HEADER.ExeVersion = value; }
    }

    #region Private Nested Classes

    private class CacheEntry
    {
      public const int NO_CATEGORY = -1;
      public const long UNKNOWN_VERSION = -1;
      public const int UNKNOWN_TYPE = -1;

      public DateTime Expiration;
      public int UsageCount;
      public int Length;
      public int CategoryNo;
      public long Version;
      public int TypeNo;

      public CacheEntry()
      {
        Expiration = DateTime.MaxValue;
        UsageCount = 0;
        Length = 0;
        CategoryNo = NO_CATEGORY;
        Version = UNKNOWN_VERSION;
        TypeNo = UNKNOWN_TYPE;
      }

      public bool IsExpired(DateTime utcNow)
      {
        // An entry counts as expired when its expiration time is exactly now, not only once that
        // time has passed.
        return Expiration.CompareTo(utcNow) <= 0;
      }

      public void Expire()
      {
        // DateTime.MinValue makes every later IsExpired check return true, so the entry becomes a
        // candidate for eviction in SetToDisk. It stays in the entries map until that happens.
        Expiration = DateTime.MinValue;
      }

      /// <summary>
      /// The on-disk block header holds Expiration (8 bytes, from ToBinary), UsageCount (4),
      /// Version (8), CategoryNo (4) and TypeNo (4), for 28 bytes in all. UpdateHeaderMetadata and
      /// LoadHeader must keep this order. DecodeBytes and EncodeBytes depend on this size.
      /// </summary>
      public const int HEADER_METADATA_SIZE = 8 + 4 + 8 + 4 + 4;

      public static void WriteEmptyHeader(System.IO.MemoryStream memoryStream)
      {
        for (int i = 0; i < HEADER_METADATA_SIZE; i++)
          memoryStream.WriteByte(0);
      }

      /// <summary>
      /// Overwrites the first HEADER_METADATA_SIZE bytes of the array in place, so the array must
      /// hold at least 28 bytes. BitConverter uses the machine's byte order, and LoadHeader must
      /// read the fields back in that same order.
      /// </summary>
      public void UpdateHeaderMetadata(byte[] bytes)
      {
        int offset = 0;
        var data = BitConverter.GetBytes(Expiration.ToBinary());
        Array.Copy(data, 0, bytes, offset, data.Length);
        offset += data.Length;
        data = BitConverter.GetBytes(UsageCount);
        Array.Copy(data, 0, bytes, offset, data.Length);
        offset += data.Length;
        data = BitConverter.GetBytes(Version);
        Array.Copy(data, 0, bytes, offset, data.Length);
        offset += data.Length;
        data = BitConverter.GetBytes(CategoryNo);
        Array.Copy(data, 0, bytes, offset, data.Length);
        offset += data.Length;
        data = BitConverter.GetBytes(TypeNo);
        Array.Copy(data, 0, bytes, offset, data.Length);
      }

      /// <summary>
      /// Reads the fields in the same order that UpdateHeaderMetadata writes them. Length is not
      /// stored, so a loaded entry keeps Length at 0.
      /// </summary>
      public static CacheEntry LoadHeader(System.IO.Stream inputStream)
      {
        var expiration = SerializationUtils.ReadDateTime(inputStream);
        var usageCount = SerializationUtils.ReadInt32(inputStream);
        var version = SerializationUtils.ReadInt64(inputStream);
        var categoryNo = SerializationUtils.ReadInt32(inputStream);
        var typeNo = SerializationUtils.ReadInt32(inputStream);
        return new CacheEntry
               {
                 Expiration = expiration,
                 UsageCount = usageCount,
                 Version = version,
                 CategoryNo = categoryNo,
                 TypeNo = typeNo
               };
      }
    }

    /// <summary>
    /// Simple collection class that holds a mapping between categories and their latest versions.
    /// Provides somewhat faster lookup than if we kept an ordered list and scanned it linearly.
    /// </summary>
    private class CategoryVersionMap : IStreamSerializable
    {
      /// <summary>POD that represents a category and most recent version associated with it.</summary>
      public struct CategoryVersionInfo
      {
        public readonly string Category;
        public readonly long LatestVersion;
        public readonly int Number;

        public CategoryVersionInfo(string category, long version, int number)
        {
          Category = category;
          LatestVersion = version;
          Number = number;
        }

        public bool IsEmpty { get { return Category == null; } }

        public static readonly CategoryVersionInfo EMPTY =
          new CategoryVersionInfo(null, CacheEntry.UNKNOWN_VERSION, CacheEntry.UNKNOWN_TYPE);
      }

      private readonly LinkedDictionary<string, CategoryVersionInfo> versionsByCategory;
      private readonly IList<CategoryVersionInfo> allCategories;

      public CategoryVersionMap()
      {
        versionsByCategory = new LinkedDictionary<string, CategoryVersionInfo>();
        allCategories = new List<CategoryVersionInfo>();
      }

      #region IStreamSerializable Members

      public void WriteBytes(System.IO.Stream outputStream)
      {
        SerializationUtils.WriteInt32(outputStream, allCategories.Count);
        foreach (var version in allCategories)
        {
          SerializationUtils.WriteString(outputStream, version.Category);
          SerializationUtils.WriteInt64(outputStream, version.LatestVersion);
        }
      }

      public void ReadBytes(System.IO.Stream inputStream)
      {
        int count = SerializationUtils.ReadInt32(inputStream);
        for (int i = 0; i < count; i++)
        {
          string category = SerializationUtils.ReadString(inputStream);
          long version = SerializationUtils.ReadInt64(inputStream);
          // Replaying pairs in their saved order gives each category the same number it had
          // before, because numbers are list positions. Those numbers must line up with the
          // CategoryNo values already written in block headers.
          AddOrReplaceVersion(category, version);
        }
      }

      #endregion

      /// <summary>
      /// Category numbers are positions in allCategories and are stored in block headers, so a
      /// number must never change once it is assigned. A new category gets the next index. For an
      /// existing category, the version only ever goes up: passing a lower or equal version changes
      /// nothing, and the existing number is still returned.
      /// </summary>
      public int AddOrReplaceVersion(string category, long version)
      {
        CategoryVersionInfo info;
        if (!versionsByCategory.TryGetValue(category, out info))
        {
          info = new CategoryVersionInfo(category, version, allCategories.Count);
          allCategories.Add(info);
          versionsByCategory[category] = info;
        }
        else if (info.LatestVersion < version)
        {
          info = new CategoryVersionInfo(info.Category, version, info.Number);
          versionsByCategory[category] = info;
          allCategories[info.Number] = info;
        }
        return info.Number;
      }

      public ICollection<KeyValuePair<string, long>> CategoryVersionPairs
      {
        get 
        {
          return allCategories
            .Select(cvi => new KeyValuePair<string, long>(cvi.Category, cvi.LatestVersion)).ToList();
        }
      }

      /// <summary>
      /// An out-of-range number, including NO_CATEGORY, returns UNKNOWN_VERSION. That value is -1,
      /// so IsExpired never treats an uncategorised entry as outdated.
      /// </summary>
      public long FindLatestVersion(int categoryNo, bool wildcardMatch)
      {
        if (categoryNo < 0 || categoryNo >= allCategories.Count)
          return CacheEntry.UNKNOWN_VERSION;
        return FindLatestVersion(allCategories[categoryNo], wildcardMatch);
      }

      [DebuggerNonUserCode]
      public long FindLatestVersion(string category, bool wildcardMatch)
      {
        if (string.IsNullOrEmpty(category))
          return CacheEntry.UNKNOWN_VERSION;
        CategoryVersionInfo exactMatch;
        if (versionsByCategory.TryGetValue(category, out exactMatch))
          return FindLatestVersion(exactMatch, wildcardMatch);
        if (!wildcardMatch)
          return CacheEntry.UNKNOWN_VERSION;
        else
        {
          // With wildcard lookup, every known category that is a suffix of the given one counts.
          // For example, "a.b" matches both "b" and "a.b", and the highest of their versions is
          // returned.
          return allCategories
            .Where(cat2 => category.EndsWith(cat2.Category))
            .Select(cat2 => cat2.LatestVersion)
            .MaxOrDefault(CacheEntry.UNKNOWN_VERSION);
        }

      }

      [DebuggerNonUserCode]
      private long FindLatestVersion(CategoryVersionInfo category, bool wildcardMatch)
      {
        if (wildcardMatch)
        {
          // The exact match also matches itself as a suffix, so the result is never lower than
          // that category's own version.
          return allCategories
            .Where(cat => category.Category.EndsWith(cat.Category))
            .Select(cat => cat.LatestVersion)
            .MaxOrDefault(CacheEntry.UNKNOWN_VERSION);
        }
        else
          return category.LatestVersion;
      }

      public string FindExactCategory(int categoryNo)
      {
        if (categoryNo >= 0 && categoryNo < allCategories.Count)
          return allCategories[categoryNo].Category;
        return null;
      }
    }

    /// <summary>
    /// Saves and simplifies <see cref="Type"/> instances so we don't have to save a
    /// big type name with every cached object.
    /// </summary>
    private class TypeIndexMap : IStreamSerializable
    {
      private readonly IDictionary<Type, int> indexByType;
      private readonly IList<Type> allTypes;

      public TypeIndexMap()
      {
        indexByType = new Dictionary<Type, int>();
        allTypes = new List<Type>();
      }

      /// <summary>
      /// This lookup also registers: a type it has not seen before gets the next index. As a
      /// result, reading the indexer changes the map, and that change only reaches disk on the next
      /// dump.
      /// </summary>
      public int this[Type type]
      {
        get
        {
          if (type == null)
            return CacheEntry.UNKNOWN_TYPE;
          int ix;
          if (!indexByType.TryGetValue(type, out ix))
          {
            ix = allTypes.Count;
            allTypes.Add(type);
            indexByType[type] = ix;
          }
          return ix;
        }
      }

      public Type this[int index]
      {
        get
        {
          if (index < 0 || index >= allTypes.Count)
            return null;
          return allTypes[index];
        }
      }

      public void WriteBytes(System.IO.Stream outputStream)
      {
        SerializationUtils.WriteInt32(outputStream, allTypes.Count);
        foreach (var type in allTypes)
          SerializationUtils.WriteType(outputStream, type);
      }

      /// <summary>
      /// Indexes are rebuilt from list positions, so the saved order must match the TypeNo values
      /// stored in block headers. A type that cannot be resolved aborts the load, and CreateStore
      /// then recreates the cache file.
      /// </summary>
      public void ReadBytes(System.IO.Stream inputStream)
      {
        int count = SerializationUtils.ReadInt32(inputStream);
        for (int i = 0; i < count; i++)
        {
          var type = SerializationUtils.ReadType(inputStream);
          if (type == null)
            throw new System.IO.IOException("DiskBackedCache: Could not read value type from input stream");
          allTypes.Add(type);
          indexByType[type] = i;
        }
      }
    }

    /// <summary>
    /// Possible commands executed on <see cref="DiskBackedCache"/>'s cache.
    /// </summary>
    private enum CommandType : ushort
    {
      /// <summary>Initializes (i.e. creates) the store; not used as command.</summary>
      Init = 0,
      /// <summary>Sets the value associated with key and (potentially) category.</summary>
      Set = 1,
      /// <summary>Updates the metadata associated with a key (entry), e.g. usage count or version.</summary>
      UpdateMetadata = 2,
      /// <summary>Removes the key and its associated entry.</summary>
      Remove = 3,
      /// <summary>Compacts the store.</summary>
      Compact = 4,
      /// <summary>Flushes the store, removing all keys, entries and associated blocks.</summary>
      Flush = 5,
      /// <summary>Dumps the in-memory version of the store to disk.</summary>
      Dump = 6
    }

    /// <summary>
    /// POD structure that represents an operation on <see cref="DiskBackedCache"/>'s cache. 
    /// </summary>
    private struct CacheOperation
    {
      public readonly CommandType Command;
      public readonly string Key;
      public readonly object Value;
      public readonly Action<CacheOperation> Handler;

      public CacheOperation(CommandType command, string key, object value, Action<CacheOperation> handler)
      {
        Command = command;
        Key = key;
        Value = value;
        Handler = handler;
      }
    }

    /// <summary>Unique header written at the beginning of disk cache file.</summary>
    private class CacheHeader : IEquatable<CacheHeader>, IStreamSerializable
    {
      public ByteString Tag;
      public int CacheVersion;
      public ByteString ExeVersion;

      public CacheHeader(ByteString tag, int cacheVersion, ByteString exeVersion)
      {
        Tag = tag ?? new ByteString();
        CacheVersion = cacheVersion;
        ExeVersion = exeVersion ?? new ByteString();
      }

      public CacheHeader() {}

      public CacheHeader(string tag, int cacheVersion, string exeVersion) : this(new ByteString(tag), cacheVersion, new ByteString(exeVersion)) {}

      #region IStreamSerializable Members

      public void WriteBytes(System.IO.Stream outputStream)
      {
        SerializationUtils.WriteByteString(outputStream, Tag);
        SerializationUtils.WriteInt32(outputStream, CacheVersion);
        SerializationUtils.WriteByteString(outputStream, ExeVersion);
      }

      public void ReadBytes(System.IO.Stream inputStream)
      {
        Tag = SerializationUtils.ReadByteString(inputStream) ?? new ByteString();
        CacheVersion = SerializationUtils.ReadInt32(inputStream);
        ExeVersion = SerializationUtils.ReadByteString(inputStream) ?? new ByteString();
      }

      #endregion

      /// <summary>
      /// All three fields must match. A different ExeVersion or CacheVersion makes CreateStore
      /// delete the existing file rather than read it.
      /// </summary>
      public bool Equals(CacheHeader other)
      {
        return string.Equals((string) Tag, (string) other.Tag) && CacheVersion == other.CacheVersion && string.Equals((string) ExeVersion, (string) other.ExeVersion);
      }

      public override bool Equals(object obj)
      {
        if (ReferenceEquals(null, obj)) return false;
        return obj is CacheHeader && Equals((CacheHeader) obj);
      }

      public override int GetHashCode()
      {
        unchecked
        {
          int hashCode = (Tag != null ? Tag.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ CacheVersion;
          hashCode = (hashCode * 397) ^ (ExeVersion != null ? ExeVersion.GetHashCode() : 0);
          return hashCode;
        }
      }
    }

    #endregion

    #region Constructors

    public DiskBackedCache()
    {
      entries = new Dictionary<string, CacheEntry>();
      index = new DictionaryBlockStoreIndex<string>(SerializationUtils.WriteString, SerializationUtils.ReadString, 0);
      opsList = new LinkedList<CacheOperation>();
      opsMap = new Dictionary<string, LinkedListNode<CacheOperation>>();
      versionByCategory = new CategoryVersionMap();
      typeMap = new TypeIndexMap();
      shutdown = false;
      Clock = new SystemClock();
      queueGate = new AutoResetEvent(false);
      initHandler = null;
      isInitializing = false;
      errorCount = 0;
      crashed = false;
      workerThread = new Thread(DoWork);
      workerThread.Start();
    }

    #endregion

    #region Public Properties/Methods

    /// <summary>
    /// True if the cache is enabled.  Note that being enabled at this point is no guarantee that
    /// the methods like <see cref="SaveToDisk"/> and <see cref="TryGet"/> will succeed later.
    /// </summary>
    public bool Enabled
    {
      get { return !shutdown; }
    }

    public void SetInitHandler(Action<DiskBackedCache> newInitHandler)
    {
      initHandler = newInitHandler;
    }

    /// <summary>
    /// Returns the statistics associated with current state of the cache.
    /// </summary>
    /// <returns>Statistics snapshot for current state of the disk cache.</returns>
    public DiskBackedCacheStats GetStats()
    {
      lock (SyncRoot)
      {
        var spaceInfo = index?.GetSize();
        return new DiskBackedCacheStats
               {
                 DiskUsageBytes    = spaceInfo?.UsedBytes,
                 WastedSpaceBytes  = spaceInfo?.FreeBytes,
                 EntryCount        = spaceInfo?.ItemCount,
                 CategoryVersions  = versionByCategory.CategoryVersionPairs
               };
      }
    }

    /// <summary>
    /// Disables the disk cache, dumping it to disk and shutting down the background thread.
    /// If the cache is disabled, even if it's not destroyed, no methods (such as <see cref="TryGet"/> for instance)
    /// can be called on it.
    /// </summary>
    public void Disable()
    {
      Dispose();
    }

    /// <summary>
    /// Updates the version associated with each of the provided categories.  If any of the categories are new,
    /// creates them as well.  Then, goes through all the operations on disk cache, identifying any that
    /// have categories that the previous version (assuming the categories have increased, of course) that
    /// are stored by the disk cache.  Removes any such operations from the list of the queued operations.
    /// </summary>
    /// <param name="versions">Key/Value collection of category/version pairs to be used to update the internal collection
    /// that holds current versions for each category</param>
    /// <remarks>Note that the Key is the category, not a cached key as in other methods!</remarks>
    public void UpdateVersionByCategory(IEnumerable<KeyValuePair<string, long>> versions)
    {
      // Both the version update and the queue pruning happen under one lock, so the worker never
      // runs a Set for an entry that has just become outdated.
      lock (SyncRoot)
      {
        foreach (var versionPair in versions)
          versionByCategory.AddOrReplaceVersion(versionPair.Key, versionPair.Value);
        var current = opsList.First;
        while (current != null)
        {
          var op = current.Value;
          var next = current.Next;
          CacheEntry entry;
          // Pending operations on entries whose category version has moved past them are
          // discarded. Remove operations are kept so the block still gets dropped.
          if (op.Command != CommandType.Remove &&
              !string.IsNullOrEmpty(op.Key) &&
              entries.TryGetValue(op.Key, out entry) &&
              entry.CategoryNo != CacheEntry.NO_CATEGORY)
          {
            long latestVersion = versionByCategory.FindLatestVersion(entry.CategoryNo, Config.WildcardCategoryLookup);
            if (latestVersion != CacheEntry.UNKNOWN_VERSION &&
                latestVersion > entry.Version)
            {
              opsList.Remove(current);
              opsMap.Remove(op.Key);
            }
          }
          current = next;
        }
        // The new versions are written to disk through a queued dump, so they survive a restart.
        EnqueueOperation(CommandType.Dump, null, null, op => 
        { lock (SyncRoot) { DoDumpToDisk(); } });
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Main work function that is called on the background thread that performs all storage operations.
    /// </summary>
    private void DoWork()
    {
      // Operations are taken off the queue one at a time under the lock. The handler itself runs
      // outside the lock, and each handler takes the lock again on its own.
      while (true)
      {
        if (shutdown)
          break;
        LinkedListNode<CacheOperation> current = null;
        CacheOperation currentOp = default(CacheOperation);
        lock (SyncRoot)
        {
          if (shutdown)
            break;
          current = opsList.First;
          if (current != null)
          {
            currentOp = current.Value;
            opsList.RemoveFirst();
            if (currentOp.Key != null)
              opsMap.Remove(currentOp.Key);
            // An operation other than Set is dropped when its key no longer has an entry. This
            // happens when a flush cleared the entries, or when the block was evicted.
            if (currentOp.Command != CommandType.Set && currentOp.Key != null)
            {
              CacheEntry entry;
              if (!entries.TryGetValue(currentOp.Key, out entry))
                continue;   // Entry was removed - ignore this operation
            }
          }
          else if (Config?.AggressiveFlush ?? false)
            DoDumpToDisk();
        }
        if (shutdown)
          break;
        // Waits only when nothing was dequeued. Because AutoResetEvent stays signalled, a Set that
        // arrived in the meantime wakes the loop again right away.
        if (current == null)
          queueGate.WaitOne();
        else
        {
          try
          {
            // An exception from a handler is only logged. It does not count toward the crash limit
            // in HandleError.
            currentOp.Handler(currentOp);
          }
          catch (Exception e)
          {
            ErrorLogger?.LogError("Error executing cache operation " + currentOp, e);
          }
        }
      }
    }

    /// <summary>
    /// True if the object specified is IStreamSerializable or one of the primitive types supported
    /// by <see cref="SerializationUtils"/> and the current configuration specifies primitives are supported.
    /// </summary>
    /// <param name="value">Value to check.</param>
    /// <returns>True if the value is ok to cache, false otherwise.</returns>
    private bool CanWrite(object value)
    {
      if (value == null)
        return false;
      if (value is IStreamSerializable)
        return true;
      return Config.CachePrimitives && SerializationUtils.GetByteWriter(value.GetType()) != null;
    }

    /// <summary>
    /// Converts an object into an array of bytes including the header necessary for the store to work.
    /// </summary>
    /// <param name="value">Value of
    /// <see cref="IStreamSerializable">IStreamSerializable</see> or one of the types supported by
    /// <see cref="SerializationUtils"/> (see <see cref="SerializationUtils.GetByteWriter"/> and
    /// <see cref="SerializationUtils.GetByteReader"/>).</param>
    /// <returns>Array of bytes that contain the serialized representation of the object.</returns>
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The MemoryStream is closed and returned as byte[]")]
    private byte[] EncodeBytes(object value)
    {
      Action<System.IO.Stream, object> byteWriter = null;
      var serializable = value as IStreamSerializable;
      if (serializable == null)
      {
        byteWriter = SerializationUtils.GetByteWriter(value.GetType());
        if (byteWriter == null)
          return null;
      }
      using (var memoryStream = new System.IO.MemoryStream())
      {
        CacheEntry.WriteEmptyHeader(memoryStream);
        if (byteWriter != null)
          byteWriter(memoryStream, value);
        else
          serializable.WriteBytes(memoryStream);
        memoryStream.Flush();
        return memoryStream.ToArray();
      }
    }

    /// <summary>
    /// Resurrects a serialized object out of an array of bytes.
    /// </summary>
    /// <param name="bytes">Array of bytes containing
    /// <see cref="IStreamSerializable">IStreamSerializable</see> object or one of the types supported by
    /// <see cref="SerializationUtils"/> (see <see cref="SerializationUtils.GetByteWriter"/> and
    /// <see cref="SerializationUtils.GetByteReader"/>).</param>
    /// <returns>Object deserialized from <paramref name="bytes"/>.</returns>
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The MemoryStream is closed and returned as byte[]")]
    private object DecodeBytes(byte[] bytes, Type type)
    {
      if (type != null && typeof (IStreamSerializable).IsAssignableFrom(type))
      {
        var serializable = (IStreamSerializable) Activator.CreateInstance(type);
        using (var memoryStream = new System.IO.MemoryStream(bytes, CacheEntry.HEADER_METADATA_SIZE, bytes.Length - CacheEntry.HEADER_METADATA_SIZE))
        {
          serializable.ReadBytes(memoryStream);
        }
        return serializable;
      }
      else
      {
        var byteReader = SerializationUtils.GetByteReader(type);
        if (byteReader == null)
          throw new ArgumentException("Don't know how to deserialize a value of type " + type?.FullName);
        using (var memoryStream = new System.IO.MemoryStream(bytes, CacheEntry.HEADER_METADATA_SIZE, bytes.Length - CacheEntry.HEADER_METADATA_SIZE))
          return byteReader(memoryStream);
      }
    }

    /// <summary>Adds or replaces the specified cached item.</summary>
    /// <typeparam name="T">Type of the cached item.</typeparam>
    /// <param name="key">Key that identifies the object to the caller.</param>
    /// <param name="value">Value to store.</param>
    public bool Set<T>(string key, T value)
    {
      // The memory cache result is what gets returned. A disk write that is refused or fails does
      // not change it.
      bool memResult = MemoryCache.Set(key, value);
      SaveToDisk(key, value);
      return memResult;
    }

    public bool SaveToDisk<T>(string key, T value)
    {
      // Values that cannot be serialized are never queued. Crashed or shut-down caches also refuse
      // writes.
      if (crashed || shutdown || !CanWrite(value))
        return false;
      lock (SyncRoot)
      {
        try
        {
          CacheEntry entry;
          // The entry is created or updated right away, so TryGet and Remove see the key before
          // the background write runs.
          CreateOrUpdateCacheEntry(key, value, out entry);
          EnqueueOperation(CommandType.Set, key, value, SetToDisk);
        }
        catch (Exception e)
        {
          HandleError("Error setting cached value for \"" + key + "\"", e);
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Creates and/or updates the cache entry for the supplied key and index.
    /// </summary>
    /// <param name="key">Key to create/update the cache entry for.</param>
    /// <param name="value">Value being added at the key</param>
    /// <param name="entry">Entry associated with the key/value specified.</param>
    /// <returns>True if the entry was already there, false if it was doesn't exist earlier.</returns>
    /// <remarks>This method will look up the latest version of the specified object using
    /// <see cref="IHasCacheCategory"/> interface if the object implements it.</remarks>
    private bool CreateOrUpdateCacheEntry(string key, object value, out CacheEntry entry)
    {
      // A value of a different type under the same key replaces the entry entirely, which resets
      // its usage count and expiration.
      Type type = value.GetType();
      int typeIndex = typeMap[type];
      var exisited = true;
      string category = null;
      IHasCacheCategory hasCacheCategory = value as IHasCacheCategory;
      if (hasCacheCategory != null)
        category = hasCacheCategory.CacheCategory;
      if (!entries.TryGetValue(key, out entry) || typeIndex != entry.TypeNo)
      {
        entry = new CacheEntry();
        entries[key] = entry;
        entry.TypeNo = typeMap[type];
        if (category != null)
        {
          // A new entry takes the category's current latest version, so a later
          // UpdateVersionByCategory with a higher number expires it.
          entry.Version = versionByCategory.FindLatestVersion(category, Config.WildcardCategoryLookup);
          entry.CategoryNo = versionByCategory.AddOrReplaceVersion(category, entry.Version);
        }
        exisited = false;
      }
      else if (category != null)
        entry.Version = versionByCategory.FindLatestVersion(category, Config.WildcardCategoryLookup);
      return exisited;
    }

    /// <summary>Gets the specified cached item. If the item is not cached, returns default(T).</summary>
    /// <typeparam name="T">Type of the cached item.</typeparam>
    /// <param name="key">Key that identifies the object to the caller.</param>
    /// <returns>Object of type T if retrieved, default(T) otherwise.</returns>
    public T Get<T>(string key)
    {
      T value;
      return TryGet(key, out value) ? value : default(T);
    }

    /// <summary>Gets the specified cached item and returns true, or returns false if the item is not cached.</summary>
    /// <typeparam name="T">Type of the cached item.</typeparam>
    /// <param name="key">Key that identifies the object to the caller.</param>
    /// <param name="value">When this method returns, contains the object that has the specified key,
    /// or the default value of the type if the key does not exist.</param>
    /// <returns>True if the object was retrieved and valid, false otherwise.</returns>
    public bool TryGet<T>(string key, out T value)
    {
      bool memResult = MemoryCache.TryGet(key, out value);
      if (memResult || crashed || shutdown)
        return memResult;
      lock (SyncRoot)
      {
        try
        {
          // The first disk read may create the store, and this runs the init handler under the
          // lock.
          if (!InitCache())
            return false;
          // Reading a primitive type with CachePrimitives off always returns false.
          if (typeof (T).IsPrimitive && !Config.CachePrimitives)
            return false;
          CacheEntry entry;
          if (!entries.TryGetValue(key, out entry))
            return false;
          // Expired or outdated entries are marked expired here so that eviction in SetToDisk can
          // reclaim them.
          if (IsExpired(entry, Clock.UtcNow))
          {
            entry.Expire();
            return false;
          }
          byte[] bytes = store.LoadBlock(key);
          // A block that cannot be loaded is treated like an expired entry.
          if (bytes == null)
          {
            entry.Expire();
            return false;
          }
          // The type stored in the map wins over T. The cast throws if they do not match, and that
          // exception counts as an error in HandleError.
          value = (T) DecodeBytes(bytes, typeMap[entry.TypeNo] ?? typeof(T));
          IHasCacheCategory hasCacheCategory = value as IHasCacheCategory;
          if (hasCacheCategory != null)
          {
            // The category is not stored in the object's bytes, so it is filled back in from the
            // entry's category number.
            if (string.IsNullOrEmpty(hasCacheCategory.CacheCategory) && entry.CategoryNo != CacheEntry.NO_CATEGORY)
              hasCacheCategory.CacheCategory = versionByCategory.FindExactCategory(entry.CategoryNo);
          }
          ++entry.UsageCount;
          // Updates the loaded array's header in memory only. The disk header is rewritten by the
          // queued UpdateMetadata operation.
          entry.UpdateHeaderMetadata(bytes);
          EnqueueOperation(CommandType.UpdateMetadata, key, null, UpdateMetadataOnDisk);
        }
        catch (Exception e)
        {
          HandleError("Error loading cached value for \"" + key + "\"", e);
          return false;
        }
      }
      return true;
    }

    /// <summary>Removes the specified cached item.</summary>
    /// <typeparam name="T">Type of the item to remove from the cache.</typeparam>
    /// <param name="key">Key that identifies the object to the caller.</param>
    /// <returns>True if the item was removed from the memory cache, false otherwise.</returns>
    public bool Remove<T>(string key)
    {
      bool memResult = MemoryCache.Remove<T>(key);
      if (crashed || shutdown)
        return memResult;
      lock (SyncRoot)
      {
        try
        {
          CacheEntry entry;
          if (entries.TryGetValue(key, out entry))
          {
            // Removal only expires the entry. The block stays on disk until eviction removes it,
            // and the queued operation just persists the expired header.
            entry.Expire();
            EnqueueOperation(CommandType.Remove, key, null, UpdateMetadataOnDisk);
          }
        }
        catch (Exception e)
        {
          HandleError("Error removing cached value for \"" + key + "\"", e);
          return false;
        }
      }
      return memResult;
    }

    /// <summary>
    /// Obliterates all object entries that may be in the store.  Immediately replaces the in-memory version of the store
    /// with an empty one, so that the operations on the store that may be happening in another thread do not take affect
    /// after this method returns. 
    /// </summary>
    public void FlushAll()
    {
      MemoryCache.FlushAll();
      if (crashed || shutdown)
        return;
      lock (SyncRoot)
      {
        try
        {
          // The flush is queued, so any operations already ahead of it still run before the store
          // is wiped.
          EnqueueOperation(CommandType.Flush, null, null, DeleteDiskCache);
        }
        catch (Exception e)
        {
          HandleError("Error flushing the cache", e);
        }
      }
    }

    /// <summary>
    /// Synchronuously dumps the current state of the cache to disk, up to the specified time period.  Enqueues a
    /// call to <see cref="DoDumpToDisk"/> at the end of the queue and waits for the specified timeout for it to
    /// complete.  Returns if the expected operation completed by the time the timeout has expired.
    /// </summary>
    /// <param name="timeoutMillis">Maximum time to wait for disk flush.</param>
    /// <returns>True if the expected dump operation completed before provided timeout has expired, false otherwise.</returns>
    public bool DumpToDisk(int timeoutMillis = int.MaxValue)
    {
      // If the timeout runs out, the dump stays queued and still runs later, setting a gate that
      // no one is waiting on.
      var gate = new ManualResetEventSlim(false);
      lock (SyncRoot)
      {
        EnqueueOperation(CommandType.Dump, null, null, op =>
          { lock (SyncRoot) { DoDumpToDisk();} gate.Set();});
      }
      return gate.Wait(timeoutMillis);
    }

    /// <summary>
    /// Dumps the current state of the cache to disk.  Must be called within the cache <see cref="SyncRoot">sync root</see>
    /// lock.
    /// </summary>
    private void DoDumpToDisk()
    {
      // Before the store exists there is nothing to dump.
      if (store == null)
        return;
      try
      {
        store.Flush();
        // The category and type maps are written right after the last block. CreateStore reads
        // them back from EndOfStreamOffset, so the maps must be written in this order: categories
        // first, then types.
        store.Stream.Seek(store.EndOfStreamOffset, System.IO.SeekOrigin.Begin);
        versionByCategory.WriteBytes(store.Stream);
        typeMap.WriteBytes(store.Stream);
        store.Stream.Flush();
      }
      catch (Exception e)
      {
        HandleError("Error saving cache to disk", e);
      }
    }

    /// <summary>
    /// Puts an operation on the queue, performing an optimization that may remove previously enqueued
    /// operations that are optimized out by the current operation (e.g. Set removes UpdateMetadata,
    /// Remove removes UpdateMetadata or Set) on the same key.
    /// </summary>
    /// <param name="command"> Command to execute. </param>
    /// <param name="key">Key that the command operates on (can be null if the command doesn't require a key</param>
    /// <param name="value">Value to insert with key or null if not applicable</param>
    /// <param name="handler">Method that call to perform the operation on every iteration of command pump loop.</param>
    private void EnqueueOperation(CommandType command, string key, object value, Action<CacheOperation> handler)
    {
      // Merging rules per key: an UpdateMetadata is dropped when a Set is already pending, since
      // the Set writes a fresh header anyway. A repeat of the same command replaces the older one.
      // A Remove replaces a pending Set or UpdateMetadata. Dump operations are never merged.
      var op = new CacheOperation(command, key, value, handler);
      LinkedListNode<CacheOperation> existingOp;
      if (command != CommandType.Dump && key != null && opsMap.TryGetValue(key, out existingOp))
      {
        var existingType = existingOp.Value.Command;
        var existingKey = existingOp.Value.Key;
        if (Equals(key, existingKey))
        {
          if (command == CommandType.UpdateMetadata && existingType == CommandType.Set)
            return;
          if (command == existingType ||
              (command == CommandType.Remove && (existingType == CommandType.Set || existingType == CommandType.UpdateMetadata)))
          {
            opsList.Remove(existingOp);
          }
        }
      }
      // The map always points to the newest node for the key. If an older node was kept, it loses
      // its map link and stays in the queue on its own.
      existingOp = opsList.AddLast(op);
      if (key != null)
        opsMap[key] = existingOp;

      // Wakes the worker. Signals given while it is busy add up to a single wake-up.
      queueGate.Set();
    }

    /// <summary>
    /// Removes an entry from the cache and deletes its block from the store.
    /// </summary>
    /// <param name="key">Key to remove the entry from the cache at.</param>
    private void RemoveEntry(string key)
    {
      entries.Remove(key);
      store.DeleteBlock(key);
    }

    private bool CacheOverLimit()
    {
      return index.GetSize().UsedBytes > Config.MaxDiskSizeBytes || entries.Count > Config.MaxEntryCount;
    }

    private bool IsExpired(CacheEntry entry, DateTime now)
    {
      if (entry.IsExpired(now))
        return true;
      if (versionByCategory.FindLatestVersion(entry.CategoryNo, Config.WildcardCategoryLookup) > entry.Version)
        return true;
      return false;
    }

    /// <summary>Actually saves the encoded object to disk, running on background thread.</summary>
    private void SetToDisk(CacheOperation op)
    {
      byte[] bytes = EncodeBytes(op.Value);
      if (bytes == null)
        return;
      // Estimated space for the block: the encoded bytes, a 4-byte length, and the key's character
      // count.
      int newEntryLength = bytes.Length + sizeof (int) + op.Key.Length;
      lock (SyncRoot)
      {
        // The value was encoded before taking the lock, which keeps serialization out of the
        // locked section.
        if (!InitCache())
          return;
        CacheEntry entry;
        // Runs again here because a flush may have cleared the entries since SaveToDisk queued
        // this write.
        CreateOrUpdateCacheEntry(op.Key, op.Value, out entry);
        entry.Length = newEntryLength;
        DateTime now = Clock.UtcNow;
        // Expired or outdated entries are evicted first, one at a time, until the cache is under
        // its limits or none are left.
        while (CacheOverLimit())
        {
          var expiredEntry = entries.FirstOrDefault(kvp => IsExpired(kvp.Value, now));
          if (expiredEntry.Value == null)
            break;
          RemoveEntry(expiredEntry.Key);
        }
        if (CacheOverLimit())
        {
          // If the cache is still over its limits, entries are evicted in order of lowest usage
          // count. This can include the entry being saved, and then its block is not written.
          var allEntries = entries.ToList();
          allEntries.Sort((kv1, kv2) => kv1.Value.UsageCount.CompareTo(kv2.Value.UsageCount));
          foreach (var entryToDelete in allEntries)
          {
            RemoveEntry(entryToDelete.Key);
            if (!CacheOverLimit())
              break;
          }
        }
        if (!entries.ContainsKey(op.Key))
          return;
        // Each save resets the expiration and counts as a use.
        entry.Expiration = now.Add(Config.DefaultExpiration);
        ++entry.UsageCount;
        entry.UpdateHeaderMetadata(bytes);
        store.SaveBlock(op.Key, bytes);
      }
    }

    /// <summary>Updates metadata (i.e. the header) of a block, running on background thread.</summary>
    private void UpdateMetadataOnDisk(CacheOperation op)
    {
      lock (SyncRoot)
      {
        // If the store cannot be created here, it stays null.
        InitCache();
        CacheEntry entry;
        if (!entries.TryGetValue(op.Key, out entry))
          return;
        var header = new byte[CacheEntry.HEADER_METADATA_SIZE];
        entry.UpdateHeaderMetadata(header);
        store.UpdateBlock(op.Key, header, 0, 0, header.Length);
      }
    }

    private void DeleteDiskCache(CacheOperation obj)
    {
      lock (SyncRoot)
      {
        // Pending operations are cleared along with the entries, so no queued write reaches the
        // new store. The file is then recreated empty with overwrite set to true.
        entries.Clear();
        opsList.Clear();
        opsMap.Clear();
        store?.Dispose();
        store = null;
        CreateStore(true);
      }
    }

    private bool InitCache()
    {
      // isInitializing stops a reentrant call from the init handler from opening the store twice.
      if (shutdown || isInitializing)
        return false;
      if (store == null)
      {
        isInitializing = true;
        try
        {
          // The handler can set Config or other properties before the store opens. A failure in it
          // is only logged, and opening the store is still attempted.
          initHandler?.Invoke(this);
        }
        catch (Exception e)
        {
          ErrorLogger?.LogError("Error initializing large object cache: " + e.FullMessage(), e);
        }
        finally
        {
          isInitializing = false;
        }
        // Dispose may have run while the handler was executing.
        if (shutdown)
          return false;
        return CreateStore(false);
      }
      return true;
    }

    private bool CreateStore(bool overwrite)
    {
      // Without a config, no store is opened and reads return false.
      if (Config == null)
        return false;
      System.IO.Stream file = null;
      try
      {
        bool readHeaders = true;
        if (System.IO.File.Exists(Config.CacheFileName))
        {
          if (overwrite)
            System.IO.File.Delete(Config.CacheFileName);
          else
          {
            file = System.IO.File.Open(Config.CacheFileName, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite);
            var writtenHeader = new CacheHeader();
            try
            {
              // A header that cannot be read stays empty and fails the comparison below, so the
              // file is recreated.
              writtenHeader.ReadBytes(file);
            }
            catch {}
            if (!Equals(writtenHeader, CURRENT_HEADER))
            {
              file.Dispose();
              file = null;
              System.IO.File.Delete(Config.CacheFileName);
            }
          }
        }
        if (file == null)
        {
          file = CreateFile();
          readHeaders = false;
        }
        try
        {
          store = new StreamBlockStore<string>(file, index, Config.MemoryOverheadBytes, true, readHeaders);
          // Rebuilds the in-memory entries from each block's stored header.
          foreach (var key in store.GetAllKeys())
          {
            byte[] metadataBytes = store.LoadBlock(key, 0, 32);
            if (metadataBytes != null)
            {
              using (var memoryStream = new System.IO.MemoryStream(metadataBytes))
              {
                var metadata = CacheEntry.LoadHeader(memoryStream);
                entries[key] = metadata;
              }
            }
          }

          // Only an existing file has the saved maps after its blocks. A new file starts with
          // empty maps.
          if (readHeaders)
          {
            // The rest is saved at the end of block store, so move there and read these maps
            file.Seek(store.EndOfStreamOffset, System.IO.SeekOrigin.Begin);
            versionByCategory.ReadBytes(file);
            typeMap.ReadBytes(file);
          }
        }
        catch (Exception e)
        {
          Trace.TraceWarning("Error initializing disk cache;  clearing it: {0}\n{1}", e.FullMessage(), e.FullStackTrace().FilterStackTrace());
          try
          {
            file?.Dispose();
          }
          catch { }
          if (System.IO.File.Exists(Config.CacheFileName))
            System.IO.File.Delete(Config.CacheFileName);
          file = CreateFile();
          store = new StreamBlockStore<string>(file, index, Config.MemoryOverheadBytes, true, false);
        }
      }
      catch (Exception e)
      {
        file?.Dispose();
        store = null;
        ErrorLogger?.LogError("Fatal error initializing disk cache; deleting it", e);
        try
        {
          if (System.IO.File.Exists(Config.CacheFileName))
            System.IO.File.Delete(Config.CacheFileName);
        }
        catch { }
        return false;
      }
      return true;
    }

    private System.IO.Stream CreateFile()
    {
      var dir = System.IO.Path.GetDirectoryName(Config.CacheFileName);
      if (!string.IsNullOrEmpty(dir) && !System.IO.Directory.Exists(dir))
        System.IO.Directory.CreateDirectory(dir);
      // Writes the current header first, ahead of any blocks.
      var file = new System.IO.FileStream(Config.CacheFileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
      CURRENT_HEADER.WriteBytes(file);
      file.Flush();
      return file;
    }

    private void HandleError(string message, Exception exception)
    {
      ErrorLogger?.LogError(message, exception);
      // Once the error count goes past MaxErrorCount (1 when there is no config), the crashed flag
      // turns every later disk call into a no-op. For example, with a limit of 3, the fourth error
      // disables the cache.
      if (++errorCount > (Config?.MaxErrorCount ?? 1))
      {
        ErrorLogger?.LogError("Too many errors; disabling disk cache", null);
        crashed = true;
      }
    }

    #endregion

    #region ICountable Members

    public int Count
    {
      get
      {
        return index.GetSize().ItemCount;
      }
    }

    #endregion

    private int errorCount;
    private bool crashed;

    #region IDisposable members

    private const int DISPOSE_TIMEOUT_MILLIS = 5000;

    /// <summary>
    /// Shutdown is set under the lock so the worker sees it between operations. The gate is then
    /// signalled to wake a waiting worker. Waiting is capped at 5 seconds, after which the final
    /// dump runs even if the worker is still busy.
    /// </summary>
    public void Dispose()
    {
      var thread = workerThread;
      lock (SyncRoot)
        shutdown = true;
      queueGate.Set();
      if (thread != null && !thread.Join(DISPOSE_TIMEOUT_MILLIS))
        ErrorLogger?.LogError("Timeout expired while waiting for disk cache operations to complete", null);
      lock (SyncRoot)
      {
        workerThread = null;
        if (store != null)
        {
          // The maps are dumped before the store is released, so a restart can read them back.
          DoDumpToDisk();
          store.Dispose();
          store = null;
          index = null;
        }
      }
    }

    #endregion
  }
}
