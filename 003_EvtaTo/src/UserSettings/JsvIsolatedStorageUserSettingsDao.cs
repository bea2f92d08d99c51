using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using NorveRel.Blast;
using NorveRel.Session;
using NorveRel.UserSettings;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.IO.Compression;
using System.Linq;
using NorveRel;
using ServiceStack.Text;

namespace EvtaTo.UserSettings
{
	/// <summary>
	/// An isolate storage based user settings manager that uses JSV as the serialization format.
	/// </summary>
	/// <remarks>
	/// The intention of this class is to serve as a replacement for the XML serialization of
	/// user settings that is currently implemented in web crs and mob crs (Silverlight).
	/// The design is mostly modeled after the existing XmlIsolatedStorageUserSettingsManager.
	/// 
	/// BEWARE:
	/// JSV doesn't always deserialize ulongs correctly because (for some odd reason) it checks 
	/// if the value is larger than long.MaxValue - however this does not apply to ulong. 
	/// Meaning if the value to deserialize is a ulong and falls into the range of ]long.MaxValue; ulong.MaxValue[ 
	/// it will throw an exception.
	/// As of now I could not find any other types that have the same issue - but one should be aware of it.
	/// </remarks>
	public class JsvIsolatedStorageUserSettingsDao : IUserSettingsDao
	{
		#region variables
		private const string FILE_EXTENSTION = ".Jsv";
		private const string ARCHIVE_FILE_EXTENSTION = ".gz";
		private const int MAX_MAPSETNAMES_CHARACTERS_USE_IN_FILE_NAME = 12;
		private const string RECENTLY_USED_MAPS = "RecentlyUsedMaps";
		#endregion

		/// <summary>
		/// This class can be used for logging specific issues.
		/// </summary>
		public ISessionLogger Logger { get; set; }

		#region properties

		/// <summary>
		/// Always true since user settings are always accessible.
		/// </summary>
		public bool IsAvailable
		{
			get { return true; }
		}

		#endregion

		#region implementation

