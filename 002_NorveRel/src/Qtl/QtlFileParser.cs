using NorveRel.CommonModels;
using NorveRel.Files;
using NorveRel.Qtl;
using NorveRel.Session;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.IO;
using System;
using System.IO;
using Qualara.Db;
using System.Collections.Generic;
using log4net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NorveRel.Mappings;
using NorveRel.Plate;
using NorveRel.Qualifier;
using NorveRel.QtlModels;
using NorveRel.Study;
using NorveRel.Term;
using NorveRel.TO;
using NorveRel.Tree;
using System.Linq;
using NorveRel.Common;
using JetBrains.Annotations;

namespace NorveRel.Qtl
{
	/// <summary>
	/// The four store properties must be set before ParseFile is called; ParseQtlFile checks the
	/// three stores it uses and throws if any is null.
	/// </summary>
	public class QtlFileParser : IFileParser
	{
		/// <summary>
		/// A relative path, so which file it resolves to depends on how QtlAddCommandInfo.FromFile
		/// locates it.
		/// </summary>
		private const string CONTROL_FILE_PATH = "qtl_import.ini";

		public PlateStore PlateStore { get; set; }
		public TreeStore TreeStore { get; set; }
		public TraitTermStore TraitTermStore { get; set; }
		public ISessionLogger Logger { get; set; }
		public LoadedMatches LoadedMatches { get; set; }

		private volatile bool _waitForCancelTask = false;

		public ParsedMapFileResult ParseFile(string filePath, IParseStatus status)
		{
			var isModified = true;
			NumId insertedMapSetId = NumId.INVALID_ID;
			List<ExternalMapInfo> maps = new List<ExternalMapInfo>();
			LoadedMatches loadedMatches = null;
			List<FileParseMessage> resultMessages = new List<FileParseMessage>();
			bool isExisting = false;
			// Existence is checked before parsing so an IOException can be told apart from a
			// missing file; any failure here just leaves isExisting false.
			try
			{
				isExisting = System.IO.File.Exists(filePath);
			}
			catch (Exception)
			{
			}
			QtlParseResult qtlAddInfo = null;
			try
			{
				// ParseQtlFile catches its own exceptions, so this catch mostly sees the
				// NullReferenceExceptions from its store checks, which are thrown before its inner
				// try.
				qtlAddInfo = ParseQtlFile(filePath, status.CancellationToken);
			}
			catch (OperationCanceledException)
			{
				// ignore this exception
			}
			catch (Exception ex)
			{
				bool isOperationCanceledExceptionDetected = false;
				// A cancellation raised inside a task can arrive wrapped; if any inner exception
				// is an OperationCanceledException, the whole failure is treated as a cancel and
				// nothing is logged.
				if (ex is AggregateException)
				{
					if ((ex as AggregateException).InnerExceptions.Any(
						innerEx => innerEx is OperationCanceledException
					))
					{
						isOperationCanceledExceptionDetected = true;
					}
				}

				if(isOperationCanceledExceptionDetected == false)
				{
					SessionLogger.LogExceptionAsync(this.Logger, ex, null);
					ErrorSeverity severity = ErrorSeverity.Error;

					// Provide a more helpful message in the event the user still has the file open
					if((ex is System.IO.IOException) && isExisting)
					{
						throw new QualaraException("Could not open file \"" + filePath + "\"; make sure to close the file in other applications before trying to open it in Garvanor.", ex);
					}
					else
					{
						string msg = ex.Message;
						resultMessages.Add(new FileParseMessage(0, severity, msg));
					}
				}
			}

			// Builds the display prefix; for example "C:\data\wheat.qtl" gives "Qtls from wheat",
			// and a null path or bare extension gives "Qtls from File".
			string fileName = null;
			if (!string.IsNullOrEmpty(filePath))
			{
				fileName = Path.GetFileNameWithoutExtension(filePath);
			}
			if (string.IsNullOrEmpty(fileName))
			{
				fileName = "File";
			}
			if (qtlAddInfo?.QtlMapModels != null)
			{
				foreach (var qtlMapModel in qtlAddInfo.QtlMapModels.Values)
				{
					maps.Add(new ExternalQtlMapInfo(
						"Qtls from " + fileName,
						qtlMapModel,
						qtlAddInfo.Studies.AsDictionary(),
						qtlAddInfo.QualifiersLinks.AsCollection()
					)
					{
						MapName = qtlMapModel.MapName,
						MapId = qtlMapModel.MapId,
						StartPos = qtlMapModel.Start,
						EndPos = qtlMapModel.End
					});
					// Overwritten on each pass, so the result carries the map set id of the last
					// map model enumerated, not of the first.
					insertedMapSetId = qtlMapModel.MapSetId;
				}
				maps.Sort(ExternalMapInfo.CompareByName);
			}
			if (qtlAddInfo?.Messages != null)
			{
				// Verbose and informational messages from the logger are dropped here; only errors
				// and warnings reach the caller.
				resultMessages.AddRange(qtlAddInfo.Messages.Where(m => m.Severity == ErrorSeverity.Error || m.Severity == ErrorSeverity.Warning));
			}

			return new ParsedMapFileResult(maps, resultMessages, filePath, isModified, loadedMatches, insertedMapSetId);
		}

