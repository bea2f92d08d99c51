/*
 * Stores byte records under string keys in a folder tree, choosing where each one goes by a
 * truncated SHA-256 of its key. The key's hash picks one subfolder, named by the last two hex
 * characters. Records small enough go into that folder's shared smallrecords.mrf file; larger ones
 * go into their own hash-named .rec file, which starts with a tagged, versioned header. Reads and
 * deletes try the shared file first and then the own file, comparing the stored key with the
 * requested one, so a different key with the same hash counts as absent. Shared files are opened
 * lazily, cached per folder under one lock, and flushed together by FlushMultiRecordFiles or
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.Exceptions;
using Qualara.IO;
using Utf8Json;
using SHA256 = System.Security.Cryptography.SHA256;

namespace NorveRel.Files
{
	public class FileStorage : IDisposable
	{
		/// <summary>
		/// Records whose data length is at most this many bytes go into the shared file. The
		/// constructor rejects limits below MIN_RECORDLIMIT_FOR_MULTIRECORD.
		/// </summary>
		public const int DEFAULT_RECORDLIMIT_FOR_MULTIRECORD = 1024;
		public const int MIN_RECORDLIMIT_FOR_MULTIRECORD = 8;
		public const int DEFAULT_AUTOFLUSH_TIMEOUT = 3000; // ms
		public const string RECORDS_EXT = ".rec";
		public const string MULTIRECORDFILE_NAME = "smallrecords.mrf";

		public enum RecordCompression : int
		{
			None = 0
		}

		/// <summary>
		/// These seven bytes are written at the start of every .rec file and checked on read, and a
		/// version byte follows them.
		/// </summary>
		private static readonly byte[] FILE_TAG = new byte[] { (byte) 'R', (byte) 'E', (byte) 'C', (byte) 'O', (byte) 'R', (byte) 'D', 32 };
		/// <summary>
		/// One hashing instance is shared by all storages, and ShaLocker serializes its use because
		/// a HashAlgorithm instance is not safe for concurrent calls.
		/// </summary>
		private static readonly SHA256 Sha256;
		private static readonly object ShaLocker;
		private readonly object multiRecordLocker = new object();
		private readonly IFileSystem fileSystem;
		private readonly string rootFolder;
		private readonly bool readonlyMode;
		private readonly int dataLimitForMultiRecord;

		/// <summary>
		/// Caches opened shared files, keyed by the last segment of the normalized folder path, and
		/// is guarded by multiRecordLocker.
		/// </summary>
		private readonly IDictionary<string, MultiRecordFileStringId> directoryMultiRecordFiles;

		private bool disposed;
		private readonly int autoFlushMultiRecordsMs;

		/// <summary>
		/// Sets how many hash bytes are kept; each becomes two hex characters, so keys map to
		/// 24-character names. SHA-256 yields 32 bytes, which is the upper bound.
		/// </summary>
		private const int HASH_LENGTH = 12; // max 32

		static FileStorage()
		{
			ShaLocker = new object();
			Sha256 = SHA256.Create();
		}

		public FileStorage(SynchronizedFileSystem fileSystem, string path, bool readonlyMode = false, int dataLimitForMultiRecord = DEFAULT_RECORDLIMIT_FOR_MULTIRECORD, int autoFlushMultiRecordsMs = DEFAULT_AUTOFLUSH_TIMEOUT)
		{
			// For example, passing 4 throws here before anything is stored.
			if(dataLimitForMultiRecord < MIN_RECORDLIMIT_FOR_MULTIRECORD)
				throw new ArgumentException("dataLimitForMultiRecord", $"{nameof(FileStorage)}: limit must be >= {MIN_RECORDLIMIT_FOR_MULTIRECORD}");

			this.fileSystem = fileSystem ?? throw new ArgumentNullException("fileSystem", $"{nameof(FileStorage)}: file system must be valid");
			this.rootFolder = path;
			this.readonlyMode = readonlyMode;
			this.dataLimitForMultiRecord = dataLimitForMultiRecord;
			this.autoFlushMultiRecordsMs = autoFlushMultiRecordsMs;

			directoryMultiRecordFiles = new Dictionary<string, MultiRecordFileStringId>();
		}

		/// <summary>
		/// A second call throws ObjectDisposedException. The flag is set before flushing, so it
		/// stays set even if a flush throws.
		/// </summary>
		public void Dispose()
		{
			if(disposed)
				throw new ObjectDisposedException(GetType().FullName);

			disposed = true;
			FlushMultiRecordFiles();
		}

		public void FlushMultiRecordFiles()
		{
			lock(multiRecordLocker)
			{
				foreach(var multiRecordFile in directoryMultiRecordFiles.Values)
				{
					multiRecordFile.Flush();
				}
			}
		}

		/// <summary>
		/// Returns every key in sorted order. Listing a folder also loads that folder's existing
		/// shared file into the cache, so the second pass sees shared files that no earlier call
		/// had opened. SortedList.Add throws on a duplicate key, so this relies on AddRecord
		/// keeping each key in only one place.
		/// </summary>
		public ICollection<string> GetStoredKeys()
		{
			var keySorted = new SortedList<string, string>();
			foreach(string dir in fileSystem.ListDirectories(rootFolder))
			{
				GetMultiRecordFileForDirectory(dir, false);
				foreach(string filePath in fileSystem.ListFiles(dir))
				{
					string fileName = Path.GetFileName(filePath);
					if(IsFileNamedAsRecord(fileName))
					{
						using(Stream stream = fileSystem.OpenRead(filePath))
						{
							var header = RecordFileEncoding.ReadHeaderOnly(stream);
							if(header != null)
								keySorted.Add(header.Key, header.Key);
						}
					}
				}
			}
			lock(multiRecordLocker)
			{
				foreach(var multiRecordFile in directoryMultiRecordFiles.Values)
				{
					multiRecordFile.GetRecordIds().ForEach(id => keySorted.Add(id, id));
				}
			}
			// Values equal keys here, so this is the sorted key list.
			return keySorted.Values;
		}

		/// <summary>
		/// Only tests that the hash-named file exists, without comparing its stored key. Otherwise
		/// it falls back to the folder's shared file, if one is cached or exists on disk.
		/// </summary>
		public bool ContainsRecord(string key)
		{
			string hash = GetStringHash(key);
			string dir = GetDirectoryPath(hash);
			string path = Path.Combine(dir, GetRecordFileName(hash));
			if(fileSystem.FileExists(path))
				return true;

			var multiFile = GetMultiRecordFileForDirectory(dir, false);
			return multiFile?.Contains(key) == true;
		}
		/// <summary>
		/// Keeps a key in exactly one place. Small data (length up to dataLimitForMultiRecord, 1024
		/// by default) goes to the shared file and any old own file is deleted; larger data removes
		/// the key from the shared file and rewrites the own file. Throws in read-only mode or when
		/// the own file holds a different key with the same hash.
		/// </summary>
		public void AddRecord(string key, byte[] data)
		{
			CheckReadonlyMode();
			CheckForHashCollision(key);
			string hash = GetStringHash(key);
			string dir = GetDirectoryPath(hash);
			if(data.Length <= dataLimitForMultiRecord)
			{
				GetMultiRecordFileForDirectory(dir, true).AddRecord(key, data);
				string ownPath = Path.Combine(dir, GetRecordFileName(hash));
				if(fileSystem.FileExists(ownPath))
					fileSystem.DeleteFile(ownPath, true);
				return;
			}
			string path = Path.Combine(dir, GetRecordFileName(hash));
			// Passing false avoids creating a shared file just to delete from it.
			GetMultiRecordFileForDirectory(dir, false)?.DeleteRecord(key);

			// OpenOrCreate does not truncate, so the file is cut to zero length before writing.
			using(Stream stream = fileSystem.OpenWrite(path))
			{
				stream.SetLength(0);
				RecordFileEncoding.WriteRecord(stream, new Record
				{
					Key = key,
					DataLength = data.Length,
					Data = data
				});
			}
		}
		/// <summary>
		/// Returns the open file stream positioned just after the header; the caller writes the
		/// data and must dispose it. The record always becomes an own file whatever its size, and
		/// its key is removed from the shared file first.
		/// </summary>
		public Stream OpenStreamToAddRecord(string key)
		{
			CheckReadonlyMode();
			CheckForHashCollision(key);
			string path = GetRecordFilePath(key);
			GetMultiRecordFileForDirectory(Path.GetDirectoryName(path), false)?.DeleteRecord(key);

			Stream fileStream = fileSystem.OpenWrite(path);
			// V0 treats everything after the header up to the end of the file as data. Without
			// this, leftover bytes from a longer previous record would be read back as part of
			// this record.
			fileStream.SetLength(0);
			return RecordFileEncoding.OpenStreamToAddRecord(fileStream, new Record
			{
				Key = key,
			});
		}
		/// <summary>
		/// The shared file wins when it has the key. Otherwise the own file is read whole and
		/// returned only if its stored key matches, so a colliding key yields null rather than
		/// another key's data.
		/// </summary>
		public byte[] LoadRecord(string key)
		{
			string hash = GetStringHash(key);
			string dir = GetDirectoryPath(hash);
			var multiRecordFile = GetMultiRecordFileForDirectory(dir, false);
			byte[] data = multiRecordFile?.GetRecord(key);
			if(data != null)
				return data;
			string path = Path.Combine(dir, GetRecordFileName(hash));

			if(!fileSystem.FileExists(path))
				return null;

			using(Stream stream = fileSystem.OpenRead(path))
			{
				var record = RecordFileEncoding.ReadRecord(stream);
				return !Equals(record.Key, key) ? null : record.Data;
			}
		}

		/// <summary>
		/// For an own file the returned stream is the file stream itself, positioned at the first
		/// data byte, and the caller owns and disposes it. Data from the shared file comes back as
		/// a MemoryStream at position 0.
		/// </summary>
		public Stream LoadRecordStream(string key)
		{
			string hash = GetStringHash(key);
			string dir = GetDirectoryPath(hash);
			var multiRecordFile = GetMultiRecordFileForDirectory(dir, false);
			byte[] data = multiRecordFile?.GetRecord(key);
			if(data != null)
				return new MemoryStream(data);

			string path = Path.Combine(dir, GetRecordFileName(hash));

			if(!fileSystem.FileExists(path))
				return null;

			Stream retStream = null;
			Stream fileStream = null;
			IRecordHeader header;
			try
			{
				fileStream = fileSystem.OpenRead(path);
				retStream = RecordFileEncoding.Read(fileStream, out header);
			}
			catch(Exception ex)
			{
				fileStream?.Dispose();
				retStream?.Dispose();
				// Any open or header failure, including a bad tag or unknown version, is wrapped
				// with an empty message after both streams are released.
				throw new FileStorageException("", ex);
			}
			// A key mismatch means a different key with the same hash owns this file.
			if(!Equals(header.Key, key))
			{
				retStream.Dispose();
				return null;
			}
			return retStream;
		}

		/// <summary>
		/// The offset counts from the start of the data, because the stream from LoadRecordStream
		/// sits at position 0 of a MemoryStream or just past a file's header, and the seek is
		/// relative to that. Returns null when the record is absent.
		/// </summary>
		public byte[] LoadRecordPart(string key, int offset, int length)
		{
			using(Stream stream = LoadRecordStream(key))
			{
				if(stream == null)
					return null;
				var data = new byte[length];
				stream.Seek(offset, SeekOrigin.Current);
				int actualLength = stream.Read(data, 0, length);
				// A short read is trimmed; for example, asking for 100 bytes when 40 are read
				// gives a 40-byte array.
				if(actualLength < length)
				{
					var newData = new byte[actualLength];
					Array.Copy(data, newData, actualLength);
					data = newData;
				}
				return data;
			}
		}

		/// <summary>
		/// Returns true when the shared file removes the key. Otherwise it deletes the own file
		/// only if its stored key matches and returns what DeleteFile returns; it returns false
		/// when there is no file or the file belongs to a different key.
		/// </summary>
		public bool DeleteRecord(string key)
		{
			CheckReadonlyMode();
			string hash = GetStringHash(key);
			string dir = GetDirectoryPath(hash);
			var multiRecordFile = GetMultiRecordFileForDirectory(dir, false);
			if(multiRecordFile?.DeleteRecord(key) == true)
				return true;
			string path = Path.Combine(dir, GetRecordFileName(hash));
			bool recordedDeleted = true;
			if(!fileSystem.FileExists(path))
				return false;

			using(Stream stream = fileSystem.OpenRead(path))
			{
				var record = RecordFileEncoding.ReadRecord(stream);

				if(!Equals(record.Key, key))
					recordedDeleted = false;
			}
			if(recordedDeleted)
				return fileSystem.DeleteFile(path, true);

			return recordedDeleted;
		}

		private void CheckReadonlyMode()
		{
			if(readonlyMode)
				throw new FileStorageAccessDeniedException("Cannot modify records, storage in readonly mode");
		}
		/// <summary>
		/// Reads only the header of an existing own file. Rewriting the same key passes, while a
		/// different key with the same 24-character hash throws FileStorageCollisionException.
		/// </summary>
		private void CheckForHashCollision(string newKey)
		{
			string path = GetRecordFilePath(newKey);

			if(!fileSystem.FileExists(path))
				return;

			using(Stream stream = fileSystem.OpenRead(path))
			{
				var headerRecord = RecordFileEncoding.ReadHeaderOnly(stream);
				if(headerRecord != null && !Equals(headerRecord.Key, newKey))
					throw new FileStorageCollisionException("Hash collision! Trying to add new record with key '" + newKey + "', but already have record with key that produces same hash: '" + headerRecord.Key + "'.\nChoose another key string to save data.");
			}
		}

		/// <summary>
		/// Returns the cached shared file for dir, opens one when smallrecords.mrf exists, or
		/// creates one when asked to and not in read-only mode; otherwise it returns null. It runs
		/// under multiRecordLocker, so two callers never create two instances for one folder.
		/// </summary>
		private MultiRecordFileStringId GetMultiRecordFileForDirectory(string dir, bool createIfNotExist)
		{
			lock(multiRecordLocker)
			{
				string normalDir = fileSystem.NormalizePath(dir);

				//last part of dir, it is name, I think it is sufficient to be identitfier
				string dirKey = Path.GetFileName(normalDir);
				// A path ending in a separator gives an empty file name, so the last character is
				// dropped and the name taken again; for example, "root/ab/" gives "ab".
				if(dirKey.Length == 0)
					dirKey = Path.GetFileName(normalDir.Substring(0, normalDir.Length - 1));

				if(directoryMultiRecordFiles.TryGetValue(dirKey, out var multiRecordFile))
					return multiRecordFile;

				string path = Path.Combine(normalDir, MULTIRECORDFILE_NAME);

				if(fileSystem.FileExists(path) || createIfNotExist && !readonlyMode)
				{
					multiRecordFile = new MultiRecordFileStringId(fileSystem, path, readonlyMode, DEFAULT_RECORDLIMIT_FOR_MULTIRECORD, autoFlushMultiRecordsMs);
					directoryMultiRecordFiles[dirKey] = multiRecordFile;
					return multiRecordFile;
				}
				return null;
			}
		}

		private string GetRecordFilePath(string key)
		{
			string hash = GetStringHash(key);
			return Path.Combine(GetDirectoryPath(hash), GetRecordFileName(hash));
		}

		/// <summary>
		/// Uses the last two hex characters, so records spread over at most 256 subfolders; for
		/// example, a hash ending in "3f" goes to rootFolder/3f.
		/// </summary>
		private string GetDirectoryPath(string keyHash)
		{
			return Path.Combine(rootFolder, keyHash.Substring(keyHash.Length - 2));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string GetRecordFileName(string keyHash)
		{
			return keyHash + RECORDS_EXT;
		}

		private static bool IsFileNamedAsRecord(string fileName)
		{
			// Matches the 28-character names that GetRecordFileName produces, which are 24 hex
			// characters plus ".rec". Other files in the folder, including smallrecords.mrf, are
			// skipped.
			return fileName.EndsWith(RECORDS_EXT) && fileName.Length == HASH_LENGTH * 2 + RECORDS_EXT.Length;
		}

		/// <summary>
		/// Hashes the UTF-8 bytes of key and hex-encodes the first HASH_LENGTH bytes in lowercase,
		/// giving 24 characters.
		/// </summary>
		public static string GetStringHash(string key)
		{
			byte[] data = Encoding.UTF8.GetBytes(key);
			lock(ShaLocker)
			{
				data = Sha256.ComputeHash(data);
			}
			var text = new StringBuilder();
			for(int i = 0; i < HASH_LENGTH; i++)
			{
				text.Append(data[i].ToString("x2"));
			}
			return text.ToString();
		}

		private class Record : IRecordHeader
		{
			public string Key{get;set;}
			public long DataLength{get;set;}
			public RecordCompression Compression{get;set;}
			public byte[] Data{get;set;}
		}

		/// <summary>
		/// A record file is the seven-byte tag, one version byte, then a body whose layout depends
		/// on the version. Each read dispatches on that byte, and only version 0 is known.
		/// </summary>
		private static class RecordFileEncoding
		{
			public static void WriteRecord(Stream outStream, Record record)
			{
				WriteStandardHeader(outStream, 0);
				V0.WriteRecord(outStream, record);
			}
			public static Stream OpenStreamToAddRecord(Stream outStream, IRecordHeader recordHeader)
			{
				WriteStandardHeader(outStream, 0);
				return V0.WriteHeaderAndOpenStreamForDataWriting(outStream, recordHeader);
			}

			public static IRecordHeader ReadHeaderOnly(Stream inStream)
			{
				byte version;
				ReadStandardHeader(inStream, out version);
				switch(version)
				{
					case 0:
						return V0.ReadHeader(inStream);
					default:
						throw new FileStorageEncodingException("Encoding version is not recognized");
				}
			}
			public static Record ReadRecord(Stream inStream)
			{
				byte version;
				ReadStandardHeader(inStream, out version);
				switch(version)
				{
					case 0:
						return V0.ReadRecord(inStream);
					default:
						throw new FileStorageEncodingException("Encoding version is not recognized");
				}
			}
			public static Stream Read(Stream inStream, out IRecordHeader header)
			{
				byte version;
				ReadStandardHeader(inStream, out version);
				switch(version)
				{
					case 0:
						return V0.ReadRecordAsStream(inStream, out header);
					default:
						throw new FileStorageEncodingException("Encoding version is not recognized");
				}
			}

			private static void WriteStandardHeader(Stream recordStream, byte version)
			{
				recordStream.Write(FILE_TAG, 0, FILE_TAG.Length);
				recordStream.WriteByte(version);
			}
			private static void ReadStandardHeader(Stream recordStream, out byte version)
			{
				var tag = new byte[FILE_TAG.Length];
				// Fails on a file shorter than the tag or one that starts with other bytes.
				if(recordStream.Read(tag, 0, tag.Length) < tag.Length || !tag.SequenceEqual(FILE_TAG))
					throw new FileStorageEncodingException("Encoding tag is not recognized");

				version = SerializationUtils.ReadByte(recordStream);
			}

			private static class V0
			{
				//HEADER
				//1-n	(n=?) key
				//1	compression mode

				//BODY
				//1..n	actual data

				public static void WriteRecord(Stream outStream, Record record)
				{
					SerializationUtils.WriteString(outStream, record.Key);
					SerializationUtils.WriteByte(outStream, (byte) record.Compression);

					// Writes DataLength bytes, which AddRecord sets to the array length.
					outStream.Write(record.Data, 0, (int) record.DataLength);
				}

				public static Stream WriteHeaderAndOpenStreamForDataWriting(Stream outStream, IRecordHeader recordHeader)
				{
					SerializationUtils.WriteString(outStream, recordHeader.Key);
					SerializationUtils.WriteByte(outStream, (byte) recordHeader.Compression);

					return outStream;
				}

				public static IRecordHeader ReadHeader(Stream inStream)
				{
					return ReadHeaderFromStream(inStream);
				}
				public static Record ReadRecord(Stream inStream)
				{
					Record record = ReadHeaderFromStream(inStream);
					record.Data = new byte[record.DataLength];
					inStream.Read(record.Data, 0, record.Data.Length);
					return record;
				}
				public static Stream ReadRecordAsStream(Stream inStream, out IRecordHeader header)
				{
					header = ReadHeaderFromStream(inStream);

					return inStream;
				}

				/// <summary>
				/// DataLength is not stored in the file but taken as whatever remains after the
				/// header, so data always runs to the end of the stream.
				/// </summary>
				private static Record ReadHeaderFromStream(Stream inStream)
				{
					return new Record
					{
						Key = SerializationUtils.ReadString(inStream),
						Compression = (RecordCompression) SerializationUtils.ReadByte(inStream),
						DataLength = inStream.Length - inStream.Position
					};
				}
			}
		}

		private interface IRecordHeader
		{
			string Key{get;}
			long DataLength{get;}
			RecordCompression Compression{get;}
		}
	}

	#region EXCEPTIONS
	/// <summary>
	/// Base of the storage errors below, so callers can catch every storage failure with one type.
	/// </summary>
	public class FileStorageException : QualaraException
	{
		public FileStorageException(string message) : base(message)
		{
		}
		public FileStorageException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
	public class FileStorageAccessDeniedException : FileStorageException
	{
		public FileStorageAccessDeniedException(string message) : base(message)
		{
		}
	}
	public class FileStorageEncodingException : FileStorageException
	{
		public FileStorageEncodingException(string message) : base(message)
		{
		}
	}
	public class FileStorageNotSupportedException : FileStorageException
	{
		public FileStorageNotSupportedException(string message) : base(message)
		{
		}
	}

	public class FileStorageCollisionException : FileStorageException
	{
		public FileStorageCollisionException(string message) : base(message)
		{
		}
	}
	#endregion
}