		/// <summary>
		/// Loads the user's map set settings for a given map set from the isolated storage.
		/// </summary>
		/// <param name="mapSetAccession">The accession of the map set to load</param>
		/// <returns>The user's map set settings for the map set with the given accession</returns>
		public IEnumerable<TMapTrackSettings> GetMapSetSettings<TMapTrackSettings>(string mapSetAccession, bool useCompression)
		{
			// The compressed and plain files get different names, so switching useCompression will
			// not read a file written with the other setting.
			string fileName = mapSetAccession.ToUniqueFileName(MAX_MAPSETNAMES_CHARACTERS_USE_IN_FILE_NAME) + FILE_EXTENSTION;
			if (useCompression) fileName += ARCHIVE_FILE_EXTENSTION;
			try
			{
				using (IsolatedStorageFile storage = IOUtils.GetIsolatedFileStorage())
				{
					if (storage.FileExists(fileName))
					{
						using (IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream(fileName, FileMode.Open, FileAccess.Read, storage))
						{
							if (useCompression)
							{
								using (GZipStream compressedStream = new GZipStream(isoFileStream, CompressionMode.Decompress))
								{
									// Returning from inside the using blocks still disposes the
									// gzip stream, the file stream and the storage.
									return TypeSerializer.DeserializeFromStream<IEnumerable<TMapTrackSettings>>(compressedStream);
								}
							}
							return TypeSerializer.DeserializeFromStream<IEnumerable<TMapTrackSettings>>(isoFileStream);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any load failure is logged and treated like a missing file: the caller gets an
				// empty list, never an exception.
				SessionLogger.LogExceptionAsync(Logger, e, "Error loading map set/track preferences: " + e.FullMessage());
			}
			// Reached both when no file exists and after an error.
			return new List<TMapTrackSettings>();
		}

		/// <summary>
		/// Saves the user's map set and map track settings to the isolated storage.
		/// </summary>
		/// <param name="mapSetAccession">The accession of the map set the settings belong to</param>
		/// <param name="mapTrackSettings">The user's settings to save</param>
		public void SaveMapSetSettings<TMapTrackSettings>(string mapSetAccession, IEnumerable<TMapTrackSettings> mapTrackSettings, bool useCompression)
		{
			try
			{
				using (IsolatedStorageFile storage = IOUtils.GetIsolatedFileStorage())
				{
					var fileName = mapSetAccession.ToUniqueFileName(MAX_MAPSETNAMES_CHARACTERS_USE_IN_FILE_NAME) + FILE_EXTENSTION;
					if (useCompression) fileName += ARCHIVE_FILE_EXTENSTION;
					// FileMode.Create truncates an existing file, so each save replaces the whole
					// settings file.
					using (IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, storage))
					{
						if (useCompression)
						{
							// The gzip stream must be disposed before the file stream so the
							// compressed trailer is written.
							using (GZipStream compressedStream = new GZipStream(isoFileStream, CompressionMode.Compress))
							{
								TypeSerializer.SerializeToStream(mapTrackSettings, compressedStream);
							}
						}
						else
						{
							TypeSerializer.SerializeToStream(mapTrackSettings, isoFileStream);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Save errors are logged and swallowed; the caller cannot tell that nothing was
				// stored.
				SessionLogger.LogExceptionAsync(Logger, e, "Error saving map set/track preferences: " + e.FullMessage());
			}
		}

		/// <summary>
		/// Loads the user's NCBI and WU BLAST settings from isolated storage.
		/// </summary>
		/// <param name="ncbiBlast">The user's NCBI BLAST settings</param>
		/// <param name="wuBlast">The user's WU BLAST settings</param>
		public void GetBlastSettings(out UserBlastArguments ncbiBlast, out UserBlastArguments wuBlast)
		{
			using (IsolatedStorageFile storage = IOUtils.GetIsolatedFileStorage())
			{
				// Each setting starts as a default instance, so a missing or unreadable file
				// leaves defaults rather than null.
				ncbiBlast = new UserBlastArguments();
				// The two files are loaded in separate try blocks so a failure on one does not
				// prevent loading the other.
				try
				{
					if (storage.FileExists("ncbiBlast.Jsv"))
					{
						using (IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream("ncbiBlast.Jsv", FileMode.Open, FileAccess.Read, storage))
						{
							ncbiBlast = TypeSerializer.DeserializeFromStream<UserBlastArguments>(isoFileStream);
						}
					}
				}
				catch (Exception e)
				{
					SessionLogger.LogExceptionAsync(Logger, e, "Error loading NCBI BLAST settings: " + e.FullMessage());
				}
				wuBlast = new UserBlastArguments();
				try
				{
					if (storage.FileExists("wuBlast.Jsv"))
					{
						using (IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream("wuBlast.Jsv", FileMode.Open, FileAccess.Read, storage))
						{
							wuBlast = TypeSerializer.DeserializeFromStream<UserBlastArguments>(isoFileStream);
						}
					}
				}
				catch (Exception e)
				{
					SessionLogger.LogExceptionAsync(Logger, e, "Error loading WU BLAST settings: " + e.FullMessage());
				}
			}
		}

		/// <summary>
		/// Saves the user's NCBI and WU BLAST settings to isolated storage.
		/// </summary>
		/// <param name="ncbiBlast">The user's NCBI BLAST settings</param>
		/// <param name="wuBlast">The user's WU BLAST settings</param>
		public void SaveBlastSettings(UserBlastArguments ncbiBlast, UserBlastArguments wuBlast)
		{
			// If writing the first file fails, the second is not written.
			try
			{
				using (IsolatedStorageFile storage = IOUtils.GetIsolatedFileStorage())
				{
					using (IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream("ncbiBlast.Jsv", FileMode.Create, FileAccess.Write, storage))
					{
						TypeSerializer.SerializeToStream(ncbiBlast, typeof(UserBlastArguments), isoFileStream);
					}
					using (IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream("wuBlast.Jsv", FileMode.Create, FileAccess.Write, storage))
					{
						TypeSerializer.SerializeToStream(wuBlast, typeof(UserBlastArguments), isoFileStream);
					}
				}
			}
			catch (Exception e)
			{
				SessionLogger.LogExceptionAsync(Logger, e, "Error saving BLAST settings: " + e.FullMessage());
			}
		}


		/// <summary>
		/// Loads the recently used map sets from the isolated storage.
		/// </summary>
		/// <returns></returns>
		public List<NumId> GetRecentlyUsedMapSets(string tag = null)
		{
			return ReadIdList(Logger, RECENTLY_USED_MAPS, tag, "recently used map sets");
		}


		private static List<NumId> ReadIdList(ISessionLogger logger, string fileName, string tag, string what = "id list")
		{
			try
			{
				fileName = BuildFileName(fileName, tag);
				using (var storage = IOUtils.GetIsolatedFileStorage())
				{
					if (storage.FileExists(fileName))
					{
						using (IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream(fileName, FileMode.Open, FileAccess.Read, storage))
						{
							// A file whose content deserializes to null still gives an empty list.
							return TypeSerializer.DeserializeFromStream<List<NumId>>(isoFileStream) ?? new List<NumId>();
						}
					}
				}
			}
			catch (Exception e)
			{
				SessionLogger.LogExceptionAsync(logger, e, "Error loading " + what + ": " + e.FullMessage());
			}
			return new List<NumId>();
		}


		/// <summary>
		/// Saves the recently used map sets to the isolated storage.
		/// </summary>
		/// <param name="recentlyUsedMaps">The recently used maps to save</param>
		public void SaveRecentlyUsedMapSets(IList<NumId> recentlyUsedMaps, string tag = null)
		{
			SaveIdList(Logger, RECENTLY_USED_MAPS, tag, recentlyUsedMaps, "recently used map sets");
		}


		private static void SaveIdList(ISessionLogger logger, string fileName, string tag, IList<NumId> ids, string what = "id list")
		{
			try
			{
				fileName = BuildFileName(fileName, tag);
				using (var storage = IOUtils.GetIsolatedFileStorage())
				{
					using (IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, storage))
					{
						TypeSerializer.SerializeToStream(ids, typeof(List<NumId>), isoFileStream);
						// Flushing to disk before the stream closes.
						isoFileStream.Flush(true);
					}
				}
			}
			catch (Exception e)
			{
				SessionLogger.LogExceptionAsync(logger, e, "Error saving " + what + ": " + e.FullMessage());
			}
		}


		/// <summary>
		/// A tag is appended directly to the base name, e.g. "RecentlyUsedMaps" with tag "A" gives
		/// "RecentlyUsedMapsA.Jsv". The extension is only added once.
		/// </summary>
		private static string BuildFileName(string fileName, string tag)
		{
			if (tag != null) fileName += tag;
			if (!fileName.EndsWith(FILE_EXTENSTION)) fileName += FILE_EXTENSTION;
			return fileName;
		}

		/// <summary>
		/// Always returns true since it doesn't involve a connection.
		/// </summary>
		/// <returns>true since isolated storage never looses connection</returns>
		public bool Reconnect()
		{
			return true;
		}

		/// <summary>
		/// Deletes all of our user settings files in isolated storage. Mostly used for debugging. 
		/// </summary>
		public void DeleteUserSettings()
		{
			using (IsolatedStorageFile storage = IOUtils.GetIsolatedFileStorage())
			{
				// Removes every plain and compressed settings file in this storage, including the
				// id lists and BLAST files.
				foreach (var fileName in storage.GetFileNames("*" + FILE_EXTENSTION).Concat(storage.GetFileNames("*" + FILE_EXTENSTION + ARCHIVE_FILE_EXTENSTION)))
				{
					if (storage.FileExists(fileName))
						storage.DeleteFile(fileName);
				}
			}
		}
		#endregion
	}
}