		/// <summary>
		/// Carries ParseQtlFile's output to ParseFile. Studies is null if the study store was never
		/// created, and QualifiersLinks is null when the control file defines no qualifier links.
		/// </summary>
		private class QtlParseResult
		{
			public IReadOnlyDictionary<NumId, QtlMapModel> QtlMapModels { get; set; }
			public IReadOnlyDictionary<NumId, StudyDetails> Studies { get; set; }
			public IReadOnlyList<OrganismConfigRow> QualifiersLinks { get; set; }
			public IEnumerable<FileParseMessage> Messages { get; set; }
		}


		/// <summary>
		/// Runs the import parser against in-memory DAOs. The order matters: the study is created
		/// before the data unless the header supplies it, and the records collector needs the map
		/// set, so it is built either up front or right after the header is read. On error it still
		/// returns what was gathered so far, with the exception text logged as an error message.
		/// </summary>
		private QtlParseResult ParseQtlFile(string sourceFilePath, CancellationToken cancellationToken)
		{
			if (PlateStore == null)
				throw new NullReferenceException("PlateStore is not initialized");
			if (TreeStore == null)
				throw new NullReferenceException("TreeStore is not initialized");
			if (TraitTermStore == null)
				throw new NullReferenceException("TraitTermStore is not initialized");

			Dictionary<NumId, QtlMapModel> qtlAddInfo = null;
			var qualifiersLinks = new List<OrganismConfigRow>();
			StudyMemoryDao studyStore = null;
			var logger = new ParseMessageLogger();
			try
			{
				// The control file supplies the parser settings; its source list is then replaced
				// so only the requested file is read.
				QtlAddCommandInfo info = QtlAddCommandInfo.FromFile(CONTROL_FILE_PATH, false, false, logger);
				info.Sources = new[] { sourceFilePath };
				info.ValidateTrackName = false;

				// This dictionary is the shared output: TracksHelper adds a QtlMapModel the first
				// time a map is seen, and QtlMemoryMappingsDao adds mappings to those models and
				// widens their spans.
				qtlAddInfo = new Dictionary<NumId, QtlMapModel>();
				var tracksHelper = new TracksHelper(qtlAddInfo, this.TreeStore);
				var markerLookupHelper = new MarkerLookup();
				// The mappings DAO gets the same QtlModels dictionary the QTL DAO fills, so a
				// mapping can find its QTL by id; the back-reference is set next so confidence
				// intervals can be forwarded.
				var qtlDao = new QtlMemoryDao(LoadTraitOntologyModel) { MarkerLookup = markerLookupHelper };
				var mappingsDao = new QtlMemoryMappingsDao(qtlDao.QtlModels, qtlAddInfo);
				qtlDao.MappingsDao = mappingsDao;
				studyStore = new StudyMemoryDao();


				var qtlImportParsingLogic = new QtlAddFileParsing(info)
				{
					CancellationToken = cancellationToken,
					StudyDao = studyStore,
					GetMapSetByAccessionCallback = mapSetAccession => TreeStore.LoadMapSet(mapSetAccession),
				};

				// Qualifier links from the control file are passed through as organism config rows
				// tagged QUALIFIER_LINK.
				foreach (var qualifierLink in info.ParserInfo.QualifierLinks)
				{
					qualifiersLinks.Add(new OrganismConfigRow()
					{
						ConfigKey = qualifierLink.Key,
						ConfigValue = qualifierLink.Value,
						Feature = "QUALIFIER_LINK"
					});
				}

				if (!info.ReadStudyFromSourceHeader)
				{
					//We create the Study here. If the information is read from file it will be done differently during the parsing
					qtlImportParsingLogic.CheckOrCreateStudy();
				}

				QtlAddFileParsing.QtlRecordsCollector recordsCollector = null;
				if (!info.ReadMapSetFromSourceHeader)
				{
					// MapSetId must have a value here, since Nullable.Value throws when the
					// control file gives no map set and the header is not read.
					var mapSetItem = TreeStore.LoadMapSet(info.MapSetId.Value);
					info.MapSetItem = mapSetItem;
					info.DistanceUnit = Maps.DistanceUnitFromDbString(mapSetItem.DistanceUnit);
					recordsCollector = CreateRectordsCollector(info, qtlDao, mappingsDao, tracksHelper, markerLookupHelper, cancellationToken);
				}

				foreach (var source in info.Sources)
				{
					// A source can expand into several files, for example an archive, and each one
					// is parsed in turn with its own header and data section.
					using (IFileSourceWithDecompression fileSource = FileSourceFactory.GetFileSource(source))
					{
						while (fileSource.NextFile())
						{
							// The final argument leaves the underlying stream open, so disposing
							// the reader does not close the file source's stream; BOM detection is
							// on, with UTF-8 as the fallback encoding.
							using (StreamReader reader = new StreamReader(fileSource.CurrentFileStream, Encoding.UTF8, true, 1024, true))
							{
								// The line counter is passed by ref through header, section header
								// and data reading, so messages report positions in the same file.
								int lineNum = 0;
								if (info.ReadSourceHeader)
								{
									qtlImportParsingLogic.ReadAndParseSourceHeader(reader, ref lineNum);

									if (info.ReadMapSetFromSourceHeader)
									{
										recordsCollector = CreateRectordsCollector(info, qtlDao, mappingsDao, tracksHelper, markerLookupHelper, cancellationToken);
									}
								}
								qtlImportParsingLogic.ReadQtlDataSectionHeader(reader, ref lineNum);
								// While no collector exists, for example when the map set comes
								// from a header that is not read, the null-conditional calls skip
								// data collection.
								recordsCollector?.CollectQtlFromStream(reader, ref lineNum);
							}
							recordsCollector?.Reset();
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				logger.Write(MessageType.Error, ex.Message);
			}

			return new QtlParseResult()
			{
				QtlMapModels = qtlAddInfo,
				Studies = studyStore?.Studies,
				QualifiersLinks = qualifiersLinks.Count > 0 ? qualifiersLinks.AsReadOnly() : null,
				Messages = logger.Messages
			};
		}

		/// <summary>
		/// Prepares the mappings DAO for the current map set and builds a collector that resolves
		/// file map names through the control file's map mapping. For base-pair map sets the
		/// mappings DAO shifts every coordinate by -1; for any other unit it uses no shift.
		/// </summary>
		private QtlAddFileParsing.QtlRecordsCollector CreateRectordsCollector(
			QtlAddCommandInfo commandInfo,
			IQtlWriterDao qtlWriterDao,
			QtlMemoryMappingsDao mappingsDao,
			QtlAddFileParsing.ITracksHelper tracksHelper,
			QtlAddFileParsing.IMarkerLookup markerLookupHelper,
			CancellationToken cancellationToken)
		{
			mappingsDao.MapSetItem = commandInfo.MapSetItem;
			mappingsDao.CoordinateOffset = commandInfo.DistanceUnit == Maps.DistanceUnitTypes.BP_DU ? -1 : 0;

			NumId mapSetId = commandInfo.MapSetId.Value;
			// Converts the map set's maps from the plate store into MapDetails so ReadMapMapping
			// can match file map names against them.
			var maps = PlateStore.GetMapsForMapSet(mapSetId).Maps.Select(mapItem => new Maps.MapDetails()
			{
				Id = mapItem.MapId,
				Name = mapItem.MapName,
				Accession = mapItem.MapAccession,
				GenomeDnaId = mapItem.GenomeDnaId
			}).ToList();
			commandInfo.ReadMapMapping(maps, commandInfo.MapMapping);
			// Flattens the resolved mapping into file map name to map id, which
			// TryGetMapIdFromName looks up for each record.
			var fileMapNameMapIdMapping = commandInfo.MapDetails.MapDict.ToDictionary(kv => kv.Key, kv => kv.Value.Id);
			return new ExternalFileQtlRecordsCollector(
				commandInfo: commandInfo,
				qtlWriterDao: qtlWriterDao,
				mappingsDao: mappingsDao,
				tracksHelper: tracksHelper,
				markerLookupHelper: markerLookupHelper,
				fileMapNameMapIdMapping: fileMapNameMapIdMapping,
				traitOntologyModelLoader: LoadTraitOntologyModel,
				cancellationToken
			);
		}

		/// <summary>
		/// Passed as a delegate to the QTL DAO and to the collector, so the ontology is fetched
		/// only when a trait is actually needed; a null model is turned into an exception.
		/// </summary>
		private ITraitOntologyModel LoadTraitOntologyModel()
		{
			ITraitOntologyModel traitOntologyModel = TraitTermStore.GetTraitOntologyModel();
			if (traitOntologyModel == null)
			{
				throw new QualaraException("Failed to get traits data");
			}
			return traitOntologyModel;
		}

		/// <summary>
		/// A collector that resolves map names through a fixed dictionary and resolves trait terms
		/// through a dictionary loaded on a worker thread while parsing goes on.
		/// </summary>
		private class ExternalFileQtlRecordsCollector : QtlAddFileParsing.DaoBasedQtlRecordsCollector
		{
			private readonly IDictionary<string, NumId> fileMapNameMapIdMapping;
			private readonly Func<ITraitOntologyModel> traitOntologyModelLoader;
			/// <summary>
			/// Written by LoadTraitTerms on the worker thread; GetTraitTermIdFromName waits on
			/// traitLoadTask before using it after an unfinished load.
			/// </summary>
			private IDictionary<string, NumId> traitNameToId;
			private Task traitLoadTask;

			public ExternalFileQtlRecordsCollector(
				[NotNull]QtlAddCommandInfo commandInfo,
				[NotNull]IQtlWriterDao qtlWriterDao,
				[NotNull]IMappingsWriterDao mappingsDao,
				[NotNull]QtlAddFileParsing.ITracksHelper tracksHelper,
				[NotNull]QtlAddFileParsing.IMarkerLookup markerLookupHelper,
				[NotNull]IDictionary<string, NumId> fileMapNameMapIdMapping,
				[NotNull]Func<ITraitOntologyModel> traitOntologyModelLoader,
				CancellationToken cancellationToken
			) : base(
				commandInfo,
				qtlWriterDao,
				mappingsDao,
				tracksHelper,
				markerLookupHelper,
				cancellationToken)
			{
				this.fileMapNameMapIdMapping = fileMapNameMapIdMapping;
				this.traitOntologyModelLoader = traitOntologyModelLoader;
			}

			protected override void AddNewParsedLine(QtlAddFileParsing.ParsedLine parsedLine)
			{
				base.AddNewParsedLine(parsedLine);

				//Start the trait terms loading in parallel to parsing.
				if (!string.IsNullOrEmpty(parsedLine.TraitTermName) &&
					traitNameToId == null && this.traitLoadTask == null)
				{
					traitLoadTask = Task.Run(LoadTraitTerms);
				}
			}

			/// <summary>
			/// An unmapped file map name returns false, leaving the decision about that record to
			/// the base collector.
			/// </summary>
			protected override bool TryGetMapIdFromName(string mapName, out NumId mapId)
			{
				return fileMapNameMapIdMapping.TryGetValue(mapName, out mapId);
			}

			/// <summary>
			/// Blocks until a pending load ends, then throws if the load faulted or produced no
			/// terms. An unknown term returns null instead of throwing. These checks run only when
			/// the load was still unfinished at the moment of the call.
			/// </summary>
			protected override NumId? GetTraitTermIdFromName(string termName)
			{
				//Wait for the trait terms model if it is still loading in parallel.
				if (traitLoadTask != null && traitLoadTask.IsCompleted == false)
				{
					traitLoadTask?.Wait();

					if (traitLoadTask.IsFaulted)
					{
						throw new QualaraException("Failed to load traits.");
					}

					if (traitNameToId == null || !traitNameToId.Any())
					{
						throw new QualaraException("There are no traits terms listed in the DB!");
					}
				}

				if (traitNameToId.TryGetValue(termName, out NumId id))
				{
					return id;
				}

				return null;
			}


			/// <summary>
			/// Load the trait terms model.
			/// </summary>
			private void LoadTraitTerms()
			{
				var traitOntology = traitOntologyModelLoader();
				// Keys the dictionary by each term's AccessionNo and maps it to the term's id key,
				// so the term name passed in is matched against accession numbers; ToDictionary
				// throws if two terms share one.
				traitNameToId = traitOntology?.GetTerms().ToDictionary(kv => kv.Value.AccessionNo, kv => kv.Key);
			}
		}   // ExternalFileQtlRecordsCollector

		/// <summary>
		/// Gives each map its own track id and, on that first request, registers a QtlMapModel for
		/// the map in the shared dictionary; later calls for the same map return the cached track
		/// id.
		/// </summary>
		private class TracksHelper : QtlAddFileParsing.ITracksHelper
		{
			public IDictionary<NumId, NumId>			MapToTrack  { get; private set; }
			public IDictionary<NumId, QtlMapModel>	QtlMapModels  { get; private set; }
			public TreeStore							TreeStore  { get; private set; }

			private int nextTrackId = -2;


			public TracksHelper(IDictionary<NumId, QtlMapModel> qtlMapModels, TreeStore treeStore)
			{
				MapToTrack = new Dictionary<NumId, NumId>();
				QtlMapModels = qtlMapModels;
				TreeStore = treeStore;
			}
			public NumId GetTrackIdForMap(NumId mapId)
			{
				if (MapToTrack.TryGetValue(mapId, out NumId trackId) == false)
				{
					// Post-decrement hands out -2, then -3 and so on, so the first map seen gets
					// track -2 and the second -3.
					trackId = new NumId(nextTrackId--);
					MapToTrack.Add(mapId, trackId);

					var mapGridViewItem = TreeStore.GetMapsById(new[] { mapId }).First();
					if (mapGridViewItem == null)
					{
						throw new QualaraException($"Can't load map from TreeStore by id ({mapId})");
					}

					// Add throws if the shared dictionary already holds this map id; entries go
					// into both dictionaries together, so a map present in one is present in the
					// other.
					QtlMapModels.Add(mapId, new QtlMapModel()
					{
						MapId = mapId,
						MapName = mapGridViewItem.MapName,
						Description = mapGridViewItem.MapDescription,
						DistanceUnit = mapGridViewItem.DistanceUnit,
						TrackId = trackId,
						MapSetId = mapGridViewItem.MapSetId,
						OrderNo = mapGridViewItem.OrderNo
					});
				}

				return trackId;
			}
		}   // TracksHelper

		/// <summary>
		/// Hands out negative marker ids from names. Names are scoped per map but the counter is
		/// shared, so the same name on two maps gets two different ids, for example -2 and -3.
		/// </summary>
		private class MarkerLookup : QtlAddFileParsing.IMarkerLookup
		{
			public IDictionary<NumId, IDictionary<string, NumId>>  MarkersPerMap  { get; private set; }

			private int nextMarkerId = -2;
			private IDictionary<NumId, string> markers;


			public MarkerLookup() :
				base()
			{
				MarkersPerMap = new Dictionary<NumId, IDictionary<string, NumId>>();
				markers = new Dictionary<NumId, string>();
			}
			public void AddMarkerName(string markerName, NumId mapId)
			{
				// Nothing to do
			}
			public NumId InsertOrSelectMarker(string markerName, NumId mapId)
			{
				if (MarkersPerMap.TryGetValue(mapId, out var markerToIdDict) == false)
				{
					markerToIdDict = new Dictionary<string, NumId>();
					MarkersPerMap.Add(mapId, markerToIdDict);
				}

				if (markerToIdDict.TryGetValue(markerName, out NumId markerId) == false)
				{
					markerId = new NumId(nextMarkerId--);
					markers.Add(markerId, markerName);
					markerToIdDict.Add(markerName, markerId);
				}

				return markerId;
			}
			/// <summary>
			/// Unknown ids give an empty string rather than null, so QtlMemoryDao.InsertQtl stores
			/// an empty marker name for an id that was never issued here.
			/// </summary>
			public string GetMarkerName(NumId markerId)
			{
				string name = null;
				if (markers.TryGetValue(markerId, out name) == false)
				{
					name = String.Empty;
				}

				return name;
			}
		}	// MarkerLookup

		/// <summary>
		/// In-memory study store. Lookups by name scan every study. Insert never checks for
		/// duplicate names, and the methods that delete studies or select them by run throw
		/// NotSupportedException.
		/// </summary>
		private class StudyMemoryDao : IStudyDao
		{
			public Dictionary<NumId, StudyDetails> Studies { get; private set; }

			private int nextStudyId = -2;


			public StudyMemoryDao()
			{
				Studies = new Dictionary<NumId, StudyDetails>();
			}

			public NumId GetStudyIdByName(string studyName)
			{
				foreach (var kv in Studies)
				{
					// string.Equals is ordinal and case-sensitive, so "Study1" and "study1" are
					// different studies; when names repeat, the first match in enumeration order
					// wins.
					if (kv.Value.StudyName.Equals(studyName))
						return kv.Key;
				}

				return NumId.INVALID_ID;
			}
			/// <summary>
			/// The map set id and run id are accepted but not stored; ids count down from -2 like
			/// the other stores.
			/// </summary>
			public NumId InsertStudy(string studyName, string studyDescription, string treatmentName, string treatmentDescription, string sourceId, string genotype, NumId mapSetId, NumId runId)
			{
				var id = new NumId(nextStudyId--);
				Studies.Add(id, new StudyDetails()
				{
					StudyId = id,
					StudyName = studyName,
					Description = studyDescription,
					TreatmentName = treatmentName,
					TreatmentDescription = treatmentDescription,
					Source = sourceId,
					Genotype = genotype,
					Qualifiers = new List<QualifierContent>()
				});

				return id;
			}
			public void InsertStudyQualifiers(NumId studyId, IList<KeyValuePair<string, string>> qualifiers)
			{
				// Qualifiers for an unknown study id are ignored without an error.
				if (Studies.TryGetValue(studyId, out StudyDetails study))
				{
					foreach (var qualifier in qualifiers)
					{
						study.Qualifiers.Add(new QualifierContent(qualifier.Key, qualifier.Value, null));
					}
				}
			}
			public bool IsStudyQualifiersSupported()
			{
				return true;
			}

			public bool StudyExists(NumId studyId)
			{
				return Studies.ContainsKey(studyId);
			}
			public bool StudyExists(string studyName)
			{
				return GetStudyIdByName(studyName) != NumId.INVALID_ID;
			}
			public int DeleteStudies(IList<NumId> studyIds)
			{
				throw new NotSupportedException();
			}
			public int DeleteStudyByRunId(NumId runId)
			{
				throw new NotSupportedException();
			}
			public IList<NumId> SelectStudyIdsByRunId(NumId runId)
			{
				throw new NotSupportedException();
			}
		}	// StudyMemoryDao

		/// <summary>
		/// Stores QTL mappings in memory and keeps each map's QtlMapModel span and each QTL's
		/// location list in step with them. All positions are shifted by CoordinateOffset, which
		/// CreateRectordsCollector sets before any record is collected.
		/// </summary>
		private class QtlMemoryMappingsDao : IMappingsWriterDao, IDao
		{
			private IDictionary<NumId, QtlMappingWithMap>	qtlMappingModels;
			private IDictionary<NumId, QtlModels.QtlModel>	qtlModels;
			private IDictionary<NumId, QtlMapModel>			qtlMapModels;

			public MapSetItem	MapSetItem  { get; set; }
			public double		CoordinateOffset  { get; set; }

			private int nextMappingId = -2;


			public QtlMemoryMappingsDao(IDictionary<NumId, QtlModels.QtlModel> qtlModels, IDictionary<NumId, QtlMapModel> qtlMapModels) :
				base()
			{
				qtlMappingModels = new Dictionary<NumId, QtlMappingWithMap>();
				this.qtlModels = qtlModels;
				this.qtlMapModels = qtlMapModels;
			}

			#region DAO members ---------------------------------------------------------------------
			public bool IsAvailable => true;
			public bool Reconnect()
			{
				return true;
			}
			#endregion // DAO members

			#region IMappingsWriterDao members ------------------------------------------------------
			/// <summary>
			/// Finds the map model owning the track, shifts the coordinates and records the mapping
			/// in three places: this DAO's index, the map model's QTL list and the QTL's locations.
			/// An unknown QTL id returns INVALID_ID, while a missing MapSetItem throws.
			/// </summary>
			public NumId InsertQtlMapping(NumId trackId, NumId qtlId, string displayName, string analysis, double startPos, double? endPos, double? lod, string lodCode, AddMode addMode = AddMode.AddAnyway)
			{
				var qtlMapModel = qtlMapModels.Where(kv => kv.Value.TrackId == trackId).Select(kv => kv.Value).First();
				if (qtlMapModel == null)
				{
					//Track is not for a QTL.
					return Qualara.Db.NumId.INVALID_ID;
				}

				if (!qtlModels.TryGetValue(qtlId, out QtlModels.QtlModel qtlModel))
				{
					return Qualara.Db.NumId.INVALID_ID;
				}
				if (MapSetItem == null)
				{
					throw new Exception("MapSet item is invalid");
				}

				// For a base-pair map set with offset -1, a file interval 100..250 is stored as
				// 99..249; a missing end gives a zero-length span at the start position.
				double newStartPos = startPos + this.CoordinateOffset;
				double? newEndPos = endPos.HasValue ? endPos.Value + this.CoordinateOffset : null;
				var mappingId = new NumId(nextMappingId--);
				var mappingModel = new QtlMappingModel()
				{
					MappingId = mappingId,
					Span = new IntervalD(newStartPos, newEndPos ?? newStartPos),
					Qtl = qtlModel,
					Lod = lod,
					LodCode = lodCode
				};
				qtlMappingModels.Add(mappingId,
					new QtlMappingWithMap()
					{
						MappingModel = mappingModel,
						MapId = qtlMapModel.MapId
					}
				);
				// The span is widened before the mapping joins Qtls, so for the first QTL on a map
				// Qtls is still empty and the map span is reset to this span, not merged with the
				// default Start and End.
				ExpandQtlMapModelSpan(qtlMapModel, mappingModel.Span);
				qtlMapModel.Qtls.Add(mappingModel);

				//External files are always explicit so map coordinates and sources are the same
				qtlModel.Locations.Add(new QtlLocation()
				{
					MapSetId = MapSetItem.MapSetId,
					MapSetName = MapSetItem.DisplayName,
					OrganismId = MapSetItem.OrganismId,
					Organism = MapSetItem.OrganismName,
					MapId = qtlMapModel.MapId,
					MapName = qtlMapModel.MapName,
					StartPos = newStartPos,
					EndPos = newEndPos,
					DistanceUnit = qtlMapModel.DistanceUnit,
					MappingId = mappingId,
				});

				return mappingId;
			}
			/// <summary>
			/// Applies a confidence interval and peak to an existing mapping. If all three values
			/// are null, or the mapping id is unknown, nothing changes. Each bound that is given
			/// also widens the owning map's span.
			/// </summary>
			public void InsertExtensionAndPeakMapping(NumId mappingId, double? leftMost, double? rightMost, double? peak)
			{
				if (leftMost.HasValue == false && rightMost.HasValue == false && peak.HasValue == false)
				{
					return;
				}

				if (qtlMappingModels.TryGetValue(mappingId, out QtlMappingWithMap mapping))
				{
					if (leftMost.HasValue || rightMost.HasValue)
					{
						QtlMapModel model = null;
						if (!qtlMapModels.TryGetValue(mapping.MapId, out model))
						{
							throw new QualaraException($"Can't find QtlMapModel by map id ({mapping.MapId})");
						}

						if (mapping.MappingModel.ExtensionSpan == null)
						{
							// The extension interval is created on first use; a bound that is not
							// given keeps whatever value the interval already holds.
							mapping.MappingModel.ExtensionSpan = new IntervalD();
						}

						var interval = mapping.MappingModel.ExtensionSpan;
						if (leftMost.HasValue)
						{
							interval.Start = leftMost.Value + this.CoordinateOffset;
							ExpandQtlMapModelStart(model, interval.Start);
						}
						if (rightMost.HasValue)
						{
							interval.End = rightMost.Value + this.CoordinateOffset;
							ExpandQtlMapModelEnd(model, interval.End);
						}
					}
					if (peak.HasValue)
					{
						mapping.MappingModel.PrecisePeakPos = peak.Value + this.CoordinateOffset;
					}
				}
			}
			/// <summary>
			/// Adds 1 for maps whose unit string is "bp", undoing the -1 applied on insert: a
			/// stored 99..249 widens the map span to 100..250. Other units use no offset.
			/// </summary>
			private static void ExpandQtlMapModelSpan(QtlMapModel qtlMapModel, IntervalD newSpan)
			{
				var offset = qtlMapModel.DistanceUnit == "bp" ? 1 : 0;
				if (qtlMapModel.Qtls.Any())
				{
					qtlMapModel.Start = Math.Min(qtlMapModel.Start, newSpan.Start + offset);
					qtlMapModel.End = Math.Max(qtlMapModel.End, newSpan.End + offset);
				}
				else
				{
					qtlMapModel.Start = newSpan.Start + offset;
					qtlMapModel.End = newSpan.End + offset;
				}
			}
			private static void ExpandQtlMapModelStart(QtlMapModel qtlMapModel, double start)
			{
				var offset = qtlMapModel.DistanceUnit == "bp" ? 1 : 0;
				if (qtlMapModel.Qtls.Any())
				{
					qtlMapModel.Start = Math.Min(qtlMapModel.Start, start + offset);
				}
				else
				{
					qtlMapModel.Start = start + offset;
				}
			}
			private static void ExpandQtlMapModelEnd(QtlMapModel qtlMapModel, double end)
			{
				var offset = qtlMapModel.DistanceUnit == "bp" ? 1 : 0;
				if (qtlMapModel.Qtls.Any())
				{
					qtlMapModel.End = Math.Max(qtlMapModel.End, end + offset);
				}
				else
				{
					qtlMapModel.End = end + offset;
				}
			}

			//Not used
			public int DeleteMappings(IList<NumId> mappingIds)
			{
				return 0;
			}

			public void InsertMappingQualifier(NumId mappingId, string qualifierName, string qualifierValue, AddMode addMode = AddMode.AddAnyway)
			{
				//Not used
			}

			public NumId InsertMarkerMapping(NumId trackId, NumId markerId, string displayName, string analysis, double startPos, double? endPos, AddMode addMode = AddMode.AddAnyway)
			{
				throw new NotSupportedException();    //Not used
			}
			public string InsertOrSelectMappingMethod(string mappingMethod, string analysisType = null, string description = null)
			{
				throw new NotSupportedException();    //Not used
			}
			public void RebuildMappingIndex()
			{
				throw new NotSupportedException();    //Not used
			}
			public void CommitInsertedRecords()
			{
				// Nothing to commit
			}
			public bool IsBulkCommandNeedToBeExecuted()
			{
				return false;   // Not supporting bulk execution
			}
			#endregion // IMappingsWriterDao members


			private class QtlMappingWithMap
			{
				public QtlMappingModel	MappingModel;
				public NumId			MapId;
			}   // QtlMappingWithMap
		}   // QtlMemoryMappingsDao

		/// <summary>
		/// In-memory QTL writer. Each QTL gets a negative id and the marker names resolved at
		/// insert time, and its trait term when one is given. Qualifiers for unknown QTL ids are
		/// ignored, and the commit methods do nothing.
		/// </summary>
		private class QtlMemoryDao : IQtlWriterDao, IDao
		{
			public IDictionary<NumId, QtlModels.QtlModel>	QtlModels  { get; private set; }
			public QtlMemoryMappingsDao						MappingsDao  { get; set; }
			public MarkerLookup								MarkerLookup  { get; set; }
			public bool PeakMarkerSupported => true;
			public bool PeakPositionSupported => true;
			public bool OpenEndedSupported => true;

			private int nextQtlId = -2;
			private ITraitOntologyModel traitOntologyModel;
			private readonly Func<ITraitOntologyModel> traitOntologyModelLoader;


			#region Constructors ------------------------------------------------
			public QtlMemoryDao([NotNull] Func<ITraitOntologyModel> traitOntologyModelLoader)
			{
				this.QtlModels = new Dictionary<NumId, QtlModels.QtlModel>();
				this.traitOntologyModelLoader =
					traitOntologyModelLoader ?? throw new ArgumentNullException(nameof(traitOntologyModelLoader));
			}
			#endregion // Constructors

			#region Public members ----------------------------------------------
			#region Inherited from DAO members ----------------------------------
			public bool IsAvailable => true;
			public bool Reconnect()
			{
				return true;
			}
			#endregion // Inherited from DAO members

			/// <summary>
			/// Confidence intervals live on mappings, so this only forwards to the mappings DAO and
			/// is a no-op if none is attached.
			/// </summary>
			public void InsertOrUpdateQtlConfidenceInterval(NumId mappingId, double? leftMost, double? rightMost, double? peak)
			{
				if (MappingsDao != null)
				{
					MappingsDao.InsertExtensionAndPeakMapping(mappingId, leftMost, rightMost, peak);
				}
			}
			public NumId InsertQtl(NumId studyId, string qtlName, string accessionNo, string description, 
					NumId? leftMarkerId, NumId? rightMarkerId, NumId? peakMarkerId, double? peakSkewness, double? avgLod, 
					NumId runId, NumId? termId, QtlModel.OpenEndType openEndedType)
			{
				var qtlId = new NumId(nextQtlId--);
				QtlModel qtlModel = new QtlModel
				{
					QtlId = qtlId,
					QtlName = qtlName,
					AccessionNo = accessionNo,
					Description = description,
					LeftMarkerId = leftMarkerId,
					RightMarkerId = rightMarkerId,
					PeakMarkerId = peakMarkerId,
					PeakPos = peakSkewness,
					AvgLod = avgLod,
					StudyId = studyId,
					OpenEnded = openEndedType,
					Qualifiers = new List<QualifierContent>(),
					Locations = new List<QtlLocation>()
				};

				if (termId.HasValue)
				{
					// The ontology is loaded lazily on the first QTL with a term and cached for
					// later QTLs; the loader throws QualaraException if the store returns null.
					if (this.traitOntologyModel == null)
					{
						this.traitOntologyModel = this.traitOntologyModelLoader();
					}
					qtlModel.Trait = traitOntologyModel.GetTerm(termId.Value);
				}

				if (MarkerLookup != null)
				{
					qtlModel.LeftMarkerName = leftMarkerId.HasValue ? MarkerLookup.GetMarkerName(leftMarkerId.Value) : null;
					qtlModel.PeakMarkerName = peakMarkerId.HasValue ? MarkerLookup.GetMarkerName(peakMarkerId.Value) : null;
					qtlModel.RightMarkerName = rightMarkerId.HasValue ? MarkerLookup.GetMarkerName(rightMarkerId.Value) : null;
				}

				QtlModels.Add(qtlId, qtlModel);
				return qtlId;
			}
			public void InsertQtlQualifier(NumId qtlId, string qualifierName, string qualifierValue, AddMode addMode = AddMode.AddAnyway)
			{
				if (QtlModels.TryGetValue(qtlId, out QtlModel qtlModel))
				{
					qtlModel.Qualifiers.Add(new QualifierContent(qualifierName, qualifierValue, null));
				}
			}
			public void RebuildQtlQualifiersIndex()
			{
				throw new NotSupportedException();
			}

			public void CommitInsertedQtls()
			{
				// Nothing to commit
			}
			public void CommitInsertedQualifiers()
			{
				// Nothing to commit
			}
			public void CommitInsertedConfidenceIntervals()
			{
				// Nothing to commit
			}
			public bool IsBulkCommandNeedToBeExecuted()
			{
				return false;   // Not supporting bulk execution
			}
			#endregion // Public members
		}   // QtlMemoryDao

		/// <summary>
		/// Collects parser log output as FileParseMessage entries with line number 0, mapping Error
		/// and Warning to the matching severities and every other type to Message.
		/// </summary>
		private class ParseMessageLogger : MessageLoggerImpl
		{
			public IEnumerable<FileParseMessage> Messages
			{
				get { return _messages; }
			}

			public override int MaxLineLength => 0;

			private IList<FileParseMessage>			_messages;


			public ParseMessageLogger() :
				base()
			{
				// Set to Verbose, the most detailed level, and ParseFile later keeps only errors
				// and warnings.
				this.MaxLogType = MessageType.Verbose;
				_messages = new List<FileParseMessage>();
			}

			private ErrorSeverity MessageTypeToSeverityLevel(MessageType type)
			{
				switch (type)
				{
					case MessageType.Error:
						return ErrorSeverity.Error;

					case MessageType.Warning:
						return ErrorSeverity.Warning;

					default:
						return ErrorSeverity.Message;
				}
			}

			/// <summary>
			/// The newLine flag is ignored; each call becomes one message.
			/// </summary>
			protected override void Write(MessageType type, bool newLine, string str)
			{
				_messages.Add(new FileParseMessage(0, MessageTypeToSeverityLevel(type), str));
			}
		}   // ParseMessageLogger
	}
}
