using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using NorveRel.Bed;
using NorveRel.CommonModels;
using NorveRel.Files;
using NorveRel.Match;
using Garvanor.Controls.BirdEye;
using Garvanor.Forms.ExternalFile;

namespace Garvanor.Controls {
    public class BedFileImporter : ExternalFileFormImporter {
        public BedFileImporter(MapStage parent)
            : base("BED", new string[] { ".bed" }) {
            ParentControl = parent;
        }

        /// <summary>
        /// Any parse exception becomes a single FATAL message at position 0, returned as a result
        /// with no maps, so callers see the failure instead of an exception.
        /// </summary>
        public override ParsedMapFileResult Parse(IExternalFileRecord fileRecord, IParseStatus status) {
            try {
                var parsedFile = new BedFileParser().ParseFile(fileRecord.FilePath, status);
                return parsedFile;
            }
            catch (Exception e) {
                var messages = new List<FileParseMessage>();
                messages.Add(new FileParseMessage(0, Qualara.Common.ErrorSeverity.Error, e.Message));
                return new ParsedMapFileResult(new List<ExternalMapInfo>(), messages, fileRecord.FilePath, true, null, null);
            }
        }

        /// <summary>
        /// Builds one chromosome per map and pairs it with the external BED info of the first match
        /// on the same MapId; with no match, or a non-BED match, that info is empty (no records).
        /// </summary>
        public override IList<BirdEyeChromosome> CreateChromosomes(IList<MapMatch> matches, IEnumerable<IMapItem> maps) {
            return maps.Select(map => new BirdEyeBed(map,
                                                        matches.FirstOrDefault(match =>
                                                            match.MapItem?.Map?.MapId == map.MapId)?.ExternalMap as ExternalBedMapInfo ?? new ExternalBedMapInfo()) {
                X = 0,
                Y = 0,
                Height = 10,
            }).Cast<BirdEyeChromosome>().ToList();
        }
    }
}
