/*
 * Keeps a set of byte-array records keyed by string id in memory and saves them to one seekable
 * file. The file has a fixed prefix (tag, version byte, header capacity), then a header block of
 * that capacity listing each id with its data length and offset, then the record bytes one after
 * another. The constructor loads the whole file through FileEncoder; after that, reads and edits
 * use only the in-memory SortedDictionary under syncRoot, and edits set recordsChanged. Flush
 * truncates the file and rewrites every record, doubling the header capacity when needed; it runs
 * when called directly, from Dispose, or from the optional one-shot timer. The private V0 class
 * holds the version-0 layout arithmetic used by the read, write, append and delete paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.IO;
using Qualara.Threading;
using JetBrains.Annotations;

namespace NorveRel.Files
{
    public class MultiRecordFileStringId : IDisposable
    {
        [NotNull]
        private readonly IFileSystem fileSystem;

        [NotNull]
        private readonly string filePath;
        /// <summary>
        /// When true, every edit method throws in CheckEditMode, so recordsChanged stays false and
        /// Flush never opens the file for writing.
        /// </summary>
        private readonly bool readonlyMode;
        /// <summary>
        /// Starting header capacity for each new encoder; a file read from disk supplies its own
        /// capacity, and WriteRecords doubles this value until the header fits, so it must be
        /// positive for that loop to end.
        /// </summary>
        private readonly int headerCapacityBytes;

        /// <summary>
        /// Zero when auto flush is off, since only a positive constructor argument is stored here.
        /// </summary>
        public int AutoFlushTimeout { get; }

        /// <summary>
        /// Null unless autoFlushTimeout was positive; each use goes through a null check or the
        /// null-conditional operator.
        /// </summary>
        private readonly QualaraTimer autoFlushTimer;
        private bool disposed;

        /// <summary>
        /// Holds every record with its full data; the file matches it only as of the last
        /// successful Flush.
        /// </summary>
        private readonly SortedDictionary<string,Record> records;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Set by each add and by each delete that removed something; cleared only after Flush has
        /// written the file.
        /// </summary>
        private bool recordsChanged;

        /// <summary>
        /// Id repeats the dictionary key so the encoder can write entries from Values alone;
        /// DataLength equals the data array length for records built here, and Data stays null for
        /// entries from a header-only read.
        /// </summary>
        private class Record
        {
            public string Id;
            public int DataLength;
            public byte[] Data;
        }

        /// <summary>
        ///     View file as multiple records with defined binary size and id
        /// </summary>
        /// <param name="readonlyMode">if true => any write methods will throw <see cref="MultiRecordFileAccessDeniedException" /></param>
        /// <param name="headerCapacityBytes">
        ///     initial header capacity (bytes). it is doubled on write until the header fits
        /// </param>
        /// <param name="autoFlushTimeout">
        ///     auto flush timeout (ms). when you add/update/delete a record - the changes will be saved to
        ///     file stream on autoflush timer. 0 disables auto flush
        /// </param>
        public MultiRecordFileStringId([NotNull]IFileSystem fileSystem,
            [NotNull]string filePath,
            bool readonlyMode = true,
            int headerCapacityBytes = 1024,
            int autoFlushTimeout = 0)
        {
            this.fileSystem = fileSystem;
            this.filePath = filePath;
            this.readonlyMode = readonlyMode;
            this.headerCapacityBytes = headerCapacityBytes;
            // Non-positive values leave the timer null, so changes reach disk only through Flush
            // or Dispose.
            if (autoFlushTimeout > 0)
            {
                this.AutoFlushTimeout = autoFlushTimeout;
                this.autoFlushTimer = new QualaraTimer(autoFlushTimeout, "AutoFlush for " + filePath) { AutoReset = false };
                this.autoFlushTimer.Elapsed += this.AutoFlushTimerElapsed;
            }

            this.records = new SortedDictionary<string, Record>();
            //check file consistency
            using (this.OpenFile(false, true)) { }
        }

        /// <summary>
        /// A second call throws ObjectDisposedException instead of returning. disposed is set
        /// before the final flush so a timer tick arriving meanwhile skips its own write, and the
        /// timer is disposed only after that flush.
        /// </summary>
        public void Dispose()
        {
            if (this.disposed)
                throw new ObjectDisposedException(this.GetType().FullName);
            this.disposed = true;

            this.Flush();

            this.autoFlushTimer?.Dispose();
        }

        /// <summary>
        /// Holds syncRoot for the whole rewrite, so reads and edits on other threads wait for it.
        /// Stopping the timer first cancels a pending auto flush that would find nothing left to
        /// write.
        /// </summary>
        public void Flush()
        {
            lock (this.syncRoot)
            {
                this.autoFlushTimer?.Stop();

                if (!this.recordsChanged)
                    return;

                // Cleared only after writing; if the write throws, the change stays pending and
                // a later Flush will retry it.
                // Opened read-write with no sharing and created if missing; the whole file is
                // truncated and rewritten from the in-memory set.
                using (FileEncoder file = this.OpenFile(true, false))
                    file.WriteRecords(this.records);
                this.recordsChanged = false;
            }
        }

        /// <summary>
        /// Copies all ids into a new set under the lock and searches that copy, so the cost grows
        /// with the record count.
        /// </summary>
        public bool Contains(string id)
        {
            return this.GetRecordIds().Contains(id);
        }

        /// <summary>
        /// Returns a new set on each call, so callers may change it or iterate it while other
        /// threads edit records.
        /// </summary>
        [NotNull]
        public ICollection<string> GetRecordIds()
        {
            lock (this.syncRoot)
                return new HashSet<string>(this.records.Keys);
        }
        
        /// <summary>
        /// Copies DataLength bytes into a fresh array so callers cannot change the stored bytes; an
        /// unknown id gives null, while an existing empty record gives a zero-length array.
        /// </summary>
        [CanBeNull]
        public byte[] GetRecord(string id)
        {
            lock (this.syncRoot)
            {
                if (!this.records.TryGetValue(id, out Record record))
                    return null;

                var data = new byte[record.DataLength];
                record.Data.CopyTo(data, 0);

                return data;
            }
        }

        /// <summary>
        /// Inserts or replaces, because the indexer overwrites an existing id. The input is copied,
        /// so later changes to the caller's array do not reach the stored record; the read-only
        /// check runs before the lock is taken.
        /// </summary>
        public void AddRecord(string id, [NotNull]byte[] data)
        {
            this.CheckEditMode();

            lock (this.syncRoot)
            {
                var dataCopy = new byte[data.Length];
                data.CopyTo(dataCopy,0);

                this.records[id] = new Record { Id = id, DataLength = data.Length, Data = dataCopy };

                this.recordsChanged = true;
                this.FlushOnChange();
            }
        }

        /// <summary>
        /// True only when the id existed and was removed.
        /// </summary>
        public bool DeleteRecord(string id)
        {
            return this.DeleteRecords(new[] {id}).Count > 0;
        }

        /// <summary>
        /// Returns only ids that were present; unknown ids are ignored, and an id listed twice is
        /// removed once because the second Remove returns false. Example: deleting {"a","a","z"}
        /// when only "a" exists returns {"a"}. The change flag and auto flush are set only when
        /// something was removed.
        /// </summary>
        [NotNull]
        public ISet<string> DeleteRecords(ICollection<string> idToDelete)
        {
            this.CheckEditMode();

            var result = new HashSet<string>();

            lock (this.syncRoot)
            {
                foreach (string i in idToDelete)
                    if (this.records.Remove(i))
                        result.Add(i);

                if (result.Count > 0)
                {
                    this.recordsChanged = true;
                    this.FlushOnChange();
                }
            }

            return result;
        }

        private void CheckEditMode()
        {
            if (this.readonlyMode)
                throw new MultiRecordFileAccessDeniedException("Cannot modify records, file in readonly mode");
        }

        /// <summary>
        /// Opens an existing file shared for reading or exclusive for read-write, or creates the
        /// file when readWrite is true and it is missing. Returns null only for a missing file in
        /// read mode, which the constructor's using block accepts. Failures to open become
        /// MultiRecordFileIOException.
        /// </summary>
        [CanBeNull]
        private FileEncoder OpenFile(bool readWrite, bool readRecords)
        {
            Stream stream = null;
            if (this.fileSystem.FileExists(this.filePath))
            {
                try
                {
                    stream = this.fileSystem.OpenStream(this.filePath, 
                        FileMode.Open, 
                        readWrite ? FileAccess.ReadWrite : FileAccess.Read, 
                        readWrite ? FileShare.None : FileShare.Read);
                }
                catch (Exception ex)
                {
                    throw new MultiRecordFileIOException("Failed to open multi record file", ex);
                }

                // FileEncoder moves the stream position for every read and write, so a
                // forward-only stream is closed and rejected here.
                if (!stream.CanSeek)
                {
                    stream.Dispose();
                    throw new MultiRecordFileException("multi record file stream must be seekable");
                }

                var result = new FileEncoder(stream, this.headerCapacityBytes);

                // Clear runs before parsing, so a parse failure leaves the in-memory set empty;
                // the stream is closed before the error is thrown.
                if (readRecords)
                {
                    try
                    {
                        this.records.Clear();
                        this.records.AddRange(result.ReadAllRecords());
                    }
                    catch (Exception ex)
                    {
                        stream.Dispose();
                        throw new MultiRecordFileException("Failed to parse multi record file", ex);
                    }
                }
                return result;
            }

            // A missing file in read mode means no records, and the set is left as it is.
            if (!readWrite)
                return null;

            try
            {
                // The new file is empty; WriteRecords fills it, starting from the constructor's
                // header capacity.
                stream = this.fileSystem.OpenCreate(this.filePath, FileShare.None);
                return new FileEncoder(stream, this.headerCapacityBytes);
            }
            catch (Exception ex)
            {
                stream?.Dispose();
                throw new MultiRecordFileIOException("Failed to open multi record file", ex);
            }
        }
        
        /// <summary>
        /// Acts only when the timer is not already enabled, so edits made while a flush is pending
        /// leave the timer alone. Both callers hold syncRoot here.
        /// </summary>
        private void FlushOnChange()
        {
            if (this.autoFlushTimer != null && !this.autoFlushTimer.Enabled)
                this.autoFlushTimer.Reset();
        }

        /// <summary>
        /// Runs from the timer, and Flush takes syncRoot itself. The disposed check stops a tick
        /// that fires after Dispose from writing again.
        /// </summary>
        private void AutoFlushTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (this.disposed)
                return;
            this.Flush();
        }

        /// <summary>
        /// Owns the given stream and flushes and closes it on Dispose. ReadHeader, ReadAllRecords
        /// and WriteRecords start at position 0; the other methods seek just past the 8-byte prefix
        /// (3 tag bytes, 1 version byte, 4 capacity bytes) and leave the remaining seeks to V0.
        /// </summary>
        private class FileEncoder : IDisposable
        {
            private static readonly byte[] FILE_TAG = {(byte) 'M', (byte) 'R', (byte) 'S'};

            private readonly Stream fileStream;

            /// <summary>
            /// Starts at the constructor default, is replaced by the stored value on any read, and
            /// doubles inside WriteRecords when the header would not fit.
            /// </summary>
            public int HeaderCapacity { get; private set; }

            private const byte LATEST_VERSION = 0;

            private byte fileEncodingVersion;

            /// <summary>
            /// Sizes and offsets from the last read or write; null until one of them runs.
            /// </summary>
            private IFileState fileEncodingState;
            
            public FileEncoder(Stream fileStream, int defaultHeaderCapacity)
            {
                this.fileStream = fileStream;
                this.HeaderCapacity = defaultHeaderCapacity;
            }

            public void Dispose()
            {
                this.fileStream.Flush();
                this.fileStream.Dispose();
            }
            
            /// <summary>
            /// Loads only the header entries, whose Record objects carry no Data, and keeps their
            /// offsets for later seek-based reads.
            /// </summary>
            public SortedDictionary<string, Record> ReadHeader()
            {
                this.fileStream.Position = 0;
                var fileTag = new byte[FILE_TAG.Length];
                if (this.fileStream.Read(fileTag, 0, fileTag.Length) < fileTag.Length 
                    || !fileTag.SequenceEqual(FILE_TAG))
                {
                    throw new MultiRecordFileEncodingException("file encoding: header is not recognized");
                }

                this.fileEncodingVersion = SerializationUtils.ReadByte(this.fileStream);
                // The capacity stored in the file replaces the default, so the data block is found
                // where the writer placed it.
                this.HeaderCapacity = this.fileStream.ReadInt32();

                if (this.fileEncodingVersion == LATEST_VERSION)
                {
                    var result = V0.ReadRecordsHeader(this.fileStream, out V0.EncodingState state);
                    this.fileEncodingState = state;
                    return result;
                }

                throw new MultiRecordFileEncodingWrongVersionException(this.fileEncodingVersion);
            }

            /// <summary>
            /// Makes the same prefix checks as ReadHeader, then loads each record's data too.
            /// </summary>
            public SortedDictionary<string, Record> ReadAllRecords()
            {
                this.fileStream.Position = 0;
                var fileTag = new byte[FILE_TAG.Length];
                if (this.fileStream.Read(fileTag, 0, fileTag.Length) < fileTag.Length 
                    || !fileTag.SequenceEqual(FILE_TAG))
                {
                    throw new MultiRecordFileEncodingException("file encoding: header is not recognized");
                }

                this.fileEncodingVersion = SerializationUtils.ReadByte(this.fileStream);
                this.HeaderCapacity = this.fileStream.ReadInt32();

                if (this.fileEncodingVersion == LATEST_VERSION)
                {
                    var result = V0.ReadRecords(this.fileStream, this.HeaderCapacity, out V0.EncodingState state);
                    this.fileEncodingState = state;
                    return result;
                }

                throw new MultiRecordFileEncodingWrongVersionException(this.fileEncodingVersion);
            }

            /// <summary>
            /// Truncates and rewrites the whole file. Example: with capacity 1024 and a header
            /// needing 2500 bytes, the loop doubles to 2048 and then 4096, and 4096 goes into the
            /// prefix so readers find the data at position 8 + 4096.
            /// </summary>
            public void WriteRecords(SortedDictionary<string, Record> records)
            {
                this.fileStream.Position = 0;
                this.fileStream.SetLength(0);

                var headerSize = V0.CalculateHeaderSize(records);
                while (headerSize > this.HeaderCapacity)
                    this.HeaderCapacity *= 2;

                this.fileStream.Write(FILE_TAG, 0, FILE_TAG.Length);
                this.fileStream.WriteByte(LATEST_VERSION);
                this.fileStream.WriteInt32(this.HeaderCapacity);
                this.fileEncodingVersion = LATEST_VERSION;

                this.fileEncodingState = V0.WriteRecordsWithData(this.fileStream, this.HeaderCapacity, records);
            }

            /// <summary>
            /// Rewrites the whole file when no state is loaded or the merged header would exceed
            /// HeaderCapacity. That rewrite reads all records from the file again to get their
            /// data, and starts from an empty set if the file cannot be parsed. Otherwise only the
            /// header is rewritten and the added bytes are written without moving existing data.
            /// </summary>
            public SortedDictionary<string, Record> AppendRecords(
                SortedDictionary<string, Record> recordHeaders,
                ICollection<Record> addRecords)
            {
                if (addRecords == null || addRecords.Count == 0)
                    throw new MultiRecordFileEncodingException(
                        "you must provide non empty collection of new records to append to the file");

                var newRecords = new SortedDictionary<string, Record>(recordHeaders);
                foreach (Record r in addRecords)
                    newRecords[r.Id] = r;

                var shouldReWriteFile = this.fileEncodingState == null || this.fileEncodingState.IsEmpty;
                if (!shouldReWriteFile)
                {
                    if (V0.CalculateHeaderSize(newRecords) > this.HeaderCapacity)
                        shouldReWriteFile = true;
                }

                if (shouldReWriteFile)
                {
                    try
                    {
                        recordHeaders = this.ReadAllRecords();
                    }
                    catch
                    {
                        recordHeaders = new SortedDictionary<string, Record>();
                    }
                    newRecords = new SortedDictionary<string, Record>(recordHeaders);
                    foreach (Record r in addRecords)
                        newRecords[r.Id] = r;

                    this.WriteRecords(newRecords);
                    return newRecords;
                }

                this.fileStream.Seek(FILE_TAG.Length + 1 + 4, SeekOrigin.Begin);
                var result = V0.AppendRecords(this.fileStream, 
                    this.HeaderCapacity,
                    this.fileEncodingState as V0.EncodingState,
                    recordHeaders, addRecords, out V0.EncodingState state);
                this.fileEncodingState = state;
                return result;
            }

            /// <summary>
            /// Returns null when no state is loaded; otherwise it places the stream after the
            /// prefix so V0 can seek from there.
            /// </summary>
            [CanBeNull]
            public byte[] SeekAndReadRecord(Record record)
            {
                if (this.fileEncodingState.IsEmpty)
                    return null;

                this.fileStream.Seek(FILE_TAG.Length + 1 + 4, SeekOrigin.Begin);

                if (this.fileEncodingVersion == LATEST_VERSION)
                    return V0.SeekAndReadRecord(this.fileStream, 
                        this.HeaderCapacity,
                        this.fileEncodingState as V0.EncodingState, 
                        record);
                throw new MultiRecordFileEncodingWrongVersionException(this.fileEncodingVersion);
            }

            /// <summary>
            /// Rewrites only the header, so the bytes of removed records stay in the file. Returns
            /// null when no state is loaded.
            /// </summary>
            [CanBeNull]
            public SortedDictionary<string ,Record> DeleteRecords(SortedDictionary<string, Record> records, ICollection<string> deleteIds)
            {
                if (deleteIds == null || deleteIds.Count == 0)
                    throw new MultiRecordFileEncodingException(
                        "you must provide non empty collection of records to delete");
                if (this.fileEncodingState.IsEmpty)
                    return null;

                this.fileStream.Seek(FILE_TAG.Length + 1 + 4, SeekOrigin.Begin);

                if (this.fileEncodingVersion == LATEST_VERSION)
                {
                    var result = V0.DeleteRecords(this.fileStream,
                        this.fileEncodingState as V0.EncodingState, records, deleteIds, out var state);
                    this.fileEncodingState = state;
                    return result;
                }
                throw new MultiRecordFileEncodingWrongVersionException(this.fileEncodingVersion);
            }
            
            /// <summary>
            /// Header block layout: an int32 end of used data, an int32 record count, then for each
            /// record an int16 UTF-8 id length, the id bytes, an int32 data length and an int32
            /// offset from the start of the data block, which lies HeaderCapacity bytes after the
            /// prefix.
            /// </summary>
            private static class V0
            {
                /// <summary>
                /// HeaderSize counts the header bytes in use and is at least 8 after any read or
                /// write, so IsEmpty holds only for an unfilled state. NewDataOffset is the end of
                /// the used data, where appended bytes begin.
                /// </summary>
                public class EncodingState : IFileState
                {
                    public bool IsEmpty => this.HeaderSize == 0;
                    public int HeaderSize { get; set; }
                    public int NewDataOffset { get; set; }
                    public IDictionary<string, int> DataOffsets { get; set; }
                }

                /// <summary>
                /// Writes the header into a throwaway MemoryStream with no state; the offsets
                /// become zeros, which does not change the byte count.
                /// </summary>
                public static int CalculateHeaderSize(SortedDictionary<string, Record> sortedDictionary,
                    ICollection<Record> newRecords = null)
                {
                    using (var memStream = new MemoryStream())
                        return WriteRecordsHeader(memStream, null, sortedDictionary, newRecords);
                }

                /// <summary>
                /// Expects the stream just after the prefix and lays out data in the dictionary's
                /// key order. Example: "a" with 3 bytes and "bc" with 5 get offsets 0 and 3, and
                /// NewDataOffset ends at 8.
                /// </summary>
                public static EncodingState WriteRecordsWithData(Stream stream, 
                    int headerCapacity,
                    SortedDictionary<string, Record> records)
                {
                    var state = new EncodingState { NewDataOffset = 0, DataOffsets = new Dictionary<string, int>()};
                    
                    // calculate data offsets
                    foreach (Record r in records.Values)
                    {
                        state.DataOffsets[r.Id] = state.NewDataOffset;
                        state.NewDataOffset += r.DataLength;
                        // Offsets are int, so a running sum past int.MaxValue wraps negative and
                        // is caught here, for example two records of 1.5 billion bytes each.
                        if (state.NewDataOffset < 0)
                            throw new MultiRecordFileEncodingException("Integer overflow! we use integer for data offset and it overflowed");
                    }

                    // write header
                    var len = WriteRecordsHeader(stream, state, records);
                    state.HeaderSize = len;

                    // The header is already written when this check runs; WriteRecords grows the
                    // capacity beforehand.
                    if (headerCapacity < len)
                        throw new MultiRecordFileEncodingException("Header capacity is too small to take all the records!");
                    
                    // Skips to the data block without writing the unused header bytes; with
                    // capacity 1024 and a 31-byte header the stream moves forward 993 bytes.
                    stream.Seek(headerCapacity - len, SeekOrigin.Current); //Fill header block with empty data

                    //save data
                    foreach (Record r in records.Values)
                        stream.Write(r.Data, 0, r.DataLength);

                    return state;
                }

                /// <summary>
                /// Returns the bytes written, computed from field sizes rather than the stream
                /// position. A null state writes zeros for the data end and each offset. When
                /// newRecords is given, it is merged over a copy, so the caller's dictionary is
                /// unchanged.
                /// </summary>
                private static int WriteRecordsHeader(Stream stream, 
                    EncodingState state, 
                    SortedDictionary<string, Record> records, 
                    ICollection<Record> newRecords = null)
                {
                    if (newRecords != null)
                    {
                        var newBd = new SortedDictionary<string, Record>(records);
                        foreach (Record r in newRecords)
                            newBd[r.Id] = r;
                        records = newBd;
                    }

                    var result = 4 + 4;

                    stream.WriteInt32(state?.NewDataOffset ?? 0);
                    stream.WriteInt32(records.Count);
                    
                    foreach (Record r in records.Values)
                    {
                        var idBytes = Encoding.UTF8.GetBytes(r.Id);
                        // The length prefix is a signed 16-bit value, so an id whose UTF-8 form is
                        // longer than 32767 bytes cannot be stored; a multi-byte character counts
                        // as several bytes.
                        if (idBytes.Length > short.MaxValue)
                            throw new MultiRecordFileEncodingException(
                                $"Cannot encode string id this long, length is {r.Id.Length}, encoded length is {idBytes.Length} while maximum is {short.MaxValue}");

                        stream.WriteInt16((short) idBytes.Length);
                        stream.Write(idBytes, 0, idBytes.Length);
                        stream.WriteInt32(r.DataLength);
                        stream.WriteInt32(state?.DataOffsets?[r.Id] ?? 0);

                        // Example: "a" adds 2 + 1 + 4 + 4 = 11 bytes and "bc" adds 12, so their
                        // header takes 8 + 11 + 12 = 31 bytes.
                        result += 2 + idBytes.Length + 4 + 4;
                    }
                    return result;
                }

                /// <summary>
                /// Expects the stream just after the prefix and leaves it at the end of the used
                /// header. A file listing the same id twice makes Add throw, which OpenFile reports
                /// as a parse failure.
                /// </summary>
                public static SortedDictionary<string, Record> ReadRecordsHeader(Stream stream, out EncodingState state)
                {
                    var records = new SortedDictionary<string, Record>();
                    // The initial 8 covers the data-end and count fields read below.
                    state = new EncodingState { HeaderSize = 8, DataOffsets = new Dictionary<string, int>()};

                    state.NewDataOffset = stream.ReadInt32();

                    var recordCount = stream.ReadInt32();
                    for (var i = 0; i < recordCount; i++)
                    {
                        var idLen = stream.ReadInt16();
                        var idBytes = new byte[idLen];
                        stream.Read(idBytes, 0, idLen);

                        var record = new Record { Id = Encoding.UTF8.GetString(idBytes), DataLength = stream.ReadInt32() };
                        records.Add(record.Id, record);

                        state.DataOffsets[record.Id] = stream.ReadInt32();

                        state.HeaderSize += 2 + idBytes.Length + 4 + 4;
                    }

                    return records;
                }

                /// <summary>
                /// Each added record gets a new offset starting at the previous NewDataOffset, even
                /// when its id already existed, so a replaced record points to its new bytes and
                /// the old ones are left unused. Example: with NewDataOffset 8, adding "c" with 4
                /// bytes gives it offset 8 and moves NewDataOffset to 12.
                /// </summary>
                public static SortedDictionary<string, Record> AppendRecords(
                    Stream stream, 
                    int headerCapacity,
                    EncodingState state,
                    SortedDictionary<string,Record> records, 
                    ICollection<Record> addRecords,
                    out EncodingState newState)
                {
                    newState = new EncodingState {DataOffsets = new Dictionary<string, int>(state.DataOffsets)};

                    var newDataOffset = state.NewDataOffset;
                    var newRecords = new SortedDictionary<string,Record>(records);
                    
                    foreach (Record r in addRecords)
                    {
                        newRecords[r.Id] = r;
                        newState.DataOffsets[r.Id] = newDataOffset;
                        newDataOffset += r.DataLength;
                    }
                    newState.NewDataOffset = newDataOffset;
                    
                    newState.HeaderSize = WriteRecordsHeader(stream, newState, newRecords);

                    if (headerCapacity < newState.HeaderSize)
                        throw new MultiRecordFileEncodingException("Header capacity is too small to take all the records!");

                    stream.Seek(headerCapacity - newState.HeaderSize + newState.NewDataOffset, SeekOrigin.Current);

                    foreach (Record r in addRecords)
                        stream.Write(r.Data, 0, r.DataLength);

                    return newRecords;
                }

                /// <summary>
                /// Expects the stream just after the prefix. currentOffset tracks the position
                /// within the data block, so gaps left by removed records are passed with a
                /// relative seek.
                /// </summary>
                public static SortedDictionary<string, Record> ReadRecords(Stream stream,
                    int headerCapacity,
                    out EncodingState state)
                {
                    var records = ReadRecordsHeader(stream, out state);

                    // Data is read in file order; records may share an offset when one of them
                    // is empty.
                    var sortedRecordIdsByOffset = state.DataOffsets.OrderBy(r => r.Value).Select(r => r.Key).ToList();

                    // skip empty space => start of data
                    stream.Seek(headerCapacity - state.HeaderSize, SeekOrigin.Current);

                    var currentOffset = 0;
                    foreach (var rId in sortedRecordIdsByOffset)
                    {
                        var newOffset = state.DataOffsets[rId];
                        // Example: "a" at offset 0 with 3 bytes leaves currentOffset at 3, and a
                        // next record at offset 8 causes a 5-byte seek.
                        if (newOffset != currentOffset)
                            stream.Seek(newOffset - currentOffset, SeekOrigin.Current);
                        
                        var record = records[rId];
                        record.Data = new byte[record.DataLength];
                        var readBytes = stream.Read(record.Data, 0, record.DataLength);
                        if (readBytes < record.DataLength)
                            throw new MultiRecordFileEncodingException($"failed to read data for record, read {readBytes} instead of {record.DataLength} (id: {record.Id})");

                        currentOffset = newOffset + record.DataLength;
                    }

                    return records;
                }

                /// <summary>
                /// Expects the stream just after the prefix, so seeking headerCapacity plus the
                /// offset from there reaches the record; with capacity 1024 and offset 3 that is
                /// position 8 + 1024 + 3 = 1035. An id with no stored offset throws.
                /// </summary>
                public static byte[] SeekAndReadRecord(Stream stream, 
                    int headerCapacity,
                    EncodingState state,
                    Record record)
                {
                    if (!state.DataOffsets.ContainsKey(record.Id))
                        throw new MultiRecordFileEncodingException("Can't find data offset for record with id '" + record.Id + "'");

                    var offset = headerCapacity + state.DataOffsets[record.Id];

                    stream.Seek(offset, SeekOrigin.Current);
                    var result = new byte[record.DataLength];
                    var readBytes = stream.Read(result, 0, result.Length);
                    if (readBytes < record.DataLength)
                        throw new MultiRecordFileEncodingException($"failed to read data for record, read {readBytes} instead of {record.DataLength} (id: {record.Id})");

                    return result;
                }

                /// <summary>
                /// Works on copies of the dictionary and offsets, so the caller's objects stay
                /// unchanged. NewDataOffset is kept, so later appends go after the removed bytes
                /// instead of reusing them. When no id matches, nothing is written and the original
                /// state and dictionary are returned.
                /// </summary>
                public static SortedDictionary<string, Record> DeleteRecords(Stream stream,
                    EncodingState encodingState,
                    SortedDictionary<string, Record> records,
                    ICollection<string> deleteIds,
                    out EncodingState newState)
                {
                    newState = new EncodingState
                    {
                        DataOffsets = new Dictionary<string, int>(encodingState.DataOffsets),
                        NewDataOffset = encodingState.NewDataOffset
                    };
                    var deleted = false;
                    var newRecords = new SortedDictionary<string, Record>(records);
                    foreach (var id in deleteIds)
                    {
                        if (newRecords.ContainsKey(id))
                        {
                            newRecords.Remove(id);
                            newState.DataOffsets.Remove(id);

                            deleted = true;
                        }
                    }

                    if (!deleted)
                    {
                        //revert
                        newState = encodingState;
                        return records;
                    }

                    // The shorter header overwrites the start of the old one; old bytes after it
                    // lie beyond the new count and are not parsed.
                    newState.HeaderSize = WriteRecordsHeader(stream, newState, newRecords);

                    return newRecords;
                }
            }

            /// <summary>
            /// Lets FileEncoder hold the state of whichever version it read; V0.EncodingState is
            /// the one implementation shown.
            /// </summary>
            private interface IFileState
            {
                bool IsEmpty { get; }
            }
        }
    }
}
