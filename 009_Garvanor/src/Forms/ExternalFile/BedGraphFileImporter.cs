/*
 * Imports BedGraph and Wiggle files as quantitative map tracks. If the quant run for a file path
 * already exists, Parse reloads the maps and parse messages stored for it. Otherwise it streams
 * the source's first file through BedGraphParser with a progress-reporting handler that writes
 * through BedGraphDao, then saves the resulting messages. The two DAO properties fill each other
 * in when one is empty, and the record, delete and map-set methods all go straight to
 * SQLiteBedGraphDao, keyed by file path. CreateChromosomes turns each map into a BirdEyeBedGraph
 * track.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;
using Qualara.Threading;
using NorveRel.Bed;
using NorveRel.CommonModels;
using NorveRel.Files;
using NorveRel.Match;
using NorveRel.QuantModels;
using NorveRel.SQLite;
using Garvanor.Controls.BirdEye;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvanor.Forms.ExternalFile
{
	using MapStage = Garvanor.Controls.MapStage;
	public class BedGraphFileImporter : ExternalFileFormImporter
	{
		public SQLiteBedGraphDao _SQLiteBedGraphDao;

		private IBedGraphDaoInternal bedGraphDao = null;

		/// <summary>
		/// Setting this also fills BedGraphDao when that is still null, so injecting only the
		/// SQLite DAO is enough for Parse.
		/// </summary>
		public SQLiteBedGraphDao SQLiteBedGraphDao
		{
			get
			{
				return _SQLiteBedGraphDao;
			}
			set
			{
				_SQLiteBedGraphDao = value;
				if (bedGraphDao == null)
				{
					bedGraphDao = SQLiteBedGraphDao;
				}
			}
		}

		public IBedGraphDaoInternal BedGraphDao
		{
			get
			{
				return bedGraphDao;
			}
			// The reverse fill only works when the injected DAO is a SQLiteBedGraphDao. Otherwise
			// the cast yields null and the SQLite-only steps of Parse are skipped.
			set
			{
				bedGraphDao = value;
				if (SQLiteBedGraphDao == null)
				{
					SQLiteBedGraphDao = (bedGraphDao as SQLiteBedGraphDao);
				}
			}
		}

		/// <summary>
		/// The extension list splits into four entries: .bedgraph, .bg, .wig and .wiggle.
		/// </summary>
		public BedGraphFileImporter(MapStage parent)
			: base("BedGraph/Wiggle", ".bedgraph;.bg;.wig;.wiggle".Split(';'))
		{
			ParentControl = parent;
		}

		public override ParsedMapFileResult Parse(IExternalFileRecord record, IParseStatus status)
		{
			ICollection<KeyValuePair<string, NumId>> loadedMatches = null;
			if (BedGraphDao == null)
			{
				throw new QualaraException("BedGraphDao was not injected properly");
			}
			bool alreadyExisted = false;
			IList<FileParseMessage> messages;
			using (IFileSourceWithDecompression fileSourceWithDecompression = Qualara.IO.FileSourceFactory.GetFileSource(record.FilePath))
			{
				// Without a SQLite DAO the run id stays invalid and alreadyExisted stays false, so
				// the file is always parsed afresh.
				NumId numId = NumId.INVALID_ID;
				if (SQLiteBedGraphDao != null)
				{
					bool created;
					numId = SQLiteBedGraphDao.CreateQuantRunIfNeeded(new QuantRun
					{
						DisplayName = record.FileName, 
						FilePath = record.FilePath, 
						DateModified = record.TimeStamp, 
						RenderType = RenderType.ONE_VALUED, 
						TrackStyle = new TrackStyle
						{
							ElementColor = System.Drawing.Color.Red, 
							AltElementColor = System.Drawing.Color.Blue
						}, 
						Description = record.FilePath
					}, record, out created);
					// alreadyExisted is true when the run already existed, so its stored maps and messages
					// are reused instead of parsing again.
					alreadyExisted = !created;
				}
				if (alreadyExisted)
				{
					messages = null;
					if (SQLiteBedGraphDao != null)
					{
						messages = SQLiteBedGraphDao.GetFileParseMessages(record.FilePath, null);
					}
					List<ExternalMapInfo> maps = BedGraphDao.GetBedGraphMaps(NumId.INVALID_ID, record.FilePath, out loadedMatches).Cast<ExternalMapInfo>().ToList();
					// Loaded matches are tied to the record's map set only when the DAO returned
					// any.
					return new ParsedMapFileResult(maps, messages, record.FilePath, true, loadedMatches == null ? null : new LoadedMatches(record.MapSetId, loadedMatches));
				}
				ProgressReportingBedGraphParseHandler progressReportingBedGraphParseHandler = new ProgressReportingBedGraphParseHandler(status, fileSourceWithDecompression, record.FilePath, numId, BedGraphDao);
				BedGraphParser bedGraphParser = new BedGraphParser(progressReportingBedGraphParseHandler);
				// Only the first file from the source is parsed. If the source yields none, the
				// method falls through and returns null.
				if (fileSourceWithDecompression.NextFile())
				{
					bedGraphParser.Parse(fileSourceWithDecompression.CurrentFileStream, status);
					ParsedMapFileResult result = progressReportingBedGraphParseHandler.Result;
					if (SQLiteBedGraphDao != null)
					{
						SQLiteBedGraphDao.SaveFileParseMessages(record.FilePath, result.Messages);
					}
					return result;
				}
			}
			return null;
		}

		public override IList<BirdEyeChromosome> CreateChromosomes(IList<MapMatch> matches, IEnumerable<IMapItem> maps)
		{
			// Picks the first non-empty OriginalFileName among non-null matches whose external map
			// is a BedGraphMap, or null if none has one. Every track built below shares this name.
			string originalFileName = matches.Where((MapMatch match) => match != null).Select((MapMatch match) => new
			{
				match = match,
				bgMap = (match.ExternalMap as BedGraphMap)
			}).Where(a => a.bgMap != null)
				.Select(a => new
				{
					a = a, 
					fileName = a.bgMap.OriginalFileName
				})
				.Where(a => !string.IsNullOrEmpty(a.fileName))
				.Select(a => a.fileName)
				.FirstOrDefault();
			// Each map gets the external maps of the matches that share its MapId, and its track
			// is placed at the origin with height 10.
			return maps.Select((IMapItem map) => new BirdEyeBedGraph(map, originalFileName, matches.Where((MapMatch match) => match.MapItem.Map.MapId == map.MapId).Select((MapMatch match) => match.ExternalMap).ToList(), BedGraphDao)
			{
				X = 0f,
				Y = 0f,
				Height = 10f
			})
				.ToList<BirdEyeChromosome>();
		}

		/// <summary>
		/// These record methods dereference SQLiteBedGraphDao directly, with no fallback to
		/// BedGraphDao, so it must be set before any of them is called.
		/// </summary>
		public override IEnumerable<IExternalFileRecord> LoadExternalRecords()
		{
			return SQLiteBedGraphDao.GetExternalFileRecords();
		}

		public override bool DeleteRecord(IExternalFileRecord fileRecord)
		{
			return SQLiteBedGraphDao.DeleteQuantRun(fileRecord.FilePath);
		}

		public override bool UpdateMapSet(IExternalFileRecord record, NumId mapSetId, string mapSetName, IEnumerable<KeyValuePair<string, NumId>> mapMatches)
		{
			return SQLiteBedGraphDao.UpdateMapSet(record.FilePath, mapSetId, mapSetName, mapMatches);
		}

		protected override IExternalFileRecord LoadRecord(IExternalFileRecord fileRecord)
		{
			return SQLiteBedGraphDao.GetExternalFileRecord(fileRecord.FilePath);
		}

		protected override IExternalFileRecord SaveRecord(IExternalFileRecord fileRecord)
		{
			return SQLiteBedGraphDao.InsertExternalFileRecord(fileRecord);
		}
	}
}
