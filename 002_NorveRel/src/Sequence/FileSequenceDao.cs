/*
 * Stores encoded DNA sequences on disk under one root folder. The root is the first folder in a
 * semicolon-separated list that holds the options file. Each id maps to subfolder id % 1000,
 * written as three digits. A sequence whose expected length is 1 to 524,288 is packed into shared
 * collection files; any other goes to its own ".dn1" file there. Legacy ".dna" files with ".ind"
 * indexes are still read and deleted. Reads check the collection files first and then the per-id
 * files. Paths depend on rootFolder, which only a successful Reconnect sets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using Qualara.IO.Compression;
using JetBrains.Annotations;

namespace NorveRel.Sequence
{
    /// <summary>
    /// Several public operations return an empty result, -1 or null, or do nothing, while
    /// IsAvailable is false; GetSequenceReader, GetListOfStoredGenomeDnaIds and
    /// DeleteOldVersionSequence do not check it.
    /// </summary>
    public class FileSequenceDao : IConfigurableSequenceDao
    {
        /// <summary>
        /// A folder counts as a storage root only if this marker file exists in it;
        /// InitDirectoryForStorage creates it.
        /// </summary>
        public const string OPTIONS_FILE = "sequence.options";

        public const string FILE_EXT_V0 = ".dna";
        public const string FILE_EXT_V1 = ".dn1";

        /// <summary>
        /// Sequences are spread over subfolders "000" to "999", chosen by id modulo this value; the
        /// same value is written into the options file as subfolderCount.
        /// </summary>
        private const int SUBDIRECTORIES_NUMBER = 1000;
        /// <summary>
        /// Reconnect forwards to this when it is set and skips it when it is null.
        /// </summary>
        [UsedImplicitly]
        public CrsDbSequenceDao DbSequenceDao { get; set; }

        /// <summary>
        /// A collection file whose cached size has reached 10,485,760 bytes gets no new records;
        /// AddEncodedSequence then moves on to the next file index.
        /// </summary>
        public const long COLLECTIVE_FILE_MAX_LENGTH = 10 * 1024 * 1024;
        /// <summary>
        /// Limit of 524,288 that WriteSequence checks against the caller's expected length, not the
        /// encoded size, to pick collection storage.
        /// </summary>
        public const int SMALL_SEQUENCE_FILE_MAX_LENGTH = 512 * 1024;

        /// <summary>
        /// Optional prefix map applied to each configured folder in Reconnect; an entry with an
        /// empty key prepends its value to every folder.
        /// </summary>
        private readonly IDictionary<string, string> folderRootReplacement;
        private string rootFolder;
        /// <summary>
        /// Null until Reconnect finds a valid folder; callers reach it through ?. so a null store
        /// just skips collection lookups.
        /// </summary>
        private SmallFileCollections smallFileCollections;

        /// <summary>
        /// Throws on a null config; otherwise connects at once, so IsAvailable already reflects the
        /// first folder check when construction returns.
        /// </summary>
        public FileSequenceDao(string config, IDictionary<string, string> folderRootReplacement = null)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            this.folderRootReplacement = folderRootReplacement;
            Config = config;
            Reconnect();
        }
        public string Config { get; }
        public bool IsAvailable { get; private set; }

        /// <summary>
        /// Picks the first configured folder that, after root replacement, contains the options
        /// file. Example: config "A;B" with the marker only in B selects B and returns true. An
        /// exception for one folder is traced and the next is tried. If none qualifies, IsAvailable
        /// becomes false.
        /// </summary>
        public bool Reconnect()
        {
            DbSequenceDao?.Reconnect();

            // Cleared first so a failed reconnect leaves no collection store bound to the previous
            // root.
            smallFileCollections = null;

            var folderList = Config.Split(';');
            foreach (var folder in folderList)
            {
                var storageFolder = folder;
                if (folderRootReplacement != null)
                {
                    // Entries are applied in dictionary order, each to the result of the one
                    // before, so several matching keys can stack.
                    foreach (var replacement in folderRootReplacement)
                    {
                        if (string.IsNullOrEmpty(replacement.Key))
                        {
                            // Example: an empty key with value "E:\base" turns "data" into
                            // "E:\base\data"; Path.Combine returns the folder unchanged if it is
                            // already rooted.
                            storageFolder = Path.Combine(replacement.Value, storageFolder);
                        }
                        else if(storageFolder.StartsWith(replacement.Key))
                        {
                            // Example: key "D:\data" with value "E:\mirror" turns "D:\data\seq"
                            // into Path.Combine("E:\mirror", "seq"); leading separators of the rest
                            // are trimmed, so the result is "E:\mirror\seq".
                            storageFolder = Path.Combine(replacement.Value, storageFolder.Substring(replacement.Key.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                        }
                    }
                }
                try
                {
                    if (!IsStorageDirectoryValid(storageFolder))
                        continue;

                    rootFolder = storageFolder;
                    // Creating the collection store only builds its per-subfolder lock table; no
                    // collection file is read until an operation first touches a subfolder.
                    smallFileCollections = new SmallFileCollections(rootFolder);
                    IsAvailable = true;
                    return true;
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Error loading sequence storage folder " + storageFolder + ": " + ex.FullMessage());
                }
            }
            IsAvailable = false;
            return false;
        }

        /// <summary>
        /// Creates the folder and any missing parents, and writes the options file only when it is
        /// absent, so an existing file keeps its contents. Afterwards IsStorageDirectoryValid is
        /// true for this folder.
        /// </summary>
        public static void InitDirectoryForStorage(string storageConfigDir)
        {
            Directory.CreateDirectory(storageConfigDir);

            var configFile = Path.Combine(storageConfigDir, OPTIONS_FILE);
            if (File.Exists(configFile))
            {
                return;
            }

            using (var file = new StreamWriter(configFile))
            {
                file.WriteLine(";do not delete this file");
                file.WriteLine($"subfolderCount={SUBDIRECTORIES_NUMBER}");
            }
        }

        public static bool IsStorageDirectoryExist(string storageConfigDir)
        {
            return Directory.Exists(storageConfigDir);
        }

        public static bool IsStorageDirectoryValid(string storageConfigDir)
        {
            var configPath = Path.Combine(storageConfigDir, OPTIONS_FILE);
            return File.Exists(configPath);
        }

        /// <summary>
        /// Gathers ids from ".dn1" files in all subfolders, then legacy ".dna" files, then the
        /// collection store, and sorts them. The list is not deduplicated, so an id stored in two
        /// places appears twice. File names that do not parse as ids are skipped.
        /// </summary>
        public ICollection<NumId> GetListOfStoredGenomeDnaIds()
        {
            var ret=Directory.GetFiles(rootFolder, "*" + FILE_EXT_V1, SearchOption.AllDirectories)
              .Select(f =>
              {
                  NumId.TryParse(Path.GetFileNameWithoutExtension(f), out NumId? id);
                  return id;
              })
              .Where(id => id.HasValue)
              .Select(id=>id.Value).ToList();

            foreach (var id in GetListOfStoredGenomeDnaIdsInOldFormat())
            {
                ret.Add(id);
            }

            // Null when no collection store exists, in which case only standalone files are
            // listed.
            var idsInSmallFileCollection = smallFileCollections?.GetListOfStoredGenomeDnaIds();
            if (idsInSmallFileCollection != null)
            {
                foreach (var id in idsInSmallFileCollection)
                {
                    ret.Add(id);
                }
            }

            ret.Sort();

            return ret;
        }

        public ICollection<NumId> GetListOfStoredGenomeDnaIdsInOldFormat()
        {
            var ret=Directory.GetFiles(rootFolder, "*"+FILE_EXT_V0, SearchOption.AllDirectories)
              .Select(f =>
              {
                  NumId.TryParse(Path.GetFileNameWithoutExtension(f), out NumId? id);
                  return id;
              })
              .Where(id => id.HasValue)
              .Select(id=>id.Value).ToList();

            return ret;
        }
        
        /// <summary>
        /// One reader serves every interval, and results keep the input order. Returns an empty
        /// list when unavailable. Throws FileSequenceNotFoundException when no storage holds the
        /// id.
        /// </summary>
        public ICollection<KeyValuePair<Interval, string>> GetDirectSequenceFragments(NumId genomeDnaId, ICollection<Interval> intervals)
        {
            var result = new List<KeyValuePair<Interval, string>>();

            if (!IsAvailable)
                return result; 
            
            // Disposing the reader also disposes its underlying file or memory stream.
            using (var decoder = GetSequenceReader(genomeDnaId))
            {
                if (decoder == null)
                    throw new FileSequenceNotFoundException(genomeDnaId);

                foreach (var interval in intervals)
                {
                    var fragment = decoder.Read(interval.Start, interval.Length);
                    result.Add(new KeyValuePair<Interval, string>(interval, fragment));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns -1 when unavailable; the decoder's long length is narrowed to int.
        /// </summary>
        public int GetSequenceLength(NumId genomeDnaId)
        {
            if (!IsAvailable)
                return -1;

            using (var decoder = GetSequenceReader(genomeDnaId))
            {
                if (decoder == null)
                    throw new FileSequenceNotFoundException(genomeDnaId);

                return (int)decoder.Length;
            }
        }

        /// <summary>
        /// Example: expectedLength 1000 goes to the collection store, while 0 or 600,000 gets a
        /// standalone ".dn1" file. The standalone writer is given the legacy ".dna" and ".ind"
        /// paths so a committed write removes them. The caller must close or dispose the writer
        /// returned.
        /// </summary>
        public ISequenceWriter WriteSequence(NumId genomeDnaId, int expectedLength)
        {
            if (!IsAvailable)
                return null;

            if (smallFileCollections != null && expectedLength > 0 && expectedLength <= SMALL_SEQUENCE_FILE_MAX_LENGTH)
            {
                return smallFileCollections.CreateSequenceWriter(genomeDnaId);
            } 

            var newDnaFilePath = MakeDnaFileName(genomeDnaId);
            
            var dir = Path.GetDirectoryName(newDnaFilePath);
            // The id's subfolder is created on demand, since only the root is guaranteed to exist.
            if (dir != null && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            
            var prevVersionFilesToDelete = new[]
            {
                MakeDnaFileNameV0(genomeDnaId),
                MakeIndexFileName(genomeDnaId),
            };

            return new FileSequenceWriter(newDnaFilePath, prevVersionFilesToDelete);
        }

        /// <summary>
        /// Removes the id from the collection store and then deletes the standalone files of both
        /// formats; deletion errors are swallowed.
        /// </summary>
        public void DeleteSequence(NumId genomeDnaId)
        {
            if (!IsAvailable)
                return;

            smallFileCollections?.DeleteSequence(genomeDnaId);
            
            DeleteSequenceFiles(genomeDnaId);
        }

        /// <summary>
        /// Acts only when the legacy ".dna" file exists; it then deletes that file and its ".ind"
        /// index but leaves any ".dn1" file.
        /// </summary>
        public void DeleteOldVersionSequence(NumId genomeDnaId)
        {
            if (File.Exists(MakeDnaFileNameV0(genomeDnaId)))
            {
                DeleteSequenceFilesV0(genomeDnaId);
            }
        }

        /// <summary>
        /// The collection store receives the whole batch at once so ids sharing a file are handled
        /// together; standalone files are then deleted one id at a time.
        /// </summary>
        public void DeleteSequences(ICollection<NumId> genomeDnaIds)
        {
            if (!IsAvailable)
                return;

            smallFileCollections?.DeleteSequences(genomeDnaIds);

            foreach (var id in genomeDnaIds)
            {
                DeleteSequenceFiles(id);
            }
        }

        /// <summary>
        /// A collection record wins over files, then ".dn1", then legacy ".dna". Returns null when
        /// none exists; the caller owns and disposes the result.
        /// </summary>
        public ISequenceReader GetSequenceReader(NumId genomeDnaId)
        {
            var smallFileReader = smallFileCollections?.GetDecoderForSequenceWithId(genomeDnaId);
            return smallFileReader ?? GetDecoderForFile(genomeDnaId);
        }

        /// <summary>
        /// Skips the collection store and the ".dn1" file, reading only the legacy ".dna" file with
        /// its index.
        /// </summary>
        public ISequenceReader GetSequenceReaderForOldFormat(NumId genomeDnaId)
        {
            return GetDecoderForFile(genomeDnaId, true);
        }

        private SequenceReader GetDecoderForFile(NumId genomeDnaId, bool forceReadLegacy = false)
        {
            // The same ".ind" path is used for both formats, so an index file present next to a
            // ".dn1" file is passed to its decoder as well.
            var indexFilePath = MakeIndexFileName(genomeDnaId);
            SequenceReader reader = null;
            if (!forceReadLegacy)
            {
                reader = CreateReaderForFile(MakeDnaFileName(genomeDnaId), indexFilePath);
            }
            return reader ?? CreateReaderForFile(MakeDnaFileNameV0(genomeDnaId), indexFilePath);
        }

        /// <summary>
        /// Returns null only when the sequence file is missing. An empty index or sequence file, or
        /// a failure to open or decode, throws FileSequenceException. On success the returned
        /// reader owns the stream.
        /// </summary>
        private SequenceReader CreateReaderForFile(string seqFilePath, string indexFilePath)
        {
            if (!File.Exists(seqFilePath))
            {
                return null;
            }

            // Stays null when there is no index file, and the decoder then receives null.
            byte[] indices = null;
            if (File.Exists(indexFilePath))
            {
                indices = File.ReadAllBytes(indexFilePath);
                if (indices.Length == 0)
                {
                    throw new FileSequenceException("Index file has zero length");
                }
            }

            Stream sequenceStream;
            try
            {
                sequenceStream = new FileStream(seqFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception ex)
            {
                throw new FileSequenceException("Failed to open sequence file", ex);
            }

            if (sequenceStream.Length == 0)
            {
                // Disposed before throwing so the file handle is not left open.
                sequenceStream.Dispose();
                throw new FileSequenceException("Sequence file has zero length");
            }
            
            try
            {
                var decoder = new DnaDecoder(sequenceStream, indices);
                return new SequenceReader(decoder, sequenceStream);
            }
            catch (Exception ex)
            {
                // The stream is disposed here because no reader was created to own it.
                sequenceStream.Dispose();
                throw new FileSequenceException("Failed to decode sequence file", ex);
            }
        }

        private void DeleteSequenceFiles(NumId genomeDnaId)
        {
            try
            {
                var path = MakeDnaFileName(genomeDnaId);
                File.Delete(path);
            }
            catch
            {
                // ignored
            }
            DeleteSequenceFilesV0(genomeDnaId);
        }

        private void DeleteSequenceFilesV0(NumId genomeDnaId)
        {
            try
            {
                var path = MakeDnaFileNameV0(genomeDnaId);
                File.Delete(path);
            }
            catch
            {
                // ignored
            }

            try
            {
                var path = MakeIndexFileName(genomeDnaId);
                File.Delete(path);
            }
            catch
            {
                // ignored
            }
        }

        private string MakeDnaFileName(NumId genomeDnaId)
        {
            return MakeFileName(genomeDnaId) + FILE_EXT_V1;
        }

        private string MakeDnaFileNameV0(NumId genomeDnaId)
        {
            return MakeFileName(genomeDnaId) + FILE_EXT_V0;
        }
        
        private string MakeIndexFileName(NumId genomeDnaId)
        {
            return MakeFileName(genomeDnaId) + ".ind";
        }

        /// <summary>
        /// Example: id 123456 under root R gives R\456\123456, to which the callers append ".dn1",
        /// ".dna" or ".ind".
        /// </summary>
        private string MakeFileName(NumId genomeDnaId)
        {
            var genomeDnaIdValue = genomeDnaId.Value;

            var dir = GetDirectoryPath(rootFolder, genomeDnaIdValue);
            return Path.Combine(dir, $"{genomeDnaIdValue}");
        }

        /// <summary>
        /// Example: id 7 maps to "007" and id 123456 to "456". The collection store also uses this
        /// to find its lock objects, so both must agree.
        /// </summary>
        private static string GetDirectoryPath(string rootFolder, long id)
        {
            long folder = id % SUBDIRECTORIES_NUMBER;
            
            return Path.Combine(rootFolder, $"{folder:D3}");
        }

        /// <summary>
        /// Yields all 1000 subfolder paths whether or not they exist; the collection store uses
        /// them to build locks and to scan.
        /// </summary>
        private static IEnumerable<string> ListAllSubDirectories(string rootFolder)
        {
            for (var folder = 0; folder < SUBDIRECTORIES_NUMBER; ++folder)
            {
                yield return Path.Combine(rootFolder, $"{folder:D3}");
            }
        }

        /// <summary>
        /// Encodes into a CommittableFileStream at the ".dn1" path. Close(true) commits the encoder
        /// and the file, then deletes the legacy files. Close(false), a failed commit or Dispose
        /// before commit deletes the target file.
        /// </summary>
        private class FileSequenceWriter : ISequenceWriter
        {
            private readonly string filePath;
            private CommittableStream stream;
            private DnaEncoder encoder;
            private readonly ICollection<string> prevVersionFiles;

            public FileSequenceWriter(string dnaFilePath, ICollection<string> prevVersionFiles = null)
            {
                this.filePath = dnaFilePath;
                stream = new CommittableFileStream(filePath);
                encoder = new DnaEncoder(stream);
                this.prevVersionFiles = prevVersionFiles;
            }

            public void Write(string value)
            {
                if (encoder == null)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                encoder.Write(value);
            }

            /// <summary>
            /// Without commit this is a plain Dispose. With commit, any failure disposes the
            /// writer, which removes the target file, and is rethrown wrapped in
            /// FileSequenceException.
            /// </summary>
            public void Close(bool commit)
            {
                if (encoder == null)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                if (!commit)
                {
                    Dispose();
                    return;
                }
                try
                {
                    encoder.Commit();
                    CloseFile(true);
                }
                catch (Exception ex)
                {
                    Dispose();
                    throw new FileSequenceException("Failed to finish sequence encoding", ex);
                }
            }

            /// <summary>
            /// A second call returns early because encoder is null. After a successful commit,
            /// stream is already null, so CloseFile(false) returns at once and the committed file
            /// is kept.
            /// </summary>
            public void Dispose()
            {
                if (encoder == null)
                {
                    return;
                }
                CloseFile(false);
                encoder.Dispose();
                encoder = null;
            }

            /// <summary>
            /// A null stream means the file was already closed, so repeated calls do nothing.
            /// </summary>
            private void CloseFile(bool commit)
            {
                if (stream == null)
                {
                    return;
                }
                try
                {
                    // Errors while closing are ignored unless committing, so a commit that failed
                    // here does not delete the previous-version files.
                    stream.Close(commit);
                    stream.Dispose();
                }
                catch
                {
                    // Close errors are rethrown only on commit; on abort the target file is
                    // deleted below anyway.
                    if (commit)
                        throw;
                    // ignored
                }
                if (commit)
                {
                    // Legacy files are removed only after the new file was committed, so a
                    // sequence is never left without a stored copy.
                    foreach (var prevVersionFile in prevVersionFiles)
                    {
                        try
                        {
                            File.Delete(prevVersionFile);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Removes the partly written target file on abort.
                        File.Delete(filePath);
                    }
                    catch
                    {
                        // ignored
                    }
                }
                // Marks the file as closed so later calls skip all of the above.
                stream = null;
            }
        }

        /// <summary>
        /// Pairs a decoder with the object to dispose with it: the file stream for standalone
        /// files, or the memory stream for collection records.
        /// </summary>
        private class SequenceReader : ISequenceReader
        {
            public DnaDecoder Decoder { get; }
            private readonly IDisposable disposableObject;

            public SequenceReader(DnaDecoder decoder, IDisposable disposableObject)
            {
                this.disposableObject = disposableObject;
                Decoder = decoder;
            }

            public void Dispose()
            {
                disposableObject?.Dispose();
            }

            public long Length
            {
                get
                {
                    return Decoder.Length;
                }
            }

            public string Read(int offset, int length)
            {
                return Decoder.Read(offset, length);
            }

            public byte[] ReadAscii(int offset, int length)
            {
                return Decoder.ReadAscii(offset, length);
            }
        }

        /// <summary>
        /// Packs small encoded sequences into collection files numbered from 0001 up to 9999 in
        /// each subfolder. Two caches are kept: file name to size and id set, and id to file name.
        /// A subfolder is scanned the first time any operation touches it; later changes enter the
        /// caches through UpdateCacheForFile. Each operation on a subfolder holds that subfolder's
        /// lock object.
        /// </summary>
        private class SmallFileCollections
        {
            private const int MAX_FILES_PER_FOLDER = 9999;
            /// <summary>
            /// Example: subfolder "042", index 3 gives "collection042.0003.mrf"; the folder name
            /// makes file names unique across subfolders.
            /// </summary>
            private const string FILE_NAME_TEMPLATE = "collection{0}.{1:D4}.mrf";
            private const int DEFAULT_FILE_CAPACITY = 512;

            private readonly string rootFolder;
            
            private readonly ConcurrentDictionary<string, CacheFileRecord> cacheFiles = new ConcurrentDictionary<string, CacheFileRecord>();
            /// <summary>
            /// Holds only the file name; since the subfolder follows from the id, GetDirectoryPath
            /// plus this name rebuilds the full path.
            /// </summary>
            private readonly ConcurrentDictionary<NumId, string> cacheIdToFile = new ConcurrentDictionary<NumId, string>();
            /// <summary>
            /// Each subfolder is added once, under its lock.
            /// </summary>
            private readonly ConcurrentBag<string> cachedDirectories = new ConcurrentBag<string>();
            /// <summary>
            /// Keyed by exactly the 1000 paths from ListAllSubDirectories, so lookups must use
            /// GetDirectoryPath with the same root.
            /// </summary>
            private readonly IDictionary<string, object> directoryLocks;
            
            public SmallFileCollections(string rootFolder)
            {
                this.rootFolder = rootFolder;

                directoryLocks = new Dictionary<string, object>();
                foreach (var dir in ListAllSubDirectories(rootFolder))
                {
                    directoryLocks[dir] = new object();
                }
            }

            /// <summary>
            /// For each subfolder, the cache is filled and then cached files are read from index 1
            /// up to the first missing one. The HashSet merges ids that appear in more than one
            /// file.
            /// </summary>
            public ICollection<NumId> GetListOfStoredGenomeDnaIds()
            {
                var ret = new HashSet<NumId>();
                foreach (var dir in ListAllSubDirectories(rootFolder))
                {
                    lock (directoryLocks[dir])
                    {
                        UpdateCacheForDir(dir);
                        for (int fileIndex = 1; fileIndex <= MAX_FILES_PER_FOLDER; fileIndex++)
                        {
                            var fileName = GetCollectionFileName(dir, fileIndex);
                            if (!cacheFiles.TryGetValue(fileName, out var cacheRecord))
                                break;
                            ret.AddRange(cacheRecord.Ids);
                        }
                    }
                }
                return ret;
            }

            /// <summary>
            /// The record bytes are read under the lock, and decoding then works on an in-memory
            /// copy outside it. Returns null when the cache has no file for the id or the file
            /// returns no record.
            /// </summary>
            public SequenceReader GetDecoderForSequenceWithId(NumId genomeDnaId)
            {
                byte[] encodedBytes;
                var dir = GetDirectoryPath(genomeDnaId);
                lock (directoryLocks[dir])
                {
                    var collection = GetFileWithId(genomeDnaId);
                    if (collection == null)
                        return null;
                    encodedBytes = collection.GetRecord(genomeDnaId.Value);
                    collection.Dispose();
                }
                if (encodedBytes == null)
                    return null;

                var stream = new MemoryStream(encodedBytes);
                return new SequenceReader(new DnaDecoder(stream), stream);
            }

            public ISequenceWriter CreateSequenceWriter(NumId genomeDnaId)
            {
                return new SmallFileSequenceWriter(genomeDnaId, this);
            }

            /// <summary>
            /// Uses the file the cache says already holds the id. Otherwise it takes the first
            /// index whose cached size is under 10 MiB, or the first index with no cached file,
            /// which is then created. Example: ".0001" at 10 MiB and ".0002" at 3 MiB picks
            /// ".0002".
            /// </summary>
            public void AddEncodedSequence(NumId genomeDnaId, byte[] encodedBytes)
            {
                var dir = GetDirectoryPath(genomeDnaId);
                lock (directoryLocks[dir])
                {
                    // The subfolder is scanned before lookup so ids and sizes already on disk are
                    // known.
                    UpdateCacheForDir(dir);

                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    
                    string file = null;
                    if (cacheIdToFile.TryGetValue(genomeDnaId, out var fileName))
                    {
                        file = Path.Combine(dir, fileName);
                    }

                    if (file == null)
                    {
                        var index = 1;
                        while (index <= MAX_FILES_PER_FOLDER)
                        {
                            var filePath = Path.Combine(dir, GetCollectionFileName(dir, index));
                            if (cacheFiles.TryGetValue(Path.GetFileName(filePath), out var record))
                            {
                                if (record.Size >= COLLECTIVE_FILE_MAX_LENGTH)
                                {
                                    ++index;
                                    continue;
                                }
                                file = filePath;
                                break;
                            }
                            file = filePath;
                            break;
                        }
                        // Reached only when indexes 1 to 9999 are all cached as full.
                        if (index > MAX_FILES_PER_FOLDER)
                        {
                            throw new FileSequenceException($"Could not find a place to add record, reached max index ({MAX_FILES_PER_FOLDER})");
                        }
                    }

                    if (file != null)
                    {
                        using (var collection = new MultiRecordFileInt64Id(file, true, DEFAULT_FILE_CAPACITY))
                        {
                            collection.AddRecord(genomeDnaId.Value, encodedBytes);
                            // Refreshes the size and id set of this file right away, so the next
                            // placement sees the new size.
                            UpdateCacheForFile(collection);
                        }
                    }
                }
            }

            /// <summary>
            /// Opens the file holding the id in edit mode; the caches change only when DeleteRecord
            /// reports a removal.
            /// </summary>
            public void DeleteSequence(NumId genomeDnaId)
            {
                var dir = GetDirectoryPath(genomeDnaId);
                lock (directoryLocks[dir])
                {
                    var collection = GetFileWithId(genomeDnaId, true);
                    if (collection != null)
                    {
                        if (collection.DeleteRecord(genomeDnaId.Value))
                        {
                            cacheIdToFile.TryRemove(genomeDnaId, out _);
                            UpdateCacheForFile(collection);
                        }
                        collection.Dispose();
                    }
                }
            }

            /// <summary>
            /// Takes any remaining id, opens its file and asks it to delete every remaining id in
            /// one call, then drops whatever it reports deleted. Example: ids 5 and 1005 both in
            /// collection005.0001 are removed by one call.
            /// </summary>
            public void DeleteSequences(ICollection<NumId> genomeDnaIds)
            {
                var remainingToDelete = new HashSet<long>(genomeDnaIds.Select(id=>id.Value));
                while (remainingToDelete.Count > 0)
                {
                    var id = remainingToDelete.First();
                    var genomeDnaId = new NumId(id);
                    var dir = GetDirectoryPath(genomeDnaId);
                    lock (directoryLocks[dir])
                    {
                        var collection = GetFileWithId(genomeDnaId, true);
                        if (collection != null)
                        {
                            var deletedIds = collection.DeleteRecords(remainingToDelete);
                            if (deletedIds != null)
                            {
                                foreach (var deletedId in deletedIds)
                                {
                                    remainingToDelete.Remove(deletedId);
                                    cacheIdToFile.TryRemove(new NumId(deletedId), out _);
                                }
                                UpdateCacheForFile(collection);
                            }
                            collection.Dispose();
                        }
                        else
                        {
                            // An id with no cached file is dropped so the loop moves on to the
                            // next.
                            remainingToDelete.Remove(id);
                        }
                    }
                }
            }

            /// <summary>
            /// Returns an opened file that the caller must dispose, or null when the cache has no
            /// file for the id.
            /// </summary>
            private MultiRecordFileInt64Id GetFileWithId(NumId genomeDnaId, bool editMode = false)
            {
                var dir = GetDirectoryPath(genomeDnaId);

                UpdateCacheForDir(dir);

                if (cacheIdToFile.TryGetValue(genomeDnaId, out var fileName))
                {
                    return new MultiRecordFileInt64Id(Path.Combine(dir, fileName), editMode, DEFAULT_FILE_CAPACITY);
                }
                
                return null;
            }

            private string GetDirectoryPath(NumId genomeDnaId)
            {
                return FileSequenceDao.GetDirectoryPath(rootFolder, genomeDnaId.Value);
            }

            private string GetCollectionFileName(string dirPath, int fileIndex)
            {
                // Takes the subfolder's own name, e.g. "042"; the trailing separator is trimmed so
                // Path.GetFileName does not return an empty string.
                var fileNameWithoutExt = Path.GetFileName(dirPath.TrimEnd(Path.DirectorySeparatorChar));
                return string.Format(FILE_NAME_TEMPLATE, fileNameWithoutExt, fileIndex);
            }

            private void UpdateCacheForDir(string dirPath)
            {
                if (cachedDirectories.Contains(dirPath))
                    return;

                // Marked before the existence check, so a subfolder missing at first touch is
                // never rescanned; its later files enter the cache only through
                // UpdateCacheForFile.
                cachedDirectories.Add(dirPath);
                if (!Directory.Exists(dirPath))
                    return;
                // Scanning stops at the first missing index, which relies on files being numbered
                // without gaps.
                for (var folderIndex = 1; folderIndex <= MAX_FILES_PER_FOLDER; folderIndex++)
                {
                    var fileName = GetCollectionFileName(dirPath, folderIndex);
                    var filePath = Path.Combine(dirPath, fileName);
                    if (!File.Exists(filePath))
                        break;
                    using (var collection = new MultiRecordFileInt64Id(filePath))
                    {
                        UpdateCacheForFile(collection);
                    }
                }
            }

            /// <summary>
            /// Replaces the cached size and id set of this file and points each of its ids at it.
            /// Ids no longer in the file are not removed from cacheIdToFile here; the delete
            /// methods remove them.
            /// </summary>
            private void UpdateCacheForFile(MultiRecordFileInt64Id file)
            {
                var fileName = Path.GetFileName(file.FilePath);
                if (fileName == null)
                {
                    throw new FileSequenceException("file name is null");
                }
                var ids = new HashSet<NumId>(file.GetRecordIds().Select(id=>new NumId(id)));
                // This size is what AddEncodedSequence compares against the 10 MiB limit.
                var cacheRecord = new CacheFileRecord(file.ApproximateLength, ids);
                cacheFiles.AddOrUpdate(fileName, cacheRecord, (key, oldValue) => cacheRecord);
                foreach (var id in ids)
                {
                    cacheIdToFile.AddOrUpdate(id, fileName, (key, oldValue) => fileName);
                }
            }

            private class CacheFileRecord
            {
                public CacheFileRecord(long size, [NotNull]ISet<NumId> ids)
                {
                    Size = size;
                    Ids = ids;
                }

                public long Size { get; }
                [NotNull]
                public ISet<NumId> Ids { get; }
            }
        }

        /// <summary>
        /// Encodes into memory and, on Close(true), stores the whole byte array through
        /// AddEncodedSequence. Close(false) discards it. Close works once, and Dispose must still
        /// be called.
        /// </summary>
        private class SmallFileSequenceWriter : ISequenceWriter
        {
            private readonly NumId sequenceId;
            private readonly SmallFileCollections parent;

            private bool isClosed;
            private MemoryStream encodingStream;
            private DnaEncoder encoder;

            public SmallFileSequenceWriter(NumId sequenceId, SmallFileCollections parent)
            {
                this.sequenceId = sequenceId;
                this.parent = parent;
                encodingStream = new MemoryStream();
                encoder = new DnaEncoder(encodingStream);
            }

            public void Write(string fragment)
            {
                if (encoder == null)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                if (isClosed)
                {
                    throw new FileSequenceException("writer is closed already");
                }
                encoder.Write(fragment);
            }

            public void Close(bool commit)
            {
                if (encoder == null)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                if (isClosed)
                {
                    throw new FileSequenceException("writer is closed already");
                }
                isClosed = true;
                if (commit)
                {
                    encoder.Commit();
                    // The stream is flushed so ToArray holds every encoded byte.
                    encodingStream.Flush();
                    parent.AddEncodedSequence(sequenceId, encodingStream.ToArray());
                }
            }

            /// <summary>
            /// A second Dispose throws ObjectDisposedException, unlike FileSequenceWriter, which
            /// ignores it.
            /// </summary>
            public void Dispose()
            {
                if (encoder == null)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                encoder.Dispose();
                encoder = null;
                encodingStream.Dispose();
                encodingStream = null;
            }
        }

    }
}
