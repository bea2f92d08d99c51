/*
 * Matches the map names found in a nucleotide BLAST result against the maps of a map set. It then
 * reports, through the base completion event, a table from each BLAST map name to the matched
 * map's genome DNA id. Setting ExternalBlast rebuilds one ExternalMapInfo per HSP set, spanning
 * that set's genomic range, and stores them on the MapMatchingController. Setting MapSetId starts
 * matching on that controller when there are map infos to match. The controller's MatchingComplete
 * event then runs Controller_MatchingComplete, which builds the replacement table and a mismatch
 * summary.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Qualara.Blast;
using Qualara.Db;
using NorveRel.Match;
using Garvanor.Controls.BirdEye;
using Garvanor.Forms.BlastRun;
using Garvanor.IoC;

namespace Garvanor.Blast
{
    // Some additional notes to things below:
    // 1) The user UI control is instantiated once and reused afterwards for any further times the
    //    blast file processor is used. This is done intentionally. Since the user UI itself is the
    //    map matching controller, future instances of it will use the last mapset used. This is the
    //    behaviour we want, specifically in cases, where the user might set map matching overrides.
    public class ExternalNucleotideBlastProcessor : ExternalBlastProcessor
    {
        /// <summary>
        /// All map set, map info and matching state lives on this controller, and the MapSetId and
        /// ExternalMapInfos properties forward to it.
        /// </summary>
        public MapMatchingController Controller { get; set; }

        public override NumId MapSetId
        {
            get { return Controller.MapSetId; }
            // Matching runs only with a valid id and at least one map info; otherwise the id is
            // just stored on the controller.
            set
            {
                Controller.MapSetId = value;
                if (value.IsValid && ExternalMapInfos != null && ExternalMapInfos.Count > 0)
                {
                    Controller.MatchMaps();
                }
            }
        }

        private readonly ExternalNucleotideBlastProcessResultsControl userInterface;

        private Qualara.Blast.Blast externalBlast;
        public override Qualara.Blast.Blast ExternalBlast
        {
            get { return externalBlast; }
            set
            {
                // Replacing the BLAST rebuilds the map infos but does not rerun matching; only
                // setting MapSetId starts a run.
                externalBlast = value;
                UpdateExternalMapInfos();
            }
        }

        public System.Collections.Generic.ICollection<NorveRel.CommonModels.ExternalMapInfo> ExternalMapInfos
        {
            get { return Controller.ExternalMapInfos; }
            set { Controller.ExternalMapInfos = value; }
        }

        public ExternalNucleotideBlastProcessor(Qualara.Blast.Blast externalBlast)
            : base(externalBlast)
        {
            this.externalBlast = externalBlast;
            Controller = new MapMatchingController
            {
                TreeStore = Hades.Get<NorveRel.Tree.TreeStore>(),
                PlateStore = Hades.Get<NorveRel.Plate.PlateStore>(),
                CriteriaMapMatcher = Hades.Get<CriteriaMapMatcher>(),
                DefaultCriterion = MatchCriteria.MAP_NAME,
                ExternalFileName = "BLAST File Map Names"
            };

            // Each completed matching run on the controller is turned into a processing result by
            // Controller_MatchingComplete.
            Controller.MatchingComplete += Controller_MatchingComplete;

            userInterface = new ExternalNucleotideBlastProcessResultsControl
            {
                Controller = Controller
            };

            // This builds the initial map infos, and matching waits until a valid MapSetId is
            // assigned.
            UpdateExternalMapInfos();
        }

        private void Controller_MatchingComplete(object sender, MatchEventArgs e)
        {
            ExternalBlastProcessingResults externalBlastProcessingResults;
            // A null match result is reported as an error with no replacement table.
            if (e.Result == null)
            {
                externalBlastProcessingResults =
                    new ExternalBlastProcessingResults(null, new ExternalBlastProcessingError("Unknown error", "Unable to map matches."));
            }
            else
            {
                // Only the map name criterion is used, so results for any other criterion are
                // ignored.
                var mapNameMatchResults = e.Result.MatchResults.FirstOrDefault(mr => mr.Criterion == MatchCriteria.MAP_NAME);

                if (mapNameMatchResults == null)
                {
                    externalBlastProcessingResults = new ExternalBlastProcessingResults(
                        null, new ExternalBlastProcessingError("No Map Name Matches", "No matches were found for map name"));
                }
                else
                {
                    var blastMapNameToGenomeDnaIdMap = new System.Collections.Generic.Dictionary<string, string>();
                    var mapMisMatches = new System.Collections.Generic.List<MapMatch>();

                    // Map names must be unique here, because Dictionary.Add rejects a key that is
                    // already present.
                    foreach (var blastMapName in ExternalMapInfos.Select(emi => emi.MapName))
                    {
                        var mapMatch = mapNameMatchResults.Matches.FirstOrDefault(m => Equals(m.ExternalMap.MapName, blastMapName));
                        if (mapMatch.MapItem.Reason == MisMatchReason.NONE)
                        {
                            blastMapNameToGenomeDnaIdMap.Add(blastMapName, mapMatch.MapItem.Map.GenomeDnaId.ToString());
                        }
                        else
                        {
                            mapMisMatches.Add(mapMatch);
                            // Unmatched names still get an entry, mapped to an empty string, so
                            // the table covers every BLAST map name.
                            blastMapNameToGenomeDnaIdMap.Add(blastMapName, string.Empty);
                        }
                    }

                    // A full match sends a default error value with null code and message; a
                    // partial match still sends the whole table, together with the mismatch
                    // report.
                    if (mapMisMatches.Count == 0)
                    {
                        externalBlastProcessingResults =
                            new ExternalBlastProcessingResults(blastMapNameToGenomeDnaIdMap, new ExternalBlastProcessingError());
                    }
                    else
                    {
                        externalBlastProcessingResults = new ExternalBlastProcessingResults(
                            blastMapNameToGenomeDnaIdMap, new ExternalBlastProcessingError("Not all maps could be matched",
                                                                                           CreateMapMismatchErrorMessage(mapMisMatches)));
                    }
                }
            }

            // The event is raised on every path, whether the run succeeded or failed.
            OnExternalBlastProcessed(externalBlastProcessingResults);
        }

        public override Control ShowUserInterface()
        {
            // The same control instance is returned on every call; it is only made visible here,
            // never recreated.
            userInterface.Visible = true;
            return userInterface;
        }

        private void UpdateExternalMapInfos()
        {
            // Without a BLAST result, the controller's current map infos are left unchanged.
            if (ExternalBlast == null) return;

            // One HSP Set refers to one map. Start and End position of this map remains the minimum and maximum respectively
            var externalMapInfos = new System.Collections.Generic.List<NorveRel.CommonModels.ExternalMapInfo>();
            foreach (BlastHspSet hspSet in ExternalBlast.HspSetList)
            {
                // Seeding end at 0 and start at Int32.MaxValue lets the first HSP set both values.
                // For example, spans 500-900 and 100-400 give 100-900. An HSP set with no HSPs
                // keeps the seed values.
                var hspSetEndPos = 0;
                var hspSetStartPos = Int32.MaxValue;
                foreach (BlastHsp hsp in hspSet.HspList)
                {
                    if (hsp.GdnaSpan.End > hspSetEndPos) hspSetEndPos = hsp.GdnaSpan.End;
                    if (hsp.GdnaSpan.Start < hspSetStartPos) hspSetStartPos = hsp.GdnaSpan.Start;
                }
                var externalMapInfo = new NorveRel.CommonModels.ExternalMapInfo { MapName = hspSet.Name, StartPos = hspSetStartPos, EndPos = hspSetEndPos };
                externalMapInfos.Add(externalMapInfo);
            }

            // This replaces the controller's map infos as a whole, through the forwarding
            // property.
            ExternalMapInfos = externalMapInfos;
        }

        private string CreateMapMismatchErrorMessage(System.Collections.Generic.List<MapMatch> mapMisMatches)
        {
            var sbErrMsg = new System.Text.StringBuilder();
            foreach (var mapMisMatch in mapMisMatches)
            {
                var misMatchReason = string.Empty;
                switch (mapMisMatch.MapItem.Reason)
                {
                    case MisMatchReason.RANGE:
                        // The arrow shows the coordinate direction; for example, start 1000 and
                        // end 500 read "1,000 <-- 500", and N0 adds group separators.
                        misMatchReason = $"The matched map's coordinates are out of range. External Map Coordinates: {mapMisMatch.ExternalMap.StartPos:N0} {(mapMisMatch.ExternalMap.StartPos <= mapMisMatch.ExternalMap.EndPos ? "-->" : "<--")} {mapMisMatch.ExternalMap.EndPos:N0}";
                        break;
                    case MisMatchReason.NAME:
                        misMatchReason = "Unable to match map name.";
                        break;
                    default:
                        misMatchReason = "Unknown, please contact the Garvanor team.";
                        break;

                }
                // In the format order the newline is placed after the reason, so each mismatch
                // ends its own indented line.
                sbErrMsg.AppendFormat("    - Map Name: {0}, Reason: {2}{1}", mapMisMatch.ExternalMap.MapName, Environment.NewLine, misMatchReason);
            }

            return $"Unable to find matches for following map names from the BLAST file:{Environment.NewLine}{sbErrMsg}";
        }
    }
}
