using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Common.ClassExtensions;
using Qualara.Common.WinForms;
using Qualara.Db;
using Qualara.IO;
using NorveRel.CommonModels;
using NorveRel.Files;
using NorveRel.IoC;
using NorveRel.Marker;
using NorveRel.Match;
using NorveRel.Qtl;
using NorveRel.Req;
using NorveRel.Restr;
using NorveRel.SQLite;
using NorveRel.TO;
using DevExpress.XtraBars;
using LandaNor;
using Garvanor.Controls.BirdEye;
using Garvanor.Controls.MarkerEyeControl;
using Garvanor.Controls.QtlEyeControl;
using Garvanor.Data;
using Garvanor.Forms;
using Garvanor.Forms.ExternalFile;
using Garvanor.IoC;
using ColorPair=LandaNor.MapTool.ColorPair;
using FloatColorPair=LandaNor.MapTool.FloatColorPair;
using Cursors = System.Windows.Forms.Cursors;
using File = System.IO.File;

namespace Garvanor.Controls {
	public class RelatedTraitTermLinkClickedEventArgs : EventArgs {
		public enum RelationshipType {
			Parent, Child, Other
		}
		public TraitTerm TraitTerm { get; private set; }
		public TraitTerm RelatedTraitTerm { get; private set; }
		public RelationshipType Relationship { get; private set; }
		public RelatedTraitTermLinkClickedEventArgs(TraitTerm traitTerm, TraitTerm relatedTraitTerm, RelationshipType relationship) {
			this.TraitTerm = traitTerm;
			this.RelatedTraitTerm = relatedTraitTerm;
			this.Relationship = relationship;
		}
	}

	/// <summary>
	/// Excel file importer. Parses files as QTL or marker data.
	/// </summary>
	public class ExcelFileImporter : ExternalFileFormImporter {
		private enum ParserType {
			Qtl,
			Marker
		}

		public SQLiteExcelDao SQLiteExcelDao { get; set; }

		public ExcelFileImporter(MapStage parent)
			: this() {
			ParentControl = parent;
		}

		public ExcelFileImporter()
			: base("Excel", new[] { ".xls", ".xlsx", ".csv", ".tab", ".tsv" }) {
		}

		public override IEnumerable<IExternalFileRecord> LoadExternalRecords() {
			return SQLiteExcelDao.GetExternalFileRecords();
		}

		public override bool UpdateMapSet(IExternalFileRecord record, NumId mapSetId, string mapSetName, IEnumerable<KeyValuePair<string, NumId>> mapMatches) {
			return SQLiteExcelDao.UpdateMapSet(record.FilePath, mapSetId, mapSetName, mapMatches);
		}

		protected override IExternalFileRecord LoadRecord(IExternalFileRecord fileRecord) {
			return SQLiteExcelDao.GetExternalFileRecord(fileRecord.FilePath);
		}

		protected override IExternalFileRecord SaveRecord(IExternalFileRecord fileRecord) {
			return SQLiteExcelDao.InsertExternalFileRecord(fileRecord);
		}

		public override bool DeleteRecord(IExternalFileRecord record) {
			return SQLiteExcelDao.DeleteRecord(record.FilePath);
		}

