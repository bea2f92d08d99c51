/*
 * Indexes VCF files into an SQLite database and per-file tile index files, then serves SNP tiles,
 * coverage, genotype lists and map set assignments read back from them. AddVcfRecord registers a
 * file in the in-memory metadata cache and queues a parse task. That task inserts or reuses the
 * database record and writes tile files, while its progress, completion and error callbacks
 * refresh the cache and raise change events. Read methods query SQLite tables first and, for
 * libraries those tables lack, fall back to the tiler's index files, located through
 * vcf_meta.original_path on rows with version>0. The database object is created lazily by
 * CheckDatabasePresent, which also runs a one-time schema upgrade, and the cache decides which
 * records each VcfsChanged event reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Collections.Generic;
using System.Data.SQLite;
using Qualara.Exceptions;
using Qualara.IO;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Files;
using NorveRel.Session;
using NorveRel.SnpModels;
using NorveRel.Snp;
using NorveRel.SQLite;
using NorveRel.Tree;
using JetBrains.Annotations;
using Dao.Ngs;

namespace NorveRel.Ngs
{
	/// <summary>
	/// One instance owns one SQLiteDatabase and one metadata cache. SQLiteDatabaseFactory must be
	/// set before the first database check, Queue and FileBucket before parsing or map set changes,
	/// and MapDao before maps are matched.
	/// </summary>
	public class VcfNgsDao: INgsDaoUpdateable
	{
		/// <summary>
		/// Shared empty results for GetGenotypeQualifiers, so callers get a non-null empty list
		/// without a new allocation per call.
		/// </summary>
		private static readonly QualifierInfo[] EMPTY_QUALIFIERS = new QualifierInfo[0];
		/// <summary>
		/// Shared empty result for GetChromosomesForMapSet, for the same reason.
		/// </summary>
		private static readonly NgsBaseChromModel[] EMPTY_NGS_BASE_CHROM_MODEL = new NgsBaseChromModel[0];

		/// <summary>
		/// Argument of a queued map set change, built on the record's Filename through the VcfFile
		/// base. Equality compares the base, the record, the new map set id and the new name, but
		/// not OldMapSetId. Two requests that move the same file to the same map set are therefore
		/// equal, whatever map set each started from.
		/// </summary>
		private class UpdateVcfArgs: VcfFile, IEquatable<UpdateVcfArgs>
		{
			public readonly VcfMetaRecord VcfMeta;
			public readonly NumId OldMapSetId;
			public readonly NumId NewMapSetId;
			public readonly string NewMapSetName;
			public UpdateVcfArgs(VcfMetaRecord vcfMeta, NumId oldMapSetId, NumId newMapSetId, string newMapSetName)
				:base(vcfMeta.Filename)
			{
				VcfMeta = vcfMeta;
				OldMapSetId = oldMapSetId;
				NewMapSetId = newMapSetId;
				NewMapSetName = newMapSetName;
			}
			public bool Equals(UpdateVcfArgs other)
			{
				if (other == null)
					return false;
				if (ReferenceEquals(this, other))
					return true;
				return base.Equals(other) && Equals(VcfMeta, other.VcfMeta) && NewMapSetId.Equals(other.NewMapSetId) && string.Equals(NewMapSetName, other.NewMapSetName);
			}
			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj)) return false;
				if (ReferenceEquals(this, obj)) return true;
				// Requires the exact runtime type, so a plain VcfFile or another subclass with the
				// same filename never equals an UpdateVcfArgs.
				if (obj.GetType() != GetType())
					return false;
				return Equals((UpdateVcfArgs)obj);
			}
			public override int GetHashCode()
			{
				unchecked
				{
					// Mixes the same fields that Equals compares, multiplying by 397 and XOR-ing
					// at each step, with null fields adding 0. unchecked lets the product wrap
					// instead of throwing under checked arithmetic.
					int hashCode = base.GetHashCode();
					hashCode = (hashCode * 397) ^ (VcfMeta != null ? VcfMeta.GetHashCode() : 0);
					hashCode = (hashCode * 397) ^ NewMapSetId.GetHashCode();
					hashCode = (hashCode * 397) ^ (NewMapSetName != null ? NewMapSetName.GetHashCode() : 0);
					return hashCode;
				}
			}
		}
		/// <summary>
		/// Set once UpdateSchema has run, so CheckDatabasePresent runs the schema check once per
		/// instance; nothing resets it.
		/// </summary>
		private bool isSchemaVersionChecked;
		/// <summary>
		/// Null until the first CheckDatabasePresent call. Methods that open sessions without that
		/// call (the parse callbacks, LoadGlobalMaxCoverage, the file fallbacks) rely on an earlier
		/// call having set it.
		/// </summary>
		private SQLiteDatabase SQLiteDatabase;
		private readonly VcfMetadataCache cache;
		/// <summary>
		/// Time of the last throttled VcfsChanged raised from parse_Progress. MinValue makes the
		/// first progress report pass the interval test.
		/// </summary>
		private DateTime lastUpdateTime;
		/// <summary>
		/// Minimum gap between progress-driven change events when nothing significant has happened.
		/// </summary>
		private const int UPDATE_INTERVAL_MILLIS = 250;
		
		public VcfNgsDao()
		{
			cache = new VcfMetadataCache();
			SQLiteDatabase = null;
			lastUpdateTime = DateTime.MinValue;
		}
		
		public event EventHandler<MapSetChangedEventArgs> MapSetChanged;
		public event EventHandler<VcfsChangedEventArgs> VcfsChanged;
		public event EventHandler AllVcfsCleared;
		public event EventHandler<VcfsDeletedEventArgs> VcfsDeleted;

		public IQualaraDbFactory QualaraDbFactory { get; set; }
		/// <summary>
		/// Stored on the cache, so the cache and this object build databases from the same factory.
		/// </summary>
		public SQLiteDatabaseFactory SQLiteDatabaseFactory { get { return cache.SQLiteDatabaseFactory; } set { cache.SQLiteDatabaseFactory = value;} }
		public ISessionLogger Logger { get; set; }
		/// <summary>
		/// Has side effects: it may create the database object, clear stale cache records and raise
		/// AllVcfsCleared, or run the schema upgrade. It never creates tables.
		/// </summary>
		public bool IsAvailable { get { return CheckDatabasePresent(false); } }
		public bool Reconnect() { return true; }
		public ITaskQueue Queue { get; set; }

		public IBucket FileBucket { get; set; }
		public IMapDao MapDao { get; set; }
		
		/// <summary>
		/// Starts from a placeholder record (id 0, length 0, current time), which
		/// CreateRecordAndParser may replace through ref while supplying the parser. On false, no
		/// event is raised and no task is queued. On success, VcfsChanged names the path as
		/// recently added and the method returns before parsing, which runs on the queue.
		/// </summary>
		public bool AddVcfRecord([NotNull] string path)
		{
			VcfParser parser;
			var vcfMeta = new VcfMetaRecord(0, path, 0, DateTime.Now, 0, null);
			vcfMeta.SetMessage("Initializing...");
			if (!cache.CreateRecordAndParser(ref vcfMeta, out parser))
				return false;
			OnVcfsChanged(path);
			BeginIndexing(vcfMeta, parser);
			return true;
		}
		/// <summary>
		/// Registers a record built from an existing external file record's id, path, length and
		/// timestamp, but queues no parsing; the parser it obtains is dropped. The returned update
		/// has empty contig, genotype and message lists, or is null when the cache refuses the
		/// record.
		/// </summary>
		public VcfUpdate UpgradeVcfRecord([NotNull] IExternalFileRecord fileRecord)
		{
			var vcfMeta = new VcfMetaRecord(fileRecord.Id.Value, fileRecord.FilePath, fileRecord.FileLength, fileRecord.TimeStamp, 0, null);
			vcfMeta.SetMessage("Initializing...");
			VcfParser parser;
			if (!cache.CreateRecordAndParser(ref vcfMeta, out parser))
				return null;
			return new VcfUpdate(vcfMeta, new List<VcfContig>(), new List<GenotypeLine>(), new List<FileParseMessage>());
		}
		/// <summary>
		/// When the database file is missing, stale cache records are cleared (AllVcfsCleared fires
		/// only if any were removed). The file and tables are created in a fresh session only when
		/// createTables is true. After creation it returns true without the schema check; that
		/// check runs on a later call, since the flag is still false.
		/// </summary>
		private bool CheckDatabasePresent(bool createTables)
		{
			if (SQLiteDatabase == null)
				SQLiteDatabase = this.SQLiteDatabaseFactory.CreateDatabase("VcfIndexDb.sqlite");
			if (!SQLiteDatabase.IsDatabasePresent()) 
			{
				if (cache.RemoveStaleRecords())
					OnAllVcfsCleared();
				if (!createTables)
					return false;
				SQLiteDatabase.CreateDataFile(false);
				using (SQLiteSession session = SQLiteDatabase.OpenSession(false))
					VcfFileDao.CreateTables(session.Db, session.Txn);
				return true;
			}
			if (!isSchemaVersionChecked)
			{
				UpdateSchema();
			}
			return true;
		}

		/// <summary>
		/// Migrates the stored file version to 2. Version 0 gains ORIGINAL_PATH (copied from
		/// FILENAME), COMPRESSION_METHOD and VERSION; version 1 gains only VERSION. Existing rows
		/// get VERSION 0, the value the SNP count query selects with version=0, while the
		/// index-file fallbacks select version&gt;0. Any other version commits nothing, and the
		/// flag is set in every case.
		/// </summary>
		public void UpdateSchema()
		{
			using (SQLiteSession session = SQLiteDatabase.OpenSession(false))
			{	
				int version = SQLiteHelper.GetFileVersion(session);
				switch (version)
				{
					case 0:
						SQLiteHelper.ExecuteDdl(session, "ALTER TABLE VCF_META ADD COLUMN ORIGINAL_PATH VARCHAR(1024)");
						SQLiteHelper.ExecuteDdl(session, "UPDATE VCF_META SET ORIGINAL_PATH = FILENAME");
						SQLiteHelper.ExecuteDdl(session, "ALTER TABLE VCF_META ADD COLUMN COMPRESSION_METHOD VARCHAR(20)");
						SQLiteHelper.ExecuteDdl(session, "ALTER TABLE VCF_META ADD COLUMN VERSION INTEGER");
						SQLiteHelper.ExecuteDdl(session, "UPDATE VCF_META SET VERSION = 0 where version IS NULL");
						SQLiteHelper.SetFileVersion(session, 2);
						session.Commit();
						break;
					case 1:
						SQLiteHelper.ExecuteDdl(session, "ALTER TABLE VCF_META ADD COLUMN VERSION INTEGER");
						SQLiteHelper.ExecuteDdl(session, "UPDATE VCF_META SET VERSION = 0 where version IS NULL");
						SQLiteHelper.SetFileVersion(session, 2);
						session.Commit();
						break;
				}
			}
			isSchemaVersionChecked = true;
		}
		
		/// <summary>
		/// Without a database, it empties the cache's file list and returns an empty list.
		/// Otherwise the cached list wins. Database rows are loaded only when the cache is empty,
		/// and what UpdateFiles returns from them is the list used. Each record's message is
		/// cleared and its contigs and genotypes filled. VcfsChanged fires after the read session
		/// closes.
		/// </summary>
		public IEnumerable<VcfUpdate> GetAllMetaRecords()
		{
			var updates = new List<VcfUpdate>();
			if (!CheckDatabasePresent(false))
			{
				cache.UpdateFiles(Enumerable.Empty<VcfMetaRecord>());
				return updates;
			}
			using (var session = SQLiteDatabase.OpenSession(true))
			{
				var vcfs = cache.ListFiles();
				if (vcfs == null || vcfs.Count == 0)
				{
					vcfs = LoadAllMetaRecords(session);
					vcfs = cache.UpdateFiles(vcfs);
				}
				foreach (var vcfMeta in vcfs)
				{
					vcfMeta.SetMessage(null);
					updates.Add(PopulateGenotypesAndContigs(session, vcfMeta));
				}
			}
			OnVcfsChanged(null);
			return updates;
		}
		private static IList<VcfMetaRecord> LoadAllMetaRecords(SQLiteSession session)
		{
			var vcfs = VcfFileDao.LoadAllMetaRecords(session.Db, session.Txn);
			// Fills in SNP counts from index files for records whose database row has none.
			vcfs.ForEach(UpdateSnpCount);
			return vcfs;
		}
		/// <summary>
		/// Only records with a filename and a SnpCount of zero or less are touched. When the tiler
		/// cannot read the index files, the count stays as it was; otherwise it becomes the tiler's
		/// total over all tiles.
		/// </summary>
		private static void UpdateSnpCount([CanBeNull] VcfMetaRecord record)
		{
			if (string.IsNullOrEmpty(record?.Filename) || record.SnpCount > 0)
				return;
			VcfTiler tiler = new VcfTiler(VcfFileDao.VcfRootDir);
			if (!tiler.ReadIndexFiles(record.Filename, true))
				return;
			record.SnpCount = tiler.GetTotalSnpCount();
		}
		/// <summary>
		/// Contigs come from the cache. Only when it has none are they loaded from the database and
		/// written back with their maps. Maps are matched only when the record has a positive
		/// MapSetId and a non-null name; otherwise null maps are stored. Genotype names follow the
		/// same cache-then-database order, and the update carries no messages.
		/// </summary>
		private VcfUpdate PopulateGenotypesAndContigs([NotNull] SQLiteSession session, [NotNull] VcfMetaRecord vcfMeta)
		{
			var contigs = cache.GetContigs(vcfMeta);
			if (contigs == null || contigs.Count == 0)
			{
				contigs = VcfFileDao.LoadContigs(session.Db, session.Txn, vcfMeta.VcfId);
				IDictionary<string, MapItem> maps = null;
				if (vcfMeta.MapSetId > 0 && vcfMeta.MapSetName != null)
					maps = LoadMaps(contigs, new NumId(vcfMeta.MapSetId));
				cache.UpdateContigs(vcfMeta, contigs, maps, new NumId(vcfMeta.MapSetId), vcfMeta.MapSetName);
			}
			var names = GetGenotypeNames(session, vcfMeta);
			return new VcfUpdate(vcfMeta, contigs, names, null);
		}
		/// <summary>
		/// Averages progress over files that report it and ignores files without progress. For
		/// example, 40, 80 and one null give 120 / 2 = 60 with UserObject 3, the count of all
		/// listed files. Integer division truncates, and with no cached list the result is 0 with
		/// UserObject 0.
		/// </summary>
		public ProgressInfo GetTotalProgress()
		{
			var vcfs = cache.ListFiles();
			if (vcfs == null)
				return new ProgressInfo(0, 100) {UserObject = 0};
			var total = 0;
			var files = 0;
			foreach (var vcf in vcfs)
			{
				if (vcf.Progress == null)
					continue;
				total += vcf.Progress.Value;
				files++;
			}
			return new ProgressInfo(files == 0 ? 0 : total / files, 100) {UserObject = vcfs.Count};
		}
		/// <summary>
		/// A non-null cached list, even an empty one, is returned as is. Database results are
		/// cached only when non-empty, so a file with no genotype rows is queried again on each
		/// call.
		/// </summary>
		private IList<GenotypeLine> GetGenotypeNames([NotNull] SQLiteSession session, [NotNull] VcfMetaRecord vcfMeta)
		{
			var names = cache.GetGenotypeNames(vcfMeta);
			if (names != null)
				return names;
			names = VcfFileDao.LoadGenotypeNames(session.Db, session.Txn, vcfMeta.FileKey);
			if (names?.Count > 0)
				cache.UpdateGenotypes(vcfMeta, names);
			return names;
		}
		/// <summary>
		/// Cancels queued tasks whose argument equals the record. The database row and tile
		/// directory are deleted here only when nothing was cancelled and the database is
		/// available. When a parse is cancelled, deletion is left to parse_DoWork, whose finally
		/// block removes a cancelled record that has a VcfId. Cache removal and events follow in
		/// both cases.
		/// </summary>
		private void RemoveVcf([NotNull] VcfMetaRecord vcfMeta, bool fireEvents)
		{
			if (Queue.CancelByArgs<VcfFile>(vcfMeta.Equals) == 0 && IsAvailable)
			{
				using (var session = SQLiteDatabase.OpenSession(false))
				{
					DeleteVcfRecord(session, vcfMeta);
					session.Commit();
				}
			}
			MarkVcfRemoved(vcfMeta, fireEvents);
		}
		/// <summary>
		/// Deletes the row by VcfId inside the caller's transaction, which the caller must commit.
		/// The tile directory is deleted asynchronously and outside that transaction, so a rollback
		/// does not restore it.
		/// </summary>
		private static void DeleteVcfRecord([NotNull] SQLiteSession session, [NotNull] VcfMetaRecord vcfMeta)
		{
			VcfFileDao.DeleteVcfRecord(session.Db, session.Txn, vcfMeta.VcfId);
			TileFileManager.DeleteVcfDirectoryAsync(VcfFileDao.VcfRootDir, vcfMeta.Filename);
		}
		/// <summary>
		/// The map set id and origin are read before the cache entry goes. Events fire only when
		/// the cache actually held the key and fireEvents is true: VcfsDeleted, then a
		/// MapSetChanged from the old map set to INVALID_ID when the file had one.
		/// </summary>
		private void MarkVcfRemoved([NotNull] VcfMetaRecord vcfMeta, bool fireEvents)
		{
			var mapSetId = new NumId(vcfMeta.MapSetId);
			var origin = vcfMeta.ToOrigin();
			if (cache.Remove(vcfMeta.FileKey) && fireEvents)
			{
				OnVcfsDeleted(new VcfsDeletedEventArgs(new [] {vcfMeta}));
				if (mapSetId.IsValid)
					OnMapSetChanged(new MapSetChangedEventArgs(mapSetId, NumId.INVALID_ID, origin, true));
			}
		}
		/// <summary>
		/// The public overload always raises events; Dispose uses the silent private one.
		/// </summary>
		public void RemoveVcf([NotNull] VcfMetaRecord vcfMeta)
		{
			RemoveVcf(vcfMeta, true);
		}
		/// <summary>
		/// Creates the database if needed, opens the first file of the source (false if none) and
		/// parses its header. It then uses one write session for three cases: no row gives a new
		/// record; a changed file gives a fresh record; otherwise the row is reused. It returns
		/// true only when the caller must build tile files for a new record.
		/// </summary>
		private bool InsertVcfRecord([NotNull] VcfMetaRecord vcfMeta, [NotNull] VcfParser parser)
		{
			CheckDatabasePresent(true);
			using (var fileSource = FileSourceFactory.GetFileSource(vcfMeta.Filename))
			{
				if (!fileSource.NextFile())
					return false;
				using (var reader = new ByteStringReader(fileSource.CurrentFileStream))
				{
					parser.ParseHeader(reader);
					using (var session = SQLiteDatabase.OpenSession(false))
					{
						// The file's modification time is preferred, then its creation time, then
						// the current time, and this value is compared with the stored row's
						// TimeStamp.
						var timeStamp = fileSource.CurrentFileInfo?.ModificationTime ??
						                fileSource.CurrentFileInfo?.CreationTime ?? DateTime.Now;
						var fileLen = fileSource.CurrentFileInfo?.FileLength;
						var found = VcfFileDao.FindVcfRecord(session.Db, session.Txn, vcfMeta.FileKey);
						var isNew = true;
						var hasDataChanged = false;
						VcfMetaRecord dbRecord;
						if (found == null)
						{
							dbRecord = VcfFileDao.CreateVcfRecord(session.Db, session.Txn, vcfMeta.FileKey,
								vcfMeta.Filename, fileLen, timeStamp, 1);
						}
						else if (found.TimeStamp != timeStamp || (fileLen  != null && found.FileLength != fileLen))
						{
							// A different timestamp, or a known length that differs, makes the
							// file count as changed; a null length from the file source never
							// counts as a change. The old row, its tiles and its cache entry are
							// dropped before a new row is created under the same key.
							DeleteVcfRecord(session, found);
							cache.Remove(vcfMeta.FileKey);
							dbRecord = VcfFileDao.CreateVcfRecord(session.Db, session.Txn, vcfMeta.FileKey,
								vcfMeta.Filename, fileLen, timeStamp, 1);
							// The new row inherits the old map set. hasDataChanged is set only
							// when that map set is positive, so the pairs are remapped before
							// commit.
							dbRecord.MapSetId = found.MapSetId;
							dbRecord.MapSetName = found.MapSetName;
							hasDataChanged = found.MapSetId > 0;
						}
						else
						{
							// An unchanged file keeps its record and isNew is false, so no
							// reindexing happens; its SNP count is in its index files, as when listed.
							dbRecord = found;
							UpdateSnpCount(dbRecord);
							vcfMeta.SetMessage(null);
							isNew = false;
						}
						// Database values are copied into the parser's handler, the caller's
						// record and parser.Vcf, so genotype rows, pair rows and tile files all
						// use the VcfId the database assigned. The cache is refreshed from the
						// updated record.
						parser.Handler.VcfId = dbRecord.VcfId;
						vcfMeta.FileLength = dbRecord.FileLength;
						vcfMeta.TimeStamp = dbRecord.TimeStamp;
						vcfMeta.VcfId = dbRecord.VcfId;
						vcfMeta.SnpCount = dbRecord.SnpCount;
						vcfMeta.MapSetId = dbRecord.MapSetId;
						vcfMeta.MapSetName = dbRecord.MapSetName;
						parser.Vcf.VcfId = vcfMeta.VcfId;
						cache.UpdateVcfMetaRecord(vcfMeta);
						// Genotype and pair rows are written only for new records; a reused row
						// already has them.
						if (isNew)
						{
							VcfFileDao.CreateGenotypes(session.Db, session.Txn, parser.Vcf);
							VcfFileDao.CreateAllPairs(session.Db, session.Txn, parser.Vcf);
						}
						// Runs inside the same uncommitted transaction, so the rows just written
						// are visible when contigs and genotypes are loaded into the cache.
						PopulateGenotypesAndContigs(session, vcfMeta);
						if (hasDataChanged)
							UpdateMapSetForVcf(session, vcfMeta, new NumId(vcfMeta.MapSetId), vcfMeta.MapSetName);
						session.Commit();
						return isNew;
					}
				}
			}
		}
		/// <summary>
		/// Pairs the record with its parser as the task argument and routes the work, progress,
		/// completion and error steps to the parse_ methods below.
		/// </summary>
		private void BeginIndexing([NotNull] VcfMetaRecord vcfMeta, [NotNull] VcfParser parser)
		{
			var parseTask = new WorkTaskInfo<VcfMetaRecordParser, VcfParseResult>(parse_DoWork, parse_Progress, parse_Complete, parse_Error, null);
			Queue.EnqueueTask(parseTask, new VcfMetaRecordParser(vcfMeta, parser), FileBucket);
		}
		/// <summary>
		/// Disposes the parser's handler only when it implements IDisposable. It is called from
		/// parse_DoWork's finally block and from parse_Error.
		/// </summary>
		private static void DisposeHandler([NotNull] VcfParser parser)
		{
			var handler = parser.Handler as IDisposable;
			handler?.Dispose();
		}
		/// <summary>
		/// Checks cancellation before any work, after the insert, and again in finally. A new
		/// record must have a nonzero VcfId; VcfsChanged is raised before tile writing. An
		/// unchanged file only refreshes the cache and returns null, and only new records yield a
		/// result. finally deletes the row and tiles of a cancelled record that has an id, and
		/// disposes the handler on every path, exceptions included.
		/// </summary>
		private VcfParseResult parse_DoWork(VcfMetaRecordParser rp, ITaskStatus status)
		{
			var vcfMeta = rp.VcfMetaRecord;
			var parser = rp.Parser;
			try
			{
				if (status.IsCancelled())
				{
					status.Progress = ParseProgress.SignalCancelled();
					return null;
				}
				if (InsertVcfRecord(vcfMeta, parser))
				{
					// Id 0 means the database assigned none, so this throws instead of writing
					// tiles under id 0.
					if (vcfMeta.VcfId == 0)
						throw new QualaraException("Invalid VCF ID");

					if (status.IsCancelled())
						status.Progress = ParseProgress.SignalCancelled();
					else
					{
						OnVcfsChanged(null);
						ConvertToIndexFile(vcfMeta, parser, status);
					}
					return new VcfParseResult(vcfMeta);
				}
				cache.UpdateVcfMetaRecord(vcfMeta);
				return null;
			}
			finally
			{
				if (status.IsCancelled() && vcfMeta.VcfId > 0)
				{
					using (var session = SQLiteDatabase.OpenSession(false))
					{
						DeleteVcfRecord(session, vcfMeta);
						session.Commit();
					}
				}
				DisposeHandler(rp.Parser);
			}
		}
		/// <summary>
		/// Progress without a ParseProgress payload is ignored. VcfsChanged fires when the cache
		/// reports a significant change (contigs and genotypes are then refreshed), when any
		/// warning has a severity other than Message, or when more than 250 ms have passed since
		/// the last timed event. Only the timed branch resets lastUpdateTime: reports 100 ms and
		/// 300 ms after a timed event fire only at 300.
		/// </summary>
		private void parse_Progress(VcfMetaRecordParser rp, ProgressInfo progress)
		{
			var vcfMeta = rp.VcfMetaRecord;
			if (progress == null)
				return;
			if (!(progress.UserObject is ParseProgress pp))
				return;
			bool fireEvents;
			// Stores the cache's verdict in fireEvents and tests it in one step.
			if (fireEvents = cache.UpdateProgress(vcfMeta, pp))
			{
				using (var session = SQLiteDatabase.OpenSession(true))
					PopulateGenotypesAndContigs(session, vcfMeta);
			}
			if (!fireEvents && pp.Warnings != null)
			{
				if (pp.Warnings.Any(w => w.Severity != ErrorSeverity.Message))
					fireEvents = true;
			}
			if (!fireEvents)
			{
				var now = DateTime.Now;
				var t = now.Subtract(lastUpdateTime);
				if (t.TotalMilliseconds > UPDATE_INTERVAL_MILLIS) 
				{
					lastUpdateTime = now;
					fireEvents = true;
				}
			}
			if (fireEvents)
				OnVcfsChanged(null);
		}
		/// <summary>
		/// Refreshes contigs and genotypes, then marks parsing complete; the ref call may replace
		/// vcfMeta. For a record with a valid map set, the map set is applied to contigs and pairs,
		/// announced as a move from INVALID_ID, and progress is then set complete. VcfsChanged is
		/// always raised last.
		/// </summary>
		private void parse_Complete(VcfMetaRecordParser rp, VcfParseResult result)
		{
			var vcfMeta = rp.VcfMetaRecord;
			using (var session = SQLiteDatabase.OpenSession(true))
				PopulateGenotypesAndContigs(session, vcfMeta);
			cache.MarkParsingComplete(ref vcfMeta);
			var mapSetId = new NumId(vcfMeta.MapSetId);
			if (mapSetId.IsValid)
			{
				var mapsetChanged = UpdateMapSetForVcf(vcfMeta, mapSetId, vcfMeta.MapSetName);
				OnMapSetChanged(new MapSetChangedEventArgs(NumId.INVALID_ID, mapSetId, vcfMeta.ToOrigin(), mapsetChanged));
				cache.UpdateProgress(vcfMeta, new ParseProgress { Complete = true });
			}
			OnVcfsChanged(null);
		}
		/// <summary>
		/// Disposes the handler, logs asynchronously and records the error in the cache. When the
		/// database is available, it also deletes the row and tile directory, so a failed file
		/// leaves no partial index. VcfsChanged then reports the error.
		/// </summary>
		private void parse_Error(VcfMetaRecordParser rp, Exception exception)
		{
			var vcfMeta = rp.VcfMetaRecord;
			DisposeHandler(rp.Parser);
			SessionLogger.LogExceptionAsync(this.Logger, exception, "Error parsing " + vcfMeta.Filename);
			cache.MarkError(vcfMeta, exception);
			if (IsAvailable)
			{
				using (var session = SQLiteDatabase.OpenSession(false))
				{
					DeleteVcfRecord(session, vcfMeta);
					session.Commit();
				}
			}
			OnVcfsChanged(null);
		}
		/// <summary>
		/// For each file in the source, writes tiles while reading it and receives the chromosome
		/// names seen. Pairs are built from the handler for each chromosome missing from
		/// parser.Vcf.AllPairs. It returns the VcfId on success, or 0 on cancellation, a null
		/// parser or a failed tile write.
		/// </summary>
		private long ConvertToIndexFile([NotNull] VcfMetaRecord metaRecord, [NotNull] VcfParser parser, [NotNull] ICancellableTask status)
		{
			using (var fileSource = FileSourceFactory.GetFileSource(metaRecord.Filename))
			{
				this.CheckDatabasePresent(true);
				while (fileSource.NextFile())
				{
					if (status.IsCancelled())
					{
						status.Progress = ParseProgress.SignalCancelled();
						return 0;
					}
					if (parser == null)
						return 0;
					List<string> chromNames = new List<string>();
					if (!parser.CreateTilesWhileReadingFile(fileSource, metaRecord.Filename, ref chromNames, status))
						return 0;
					foreach (string chromName in chromNames)
					{
						VcfContigPairs pairs;
						try
						{
							// TryGetValue itself never throws KeyNotFoundException, so one caught
							// here comes from the pair creation step. The chromosome is then
							// recorded in Contigs with empty pair data instead of failing the
							// parse.
							if (!parser.Vcf.AllPairs.TryGetValue(chromName, out pairs))
							{
								pairs = new VcfContigPairs(chromName);
								var morePairs = parser.Handler.CreatePairs(chromName, parser.Vcf.OrderToDnaLibId);
								pairs.PairIds.AddRange(morePairs);
								parser.Vcf.AllPairs[chromName] = pairs;
							}
						}
						catch (KeyNotFoundException)
						{
							pairs = new VcfContigPairs(chromName, 0, 0, null, null);
							parser.Vcf.Contigs.Add(pairs);
						}
					}
				}
				return metaRecord.VcfId;
			}
		}
		
		/// <summary>
		/// Reads snp_bin blocks for one genome contig and library, ordered by pos. With tileStart
		/// set, it reads only the row whose pos is tileStart + 1, since stored positions are
		/// 1-based and tile Pos is 0-based (pos 1 becomes Pos 0). lowRes prefers a non-empty
		/// sampled_block and then reports isHighRes false. Zero-length blocks are skipped.
		/// </summary>
		private IList<SnpTile> LoadSnpTiles(NumId genomeDnaId, long dnaLibId, bool lowRes, out bool isHighRes, int tileStart = -1)
		{
			var list = new List<SnpTile>();
			// With no database, the result is empty and marked as not high resolution, and no
			// index files are read.
			if (!CheckDatabasePresent(false))
			{
				isHighRes = false;
				return list;
			}
			using (SQLiteSession session = SQLiteDatabase.OpenSession(true))
			{
				using (SQLiteCommand cmd = session.CreateCommand(string.Format(@"
select
   block
   , sampled_block
   , pos
   , length(block) len
   , ifnull(length(sampled_block),0) slen
   , snp_count
from
   snp_bin sb
   join lib_genome_pair lgp on (sb.pair_id = lgp.pair_id)
where
   genome_dna_id={0}
   and dna_library_id={1}
   {2}
order by pos", genomeDnaId, dnaLibId, tileStart >= 0 ? string.Format("and pos={0}", tileStart + 1) : "")))
				{
					using (SQLiteDataReader reader = cmd.ExecuteReader())
					{
						isHighRes = true;
						while (reader.Read())
						{
							string colName = "block";
							long len;
							if (lowRes)
							{
								var sLen = (long) reader["slen"];
								if (sLen > 0)
								{
									colName = "sampled_block";
									len = sLen;
									isHighRes = false;
								}
								else
								{
									len = (long) reader["len"];
								}
							}
							else
							{
								len = (long) reader["len"];
							}
							if (len > 0)
							{
								byte[] block = new byte[len];
								// Fewer bytes than the stored length means a truncated blob, and
								// this throws instead of building a tile from it.
								if (reader.GetBytes(reader.GetOrdinal(colName), 0, block, 0, (int) len) != len)
									throw new QualaraException("Block size problem while reading blob");
								var tile = new SnpTile(block)
								{
									DnaLibraryId = new NumId(dnaLibId),
									GenomeDnaId = genomeDnaId,
									Pos = (int) (long) reader["pos"] - 1,
									SnpCount = (int) (long) reader["snp_count"],
								};
								list.Add(tile);
							}
						}
					}
				}
			}
			// Falls back to index files both when no rows matched and when every matched block was
			// empty; that fallback also overwrites isHighRes.
			if (list.Any())
				return list;
			return LoadTilesFromFiles(genomeDnaId, dnaLibId, lowRes, out isHighRes, tileStart);
		}
		/// <summary>
		/// Takes the original path, chromosome and library name from the first row for a
		/// version&gt;0 file; if any is missing, it returns empty with isHighRes true. The
		/// chromosome and sample must have non-negative order numbers in the index. In lowRes mode
		/// the Sampled block is tried first and the Snp block used when it is null. isCensored is
		/// true for Snp blocks and becomes each tile's IsHighRes, and isHighRes ends as the AND
		/// over all tiles.
		/// </summary>
		private List<SnpTile> LoadTilesFromFiles(NumId genomeDnaId, long dnaLibId, bool lowRes, out bool isHighRes, int tileStart = -1)
		{
			var list = new List<SnpTile>();
			isHighRes = true;
			string origPath = "";
			string chrom = "";
			string lib = "";
			using (SQLiteSession session = SQLiteDatabase.OpenSession(true))
			{
				using (SQLiteCommand cmd = session.CreateCommand(string.Format(@"
select
   vm.original_path
   , chrom_name
   , lib_name
from
   lib_genome_pair lgp
   join dna_library dl using (dna_library_id)
   join vcf_meta vm using (vcf_id)
where
   vm.version>0
   and genome_dna_id={0}
   and dna_library_id={1}", genomeDnaId, dnaLibId)))
				{
					using (SQLiteDataReader reader = cmd.ExecuteReader())
					{
						if (reader.Read())
						{
							origPath = (string)reader["original_path"];
							chrom = (string)reader["chrom_name"];
							lib = (string)reader["lib_name"];
						}
					}
				}
			}
			if (string.IsNullOrEmpty(origPath) || string.IsNullOrEmpty(chrom) || string.IsNullOrEmpty(lib))
				return list;
			VcfTiler tiler = new VcfTiler(VcfFileDao.VcfRootDir);
			if (!tiler.ReadIndexFiles(origPath, true))
				return list;
			int chromNo = tiler.GetChromOrderNo(chrom);
			int sampleNo = tiler.GetSampleOrderNo(lib);
			if (chromNo < 0 || sampleNo < 0)
				return list;
			// Tile numbers are bytes. tileStart -1 keeps every tile, while tileStart = 2 ×
			// TILE_SNP_SIZE keeps only tile 2, whose pos is then the same value.
			foreach (byte tileNo in tiler.AllSampleTileNos[chromNo].Where(tileNo => tileStart < 0 || tileNo * VcfTiler.TILE_SNP_SIZE == tileStart))
			{
				int pos = tileNo * VcfTiler.TILE_SNP_SIZE;
				byte[] header = tiler.ReadHeadBlockToMemory(chromNo, tileNo, false);
				byte[] block = null;
				bool isCensored = true;
				if (lowRes)
				{
					block = tiler.ReadTileBlockToMemory(chromNo, sampleNo, tileNo, false, TileBlockType.Sampled);
					isCensored = false;
				}
				if (block == null)
				{
					block = tiler.ReadTileBlockToMemory(chromNo, sampleNo, tileNo, false, TileBlockType.Snp);
					isCensored = true;
				}
				int snpCount = tiler.GetTileSnpCount(chromNo, sampleNo, tileNo);
				var tile = new SnpTile(header, block, false)
				{
					DnaLibraryId = new NumId(dnaLibId),
					GenomeDnaId = genomeDnaId,
					Pos = pos,
					SnpCount = snpCount,
					IsHighRes = isCensored,
				};
				list.Add(tile);
				isHighRes &= isCensored;
			}
			return list;
		}
		/// <summary>
		/// Lists each distinct pair of map set id and name, with a null name read as an empty
		/// string. An id stored with two different names therefore appears twice.
		/// </summary>
		public IList<NgsMapSet> GetNgsMapSets()
		{
			var mapSets = new List<NgsMapSet>();
			if (!IsAvailable)
				return mapSets;
			using (SQLiteSession session = SQLiteDatabase.OpenSession(true))
			{
				using (var cmd = session.CreateCommand(@"
select distinct
   map_set_id
   , ifnull(map_set_name,'') msn
from
   vcf_meta
where
   map_set_id is not null"))
				{
					using (var reader = cmd.ExecuteReader())
					{
						while (reader.Read())
							mapSets.Add(new NgsMapSet(new NumId((long)reader["map_set_id"]), (string)reader["msn"]));
					}
				}
			}
			return mapSets;
		}
		/// <summary>
		/// A complete cache result is returned directly. Otherwise only the cached longest names
		/// are reused, and the genotype list comes entirely from the query: libraries of this map
		/// set's files that have a positive genome contig id. Names are merged in a SortedSet
		/// ordered by StringLengthComparer, so names that comparer deems equal are kept once.
		/// </summary>
		public FetchGenotypesResult FetchGenotypes(NumId mapSetId)
		{
			if (!IsAvailable)
				return new FetchGenotypesResult { MapSetId = mapSetId };
			bool isComplete;
			var res = cache.FetchGenotypesFromCache(mapSetId, out isComplete);
			if (res != null && isComplete)
				return res;
			SortedSet<string> tmpSorter = new SortedSet<string>(StringExtension.StringLengthComparer);
			if (res != null)
				tmpSorter.AddRange(res.LongestGenotypeNames);
			var result = new FetchGenotypesResult { MapSetId = mapSetId };
			using (SQLiteSession session = SQLiteDatabase.OpenSession(true))
			{
				using (var cmd = session.CreateCommand(string.Format(@"
select distinct
   lib_name
   , dl.dna_library_id
   , vm.vcf_id
   , filename
from
   dna_library dl
   join vcf_meta vm on vm.vcf_id=dl.vcf_id
   join lib_genome_pair lgp on lgp.dna_library_id=dl.dna_library_id
where
   map_set_id = {0}
   and lgp.genome_dna_id is not null
   and lgp.genome_dna_id > 0", mapSetId)))
				{
					using (var reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							var libName = (string)reader["lib_name"];
							tmpSorter.Add(libName);
							result.Genotypes.Add(new GenotypeItem(libName, new NumId((long)reader["dna_library_id"]), "") 
							{ 
								OriginId = new Origin {
									OriginKey = new NumId((long)reader["vcf_id"]),
									OriginName = (string)reader["filename"]
								}
							});
						}
					}
				}
			}
			// Keeps at most the first 100 names in the comparer's order: 250 names give 100, and
			// 30 give 30.
			var namesToReturn = Math.Min(tmpSorter.Count, 100);
			var names = new List<string>();
			var en = tmpSorter.GetEnumerator();
			while (en.MoveNext() && namesToReturn > 0)
			{
				namesToReturn--;
				names.Add(en.Current);
			}
			result.LongestGenotypeNames = names;
			return result;
		}

		/// <summary>
		/// Sums snp_count per library for version 0 files, in chunks from SplitInClause.
		/// Completeness is judged by count alone. For example, if 5 libraries are asked for and
		/// rows come back for 3, the other 2 are looked up in index files.
		/// </summary>
		public IDictionary<NumId, int> GetSnpCounts(NumId mapSetId, ICollection<NumId> dnaLibIds)
		{
			var result = new Dictionary<NumId, int>();
			if (!IsAvailable)
				return result;
			using (SQLiteSession session = SQLiteDatabase.OpenSession(true))
			{
				foreach (var idsInClause in dnaLibIds.SplitInClause())
				{
					using (var cmd = session.CreateCommand(string.Format(@"
select
   dna_library_id
   , sum(snp_count) scount
from
   snp_bin sb
   join lib_genome_pair using(pair_id)
   join dna_library using(dna_library_id)
   join vcf_meta vm using(vcf_id)
where
   vm.version=0
   and map_set_id={0}
   and dna_library_id in ({1})
group by dna_library_id", mapSetId.Value, QualaraUtil.JoinString(idsInClause, ","))))
					{
						using (var reader = cmd.ExecuteReader())
						{
							while (reader.Read())
								result[new NumId((long)reader["dna_library_id"])] = (int)(long)reader["scount"];
						}
					}
				}
			}
			if (result.Count == dnaLibIds.Count)
				return result;
			this.UpdateSnpCountsFromIndexFile(mapSetId, dnaLibIds.Except(result.Keys).ToList(), ref result);
			return result;
		}

		/// <summary>
		/// Groups the remaining libraries by the original path of their version&gt;0 file in this
		/// map set, so each index is read once. Ids are sorted before chunking. A library whose
		/// name the index does not know gets no entry, and a file whose index cannot be read adds
		/// nothing.
		/// </summary>
		private void UpdateSnpCountsFromIndexFile(NumId mapSetId, IList<NumId> dnaLibIds, ref Dictionary<NumId, int> dict)
		{
			Dictionary<string, List<Tuple<string, NumId>>> filenameVsLibs = new Dictionary<string, List<Tuple<string, NumId>>>();
			var sortedDnaLibIds = dnaLibIds.OrderBy(id => id).ToArray();
			using (SQLiteSession session = SQLiteDatabase.OpenSession(true))
			{
				foreach (var inClause in sortedDnaLibIds.SplitInClause())
				{
					using (var cmd = session.CreateCommand(string.Format(@"
select
   vm.original_path
   , lib_name
   , dl.dna_library_id
from
   dna_library dl
   join vcf_meta vm on (vm.vcf_id = dl.vcf_id)
where
   vm.version>0
   and dl.dna_library_id in ({0})
   and vm.map_set_id={1}", QualaraUtil.JoinString(inClause, ","), mapSetId)))
					{
						using (var reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								string origPath = (string)reader["original_path"];
								string libName = (string)reader["lib_name"];
								if (!filenameVsLibs.ContainsKey(origPath))
								{
									filenameVsLibs.Add(origPath, new List<Tuple<string, NumId>>());
								}
								filenameVsLibs[origPath].Add(Tuple.Create(libName, new NumId((long)reader["dna_library_id"])));
							}
						}
					}
				}
			}
			if (!filenameVsLibs.Any())
				return;
			foreach (KeyValuePair<string, List<Tuple<string, NumId>>> keyValuePair in filenameVsLibs)
			{
				string origPath = keyValuePair.Key;
				List<Tuple<string, NumId>> libNames = keyValuePair.Value;
				VcfTiler tiler = new VcfTiler(VcfFileDao.VcfRootDir);
				if (tiler.ReadIndexFiles(origPath, true))
				{
					foreach (Tuple<string, NumId> tuple in libNames)
					{
						string lib = tuple.Item1;
						NumId dnaLibId = tuple.Item2;
						var sampleId = tiler.GetSampleOrderNo(lib);
						if (sampleId >= 0)
						{
							dict.Add(dnaLibId, tiler.GetSampleSnpCount(sampleId));
						}
					}
				}
			}
		}

		/// <summary>
		/// SnpTilesLoaded is true whenever LoadSnpTiles returns a list, which it does on every
		/// path, even when the list is empty. Coverage is read only on request and is null when no
		/// bins exist in either store; CoverageLoaded mirrors the request flag.
		/// </summary>
		public LoadTilesResult LoadLowResTiles(NumId genomeDnaId, NumId dnaLibId, bool loadSnps, bool loadCoverage)
		{
			LoadTilesResult result = new LoadTilesResult();
			bool isHighRes;
			var snpTiles = LoadSnpTiles(genomeDnaId, dnaLibId.Value, true, out isHighRes);
			result.LowResTiles = new LowResSnpModel { Tiles = snpTiles, IsHighRes = isHighRes };
			result.SnpTilesLoaded = (snpTiles != null);
			if (loadCoverage)
			{
				result.LowResCoverage = GetLowResCoverage(dnaLibId, genomeDnaId);
			}
			result.CoverageLoaded = loadCoverage;
			return result;
		}
		/// <summary>
		/// Integer division rounds the start down to a tile boundary, so a start of 2.5 tiles'
		/// worth of SNPs becomes 2 × TILE_SNP_SIZE. At most one full-resolution tile is read per
		/// library, and the results are concatenated in library order.
		/// </summary>
		public IList<SnpTile> LoadHighResTiles(NumId genomeDnaId, ICollection<NumId> dnaLibIds, int tileStartPos, ICollection<SnpPloidFormat> ploidFormats)
		{
			var retval = new List<SnpTile>();
			int startPos = tileStartPos / VcfTiler.TILE_SNP_SIZE * VcfTiler.TILE_SNP_SIZE;
			foreach (var id in dnaLibIds)
			{
				bool isHighRes;
				retval.AddRange(LoadSnpTiles(genomeDnaId, id.Value, false, out isHighRes, startPos));
			}
			return retval;
		}
		/// <summary>
		/// Null instead of an empty model when neither the database nor the index files yield any
		/// bins.
		/// </summary>
		private LowResCoverageModel GetLowResCoverage(NumId dnaLibId, NumId genomeDnaId) 
		{
			using (var session = SQLiteDatabase.OpenSession(true)) 
			{
				var result = new LowResCoverageModel(dnaLibId, GetLowResCoverageData(session.Db, session.Txn, dnaLibId, genomeDnaId));
				return result.Bins.Count > 0 ? result : null;
			}
		}
		/// <summary>
		/// Reads columns by ordinal (pos, sum, max) and keys each bin by pos - 1 to turn the stored
		/// 1-based position into a 0-based one. With no rows, it falls back to the index file.
		/// </summary>
		private static Dictionary<int, SumMaxBin> GetLowResCoverageData(SQLiteConnection db, SQLiteTransaction txn, NumId dnaLibraryId, NumId genomeDnaId) 
		{
			var retval = new Dictionary<int, SumMaxBin>();
			using (SQLiteCommand cmd = new SQLiteCommand(string.Format(@"
select
   pos
   , sum_value
   , max_value
from
   coverage_bin
   join lib_genome_pair using(pair_id)
where
   dna_library_id={0}
   and genome_dna_id={1}
order by pos", dnaLibraryId.Value, genomeDnaId.Value), db, txn)) 
			{
				using (var reader = cmd.ExecuteReader()) 
				{
					while (reader.Read())
					{
						var pos = reader.GetInt32(0) - 1;
						var sum = reader.GetInt32(1);
						var max = reader.GetInt32(2);
						retval[pos] = new SumMaxBin(sum, max);
					}
				}
			}
			return retval.Any() ? retval : GetLowResCoverageDataFromIndexFile(db, txn, dnaLibraryId, genomeDnaId);
		}

		/// <summary>
		/// Takes chromosome and library from the first matching row, with no version filter. It
		/// then copies the tiler's per-sample tuples of position, sum and max into bins, and
		/// returns empty at any missing name, unreadable index or unknown order number.
		/// </summary>
		private static Dictionary<int, SumMaxBin> GetLowResCoverageDataFromIndexFile(SQLiteConnection db, SQLiteTransaction txn, NumId dnaLibraryId,
			NumId genomeDnaId)
		{
			Dictionary<int, SumMaxBin> retval = new Dictionary<int, SumMaxBin>();
			string origFilePath = "";
			string libName = "";
			string chrom = "";
			using (SQLiteCommand cmd = new SQLiteCommand(string.Format(@"
select
   original_path
   , lib_name
   , chrom_name
from
   lib_genome_pair lgp
   join dna_library dl on (dl.dna_library_id = lgp.dna_library_id)
   join vcf_meta vm on (vm.vcf_id = dl.vcf_id)
where
   genome_dna_id = {0}
   and lgp.dna_library_id = {1}", genomeDnaId.Value, dnaLibraryId.Value), db, txn))
			{
				using (SQLiteDataReader reader = cmd.ExecuteReader())
				{
					if (reader.Read())
					{
						origFilePath = (string)reader["original_path"];
						libName = (string)reader["lib_name"];
						chrom = (string)reader["chrom_name"];
					}
				}
			}
			if (string.IsNullOrEmpty(origFilePath) || string.IsNullOrEmpty(libName) || string.IsNullOrEmpty(chrom))
				return retval;
			VcfTiler tiler = new VcfTiler(VcfFileDao.VcfRootDir);
			if (!tiler.ReadIndexFiles(origFilePath, true))
				return retval;
			int chromNo = tiler.GetChromOrderNo(chrom);
			int sampleNo = tiler.GetSampleOrderNo(libName);
			if (chromNo < 0 || sampleNo < 0)
				return retval;
			var sumMaxBins = tiler.GetCoverageSumMaxPerSample(chromNo, sampleNo);
			if (sumMaxBins == null)
				return retval;
			foreach (var sumMaxBin in sumMaxBins)
			{
				retval[sumMaxBin.Item1] = new SumMaxBin(sumMaxBin.Item2, sumMaxBin.Item3);
			}
			return retval;
		}

		/// <summary>
		/// For each library, reads only the first coverage_bin block whose 1-based pos falls
		/// between startNuc + 1 and endNuc + 1, and flags it true. Libraries found this way are
		/// collected in missedLibIds. Unless every requested library is found, the others are
		/// loaded from index files with the flag false.
		/// </summary>
		public IDictionary<NumId, Tuple<byte[], bool>> LoadCompressedCoverage(NumId genomeDnaId, IEnumerable<NumId> dnaLibraryIds, int startNuc, int endNuc)
		{
			Dictionary<NumId, Tuple<byte[], bool>> compressedCoverageBlocks = new Dictionary<NumId, Tuple<byte[], bool>>();
			if (!IsAvailable)
				return compressedCoverageBlocks;
			IList<NumId> missedLibIds = new List<NumId>();
			using (SQLiteSession session = SQLiteDatabase.OpenSession(true))
			{
				foreach (NumId libId in dnaLibraryIds)
				{
					using (var cmd = session.CreateCommand(string.Format(@"
select
   block
   , length(block) len
from
   coverage_bin
   join lib_genome_pair using (pair_id)
where
   genome_dna_id = {0}
   and dna_library_id = {1}
   and pos between {2} and {3}
order by pos", genomeDnaId.Value, libId.Value, startNuc + 1, endNuc + 1)))
					{
						using (var reader = cmd.ExecuteReader())
						{
							if (reader.Read())
							{
								long len = (long) reader["len"];
								byte[] block = new byte[len];
								if (reader.GetBytes(0, 0, block, 0, (int) len) != len)
									throw new QualaraException("Block size problem while reading coverage bin");
								compressedCoverageBlocks[libId] = Tuple.Create(block, true);
								missedLibIds.Add(libId);
							}
						}
					}
				}
			}
			if (missedLibIds.Count == dnaLibraryIds.Count())
				return compressedCoverageBlocks;
			this.LoadCompressedCoverageFromFiles(genomeDnaId, dnaLibraryIds.Except(missedLibIds), startNuc, endNuc, ref compressedCoverageBlocks);
			return compressedCoverageBlocks;
		}

		/// <summary>
		/// Groups libraries by original path of version&gt;0 files. chromName keeps the value from
		/// the last row read and is used for every file. An unreadable index or an unknown library
		/// name ends the whole method, so later files and libraries get no blocks.
		/// </summary>
		private void LoadCompressedCoverageFromFiles(NumId genomeDnaId, IEnumerable<NumId> dnaLibraryIds, int startNuc, int endNuc,
			ref Dictionary<NumId, Tuple<byte[], bool>> compressedCoverageBlocks)
		{
			Dictionary<string, List<Tuple<NumId, string>>> filenameVsLibs = new Dictionary<string, List<Tuple<NumId, string>>>();
			string chromName = "";
			using (SQLiteSession session = this.SQLiteDatabase.OpenSession(true))
			{
				foreach (var inClause in dnaLibraryIds.SplitInClause())
				{
					using (var cmd = session.CreateCommand(string.Format(@"
select
   original_path
   , lib_name
   , dl.dna_library_id
   , chrom_name
from
   lib_genome_pair lgp
   join dna_library dl on (dl.dna_library_id = lgp.dna_library_id)
   join vcf_meta vm on (vm.vcf_id = dl.vcf_id)
where
   genome_dna_id={0}
   and vm.version>0
   and lgp.dna_library_id in ({1})", genomeDnaId.Value, QualaraUtil.JoinString(inClause, ","))))
					{
						using (var reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								string origPath = (string)reader["original_path"];
								string libName = (string)reader["lib_name"];
								long dnaLibId = (long)reader["dna_library_id"];
								chromName = (string)reader["chrom_name"];
								if (filenameVsLibs.ContainsKey(origPath))
								{
									filenameVsLibs[origPath].Add(Tuple.Create(new NumId(dnaLibId), libName));
								}
								else
								{
									filenameVsLibs.Add(origPath, new List<Tuple<NumId, string>> {Tuple.Create(new NumId(dnaLibId), libName)});
								}
							}
						}
					}
				}
			}
			foreach (KeyValuePair<string, List<Tuple<NumId, string>>> keyValuePair in filenameVsLibs)
			{
				string origPath = keyValuePair.Key;
				var libNames = keyValuePair.Value;
				VcfTiler tiler = new VcfTiler(VcfFileDao.VcfRootDir);
				if (!tiler.ReadIndexFiles(origPath, true))
				{
					return;
				}
				var chromId = tiler.GetChromOrderNo(chromName);
				for (int i = 0; i < libNames.Count; i++)
				{
					var sampleId = tiler.GetSampleOrderNo(libNames[i].Item2);
					if (sampleId < 0)
					{
						return;
					}
					var blocksForLib = tiler.ReadCoverageTile(chromId, sampleId, startNuc, endNuc);
					foreach (var block in blocksForLib)
					{
						compressedCoverageBlocks.Add(libNames[i].Item1, Tuple.Create(block, false));
					}
				}
			}
		}

		/// <summary>
		/// Takes per library the largest max_value and sum_value and folds them into one SumMaxBin
		/// through Update(sum, max). Libraries with rows are listed in missedLibIds. When all are
		/// found, an empty result becomes null; otherwise the rest come from index files, and a bin
		/// is returned even if empty.
		/// </summary>
		public SumMaxBin LoadGlobalMaxCoverage(NumId genomeDnaId, ICollection<NumId> dnaLibraryIds)
		{
			var sumMax = new SumMaxBin();
			var missedLibIds = new List<NumId>();
			using (var session = SQLiteDatabase.OpenSession(true))
			{
				foreach (var inClause in dnaLibraryIds.SplitInClause())
				{
					using (SQLiteCommand cmd = session.CreateCommand(string.Format(@"
select
   ifnull(max(max_value), 0) as max_value
   , ifnull(max(sum_value), 0) as sum_value
   , dna_library_id
from
   coverage_bin cb
   join lib_genome_pair lgp on(cb.pair_id == lgp.pair_id)
where
   dna_library_id in ({0})
   and lgp.genome_dna_id = {1}
group by dna_library_id", QualaraUtil.JoinString(inClause, ","), genomeDnaId.Value)))
					{
						using (var reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								sumMax.Update(reader.GetInt32(1), reader.GetInt32(0));
								missedLibIds.Add(new NumId(reader.GetInt64(2)));
							}
						}
					}
				}
			}
			
			if (dnaLibraryIds.Count == missedLibIds.Count)
			{
				return sumMax.IsEmpty ? null : sumMax;
			}
			this.UpdateMaxCoverageFromIndexFile(genomeDnaId, dnaLibraryIds.Except(missedLibIds), ref sumMax);
			return sumMax;
		}

		/// <summary>
		/// Groups libraries by original path of version&gt;0 files and asks the tiler for each
		/// sample's sum and max on the chromosome named in the last row read. Item1 and Item2 go to
		/// Update in the same order as in the database path. The first unknown library name ends
		/// the method for all remaining libraries.
		/// </summary>
		public void UpdateMaxCoverageFromIndexFile(NumId genomeDnaId, IEnumerable<NumId> dnaLibraryIds, ref SumMaxBin sumMaxBin)
		{
			Dictionary<string, List<string>> filenameVsLibs = new Dictionary<string, List<string>>();
			string chromName = "";
			using (SQLiteSession session = this.SQLiteDatabase.OpenSession(true))
			{
				foreach (var inClause in dnaLibraryIds.SplitInClause())
				{
					using (var cmd = session.CreateCommand(string.Format(@"
select
   original_path
   , lib_name
   , chrom_name
from
   lib_genome_pair lgp
   join dna_library dl on (dl.dna_library_id = lgp.dna_library_id)
   join vcf_meta vm on (vm.vcf_id = dl.vcf_id)
where
   vm.version>0
   and genome_dna_id = {0}
   and lgp.dna_library_id in ({1})", genomeDnaId.Value, QualaraUtil.JoinString(inClause, ","))))
					{
						using (var reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								string  origPath = (string)reader["original_path"];
								string libName = (string)reader["lib_name"];
								chromName = (string)reader["chrom_name"];
								if (filenameVsLibs.ContainsKey(origPath))
								{
									filenameVsLibs[origPath].Add(libName);
								}
								else
								{
									filenameVsLibs.Add(origPath, new List<string> {libName});
								}
							}
						}
					}
				}
			}
			if (!filenameVsLibs.Any())
				return;
			foreach (KeyValuePair<string, List<string>> keyValuePair in filenameVsLibs)
			{
				string origPath = keyValuePair.Key;
				var libNames = keyValuePair.Value;
				VcfTiler tiler = new VcfTiler(VcfFileDao.VcfRootDir);
				if (tiler.ReadIndexFiles(origPath, true))
				{
					var chromId = tiler.GetChromOrderNo(chromName);
					for (int i = 0; i < libNames.Count; i++)
					{
						var sampleId = tiler.GetSampleOrderNo(libNames[i]);
						if (sampleId < 0)
						{
							return;
						}
						var sumMax = tiler.GetCoverageSumMax(chromId, sampleId, -1);
						if (sumMax != null)
						{
							sumMaxBin.Update(sumMax.Item1, sumMax.Item2);
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds each contig with a genome id other than -1 that carries a requested library in
		/// this map set. The file must be index-based (version&gt;0), or database-based with at
		/// least one snp_bin row for the pair. Each library then gets a BitArray over the contig
		/// list. With contigs A, B and C, a library on A and C gets bits 1,0,1. Libraries with no
		/// rows get no entry.
		/// </summary>
		public ContigsWithSnps LoadContigsWithSnps(NumId mapSetId, IList<NumId> dnaLibraryIds)
		{
			var retval = new ContigsWithSnps {Genotypes = new Dictionary<NumId, BitArray>()};
			var contigs = new List<NgsBaseChromModel>();
			if (!IsAvailable)
			{
				retval.Contigs = contigs;
				return retval;
			}
			using (var session = SQLiteDatabase.OpenSession(true))
			{
				// map these things while building the ContigsWithSnps
				var genotypeMappedContigs = new Dictionary<NumId, string>();
				var contigMappedGenotypes = new QualaraDictionary<long, List<NumId>>();
				foreach (var inClause in dnaLibraryIds.SplitInClause())
				{
					using (var cmd = session.CreateCommand(string.Format(@"
select distinct
   chrom_name
   , genome_dna_id
   , dna_library_id
from
   lib_genome_pair lp
   join dna_library using(dna_library_id)
   join vcf_meta vm using(vcf_id)
where
   map_set_id={0}
   and genome_dna_id is not null
   and genome_dna_id <> {1}
   and dna_library_id in ({2})
   and (
      vm.version>0
      or (
         vm.version=0
         and exists(select 1 from snp_bin sb where sb.pair_id=lp.pair_id)
         )
      )
order by genome_dna_id ", mapSetId, -1, QualaraUtil.JoinString(inClause, ", "))))
					{
						using (var reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								var tempDnaLibId = (long)reader["dna_library_id"];
								var tempContToLoad = new NumId((long)reader["genome_dna_id"]);
								// A contig id seen in several rows keeps the chromosome name of
								// the last one.
								genotypeMappedContigs[tempContToLoad] = (string)reader["chrom_name"];
								contigMappedGenotypes[tempDnaLibId].Add(tempContToLoad);
							}
						}
					}
				}
				// contigIndices follows the same enumeration as contigs, so IndexOf gives the bit
				// position for a contig in the returned list.
				var contigIndices = new List<NumId>();
				foreach (var genotypeMappedContig in genotypeMappedContigs)
				{
					contigs.Add(new NgsBaseChromModel(genotypeMappedContig.Key) {Name = genotypeMappedContig.Value});
					contigIndices.Add(genotypeMappedContig.Key);
				}
				foreach (NumId dnaLibraryId in dnaLibraryIds)
				{
					List<NumId> tempGenotypes;
					if (!contigMappedGenotypes.TryGetValue(dnaLibraryId.Value, out tempGenotypes))
						continue;
					var tempBitArray = new BitArray(genotypeMappedContigs.Count);
					foreach (NumId tempGenotype in tempGenotypes)
					{
						tempBitArray.Set(contigIndices.IndexOf(tempGenotype), true);
					}
					retval.Genotypes[dnaLibraryId] = tempBitArray;
				}
			}
			retval.Contigs = contigs;
			return retval;
		}
		
		/// <summary>
		/// These four members do nothing and return null rather than an empty result, so callers
		/// must handle null.
		/// </summary>
		public LoadScoresResult LoadAssociationScores(NumId genomeDnaId, IEnumerable<NumId> dnaLibIds, string qualifierName, Type qualifierDataType, int minGenotypesCount, float minPValue, float maxPValue)
		{
			// unused in ngs
			return null;
		}
		public IDictionary<NumId, ICollection<SnpTile>> LoadSnpTilesInRegion(NumId genomeDnaId, Interval region, ICollection<NumId> dnaLibsToSkip = null)
		{
			// unused in ngs
			return null;
		}
		public IEnumerable<KeyValuePair<NumId, SnpTile>> StreamSnpTilesInRegion(NumId genomeDnaId, Interval region, ICollection<NumId> dnaLibsToSkip = null)
		{
			// unused in ngs
			return null;
		}
		public IDictionary<int, ICollection<string>> ExtractVariantsInRegion(NumId genomeDnaId, Interval region, ICollection<NumId> dnaLibsToSkip = null, char deletionSymbol = '-')
		{
			// unused in ngs
			return null;
		}

		/// <summary>
		/// Cancels every queued task whose argument is a VcfFile, then removes each cached record
		/// that still reports progress, without raising events. Failures are swallowed per record,
		/// so one failure does not stop the rest.
		/// </summary>
		public void Dispose()
		{
			Queue.CancelByArgs<VcfFile>((x) => true);
			var vcfs = cache.ListFiles();
			if (vcfs != null)
			{
				foreach (var v in vcfs.Where(v => v.Progress != null))
				{
					try
					{
						RemoveVcf(v, false);
					}
					catch
					{
						// no-op
					}
				}
			}
		}

		/// <summary>
		/// Returns false and changes nothing when no database file exists. Otherwise the update
		/// runs and commits in its own write session.
		/// </summary>
		private bool UpdateMapSetForVcf(VcfMetaRecord vcfMeta, NumId newMapSetId, string newMapSetName)
		{
			if (!CheckDatabasePresent(false))
				return false;
			var changed = false;
			using (var session = SQLiteDatabase.OpenSession(false))
			{
				changed = UpdateMapSetForVcf(session, vcfMeta, newMapSetId, newMapSetName);
				session.Commit();
			}
			return changed;
		}
		/// <summary>
		/// Contigs come from the cache, or from the database when the cache has none. Maps are
		/// loaded only for a valid id; otherwise null maps clear the mapping. The result is
		/// whatever the cache update reports as changed. Pair rows are rewritten only when the
		/// database update returns non-null and the cache does not report the record busy.
		/// </summary>
		private bool UpdateMapSetForVcf(SQLiteSession session, VcfMetaRecord vcfMeta, NumId newMapSetId, string newMapSetName)
		{
			var contigs = cache.GetContigs(vcfMeta);
			if (contigs == null)
				contigs = VcfFileDao.LoadContigs(session.Db, session.Txn, vcfMeta.VcfId);
			IDictionary<string, MapItem> maps = (newMapSetId.IsValid ? LoadMaps(contigs, newMapSetId) : null);
			var changed = cache.UpdateContigs(vcfMeta, contigs, maps, newMapSetId, newMapSetName);
			if (VcfFileDao.UpdateMapSet(session.Db, session.Txn, vcfMeta.VcfId, newMapSetId, newMapSetName) != null && !cache.IsBusy(vcfMeta))
			{
				VcfFileDao.UpdatePairs(session.Db, session.Txn, vcfMeta.VcfId, newMapSetId, maps);
			}
			return changed;
		}
		/// <summary>
		/// The old id is captured before the cache call, which may replace vcfMeta through ref. If
		/// the cache declines, it returns false. An immediate update raises only VcfsChanged and
		/// queues nothing. Otherwise the update is queued, and its completion marks progress
		/// complete and raises VcfsChanged and a MapSetChanged from the captured old id.
		/// </summary>
		public bool BeginUpdateMapSetForVcf(VcfMetaRecord vcfMeta, NumId newMapSetId, string newMapSetName)
		{
			if (!IsAvailable)
				return false;
			bool immediateUpdate;
			var oldMapSetId = new NumId(vcfMeta.MapSetId);
			if (!cache.UpdateMapSetForVcf(ref vcfMeta, newMapSetId, newMapSetName, out immediateUpdate))
				return false;
			if (immediateUpdate)
			{
				OnVcfsChanged(null);
				return true;
			}
			// Drops any still-queued change for the same record, so only the latest requested map
			// set is applied.
			Queue.CancelByArgs<UpdateVcfArgs>(a => Equals(a.VcfMeta, vcfMeta));
			// The work step ignores its arguments and uses the captured record, id and name.
			var t = new WorkTaskInfo<UpdateVcfArgs, bool>((a, s) => UpdateMapSetForVcf(vcfMeta, newMapSetId, newMapSetName), null,
				(a, r) =>
				{
					cache.UpdateProgress(vcfMeta, new ParseProgress {Complete = true});
					OnVcfsChanged(null);
					OnMapSetChanged(new MapSetChangedEventArgs(a.OldMapSetId, newMapSetId, vcfMeta.ToOrigin(), r));
				}, null);
			Queue.EnqueueTask(t, new UpdateVcfArgs(vcfMeta, oldMapSetId, newMapSetId, newMapSetName), FileBucket);
			OnVcfsChanged(null);
			return true;
		}
		
		/// <summary>
		/// Builds one identifier per contig id in this map set. Identifiers the cache cannot match
		/// are asked of MapDao, merged into the result and stored back in the cache. The returned
		/// dictionary is keyed by map name, so contigs sharing an id collapse into one entry.
		/// </summary>
		private IDictionary<string, MapItem> LoadMaps(IList<VcfContig> contigs, NumId mapSetId)
		{
			var mapIds = contigs.Select(v => new MapIdentifier {MapSetId = mapSetId, MapName = v.Id}).ToList(); // ToList forces eager evalu
			IList<MapIdentifier> unmatchedMapIds;
			var maps = cache.MatchMaps(mapIds, out unmatchedMapIds);
			if (unmatchedMapIds.Count > 0)
			{
				var moreMaps = MapDao.MatchMaps(unmatchedMapIds);
				foreach (var item in moreMaps)
				{
					maps[item.Key] = item.Value;
				}
				cache.UpdateMatchedMaps(unmatchedMapIds, moreMaps);
			}
			var dict = new Dictionary<string, MapItem>();
			foreach (var item in maps)
			{
				dict[item.Key.MapName] = item.Value;
			}
			return dict;
		}

		public IList<QualifierInfo> GetGenotypeQualifiers()
		{
			return EMPTY_QUALIFIERS;
		}

		public IList<NgsBaseChromModel> GetChromosomesForMapSet(NumId mapSetId, ICollection<NumId> dnaLibIds = null)
		{
			return EMPTY_NGS_BASE_CHROM_MODEL;
		}

		/// <summary>
		/// Each On method raises its event only when it has subscribers and can be overridden to
		/// add handling.
		/// </summary>
		protected virtual void OnMapSetChanged(MapSetChangedEventArgs args)
		{
			MapSetChanged?.Invoke(this, args);
		}
		/// <summary>
		/// Reports only the records the cache marks as updated; with none, no event fires. The file
		/// name is non-null only when AddVcfRecord raises the event.
		/// </summary>
		protected virtual void OnVcfsChanged([CanBeNull] string recentlyAddedFileName)
		{
			var updates = cache.GetUpdatedRecords();
			if (updates.Count == 0)
				return;
			VcfsChanged?.Invoke(this, new VcfsChangedEventArgs(updates, recentlyAddedFileName));
		}
		protected virtual void OnAllVcfsCleared()
		{
			AllVcfsCleared?.Invoke(this, EventArgs.Empty);
		}
		protected virtual void OnVcfsDeleted(VcfsDeletedEventArgs e)
		{
			VcfsDeleted?.Invoke(this, e);
		}
	}
}
