/*
 * Holds per-lane SNP data for one nucleotide range of a multi-lane track, and records its progress
 * in Status: EMPTY, COMPRESSED when every lane has a compressed chunk, or READY once SNPs are
 * decoded and colored. The constructor builds lanes either fresh or from a prototype tile,
 * depending on the creation flag. Load fetches missing chunks from the provider's cache or its
 * DAO, decodes lanes without SNPs, and colors and filters them through SnpRenderUtils using
 * SnpRenderOptions. It then counts shown SNPs per position into Shadows, which GetShadowBars
 * renders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static NorveRel.CommonModels.Snps;
using NorveRel.QuantModels;
using NorveRel.SnpModels;
using Garvanor.Tracks.Snp;
using NorveRel.Snp;
using JetBrains.Annotations;

using Qualara.Db;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Threading;

namespace Garvanor.Tiles.Snp
{
    public class SnpTrackTile : MultiLaneTrackTile
    {
        /// <summary>
        /// New ignores the prototype's content. Discard copies compressed chunks but not decoded
        /// SNPs. Recolor and Copy copy both, and Recolor also leaves colorsAssigned false.
        /// </summary>
        public enum CreationFlags
        {
            New,
            Recolor,
            Discard,
            Copy
        }

        /// <summary>
        /// Shared sentinel meaning "loaded, but the DAO returned nothing". It is compared by
        /// reference, so such lanes are not requested again and decode to an empty SNP array.
        /// </summary>
        protected internal static readonly SnpTile EMPTY_CHUNK = new SnpTile();

        /// <summary>
        /// True when each lane's Snps already hold the colored and filtered result for the current
        /// render options; while false, TryGetSnpCount cannot report visible counts.
        /// </summary>
        private bool colorsAssigned;

        /// <summary>
        /// Keyed by lane id; GetLane looks lanes up here and returns null for unknown ids.
        /// </summary>
        protected internal IDictionary<NumId, SnpTileLane> Lanes { get; private set; }

        //ReSharper disable once CollectionNeverUpdated.Global
        protected internal IDictionary<int, byte> Shadows { get; private set; }
        /// <summary>
        /// Computed lazily by AssignSnpColors when VariantsOnly is set, and reused afterwards
        /// because it is only computed while null.
        /// </summary>
        protected internal IList<int> VariantSnpPositions { get; private set; }

        /// <summary>
        /// Null until BuildShadows runs; while null, GetShadowBars yields no bars.
        /// </summary>
        private FullResSortedQuantMap<byte> shadowMap;

        public SnpRenderOptions SnpRenderOptions { get; internal set; }

        public byte MaxShadowCount { get; private set; }

        public IDictionary<Int32, ByteString[]> Indels { get; private set; }


        public SnpTrackTile([NotNull] Interval nucRange, IEnumerable<SnpChromLaneModel> laneModels, [NotNull] SnpRenderOptions options, [CanBeNull] TrackTile prototype, CreationFlags flag)
            : base(nucRange, prototype, (flag == CreationFlags.Discard) ? TileStatus.COMPRESSED : TileStatus.EMPTY)
        {
            SnpRenderOptions = options;

            Lanes = new LinkedDictionary<NumId, SnpTileLane>();
            var protoSnpTrack = prototype as SnpTrackTile;
            Shadows = null;
            MaxShadowCount = 0;
            shadowMap = null;
            if (protoSnpTrack == null || flag == CreationFlags.New)
            {
                // Don't copy content
                foreach (var laneModel in laneModels)
                {
                    Lanes[laneModel.DnaLibId] = new SnpTileLane(laneModel.DnaLibId, laneModel.Name, laneModel.Origin);
                }

                colorsAssigned = false;
                Status = TileStatus.EMPTY;
            }
            else
            {
                // The prototype's lanes are read under its SyncRoot so they are not observed
                // half-updated.
                lock (protoSnpTrack.SyncRoot)
                {
                    var assignColors = flag == CreationFlags.New;
                    var ready = true;
                    foreach (var laneModel in laneModels)
                    {
                        var protoLane = (SnpTileLane) protoSnpTrack.GetLane(laneModel.DnaLibId);
                        // A lane id the prototype lacks gets an empty lane, so the tile cannot
                        // start out COMPRESSED.
                        if (protoLane == null)
                        {
                            // This must be a new lane
                            assignColors = false;
                            ready = false;
                            Lanes[laneModel.DnaLibId] = new SnpTileLane(laneModel.DnaLibId, laneModel.Name, laneModel.Origin);
                        }
                        else
                        {
                            var lane = new SnpTileLane(protoLane.LaneId, protoLane.Name, protoLane.Origin)
                                {VisibleSnpCount = protoLane.VisibleSnpCount};

                            Lanes[protoLane.LaneId] = lane;
                            // With Discard the compressed chunk is kept but the decoded SNPs are
                            // not, so Load decodes them again.
                            if (flag != CreationFlags.Discard && protoLane.Snps != null)
                            {
                                // ToArray gives this tile its own array rather than sharing the
                                // prototype's.
                                lane.Snps = protoLane.Snps.ToArray();
                            }

                            lane.CompressedChunk = protoLane.CompressedChunk;
                            if (lane.CompressedChunk == null)
                            {
                                assignColors = false;
                                ready = false;
                            }
                        }
                    }

                    if (assignColors && Lanes.Count == protoSnpTrack.Lanes.Count)
                    {
                        // It doesn't matter (at least for now) that lanes are in different order
                        // If the number of snps are going to change from what proto says, things are bad anyway
                        Shadows = protoSnpTrack.Shadows;
                        MaxShadowCount = protoSnpTrack.MaxShadowCount;
                        shadowMap = protoSnpTrack.shadowMap;
                    }

                    colorsAssigned = flag != CreationFlags.Recolor && assignColors && protoSnpTrack.colorsAssigned;
                    // Apart from the READY case, a tile whose lanes all carry a compressed chunk
                    // starts COMPRESSED; one missing chunk makes it EMPTY.
                    Status = (assignColors && colorsAssigned) ? TileStatus.READY : ready ? TileStatus.COMPRESSED : TileStatus.EMPTY;
                }
            }
        }


        public override void Load<T>(ITileProvider<T> provider, object userData, ICancellableTask token)
        {
            // The cast through object is needed because T is generic; a provider that is not a
            // SnpTileProvider throws InvalidCastException here.
            var tileProvider = (SnpTileProvider) (object) provider;

            // Now fill holes (where chunks have not been found)
            var lanesToLoad = new List<NumId>();
            foreach (var lane in Lanes.Values.Where(l => l.CompressedChunk == null))
            {
                // The provider's cache is tried first, and only lanes still lacking a chunk go to
                // the DAO in one batched request.
                var chunk = tileProvider.GetCachedCompressedChunk(lane.LaneId, NucRange);
                lane.CompressedChunk = chunk;
                if (chunk == null)
                {
                    // missing chunk
                    lanesToLoad.Add(lane.LaneId);
                }
            }

            if (lanesToLoad.Count > 0)
            {
                LoadCompressedChunks(lanesToLoad, tileProvider, token);
                // On cancellation the method returns before decoding, leaving Status as it was.
                if (token.IsCancelled()) return;
            }

            //ReSharper disable once PossibleMultipleEnumeration
            foreach (var lane in Lanes.Values.Where(l => l.Snps == null))
            {
                colorsAssigned = false; // Damn. The color settings HAVE to be re-applied to the snps, no matter what
                lane.VisibleSnpCount = 0;
                if (lane.CompressedChunk == null || lane.CompressedChunk == EMPTY_CHUNK)
                {
                    // There is no data to decode. Cannot do much, since user is told he should not try changing snp 
                    // color settings before all tiles are loaded
                    lane.Snps = new SnpModel[0];
                }
                else
                {
                    lane.Snps = SnpDao.DecodeSnpTileAsStream(lane.CompressedChunk, null).ToArray(); // Not null
                    // Each lane gets its own dictionary copy of the chunk's indels.
                    lane.Indels = lane.CompressedChunk.Indels.ToDictionary(kv => kv.Key, kv => kv.Value);
                }
            }

            if (!colorsAssigned)
            {
                colorsAssigned = AssignSnpColors();
            }

            // Shadows are built after coloring and filtering, from the lanes' final Snps.
            if (Shadows == null)
            {
                // Build shadows
                BuildShadows();
            }

            if (colorsAssigned)
            {
                Status = TileStatus.READY;
            }
            else
            {
                Trace.TraceError("Could not assign colors for SNP tile on genome_dna_id {0}", tileProvider.GenomeDnaId);
                // A coloring failure leaves the tile COMPRESSED instead of READY.
                Status = TileStatus.COMPRESSED;
            }
        }


        private void LoadCompressedChunks(IList<NumId> laneIdsToLoad, SnpTileProvider parent, ICancellableTask token)
        {
            var genomeDnaId = parent.GenomeDnaId;
            var dao = parent.NgsDao;

            if (token.IsCancelled()) return;

            // One DAO call covers all requested lanes, using the tile's left edge as its position.
            var compressedChunks = dao.LoadHighResTiles(genomeDnaId, laneIdsToLoad, NucRange.Left, parent.GetPloidFormats(laneIdsToLoad));

            if (compressedChunks != null)
            {
                lock (Lanes)
                {
                    // Only put in lane if response is not null. Otherwise just dummy it (see below)
                    foreach (var compressedChunk in compressedChunks)
                    {
                        // Chunks are matched back to lanes by DnaLibraryId, so their order in the
                        // response does not matter.
                        Lanes[compressedChunk.DnaLibraryId].CompressedChunk = compressedChunk;
                    }
                }
            }

            // Lanes the DAO did not answer get EMPTY_CHUNK, so Load treats them as loaded with no
            // data.
            foreach (var laneId in laneIdsToLoad)
            {
                var lane = Lanes[laneId];
                if (lane.CompressedChunk == null) lane.CompressedChunk = EMPTY_CHUNK;
            }
        }


        /// <summary>
        /// Counts shown SNPs per position across all lanes, saturating at 255. Example: Left 1000,
        /// length 10, and SNPs at 1003 in two lanes give nucCounts[3] = 2, a Shadows entry (1003,
        /// 2) and MaxShadowCount 2. Positions outside the range are skipped.
        /// </summary>
        private void BuildShadows()
        {
            var nucCounts = new byte[NucRange.Length];
            var refPos = NucRange.Left;
            foreach (var lane in Lanes.Values)
            {
                // Only use shown SNPS
                foreach (var snp in lane.Snps.Where(s => s.IsShown))
                {
                    var pos = snp.Pos - refPos;
                    if (pos < 0 || pos >= nucCounts.Length) continue;
                    if (nucCounts[pos] == 255) continue;
                    nucCounts[pos]++;
                }
            }

            var sparseShadows = new SparseSortedList<byte>();
            Shadows = sparseShadows;
            MaxShadowCount = 0;
            for (var i = 0; i < nucCounts.Length; i++)
            {
                var count = nucCounts[i];
                if (count > 0)
                {
                    Shadows.Add(new KeyValuePair<int, byte>(i + refPos, count));
                    if (count > MaxShadowCount) MaxShadowCount = count;
                }
            }

            shadowMap = new FullResSortedQuantMap<byte>();
            shadowMap.Populate(sparseShadows);
        }


        /// <summary>
        /// Returns false without touching any lane when the color mode needs a parent lane whose
        /// SNPs are unavailable. SelGenotype needs parent1 and TwoParents needs both parents; other
        /// modes need neither. Each lane is then filtered to variant positions if requested,
        /// colored, stripped of hidden SNPs, and its visible count is stored. A lane without SNPs
        /// marks failure but does not stop the others.
        /// </summary>
        private bool AssignSnpColors()
        {
            IEnumerable<SnpModel> parent1Snps = null;
            IEnumerable<SnpModel> parent2Snps = null;
            var renderOptions = SnpRenderOptions;
            var variantsOnly = renderOptions.VariantsOnly;
            if (variantsOnly && VariantSnpPositions == null)
            {
                VariantSnpPositions = SnpRenderUtils.FindNonIdenticalSnpPositions(Lanes.Values.Select(l => new KeyValuePair<NumId, IList<SnpModel>>(l.LaneId, l.Snps)), Lanes.Count);
            }

            // These keep referring to the arrays read here, even when a parent lane's Snps are
            // replaced later in the loop.
            parent1Snps = GetSnps(SnpRenderOptions.Parent1Id);
            parent2Snps = GetSnps(SnpRenderOptions.Parent2Id);

            switch (SnpRenderOptions.ColorMode)
            {
                case ColorMode.SelGenotype:
                    if (parent1Snps == null)
                    {
                        WarnMissingSnps(SnpRenderOptions.Parent1Id, "selected genotype");
                        return false; // Cannot assign colors
                    }

                    break;
                case ColorMode.TwoParents:
                    if (parent1Snps == null)
                    {
                        WarnMissingSnps(SnpRenderOptions.Parent1Id, "parent1");
                        return false; // Cannot assign colors
                    }

                    if (parent2Snps == null)
                    {
                        WarnMissingSnps(SnpRenderOptions.Parent2Id, "parent2");
                        return false; // Cannot assign colors
                    }

                    break;
            }

            var success = true;
            foreach (var lane in Lanes.Values)
            {
                IEnumerable<SnpModel> snps = lane.Snps;
                if (snps == null)
                {
                    // Can happen if coming from a another with same range
                    Trace.TraceError("Missing SNPS for lane {0}", lane.LaneId);
                    lane.VisibleSnpCount = 0;
                    success = false;
                }
                else
                {
                    if (variantsOnly)
                    {
                        // This should not result in filtering of entire lanes, but if there is, 
                        // it should only happen in the repository section (not editing or configuring),
                        // so it is fine to color gray (is like deselected)
                        snps = SnpRenderUtils.FilterSnpsByPosition(snps, VariantSnpPositions);
                    }

                    // In resorting to Copy, we lose the colors, so we need sometimes to reassign colors anyway
                    snps = SnpRenderUtils.AssignSnpColors(snps?.ToArray(), parent1Snps, parent2Snps, renderOptions);

                    // The last argument tells the filter whether this lane is the parent1 lane.
                    snps = SnpRenderUtils.FilterHiddenSnps(snps, renderOptions, lane.LaneId == renderOptions.Parent1Id);

                    lane.Snps = snps?.ToArray();
                    lane.VisibleSnpCount = lane.Snps?.Count() ?? 0;
                }
            }

            return success;
        }


        /// <summary>
        /// Returns null both for a null id and for an id with no lane in this tile.
        /// </summary>
        private IList<SnpModel> GetSnps(NumId? laneId)
        {
            if (laneId == null) return null;

            var parentLane = (SnpTileLane) GetLane(laneId.Value);
            return parentLane?.Snps;
        }


        /// <summary>
        /// Prefers the visible count once colors are assigned, then the decoded array length, then
        /// the count stored in the compressed chunk. Example: a lane holding only a chunk with
        /// SnpCount 42 reports 42 and true. It returns false with 0 for an unknown lane or one with
        /// nothing loaded.
        /// </summary>
        public bool TryGetSnpCount(NumId laneId, out int count)
        {
            var lane = (SnpTileLane) GetLane(laneId);
            if (lane != null)
            {
                if (colorsAssigned)
                {
                    count = lane.VisibleSnpCount;
                    return true;
                }

                if (lane.Snps != null)
                {
                    count = lane.Snps.Length;
                    return true;
                }

                if (lane.CompressedChunk != null)
                {
                    count = lane.CompressedChunk.SnpCount;
                    return true;
                }
            }

            count = 0;
            return false;
        }


        private void WarnMissingSnps(NumId? laneId, string what)
        {
            Trace.TraceError("Could not retrieve {0} snps from lane {1}", what, laneId);
        }


        /// <summary>
        /// True exactly when every current lane id appears in newLaneIds. Example: lanes {A,B} with
        /// new {A,B,C} gives 2 == 2, true; with new {A} it gives 1 != 2, false. Duplicate ids in
        /// the input do not count twice, because Intersect yields distinct keys.
        /// </summary>
        public bool LanesChanged(IEnumerable<NumId> newLaneIds)
        {
            return Lanes.Keys.Intersect(newLaneIds).Count() == Lanes.Count;
        }


        public override TileSubLane GetLane(NumId laneId)
        {
            SnpTileLane tileSubLane;
            return Lanes.TryGetValue(laneId, out tileSubLane) ? tileSubLane : null;
        }


        public virtual IEnumerable<Bar> GetShadowBars(double pixPerNuc, Interval pixRegion, double nucOffset, byte maxShadows, int maxBarSize)
        {
            return shadowMap == null
                ? Enumerable.Empty<Bar>()
                : shadowMap.GetBars(pixPerNuc, pixRegion, nucOffset, 0, maxShadows, maxBarSize);
        }
    }
}
