/*
 * Helpers that turn BLAST results into text, detail models and a map track.
 * ReadFileFromBlastDetailsModel takes the result text from the model, from its file, or from a raw
 * result the controller produces, and can convert it to friendly format. PopulateBlastDetailsModel
 * rewrites nucleotide subject hit names, splits out real-time BLAST data, loads annotation and
 * genome DNA details from the BlastStore and merges them into the model, checking for cancellation
 * between stages. CreateBlastTrackModel builds a track from sorted HSPs, with one hit entry for
 * each run of HSPs of the same hit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.Blast;
using Qualara.Db;
using NorveRel.Blast;
using NorveRel.Plate;
using NorveRel.Session;
using EvtaTo.Blast;
using Garvanor.Controls.Blast;
using Garvanor.IoC;
using Garvanor.Tracks;

namespace Garvanor.Blast
{
    /// <summary>
    /// Contains some blast helper functionality
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Sources in order: the model's response text, then its file path, and only when both are
        /// null a raw result loaded through the controller, which is taken from the container if
        /// not passed in. A loader error is rethrown and a null raw result returns null.
        /// </summary>
        public static string ReadFileFromBlastDetailsModel(BlastDetailsModel model, bool friendlyFormat, BlastResultsController blastResultsController = null)
        {
            string blastResultText = null;
            if (model.BlastResponseText != null)
            {
                blastResultText = model.BlastResponseText;
                // no need to read from file
            }
            string blastFilePath = model.BlastFilePath;

            if (blastResultText == null && blastFilePath == null)
            {
                // read file that does not exist. we need to generate it
                // create this object only if it is necessary
                if (blastResultsController == null)
                {
                    blastResultsController = Hades.Get<BlastResultsController>();
                }
                blastResultText = blastResultsController.LoadBlastRawResult(model.BlastResultMeta, out Exception ex);
                if (ex != null)
                    throw ex;
                if (blastResultText == null)
                    return null;
            }

            if (friendlyFormat)
            {
                // In-memory text wins over the file when both are present.
                TextReader textReader = blastResultText != null
                    ? new StringReader(blastResultText)
                    : new StreamReader(blastFilePath);

                using (TextReader tr = textReader)
                {
                    return ConvertToFriendly(tr, model);
                }
            }

            // text
            if (blastResultText == null)
            {
                // Only the file path is set here, so the whole file is read.
                using (var sr = new StreamReader(blastFilePath))
                {
                    return sr.ReadToEnd();
                }
            }
            
            return blastResultText;
        }
        
        private static string ConvertToFriendly(TextReader textReader, BlastDetailsModel model)
        {
            using (StringWriter sw = new StringWriter())
            {
                // The plain and the parallel nucleotide search types and TBlastN (nucleotide subjects)
                // count as BlastN for formatting.
                bool blastN = model.BlastResultMeta.BlastType == Qualara.Blast.Blast.BlastTypes.BlastN ||
                              model.BlastResultMeta.BlastType == Qualara.Blast.Blast.BlastTypes.BlastNParallel ||
                              model.BlastResultMeta.BlastType == Qualara.Blast.Blast.BlastTypes.TBlastN;

                // The target count is null unless the meta is a multi-target result; for example 2
                // map set ids give multipleTargets true, while 1 or null give false.
                int? targetCount = (model.BlastResultMeta as BlastVsMultipleTargetsResultMeta)?.MapSetIds?.Count;
                bool multipleTargets = targetCount != null && targetCount.Value > 1;

                BlastUtils.ProcessBlastResponseToFriendly(model.AllResults, blastN, textReader, sw, multipleTargets);
                return sw.ToString();
            }
        }


        /// <summary>
        /// Might be a bit heavy due to sorting,subject id parsing,segment model population
        /// </summary>
        /// <returns>BlastDetailsUpdate if new details are populated</returns>
        public static BlastDetailsUpdate PopulateBlastDetailsModel(BlastDetailsModel model, ref BlastResultData blastResultData, 
            SubjectSeqNameParserBase subjectSeqNameParser = null, ISessionLogger logger = null, BlastStore blastStore = null, Qualara.Threading.ITaskStatus taskStatus = null)
        {
            // Returns null when there is no blast list or the task is cancelled. Otherwise it
            // returns the details loaded from the store, which have also been applied to the
            // model.
            BlastDetailsUpdate blastDetailsUpdate = null;
            IList<Qualara.Blast.Blast> blastList = blastResultData?.BlastList;
            if (blastList == null)
                return blastDetailsUpdate;

            
            // A parser is built only when none was passed and the store's database names carry the
            // map set accession; otherwise hit names are left unchanged.
            if (subjectSeqNameParser == null)
            {
                if (blastStore == null)
                {
                    blastStore = Hades.Get<BlastStore>();
                }
                if (blastStore.BlastDbNameContainsMapSetAccession())
                {
                    // The map name index is read from settings on first use and cached in the
                    // static field, where int.MinValue means it has not been read yet.
                    int mapNameIndex = mapNameIndexInSeqName == int.MinValue
                        ? mapNameIndexInSeqName = Garvanor.Properties.Settings.Default.MapNameIndexInSeqName
                        : mapNameIndexInSeqName;
                    MapNameIncludedSeqHeaderParser parser = new MapNameIncludedSeqHeaderParser {MapNameIndex = mapNameIndex};


                    // The parser is tied to the subject map set only when the result meta gives a
                    // NumId.
                    if (model.BlastResultMeta?.SubjectMapSetId is NumId msId)
                    {
                        parser.MapSetId = msId;
                    }
                    subjectSeqNameParser = parser;
                }
            }

            if (taskStatus?.IsCancelled() == true)
                return blastDetailsUpdate;

            if (subjectSeqNameParser != null)
            {
                foreach (Qualara.Blast.Blast blast in blastList)
                {
                    // Names are rewritten only for blasts of nucleotide subjects that the parser accepts;
                    // others keep their original hit names (a protein subject is its bare gene number).
                    if (blast != null && blast.BlastType.ToBlastProgram().IsSubjectNuc() && subjectSeqNameParser.Prepare(blast))
                    {
                        // Names are changed in place on the blast objects, so the rewritten names
                        // are what the partitioning below sees.
                        foreach (BlastHspSet hspSet in blast.HspSetList)
                        {
                            hspSet.Name = subjectSeqNameParser.GetGenomeDnaIdForBlast(hspSet.Name);
                        }
                    }
                }
            }

            if (taskStatus?.IsCancelled() == true)
                return blastDetailsUpdate;

            // needs also Realtime chains
            ICollection<NumId> normalAnnotIds = null, genomeDnaIds = null;
            RealTimeBlastData realTimeBlast;
            {
                using (SessionLogger.TrackPerformance(logger, "RealTimeBlast.Chains", blastList.Count + " sequences"))
                {
                    // Fills normalAnnotIds and genomeDnaIds through the out parameters; they are
                    // used below to decide what details to request.
                    realTimeBlast = BlastUtils.PartitionRealTimeBlast(blastList, model.BlastResultMeta?.Queries, 
                        out normalAnnotIds, out genomeDnaIds, taskStatus);
                }

                // The file path travels with the real-time data so later consumers can find the
                // raw result.
                realTimeBlast.BlastFilePath = model.BlastFilePath;

                if (taskStatus?.IsCancelled() == true)
                    return null;

                using (SessionLogger.TrackPerformance(logger, "RealTimeBlast.Details", blastList.Count + " sequences"))
                {
                    // The model gets the real-time data before the details request, and progress
                    // is reported as 50 of 100, tagged with a private marker object.
                    model.PopulateRealTimeBlast(realTimeBlast);
                    if (taskStatus != null)
                    {
                        taskStatus.Progress = new Qualara.Threading.ProgressInfo(50, 100) {UserObject = SIGNAL_DATA_CHANGED};
                    }

                    using (BlastDetailsRequest request = new BlastDetailsRequest())
                    {
                        // Only id kinds that have entries are added to the request.
                        if(normalAnnotIds != null && normalAnnotIds.Count > 0)
                        {
                            request.Items |= BlastDetailsRequest.Item.Annots;
                            request.AnnotIds = normalAnnotIds;
                        }
                        if (genomeDnaIds != null && genomeDnaIds.Count>0)
                        {
                            request.Items |= BlastDetailsRequest.Item.GenomeDna;
                            request.GenomeDnaIds = genomeDnaIds;
                        }

                        
                        blastDetailsUpdate = Hades.Get<BlastStore>().LoadBlastDetails(request);
                    }

                    // add new data
                    model.Update(new[] { blastDetailsUpdate });
                }
                
                // A cancellation here returns null even though the model has already been updated.
                if (taskStatus?.IsCancelled() == true)
                    return null;
            }

            return blastDetailsUpdate;
        }

        /// <summary>
        /// Static, so the cached index is shared by all calls in the process.
        /// </summary>
        private static int mapNameIndexInSeqName = int.MinValue;

        /// <summary>
        /// A unique object used only as a tag on the progress report.
        /// </summary>
        private static readonly object SIGNAL_DATA_CHANGED = new object();
        
        /// <summary>
        /// Returns null for a null run or HSP list, or when no HSP is a BlastHspResult. Duplicates
        /// are skipped by comparing with the previous hit, so the input must be grouped by hit:
        /// hits A, A, B give entries A then B.
        /// </summary>
        public static BlastRunTrackModel CreateBlastTrackModel(BlastRun blastRun, IList<IBlastHsp> sortedHsps, NumId mapId, IList<BlastHspResult> exportableHsps)
        {
            if (sortedHsps == null || blastRun == null)
                return null;
            
            // filter only blast results
            IEnumerable<BlastHspResult> blasts = sortedHsps.OfType<BlastHspResult>();
            if(!blasts.Any())
                return null;


            // A fixed track info with no track id, ordered 100 and shown first; the empty style
            // hides the labels.
            var trackModel = new BlastRunTrackModel(new NorveRel.CommonModels.TrackInfo()
            {
                IsShownFirst = true, Name = "Real-time BLAST hits", OrderNo = 100,
                MapId = mapId, TrackId = null, TrackType = NorveRel.CommonModels.Maps.TrackType.BLAST_RUN_TRACK.ToString(), 
                Description = "Populated by real-time BLAST",
                // hide all labels initially
                Style = new NorveRel.CommonModels.TrackStyle()
            });

            var hitList = new Qualara.Collections.Generic.LinkedSet<BlastHit>();
            IDictionary<NumId, BlastAlignedSequence> alignedSequences = new Dictionary<NumId, BlastAlignedSequence>();
            NumId lastHitId = NumId.INVALID_ID;
            NumId lastSeqId = NumId.INVALID_ID;
            // populate track, sorted
            foreach (BlastHspResult singleBlast in blasts)
            {
                NumId hitId = singleBlast.Parent.Hit.Id;
                if (hitId == lastHitId)
                    continue;

                // Id changed 
                lastHitId = hitId;
                hitList.Add(singleBlast.Parent.Hit);

                // CODIS sequences are exported
                NumId seqId = singleBlast.Parent.Seq.Id;
                // test codis sequences once
                if (seqId != lastSeqId)
                {
                    lastSeqId = seqId;
                    alignedSequences[seqId] = singleBlast.Parent.Seq;
                }
            }

            var trackData = new BlastRunTrackData()
            {
                AlignedSequencesMap = alignedSequences, BlastRun = blastRun,
                Hits = hitList,
                ExportableHsps = exportableHsps
            };
            // merge, generate segments
            trackModel.MergeTrackData(trackData);
            // The track is marked loaded because its data was merged here rather than fetched.
            trackModel.IsLoaded = true;

            return trackModel;
        }
    }
}