		public override ParsedMapFileResult Parse(IExternalFileRecord record, IParseStatus status) {
			var partialResults = new List<Tuple<ParserType, ParsedMapFileResult>>();
			var loadedMatches = SQLiteExcelDao.LoadMappings(record.FilePath);
			var allMessages = new List<FileParseMessage>();
			ParsedMapFileResult bestPartialResult = null;
			// Qtl is tried before Marker, and the first result that is complete with no Error
			// messages is returned at once, so the Marker parser never runs on a file the Qtl
			// parser fully handles.
			foreach(ParserType parserType in new[] { ParserType.Qtl, ParserType.Marker }) {
				IFileParser parser = null;
				switch(parserType) {
					case ParserType.Qtl:
						parser = new QtlFileParser();
						Hades.AutoWire(parser);
						break;
					case ParserType.Marker:
						parser = new ExcelMarkerFileParser();
						Hades.AutoWire(parser);
						break;
				}
				if(parser != null) {
					// Stored mappings are only applied when the loaded value is a string-to-NumId
					// dictionary; otherwise the parser runs without prior matches.
					if(loadedMatches is IDictionary<string, NumId> castedMatches) {
						parser.LoadedMatches = new LoadedMatches(record.MapSetId, castedMatches);
					}
					ParsedMapFileResult result = parser.ParseFile(record.FilePath, status);
					if(result != null) {
						if(IsResultSuccessful(result)) {
							return result;
						} else {
							partialResults.Add(new Tuple<ParserType, ParsedMapFileResult>(parserType, result));
						}
					}
				}
			}
			foreach(Tuple<ParserType, ParsedMapFileResult> item in partialResults) {
				ParserType currentParserType = item.Item1;
				ParsedMapFileResult result = item.Item2;
				// Picks the partial result with the most external maps; on a tie the earlier entry
				// (Qtl) is kept because the comparison is strictly greater.
				if((result.ExternalMaps?.Count ?? 0) > (bestPartialResult?.ExternalMaps?.Count ?? 0)) {
					bestPartialResult = result;
				}

				// We'll still need to add the messages
				allMessages.AddRange(result.Messages.Select(m => {
					var messageClone = (FileParseMessage)m.Clone();
					messageClone.Message = currentParserType + $" parser: " + m.Message;
					return messageClone;
				}));
			}

			// If we're still here, it means neither parser was complete. So let's just go with whichever parser returned more maps.
			return bestPartialResult ?? new ParsedMapFileResult(default, allMessages, record.FilePath, true);
		}

		/// <summary>
		/// A null message list counts as having no errors.
		/// </summary>
		private bool IsResultSuccessful(ParsedMapFileResult result) => result.IsComplete && !(result.Messages?.Any(m => m.Severity == ErrorSeverity.Error) == true);

		public override IList<BirdEyeChromosome> CreateChromosomes(IList<MapMatch> matches, IEnumerable<IMapItem> maps) {
			bool hasMarkers = false;
			bool hasBiDirectionalMarkers = false;
			bool hasOppDirectionalMarkers = false;
			var enumeratedMatches = matches;
			// If any match is a marker map, every chromosome is built as a marker display, even
			// for maps whose own matches are QTLs.
			foreach(MapMatch match in enumeratedMatches) {
				if(match.ExternalMap is ExternalMarkerMapInfo) {
					hasMarkers = true;
					foreach(Mapping mapping in ((ExternalMarkerMapInfo)match.ExternalMap).Mappings) {
						// Mappings with EndPos equal to StartPos set neither flag.
						if(!hasBiDirectionalMarkers && mapping.EndPos > mapping.StartPos) {
							hasBiDirectionalMarkers = true;
						} else if(!hasOppDirectionalMarkers && mapping.EndPos < mapping.StartPos) {
							hasOppDirectionalMarkers = true;
						}
						if(hasBiDirectionalMarkers && hasOppDirectionalMarkers) {
							break;
						}
					}
					// Scanning stops early once both directions have been seen, since neither flag
					// can change after that.
					if(hasBiDirectionalMarkers && hasOppDirectionalMarkers) {
						break;
					}
				}
			}

			if(!maps.Any()) {
				return new List<BirdEyeChromosome>();
			}
			var birdEyeChromosomes = maps.Select(map => hasMarkers ? (BirdEyeChromosome)new BirdEyeMarkers(map,
				matches.Where(match => match.MapItem.Map.MapId == map.MapId).Select(match => match.ExternalMap).ToList())
					{
						X = 0,
						Y = 0,
						Height = 10,
						IsBiDirectional = hasBiDirectionalMarkers && hasOppDirectionalMarkers
					}
				: new BirdEyeQtls(map,
					matches.Where(match => match.MapItem.Map.MapId == map.MapId).Select(match => match.ExternalMap).OfType<ExternalQtlMapInfo>().ToList())
					{
						X = 0,
						Y = 0,
						Height = 10
					});

			return birdEyeChromosomes.ToList();
		}

	}
}
