/*
 * Stores byte-array records keyed by 64-bit ids in one file. The file holds a tag, a version byte,
 * a record count, a capacity, a fixed table of capacity id/length slots, then every record's data
 * back to back in slot order. Opening reads only the tag and slot table, and data is loaded later,
 * one record or all at once. Adding a record while a free slot remains writes it in place. Any
 * other change loads all data into memory and sets rewriteFile, so Dispose truncates and rewrites
 * the whole file; without Dispose those changes never reach disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Qualara.Exceptions;
using Qualara.IO;
using JetBrains.Annotations;

namespace NorveRel.Sequence
{
  /// <summary>
  /// Keeps one FileStream open from construction until Dispose; FileShare.Read lets other handles
  /// only read the file meanwhile.
  /// </summary>
  public class MultiRecordFileInt64Id : IDisposable
  {
    public const int DEFAULT_CAPACITY = 16;

    private readonly bool readWriteMode;
    private readonly FileStream fileStream;

    public string FilePath { get; }

    /// <summary>
    /// Slot metadata in file order; a record's Data stays null until it is read from the file or
    /// set by AddRecord.
    /// </summary>
    private readonly IList<Record> records;

    private bool disposed;

    /// <summary>
    /// Not the real file length but the size the file would have if written now, counting the
    /// header for Capacity slots plus every DataLength.
    /// </summary>
    public long ApproximateLength { get; private set; }

    public int Capacity { get; private set; }

    /// <summary>
    /// Capacity of the layout on disk; every seek into the existing file uses this rather than
    /// Capacity, which may have grown in memory.
    /// </summary>
    private int fileOriginalCapacity;  // "original" means "that was actually read from the file."
    /// <summary>
    /// True once every record's Data is in memory, either read from the file or because the record
    /// list started empty.
    /// </summary>
    private bool dataRead;
    private byte fileEncodingVersion;   // "Original" is implied.
    /// <summary>
    /// Once set, the in-memory records no longer match the on-disk layout, and the file is written
    /// only by Dispose.
    /// </summary>
    private bool rewriteFile;

    /// <summary>
    /// A capacity of 0 keeps the file's capacity or, in edit mode, falls back to DEFAULT_CAPACITY.
    /// </summary>
    public MultiRecordFileInt64Id([NotNull] string filePath, bool editMode = false, int capacity = 0)
    {
      if (capacity < 0)
      {
        throw new ArgumentException("capacity can't be negative");
      }

      FilePath = filePath;
      Capacity = capacity;
      readWriteMode = editMode;

      var fileRead = false;

      // A missing file opened read-only leaves fileStream null and the object empty.
      if (File.Exists(filePath))
      {
        fileStream = new FileStream(filePath, FileMode.Open, readWriteMode ? FileAccess.ReadWrite : FileAccess.Read, FileShare.Read);
        if (!fileStream.CanSeek)
        {
          throw new QualaraException("File stream must be seekable");
        }
        if (readWriteMode && !fileStream.CanWrite)
        {
          throw new QualaraException("File stream must be writable");
        }

        ApproximateLength = fileStream.Length;

        try
        {
          // Example: a file with capacity 16 opened with capacity 8 keeps 16; opened with capacity
          // 32 it loads all data and, in edit mode, is written with 32 slots at Dispose.
          records = Encoding.ReadHeaderAndMeta(fileStream, out fileEncodingVersion, out fileOriginalCapacity);
          // A larger stored capacity wins, since capacity never shrinks. A larger requested
          // capacity means a bigger slot table, so the data is loaded now and, in edit mode, the
          // file is rewritten.
          if (fileOriginalCapacity > Capacity)
          {
            Capacity = fileOriginalCapacity;
          }
          else if (fileOriginalCapacity < Capacity)
          {
            GetRecordsData();
            UpdateFileLength();
            rewriteFile = readWriteMode;
          }
          fileRead = true;
        }
        catch
        {
          // An unreadable file, such as one with a wrong tag or unknown version, is treated as
          // empty; in edit mode Dispose then replaces it with only the records added afterwards.
          fileRead = false;
        }
      }
      else if (readWriteMode)
      {
        fileStream = new FileStream(filePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read);
      }
      else
      {
        fileStream = null;
      }

      // Edit mode needs at least one slot, because WriteRecords rejects a capacity below 1 and
      // AddRecord grows capacity by doubling.
      if (Capacity == 0 && readWriteMode)
      {
        Capacity = DEFAULT_CAPACITY;
      }

      if (!fileRead)
      {
        // This is also the case of new file.
        if (readWriteMode)
        {
          rewriteFile = true;
        }

        records = new List<Record>();
        dataRead = true;
        UpdateFileLength();
      }
    }

    public void Dispose()
    {
      // A second call throws ObjectDisposedException instead of being ignored.
      if (disposed)
      {
        throw new ObjectDisposedException(GetType().FullName);
      }
      disposed = true;

      // Each path that sets rewriteFile first loads all data or starts with none, so every
      // record's Data is present for this full write. Truncating first keeps a shorter layout from
      // leaving stale trailing bytes.
      if (rewriteFile)
      {
        fileStream.Position = 0L;
        fileStream.SetLength(0L);
        Encoding.WriteRecords(fileStream, Capacity, records);
      }

      try
      {
        fileStream?.Dispose();
      }
      catch
      {
        // Dispose should not throw exceptions!
      }
    }

    public bool Contains(long id)
    {
      // Linear scan; ids stay unique because AddRecord replaces a record whose id already exists.
      return records.Any(r => id == r.Id);
    }

    public ISet<long> GetRecordIds()
    {
      return new HashSet<long>(records.Select(r => r.Id));
    }

    /// <summary>
    /// Returns null for an unknown id. Otherwise it reads only this record's bytes if they aren't
    /// loaded yet, and returns the same array the record holds.
    /// </summary>
    public byte[] GetRecord(long id)
    {
      for (int i = 0; i < records.Count; i++)
      {
        if (id == records[i].Id)
        {
          GetRecordData(i);
          return records[i].Data;
        }
      }

      return null;
    }

    /// <summary>
    /// data must be non-null, since its Length is stored as the record's DataLength.
    /// </summary>
    public void AddRecord(long id, byte[] data)
    {
      if (!readWriteMode)
      {
        throw new QualaraException("file is not in edit mode");
      }

      var existingRecord = records.FirstOrDefault(r => id == r.Id);

      // A replaced record can change length and so shift the data offsets of later records, so the
      // whole file has to be rewritten.
      if (existingRecord != null)
      {
        GetRecordsData();
        rewriteFile = true;

        existingRecord.DataLength = data.Length;
        existingRecord.Data = data;
      }
      else
      {
        var newRecord = new Record
                        {
                          Id = id,
                          DataLength = data.Length,
                          Data = data
                        };

        // Example: with Capacity 16 and 16 records, the 17th sets Capacity to 32 and leaves all
        // writing to Dispose.
        if (records.Count + 1 > Capacity)
        {
          // No free space available - will need to re-write the file.
          GetRecordsData();
          rewriteFile = true;
          Capacity *= 2;
        }
        else if (!rewriteFile)
        {
          // Space is available, and file isn't rewritten yet - write just the new record.
          fileStream.Position = 0;
          // Capacity equals fileOriginalCapacity here, since any capacity change would already
          // have set rewriteFile. Position 0 is needed because the encoding helpers seek relative
          // to the current position.
          Encoding.SeekAndAppendOneRecord(fileStream, fileEncodingVersion, fileOriginalCapacity, records,
            newRecord);
        }

        // Added only after the append, because AppendOneRecord works out the free slot and the
        // data offset from the records already present.
        records.Add(newRecord);
      }

      UpdateFileLength();
    }

    /// <returns>
    /// Whether the record was in the file.
    /// </returns>
    public bool DeleteRecord(long id)
    {
      if (!readWriteMode)
      {
        throw new QualaraException("file is not in edit mode");
      }

      for (int i = 0; i < records.Count; i++)
      {
        // Removing a record shifts later slots and data, so the whole file is rewritten at
        // Dispose.
        if (id == records[i].Id)
        {
          GetRecordsData();
          rewriteFile = true;

          records.RemoveAt(i);
          UpdateFileLength();
          return true;
        }
      }

      // Not found.
      return false;
    }

    /// <returns>
    /// List of ids of records that were in the file (there may be such that weren't).
    /// </returns>
    public ISet<long> DeleteRecords(ICollection<long> ids)
    {
      if (!readWriteMode)
      {
        throw new QualaraException("file is not in edit mode");
      }

      var indicesToDelete = new List<int>();
      var deletedIds = new HashSet<long>();

      for (int i = 0; i < records.Count; i++)
      {
        if (ids.Contains(records[i].Id))
        {
          indicesToDelete.Add(i);
          deletedIds.Add(records[i].Id);
        }
      }

      // No match returns null, not an empty set, and leaves the file untouched.
      if (indicesToDelete.Count == 0)
      {
        // Not found.
        return null;
      }

      GetRecordsData();
      rewriteFile = true;

      // Delete from back so the earlier indices don't shift.
      for (int j = indicesToDelete.Count - 1; j >= 0; j--)
      {
        records.RemoveAt(indicesToDelete[j]);
      }

      UpdateFileLength();
      return deletedIds;
    }

    /// <summary>
    /// Must run before the first in-memory change. Once rewriteFile is set, the slot list no longer
    /// matches the file, so offsets computed from it would read the wrong bytes; hence the
    /// exception.
    /// </summary>
    private void GetRecordsData()
    {
      if (!dataRead)
      {
        if (rewriteFile)
        {
          throw new QualaraException("records have already been changed! Data read will be inconsistent!");
        }

        dataRead = true;
        fileStream.Position = 0L;
        Encoding.SeekAndReadData(fileStream, fileEncodingVersion, fileOriginalCapacity, records);
      }
    }

    /// <summary>
    /// When all data is already loaded there is nothing to do; otherwise only this record is read,
    /// located from the lengths of the records before it.
    /// </summary>
    private void GetRecordData(int recordIndex)
    {
      if (dataRead)
      {
        return;
      }

      if (records[recordIndex].Data == null)
      {
        fileStream.Position = 0;
        Encoding.SeekAndReadOneRecordData(fileStream, fileEncodingVersion, fileOriginalCapacity, records, recordIndex);
      }
    }

    private void UpdateFileLength()
    {
      // Example: capacity 16 with records of 10 and 20 bytes gives 3 + 1 + (4 + 4 + 16 * 12) + 30
      // = 234.
      ApproximateLength = Encoding.GetProjectedFileSize(Capacity, records);
    }

    private class Record
    {
      public long Id;
      public int DataLength;
      public byte[] Data;
    }

    #region Encoding

    /// <summary>
    /// Shadows System.Text.Encoding inside this class, which is why the tag bytes name
    /// System.Text.Encoding in full. Version dispatch is done here and the byte layout lives in V0.
    /// </summary>
    private static class Encoding
    {
      private static readonly byte[] FILE_TAG = System.Text.Encoding.ASCII.GetBytes("MRF");

      private const byte ENCODING_V0 = 0;

      public static long GetProjectedFileSize(int capacity, IList<Record> records)
      {
        // Also add file tag and version.
        return FILE_TAG.Length + 1 + V0.GetProjectedFileSize(capacity, records);
      }

      public static void WriteRecords(Stream outStream, int capacity, IList<Record> records)
      {
        if (capacity < 1 || capacity < records.Count)
        {
          throw new ArgumentException("capacity must be > 0 and >= number of records");
        }

        WriteTagAndVersion(outStream, ENCODING_V0);
        V0.WriteAllRecords(outStream, capacity, records);
      }

      /// <summary>
      /// Leaves the stream just after the slots of the stored records; the empty slots and the data
      /// are not read.
      /// </summary>
      public static IList<Record> ReadHeaderAndMeta(Stream inFileStream, out byte fileEncodingVersion, out int capacity)
      {
        byte[] fileTag = new byte[FILE_TAG.Length];
        if (inFileStream.Read(fileTag, 0, fileTag.Length) < fileTag.Length || !fileTag.SequenceEqual(FILE_TAG))
        {
          throw new QualaraException("header is not recognized");
        }

        fileEncodingVersion = SerializationUtils.ReadByte(inFileStream);

        if (fileEncodingVersion == ENCODING_V0)
        {
          return V0.ReadHeader(inFileStream, out capacity);
        }

        throw new QualaraException(string.Format("version '{0}' is not recognized", fileEncodingVersion));
      }

      /// <summary>
      /// The Seek helpers move relative to the current position and expect it at the start of the
      /// file, so callers set Position to 0 first.
      /// </summary>
      public static void SeekAndReadData(Stream inFileStream, byte fileEncodingVersion, int capacity, IList<Record> records)
      {
        inFileStream.Seek(FILE_TAG.Length + 1, SeekOrigin.Current);

        if (fileEncodingVersion == ENCODING_V0)
        {
          V0.SeekAndReadData(inFileStream, capacity, records);
          return;
        }

        throw new QualaraException(string.Format("version '{0}' is not recognized", fileEncodingVersion));
      }

      public static void SeekAndAppendOneRecord(Stream outFileStream, byte fileEncodingVersion, int capacity, IList<Record> currentRecords, Record newRecord)
      {
        // The capacity passed in is the on-disk one, so this check keeps the append inside the
        // fixed slot table.
        if (currentRecords.Count + 1 > capacity)
        {
          throw new QualaraException("capacity is not enough to append new record");
        }

        outFileStream.Seek(FILE_TAG.Length + 1, SeekOrigin.Current);

        if (fileEncodingVersion == ENCODING_V0)
        {
          V0.AppendOneRecord(outFileStream, capacity, currentRecords, newRecord);
          return;
        }

        throw new QualaraException(string.Format("version '{0}' is not recognized", fileEncodingVersion));
      }

      public static void SeekAndReadOneRecordData(Stream inFileStream, byte fileEncodingVersion, int capacity, IList<Record> records, int recordIndex)
      {
        if (recordIndex < 0 || recordIndex >= records.Count)
        {
          throw new ArgumentOutOfRangeException(nameof(recordIndex));
        }

        inFileStream.Seek(FILE_TAG.Length + 1, SeekOrigin.Current);

        if (fileEncodingVersion == ENCODING_V0)
        {
          V0.SeekAndReadOneRecordData(inFileStream, capacity, records, recordIndex);
          return;
        }

        throw new QualaraException(string.Format("version '{0}' is not recognized", fileEncodingVersion));
      }

      private static void WriteTagAndVersion(Stream outStream, byte version)
      {
        outStream.Write(FILE_TAG, 0, FILE_TAG.Length);
        outStream.WriteByte(version);
      }

      private static class V0
      {
        public static long GetProjectedFileSize(int capacity, IList<Record> records)
        {
          // 4 bytes for record count + 4 for capacity...
          return GetHeaderSize(capacity) + records.Sum(x => (long)x.DataLength);
        }

        /// <summary>
        /// 4 + 4 + capacity * (8 + 4)
        /// </summary>
        private static long GetHeaderSize(int capacity)
        {
          return 4 + 4 + capacity * (8 + 4);
        }

        /// <summary>
        /// Writes the count, the capacity, one id and length per record, zero-filled slots up to
        /// capacity, then each record's data in the same order that every offset calculation relies
        /// on.
        /// </summary>
        public static void WriteAllRecords(Stream outStream, int capacity, IList<Record> records)
        {
          int recordCount = records.Count;

          SerializationUtils.WriteInt32(outStream, recordCount);
          SerializationUtils.WriteInt32(outStream, capacity);

          for (int i = 0; i < recordCount; i++)
          {
            SerializationUtils.WriteInt64(outStream, records[i].Id);
            SerializationUtils.WriteInt32(outStream, records[i].DataLength);
          }

          // Filling unused slots keeps the data section at a fixed offset for a given capacity.
          for (int i = recordCount; i < capacity; i++)
          {
            SerializationUtils.WriteInt64(outStream, 0L);
            SerializationUtils.WriteInt32(outStream, 0);
          }

          for (int i = 0; i < recordCount; i++)
          {
            outStream.Write(records[i].Data, 0, records[i].DataLength);
          }
        }

        /// <summary>
        /// Expects the stream right after the version byte, where the record count sits.
        /// </summary>
        public static void AppendOneRecord(Stream outStream, int capacity, IList<Record> currentRecords, Record newRecord)
        {
          // 1. Write the new records count.
          int recordCount = currentRecords.Count;
          SerializationUtils.WriteInt32(outStream, recordCount + 1);

          // 2. Write record metas into the reserve, assuming space is already there (checked for in the calling method).
          outStream.Seek(4 + recordCount * (8 + 4), SeekOrigin.Current);
          SerializationUtils.WriteInt64(outStream, newRecord.Id);
          SerializationUtils.WriteInt32(outStream, newRecord.DataLength);

          // 3. Skip the rest of the reserve with data lengths.
          outStream.Seek((capacity - recordCount - 1) * (8 + 4), SeekOrigin.Current);

          // 4. Seek beginning of the data section.
          long dataOffset = currentRecords.Sum(x => (long)x.DataLength);
          // Lands at the end of the existing data, so the new bytes follow the last record in slot
          // order.
          outStream.Seek(dataOffset, SeekOrigin.Current);

          // 5. Write the data.
          outStream.Write(newRecord.Data, 0, newRecord.DataLength);
        }

        /// <summary>
        /// Reads only recordCount slots; Data is left null for lazy loading.
        /// </summary>
        public static IList<Record> ReadHeader(Stream inFileStream, out int capacity)
        {
          int recordCount = SerializationUtils.ReadInt32(inFileStream);
          capacity = SerializationUtils.ReadInt32(inFileStream);

          var records = new List<Record>(recordCount);
          for (int i = 0; i < recordCount; i++)
          {
            long id = SerializationUtils.ReadInt64(inFileStream);
            int dataLength = SerializationUtils.ReadInt32(inFileStream);
            records.Add(new Record{Id = id, DataLength = dataLength});
          }

          return records;
        }

        public static void SeekAndReadData(Stream inFileStream, int capacity, IList<Record> records)
        {
          // Skip empty space in the header.
          inFileStream.Seek(GetHeaderSize(capacity), SeekOrigin.Current);

          // Data is read in slot order, matching how WriteAllRecords and AppendOneRecord lay it
          // out.
          foreach (var record in records)
          {
            record.Data = new byte[record.DataLength];
            int dataRead = inFileStream.Read(record.Data, 0, record.DataLength);
            // A short read throws rather than leaving a partly filled record behind.
            if (dataRead < record.DataLength)
            {
              throw new EndOfStreamException(string.Format("failed to read data for record (read {0} instead of {1})", dataRead, record.DataLength));
            }
          }
        }

        public static void SeekAndReadOneRecordData(Stream inFileStream, int capacity, IList<Record> records, int recordIndex)
        {
          // Skip empty space in the header.
          inFileStream.Seek(GetHeaderSize(capacity), SeekOrigin.Current);

          // Example: for index 2 after records of 5 and 7 bytes, the stream skips 12 data bytes.
          int nBytesBefore = 0;
          for (int i = 0; i < recordIndex; i++)
          {
            nBytesBefore += records[i].DataLength;
          }
          inFileStream.Seek(nBytesBefore, SeekOrigin.Current);

          var data = new byte[records[recordIndex].DataLength];
          int dataRead = inFileStream.Read(data, 0, data.Length);
          if (dataRead < data.Length)
          {
            throw new EndOfStreamException(string.Format("failed to read data for record (read {0} instead of {1})", dataRead, data.Length));
          }

          records[recordIndex].Data = data;
        }
      }
    }

    #endregion
  }
}
