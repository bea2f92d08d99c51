/*
 * Track data for a BLAST run: hits, aligned sequences, a histogram and their compressed byte
 * forms. Compress and Decompress each create a BlastRunCompressor over this object, which moves
 * data between the live and compressed properties.
 */
using Qualara.Db;
using NorveRel.CommonModels;
using JetBrains.Annotations;
using System.Collections.Generic;
using NorveRel.Blast;

namespace NorveRel.Plate
{
    public class BlastRunTrackData : TrackData
    {
        public const int BIN_SIZE = 30000;

        public BlastRun BlastRun { get; set; }
        public IDictionary<NumId, BlastAlignedSequence> AlignedSequencesMap { get; set; }
        public IList<BlastHit> Hits { get; set; }

        public override int? ElementCount {
            get { return Hits?.Count; }
        }

        public NucHistogram Histogram { get; set; }
        public byte[] CompressedHistogram { get; set; }
        public byte[] CompressedBlastRunData { get; set; }
        public override bool HasHighRes {
            // High resolution means the hits list is loaded; Compress can clear it and Decompress
            // restores it.
            get { return this.Hits != null; }
        }

        public IList<BlastHspResult> ExportableHsps { get; set; }

        public override void Compress() {
            var cpj = new BlastRunCompressor(this);
            cpj.Compress();
        }

        public override void Decompress() {
            var cpj = new BlastRunCompressor(this);
            cpj.Decompress();
        }
    }
}
