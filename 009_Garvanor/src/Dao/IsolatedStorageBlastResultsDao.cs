/*
 * Stores BLAST results in isolated storage. Each result's text is gzip-compressed into its own
 * file under the results folder, named after the result, and one serialized metadata list records
 * which results exist. Every change to that list reads the whole list, edits it in memory and
 * writes it all back while holding a lock on one instance object, so concurrent calls on the same
 * instance do not overwrite each other's edits. Result names act as keys: they must be non-empty
 * and unique, and each name maps to exactly one data file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.IO;
using NorveRel;
using NorveRel.Blast;
using System.IO;
using System.IO.Compression;
using ServiceStack.Text;
using System.IO.IsolatedStorage;

namespace Garvanor.Dao {
    public class IsolatedStorageBlastResultsDao : NorveRelBase, IBlastResultsDao {
        const string META_FILE_PATH = "BLAST/meta.jsv";
        const string RESULTS_PATH = "BLAST/RESULTS/";

        /// <summary>
        /// Guards every read-modify-write of the metadata list; the methods that load result data
        /// files do not take it.
        /// </summary>
        readonly object lockerForMetaList = new object();

        public override bool IsAvailable { get { return IsolatedStorageFile.IsEnabled; } }

        public IList<BlastResultMeta> LoadBlastResultsList() {
            lock (lockerForMetaList) {
                return ReadMetaFromFile();
            }
        }

        public bool SaveResult(BlastResultMeta item, string data) {
            return SaveResultAndRemoveOther(item, data, null);
        }

        /// <summary>
        /// The data file is written before the list changes, so a failed write throws before the
        /// metadata is touched. The named old item is removed only after the new item has been
        /// added, and the list is written once at the end.
        /// </summary>
        public bool SaveResultAndRemoveOther(BlastResultMeta item, string data, string itemNameToRemove) {
            if (string.IsNullOrEmpty(item.Name)) {
                throw new Exception("IsolatedStorageBlastResultsDao: item must have non empty name");
            }

            lock (lockerForMetaList) {
                var list = ReadMetaFromFile();
                //check for duplicate
                if (list.Any(x => Equals(item.Name, x.Name))) {
                    throw new Exception("IsolatedStorageBlastResultsDao: new item name is not unique");
                }
                SaveBlastToFile(item, data);
                list.Add(item);
                if (!string.IsNullOrEmpty(itemNameToRemove)) {
                    RemoveItemFromListAndDeleteFile(itemNameToRemove, list);
                }
                WriteMetaToFile(list);
            }
            return true;
        }

        public bool UpdateResult(BlastResultMeta newItem) {
            lock (lockerForMetaList) {
                var list = ReadMetaFromFile();
                int index = 0;
                // Replaces only the first entry with a matching name. Its data file is not
                // touched, so only the metadata changes.
                foreach(var item  in list) {
                    if (Equals(item.Name, newItem.Name)) {
                        list[index] = newItem;
                        WriteMetaToFile(list);
                        return true;
                    }
                    index++;
                }
                return false;
            }
        }

        public bool RemoveResult(string itemName) {
            lock (lockerForMetaList) {
                var list = ReadMetaFromFile();
                if (RemoveItemFromListAndDeleteFile(itemName, list)) {
                    WriteMetaToFile(list);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the first entry with the given name together with its data file; the caller must
        /// write the list back to keep the removal. Returning right after RemoveAt stops the
        /// foreach from moving on over the changed list.
        /// </summary>
        bool RemoveItemFromListAndDeleteFile(string itemName, IList<BlastResultMeta> list) {
            int index = 0;
            foreach(var item in list) {
                if(Equals(item.Name, itemName)) {
                    list.RemoveAt(index);
                    DeleteBlastFile(item);
                    return true;
                }
                index++;
            }
            return false;
        }

        // caller should handle exceptions
        public BlastResultData LoadBlastResult(BlastResultMeta item) {
            BlastResultData result = null;
            // Data is null when no file exists for the item, and then the result is null rather
            // than an exception.
            string data = LoadRawBlastResults(item);
            if (data != null) {
                result = new BlastResultData(BlastUtils.ParseBlastResponseString(data));
            }
            return result;
        }

        // caller should handle exceptions
        public string LoadRawBlastResults(BlastResultMeta item) {
            string data = null;
            using (var store = IOUtils.GetIsolatedFileStorage()) {
                var pathToFile = Path.Combine(RESULTS_PATH, GetBlastFileName(item));
                if (store.FileExists(pathToFile)) {
                    // Reads the file through a gzip decompressor, the reverse of how
                    // SaveBlastToFile writes it.
                    using (var file = new IsolatedStorageFileStream(pathToFile, FileMode.Open, FileAccess.Read, store))
                    using (var zipStream = new GZipStream(file, CompressionMode.Decompress))
                    using (var reader = new StreamReader(zipStream))
                     {
                        data =  reader.ReadToEnd();
                    }
                }
            }
            return data;
        }

        // caller should handle exceptions
        void SaveBlastToFile(BlastResultMeta item, string data) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            using(var store =  IOUtils.GetIsolatedFileStorage()) {
                var pathToFile = RESULTS_PATH;

                if (!store.DirectoryExists(pathToFile)) {
                    store.CreateDirectory(pathToFile);
                }
                // An error during compression or writing is held until the file stream has closed.
                // The partly written file is then deleted and the error is thrown again, so no
                // truncated result stays in storage.
                Exception exception = null;
                pathToFile = Path.Combine(pathToFile, GetBlastFileName(item));
                using (var file = new IsolatedStorageFileStream(pathToFile, FileMode.Create, FileAccess.Write, store)) {
                    try {
                        // Disposing the writer flushes the gzip data into the file before the
                        // outer stream is closed.
                        using (var zipStream = new GZipStream(file, CompressionMode.Compress, leaveOpen: false))
                        using (var writer = new StreamWriter(zipStream)) {
                            writer.Write(data);
                        }
                    }
                    catch (Exception e) {
                        exception = e;
                    }
                }
                if (exception != null) {
                    store.DeleteFile(pathToFile);
                    throw exception;
                }
            }
        }

        void DeleteBlastFile(BlastResultMeta item) {
            using (var store = IOUtils.GetIsolatedFileStorage()) {
                var pathToFile = Path.Combine(RESULTS_PATH, GetBlastFileName(item));

                if (store.FileExists(pathToFile)) {
                    store.DeleteFile(pathToFile);
                }
            }
        }

        string GetBlastFileName(BlastResultMeta item) {
            // The name is used unchanged, so a result named run1 is stored as
            // BLAST/RESULTS/run1.blast.gz.
            return  item.Name + ".blast.gz";
        }

        /// <summary>
        /// Returns an empty list when no metadata file exists yet.
        /// </summary>
        IList<BlastResultMeta> ReadMetaFromFile() {
            List<BlastResultMeta> output = new List<BlastResultMeta>();
            using (var store = IOUtils.GetIsolatedFileStorage()) {
                var pathToFile = META_FILE_PATH;
                if (store.FileExists(pathToFile)) {
                    using (var file = new IsolatedStorageFileStream(pathToFile, FileMode.Open, FileAccess.Read, store)) {
                        output = JsonSerializer.DeserializeFromStream<List<BlastResultMeta>>(file);
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// FileMode.Create replaces the previous metadata file with the full list. The directory
        /// taken from the meta path is BLAST.
        /// </summary>
        void WriteMetaToFile(IList<BlastResultMeta> list) {
            using (var store = IOUtils.GetIsolatedFileStorage()) {
                var pathToFile = META_FILE_PATH;
                var dir = Path.GetDirectoryName(pathToFile);
                if (!store.DirectoryExists(dir)) {
                    store.CreateDirectory(dir);
                }
                using (var file = new IsolatedStorageFileStream(pathToFile, FileMode.Create, FileAccess.Write, store)) {
                    JsonSerializer.SerializeToStream(list, file);
                }
            }
        }

        /// <summary>
        /// Files are deleted first because a folder must be empty before it can be deleted. The
        /// metadata file is left in place.
        /// </summary>
        public void DeleteUserSettings() {
            using (var store = IOUtils.GetIsolatedFileStorage()) {
                if (store.DirectoryExists(RESULTS_PATH)) {
                    foreach (var fileName in store.GetFileNames(Path.Combine(RESULTS_PATH, "*"))) {
                        store.DeleteFile(Path.Combine(RESULTS_PATH, fileName));
                    }
                    store.DeleteDirectory(RESULTS_PATH);
                }
            }
        }
    }
}
