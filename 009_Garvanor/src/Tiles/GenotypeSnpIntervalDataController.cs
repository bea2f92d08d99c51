/*
 * Keeps a set of per-position genotype SNP records for one sequence range by reading SNP tiles
 * from a tile provider and combining the SNPs of the selected chromosome lanes. Each change to the
 * provider, range, sequence or lane selection clears the data and queues one task for the tiles
 * that are already ready; tiles that become ready later arrive through the provider's AnyTileReady
 * event and are queued one at a time. Work runs through the Execute callback of a queued task, and
 * the Complete and Error callbacks record each tile's range as processed. IsBusy stays true until
 * the processed tile ranges form one segment that covers the current range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.QuantModels;
using NorveRel.SnpModels;
using Garvanor.IoC;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Snp;

namespace Garvanor.Tiles
{
    public class GenotypeSnpIntervalDataController : IDisposable
    {
        public ITaskQueue Queue { get; set; }

        /// <summary>The owner must update SnpTileProvider when the tiles are invalidated.</summary>
        private readonly object snpTileProviderSync = new object();

        private SnpTileProvider snpTileProvider;
        public SnpTileProvider SnpTileProvider
        {
            get
            {
                lock (snpTileProviderSync)
                {
                    return snpTileProvider;
                }
            }
            // Moves the AnyTileReady handler from the old provider to the new one inside the lock,
            // so that only the current provider can queue tiles.
            set
            {
                lock (snpTileProviderSync)
                {
                    if (snpTileProvider == value)
                    {
                        return;
                    }

                    if (snpTileProvider != null)
                    {
                        snpTileProvider.AnyTileReady -= snpTileProvider_AnyTileReady;
                    }

                    snpTileProvider = value;

                    if (snpTileProvider != null)
                    {
                        snpTileProvider.AnyTileReady += snpTileProvider_AnyTileReady;
                    }
                }

                // Called after the lock is released because RetrieveSnpData takes the same lock
                // again; every setter ends this way, so any change restarts loading from an empty
                // result.
                RetrieveSnpData();
            }
        }

        /// <summary>The owner must update SequenceRange when the layout changes beyond the limits of the current tiles.</summary>
        private readonly object sequenceRangeSync = new object();

        private Interval sequenceRange;
        public Interval SequenceRange
        {
            get
            {
                lock (sequenceRangeSync)
                {
                    return sequenceRange;
                }
            }
            set
            {
                lock (sequenceRangeSync)
                {
                    if (Equals(sequenceRange, value))
                    {
                        return;
                    }

                    sequenceRange = value;
                }

                RetrieveSnpData();
            }
        }

        private string sequence;
        public string Sequence
        {
            get
            {
                return sequence;
            }
            set
            {
                if (Equals(sequence, value))
                {
                    return;
                }

                sequence = value;

                RetrieveSnpData();
            }
        }

        /// <summary>The owner must update SnpChromeLanes when the selections change.</summary>
        readonly object snpChromeLanesSync = new object();

        IList<SnpChromLaneModel> snpChromeLanes;
        public IList<SnpChromLaneModel> SnpChromeLanes
        {
            get
            {
                lock (snpChromeLanesSync)
                {
                    return snpChromeLanes;
                }
            }
            set
            {
                lock (snpChromeLanesSync)
                {
                    // A list with the same elements counts as unchanged, so reassigning an equal
                    // selection does not clear and reload the data.
                    if (snpChromeLanes == value || snpChromeLanes.ContainsSameElements(value))
                    {
                        return;
                    }

                    snpChromeLanes = value;
                }

                RetrieveSnpData();
            }
        }

        /// <summary>Position of each key has this reference nucleotide and polymorphisms for same-lane chromosomes.</summary>
        readonly object snpPositionDataSync = new object();

        /// <summary>
        /// A hash set using GenotypeSnpData.DefaultComparer, so the same record arriving twice, for
        /// example from overlapping tile results, is stored once.
        /// </summary>
        readonly ICollection<GenotypeSnpData> snpPositionData;
        public ICollection<GenotypeSnpData> SnpPositionData
        {
            get
            {
                lock (snpPositionDataSync)
                {
                    // Returns the live set that Complete adds to, not a copy.
                    return snpPositionData;
                }
            }
        }

        public event EventHandler<EventArgs> BusyStateChanged;

        public event EventHandler<ExceptionEventArgs> ExceptionOccured;

        private bool isBusy;
        /// <summary>
        /// The setter raises BusyStateChanged only on a real change, so repeated CheckBusy calls
        /// with the same outcome stay silent.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            private set
            {
                if (isBusy == value)
                {
                    return;
                }

                isBusy = value;

                OnBusyStateChanged();
            }
        }

        /// <summary>
        /// Holds the NucRange of every tile whose task completed or failed since the last reset;
        /// AreAllSnpTilesProcessed merges these ranges to decide whether loading is finished.
        /// </summary>
        readonly IList<Interval> processedSnpTileIntervals;
        /// <summary>
        /// One task definition is reused for every enqueue, both the batch of ready tiles and each
        /// late tile.
        /// </summary>
        readonly IWorkTaskInfo loadSnpDataTask;

        public GenotypeSnpIntervalDataController()
        {
            Queue = Hades.Get<ITaskQueue>();
            processedSnpTileIntervals = new List<Interval>();
            snpPositionData = new HashSet<GenotypeSnpData>(GenotypeSnpData.DefaultComparer);
            // Execute builds records, Complete commits them and Error records progress and raises
            // ExceptionOccured; the last argument hands the callbacks
            // QualaraTaskQueue.SyncContext.
            loadSnpDataTask = new WorkTaskInfo<ProcessSnpTilesArgs, IList<GenotypeSnpData>>(
               loadSnpDataTask_Execute,
               null,
               loadSnpDataTask_Complete,
               loadSnpDataTask_Error,
               QualaraTaskQueue.SyncContext);
        }

        /// <summary>
        /// Does nothing until a sequence, range, provider and at least one lane are all set, so the
        /// setters can be assigned in any order.
        /// </summary>
        private void RetrieveSnpData()
        {
            if (string.IsNullOrEmpty(sequence))
            {
                return;
            }

            if (sequenceRange == null)
            {
                return;
            }

            if (snpTileProvider == null)
            {
                return;
            }

            if (snpChromeLanes == null || snpChromeLanes.Count == 0)
            {
                return;
            }

            Interval workingSequenceRange;
            lock (sequenceRangeSync)
            {
                // Copies the range so later changes to SequenceRange do not affect this request.
                workingSequenceRange = new Interval(sequenceRange.Start, sequenceRange.End);
            }

            IList<SnpTrackTile> tiles;
            lock (snpTileProviderSync)
            {
                tiles = snpTileProvider.GetTiles(workingSequenceRange).ToList();
            }

            // Clearing both collections starts a new pass; results of older tasks that still
            // arrive are rejected in Complete by their range snapshot.
            snpPositionData.Clear();

            processedSnpTileIntervals.Clear();

            // With no processed intervals this always sets IsBusy to true.
            CheckBusy();

            List<SnpTrackTile> readyTiles = new List<SnpTrackTile>();

            // Keep only the ready tiles
            foreach (SnpTrackTile snpTile in tiles)
            {
                // Tiles that are not ready are skipped here and queued later by
                // snpTileProvider_AnyTileReady.
                if (snpTile.IsReady)
                {
                    readyTiles.Add(snpTile);
                }
            }

            Queue.EnqueueTask(
                loadSnpDataTask,
                new ProcessSnpTilesArgs(workingSequenceRange, readyTiles));
        }

        /// <summary>
        /// Queues a single tile that became ready, paired with the current range so that Complete
        /// can drop the result if the range moves on.
        /// </summary>
        private void snpTileProvider_AnyTileReady(object sender, TileReadyEventArgs e)
        {
            // Once the processed tiles already cover the whole range, any further tile is ignored.
            if (AreAllSnpTilesProcessed())
            {
                return;
            }

            SnpTrackTile readyTile = e.Tile as SnpTrackTile;
            if (readyTile == null)
            {
                return;
            }

            Interval workingSequenceRange;
            lock (sequenceRangeSync)
            {
                workingSequenceRange = new Interval(sequenceRange.Start, sequenceRange.End);
            }

            Queue.EnqueueTask(
               loadSnpDataTask,
               new ProcessSnpTilesArgs(workingSequenceRange, new[] { readyTile }),
               false,
               null);
        }

        /// <summary>
        /// Carries the range snapshot with the tiles so that a result can be matched to the request
        /// that produced it.
        /// </summary>
        class ProcessSnpTilesArgs
        {
            public readonly Interval SequenceRange;
            public readonly IList<SnpTrackTile> SnpTrackTiles;

            public ProcessSnpTilesArgs(Interval sequenceRange, IList<SnpTrackTile> snpTrackTiles)
            {
                SequenceRange = sequenceRange;
                SnpTrackTiles = snpTrackTiles;
            }
        }

        /// <summary>
        /// Builds one GenotypeSnpData per SNP position found in each tile across the selected
        /// lanes.
        /// </summary>
        private IList<GenotypeSnpData> loadSnpDataTask_Execute(
           ProcessSnpTilesArgs args,
           ITaskStatus status)
        {

            Interval workingSequenceRange;
            lock (sequenceRangeSync)
            {
                // Reads the current range rather than args.SequenceRange; Complete discards the
                // result if the two differ.
                workingSequenceRange = new Interval(sequenceRange.Start, sequenceRange.End);
            }


            var result = new List<GenotypeSnpData>();

            // lock the subsequent use of the snpChromeLanes object
            lock (snpChromeLanesSync)
            {
                string sequencePart = sequence;


                // Create GenotypeSnpData from Tiles
                foreach (SnpTrackTile readyTile in args.SnpTrackTiles)
                {
                    // Finds each selected lane's data in the tile by DnaLibId and drops lanes the
                    // tile does not hold.
                    var lanes = snpChromeLanes
                       .Select(lane => (SnpTileLane)readyTile.GetLane(lane.DnaLibId))
                       .Where(sl => sl != null);

                    // Produces, for each lane, its SNPs within the range keyed by position, for
                    // example (1005, data) for a SNP at 1005.
                    var laneSnps = lanes.Select(
                       sl => sl.GetSnps(workingSequenceRange)
                          .Select(snp => new KeyValuePair<int, LaneSnpData>(
                             snp.Pos,
                             new LaneSnpData(sl, snp))));


                    // Groups these per-lane SNPs into position-to-list entries, one LaneSnpData
                    // for each lane with a SNP there.
                    var combinedQuants = QuantUtils.CombineQuantNucs(laneSnps);

                    foreach (KeyValuePair<int, IList<LaneSnpData>> combinedQuant in combinedQuants)
                    {
                        int position = combinedQuant.Key;
                        IList<LaneSnpData> quantAcrossLanes = combinedQuant.Value;

                        // The reference base is read at the offset from the range's left edge:
                        // with Left 1000 and position 1005 it is sequence[5]; without a sequence a
                        // space is used.
                        string referenceNuc = !String.IsNullOrEmpty(sequencePart) ? sequencePart[(position - workingSequenceRange.Left)].ToString() : " ";

                        var snpPositionDatasAtPosition = new List<KeyValuePair<GenotypeKey, string>>();
                        foreach (LaneSnpData laneQuant in quantAcrossLanes)
                        {
                            snpPositionDatasAtPosition.Add(laneQuant.ShowSnpAllelesInString(referenceNuc));
                        }

                        // One record per position holds the reference base and one lane-keyed
                        // allele string for each lane with a SNP there.
                        var snpPositionData = new GenotypeSnpData(position, referenceNuc, snpPositionDatasAtPosition);
                        result.Add(snpPositionData);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Commits a result only if the range it was built for is still current.
        /// </summary>
        private void loadSnpDataTask_Complete(
           ProcessSnpTilesArgs args,
           IList<GenotypeSnpData> genotypeSnpDataList)
        {
            if (args.SequenceRange == null || genotypeSnpDataList == null)
            {
                return;
            }

            Interval workingSequenceRange;
            lock (sequenceRangeSync)
            {
                workingSequenceRange = new Interval(sequenceRange.Start, sequenceRange.End);
            }

            // If result is no longer interesting, discard it.
            if (!Equals(workingSequenceRange, args.SequenceRange))
            {
                return;
            }

            // Commit values.
            lock (snpPositionDataSync)
            {
                foreach (var genotypeSnpData in genotypeSnpDataList)
                {
                    // Duplicates under DefaultComparer are not added twice.
                    snpPositionData.Add(genotypeSnpData);
                }
            }

            // Record our progress processing tiles.
            processedSnpTileIntervals.AddRange(args.SnpTrackTiles.Select(stt => stt.NucRange));

            // Tile ranges are recorded only for accepted results, so the busy state reflects the
            // current range.
            CheckBusy();
        }

        /// <summary>
        /// A failed tile still counts as processed, so IsBusy can clear.
        /// </summary>
        private void loadSnpDataTask_Error(
           ProcessSnpTilesArgs args,
           Exception exception)
        {
            // Record our progress processing tiles.
            processedSnpTileIntervals.AddRange(args.SnpTrackTiles.Select(stt => stt.NucRange));

            CheckBusy();

            OnExceptionOccured(exception);
        }

        private void CheckBusy()
        {
            IsBusy = !AreAllSnpTilesProcessed();
        }

        /// <summary>
        /// True when the processed tile ranges join into exactly one segment that contains the
        /// current range.
        /// </summary>
        private bool AreAllSnpTilesProcessed()
        {
            if (processedSnpTileIntervals.Count == 0)
            {
                return false;
            }

            // Every interval is tagged true and the merge test accepts any pair, so fragments
            // merge on position alone; for example [0,999] and [1000,1999] would give one segment
            // for a range of [500,1500].
            List<KeyValuePair<Interval, bool>> maximalSegments = IntervalUtils
               .ConcatenateFragments(
                  processedSnpTileIntervals.Select(sti => new KeyValuePair<Interval, bool>(sti, true))
                     .ToList(),
                  (b, b1) => true,
                  true)
               .ToList();

            // Zero segments or more than one mean a gap is still left.
            if (maximalSegments.Count != 1)
            {
                return false;
            }

            Interval workingSequenceRange;
            lock (sequenceRangeSync)
            {
                workingSequenceRange = new Interval(sequenceRange.Start, sequenceRange.End);
            }

            return maximalSegments[0].Key.Contains(workingSequenceRange);
        }

        private void OnBusyStateChanged()
        {
            BusyStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnExceptionOccured(Exception exception)
        {
            ExceptionOccured?.Invoke(this, new ExceptionEventArgs(exception));
        }

        /// <summary>
        /// Unhooks the provider event so the provider stops calling into this controller.
        /// </summary>
        public void Dispose()
        {
            if (snpTileProvider == null)
            {
                return;
            }

            lock (snpTileProviderSync)
            {
                snpTileProvider.AnyTileReady -= snpTileProvider_AnyTileReady;
            }
        }

        /// <summary>
        /// Pairs one lane with one of its SNPs; LaneKey keys that lane's allele string.
        /// </summary>
        class LaneSnpData
        {
            public readonly SnpTileLane Lane;
            public GenotypeKey LaneKey;
            public readonly SnpModel Snp;

            public LaneSnpData(SnpTileLane lane, SnpModel snpModel)
            {
                Lane = lane;
                LaneKey = lane.LaneKey;
                Snp = snpModel;
            }

            /// <summary>
            /// Builds "ref:alleles", joined with '|' when phased and '/' otherwise; the reference
            /// is lower-cased as the alleles are, so the export compares them.
            /// </summary>
            public KeyValuePair<GenotypeKey, string> ShowSnpAllelesInString(string referenceNuc)
            {
                string snpString = referenceNuc.ToLower() + ":";
                string seperator = (Snp.IsPhased ? '|' : '/').ToString();

                // For SNVs the alleles come straight from VariablesChar, for example reference "A"
                // with unphased alleles A and G joined by "/".
                if (!Snp.IsIndel)
                {
                    snpString += String.Join(seperator, Snp.VariablesChar);
                    return new KeyValuePair<GenotypeKey, string>(this.Lane.LaneKey, snpString);
                }
                else if (Snp.IsReference)
                {
                    // Indel calls that match the reference swap Var1 for the first reference
                    // character.
                    snpString += String.Join(seperator, Snp.VariablesChar).Replace(Snp.Var1, Snp.GetRefFirstChar);
                    return new KeyValuePair<GenotypeKey, string>(this.Lane.LaneKey, snpString);
                }

                else
                {
                    StringBuilder sb = new StringBuilder();

                    // Other indels read allele text from the lane's indel table at this position,
                    // indexed by each variant index.
                    foreach (int altIdx in Snp.VariablesIndex)
                    {
                        if (sb.Length != 0)
                        {
                            sb.Append(seperator);
                        }
                        sb.Append(Lane.Indels[this.Snp.Pos][altIdx]);
                    }

                    // The prefix becomes the indel table's reference entry, replacing the
                    // referenceNuc prefix built above.
                    snpString = Lane.Indels[this.Snp.Pos][Snp.RefIndex].ToString().ToLower() + ":";

                    return new KeyValuePair<GenotypeKey,string>(this.Lane.LaneKey,
                        snpString + sb.ToString().ToLower());
                }

            }
        }
    }
}
