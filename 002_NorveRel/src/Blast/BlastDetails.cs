/*
 * Carries a BLAST run's outcome to the client and interprets its HSP data. BlastDetailsUpdate
 * bundles the run, aligned query sequences, maps found and those filtered by map set, annotations
 * and hit results. Each BlastHspResult points back to a BlastHitResult parent and derives display
 * coordinates, scores and map data from that parent and its HspBase. ParseDnaHeader recovers a
 * genome DNA id and zero-based span from an HSP set name, and static comparers order maps and HSP
 * results with nulls first.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.Tree;
using Qualara.Common;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Blast
{
    // main object to hold a whole bunch of stuff together and send to client
    public class BlastDetailsUpdate
    {
        public BlastRun BlastRun { get; set; }
        public IList<BlastAlignedSequenceUpdate> Sequences { get; set; }
        // maps returned from blast db
        public MapItemList MapList { get; set; }
        public IList<NumId> InvalidMapIds { get; set; }
        // maps filtered by requested mapset
        public MapItemList MapSetMapList { get; set; }
        public NumId RequestedMapSetId { get; set; }
        // info
        public ICollection<BlastAnnotInfo> Annots { get; set; }
        public IList<BlastHitResult> HitResults { get; set; }
        public PerformanceTracker PerformanceTracker { get; set; }
    }

    // aligned sequence with metadata
    public class BlastAlignedSequenceUpdate
    {
        public NumId SequenceId { get; set; }
        public BlastAlignedSeqInfo AlignedSeq { get; set; }
        public IDictionary<string, string> Qualifiers { get; set; }
    }

    public class BlastAlignedSeqInfo
    {
        public BlastAlignedSequence Metadata { get; set; }
        public string SeqText { get; set; }
    }

    public class BlastMapSetInfo
    {
        public MapSetItem MapSet { get; set; }
        public IList<BlastMapInfo> Maps { get; set; }
    }

    public class BlastMapInfo
    {
        public IMapItem MapItem { get; set; }
        public IList<BlastHspResult> Hsps { get; set; }

        public BlastMapInfo(IMapItem mapItem)
        {
            MapItem = mapItem;
            // Only this constructor creates the HSP list; the parameterless one leaves Hsps null
            // until deserialization fills it.
            Hsps = new List<BlastHspResult>();
        }
        // json deserializing uses parameterless constructor
        public BlastMapInfo()
        {}

        public static int CompareByTypeOrderNameLength(BlastMapInfo x, BlastMapInfo y)
        {
            // An entry that is null or has no MapItem sorts before any entry with a MapItem, and
            // two such entries tie; only when both have a MapItem does the display-order
            // comparison decide.
            if (x?.MapItem == null)
            {
                if (y?.MapItem != null)
                    return -1;
                return 0;
            }
            if (y?.MapItem == null)
                return 1;
            return Maps.CompareByDisplayOrder(x.MapItem, y.MapItem);
        }
    }

    public class BlastGenomeInfo
    {
        public bool BlastDbNameContainsMapSetAccession { get; set; }
        public IList<BlastGenome> BlastGenomes { get; set; }
    }

    // hsp extensions
    public static class BlastHspExtension
    {
        public static bool ParseDnaHeader(this Qualara.Blast.BlastHsp blastHsp, out NumId genomeDnaId, out int start, out int end)
        {
            // The out values are set before any early return, so a failed parse leaves INVALID_ID
            // and zero coordinates.
            genomeDnaId = NumId.INVALID_ID;
            start = end = 0;
            var sep = new[] { ' ', '(', ',', ')' };
            // Splitting on spaces, brackets and commas with empties dropped turns a name like "123
            // (10,20)" into three tokens; any other count fails the parse.
            var tokens = blastHsp.HspSet.Name.Split(sep, System.StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length != 3)
                return false;
            genomeDnaId = new NumId(tokens[0]);
            // Header positions are one-based; subtracting 1 makes them zero-based, so the example
            // gives start 9 and end 19. A non-numeric token makes Convert.ToInt32 throw rather
            // than return false.
            start = System.Convert.ToInt32(tokens[1]) - 1;
            end = System.Convert.ToInt32(tokens[2]) - 1;
            return true;
        }

        public static bool ParseDnaHeader(this Qualara.Blast.BlastHspSet hspSet, out NumId genomeDnaId, out int start, out int end)
        {
            genomeDnaId = NumId.INVALID_ID;
            start = end = 0;
            var sep = new[] { ' ', '(', ',', ')' };
            // no hsp_set name
            if (string.IsNullOrEmpty(hspSet.Name))
                return false;
            var tokens = hspSet.Name.Split(sep, System.StringSplitOptions.RemoveEmptyEntries);
            switch (tokens.Length)
            {
                case 3:
                    // Unlike the overload above, only the first run of digits in the first token
                    // is taken, so "dna123 (10,20)" still yields an id built from "123".
                    var s1 = Regex.Match(tokens[0], @"\d+").Value;
                    genomeDnaId = new NumId(s1);
                    start = System.Convert.ToInt32(tokens[1]) - 1;
                    end = System.Convert.ToInt32(tokens[2]) - 1;
                    break;
                // Any other token count keeps start and end at 0 and takes the id from the first
                // digit run of the last token, so "chr 45" uses "45"; only an empty token array
                // returns false.
                default:
                    // genome_dna_id
                    var s2 = tokens.Length < 1 ? null : Regex.Match(tokens[tokens.Length - 1], @"\d+").Value;
                    if (s2 == null)
                        return false;
                    genomeDnaId = new NumId(s2);
                    break;
            }
            return true;
        }
    }

    // object to hold BlastHsp + metadata to show in result
    public class BlastHitResult
    {
        public BlastHit Hit { get; set; }
        public BlastAlignedSequence Seq { get; set; }
        public IMapItem MapItem { get; set; }

        public override int GetHashCode()
        {
            unchecked
            {
                // Only Hit and Seq feed the hash, not MapItem. Multiplying by 397 and XOR-ing
                // mixes the parts, and unchecked lets the product wrap instead of throwing on
                // overflow.
                var result = QualaraUtil.GetHashCode(Hit);
                result = (result * 397) ^ QualaraUtil.GetHashCode(Seq);
                return result;
            }
        }
    }

    public class RealTimeBlastHitResult : BlastHitResult, IBlastResult
    {
        public NumId AnnotId { get; set; }
        public NumId GenomeDnaId => MapItem?.GenomeDnaId ?? NumId.INVALID_ID;

        [UsedImplicitly]
        public string GeneName { get; set; }
        public string MapName => MapItem?.MapName;
        public string SubjectName => GeneName;

        public NumId MapSetId => MapItem?.MapSetId ?? NumId.INVALID_ID;
        public string MapSetName => MapItem?.MapSetName;
        
        public override int GetHashCode()
        {
            unchecked
            {
                // Starts from the base hash of Hit and Seq and folds in each real-time field the
                // same way.
                var result = base.GetHashCode();
                result = (result * 397) ^ AnnotId.GetHashCode();
                result = (result * 397) ^ GenomeDnaId.GetHashCode();
                result = (result * 397) ^ QualaraUtil.GetHashCode(MapName);
                result = (result * 397) ^ QualaraUtil.GetHashCode(SubjectName);
                result = (result * 397) ^ MapSetId.GetHashCode();
                result = (result * 397) ^ QualaraUtil.GetHashCode(MapSetName);
                return result;
            }
        }
    }

    public class BlastHspResult : IBlastHsp, ILightInterval<int>, IBlastResult, System.ICloneable
    {
        public BlastHitResult Parent { get; set; }
        /// <summary>
        /// Null when the parent is a plain BlastHitResult, which makes every map-related property
        /// below return null or INVALID_ID.
        /// </summary>
        public RealTimeBlastHitResult RealTimeBlastParent => Parent as RealTimeBlastHitResult;
        public BlastHspBase HspBase { get; set; }

        /// <summary>
        /// Null whenever HspBase is not a BlastHsp; EValue and the score properties then return
        /// null, but GenomeSpan, Id and the interval members dereference it and require a BlastHsp.
        /// </summary>
        public BlastHsp Hsp => HspBase as BlastHsp;

        // for alignment display
        public string TopAlignmentLine { get; set; }
        public string MiddleAlignmentLine { get; set; }
        public string BottomAlignmentLine { get; set; }
        public string Frame { get; set; }
        // main coordinates on the genome
        public int? SubjectStart1 => HspBase?.GenomeSpan == null ? null : HspBase.GenomeSpan.Start + 1;
        public int? SubjectEnd1 => HspBase?.GenomeSpan == null ? null : HspBase.GenomeSpan.End + 1;
        // for alignment display
        public int? QueryStart1 => HspBase?.AlignedSequenceSpan == null
                                ? null
                                : HspBase.AlignedSequenceSpan.Start + 1;

        public int? QueryEnd1 => HspBase?.AlignedSequenceSpan == null ? null : HspBase.AlignedSequenceSpan.End + 1;

        // main result values
        public double PercentIdentity => HspBase?.PercentIdentity ?? 0.0;
        public double? EValue => Hsp?.EValue;
        public double? Score => Hsp?.Score;
        /// <summary>
        /// Math.Round defaults to rounding halves to even, so a score of 42.5 gives 42 and 43.5
        /// gives 44.
        /// </summary>
        public int? ScoreInt => Hsp?.Score == null ? null : (int) System.Math.Round(Hsp.Score.Value);
        public string QueryName => Parent?.Seq?.Name;
        public int? QueryLength => Parent?.Seq?.Length;

        public string MapName => RealTimeBlastParent?.MapName;

        public NumId MapSetId => RealTimeBlastParent?.MapSetId ?? NumId.INVALID_ID;
        public string MapSetName => RealTimeBlastParent?.MapSetName;
        public string SubjectName => RealTimeBlastParent?.SubjectName;
        public NumId GenomeDnaId => RealTimeBlastParent?.GenomeDnaId ?? NumId.INVALID_ID;
        public NumId AnnotId => RealTimeBlastParent?.AnnotId ?? NumId.INVALID_ID;
        public Interval GenomeSpan => Hsp.GenomeSpan;
        public NumId AlignedSeqId => Parent?.Seq == null ? NumId.INVALID_ID : Parent.Seq.Id;

        public NumId Id => Hsp.Id;
        public int Left => GenomeSpan.Left;
        public int Right => GenomeSpan.Right;
        public int Length => GenomeSpan.Length;
        public int OrderNo { get; set; }

        public object Clone()
        {
            // The copy is shallow: reassigning properties on the clone leaves the original alone,
            // but objects reached through Parent and HspBase are shared.
            return MemberwiseClone();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var result = QualaraUtil.GetHashCode(Parent);
                result = (result * 397) ^ QualaraUtil.GetHashCode(HspBase);
                result = (result * 397) ^ QualaraUtil.GetHashCode(TopAlignmentLine);
                result = (result * 397) ^ QualaraUtil.GetHashCode(MiddleAlignmentLine);
                result = (result * 397) ^ QualaraUtil.GetHashCode(BottomAlignmentLine);
                result = (result * 397) ^ QualaraUtil.GetHashCode(Frame);
                result = (result * 397) ^ OrderNo.GetHashCode();
                return result;
            }
        }

        public static int CompareByScore(BlastHspResult a, BlastHspResult b)
        {
            // Null arguments sort first, and a.Hsp and b.Hsp must be non-null since Score is read
            // through them.
            if (a == null)
            {
                if (b != null)
                    return -1;
                return 0;
            }
            if (b == null)
                return 1;
            // Ascending by score when both scores exist, so 40 against 50 gives -1; if either
            // score is missing, OrderNo alone decides.
            if (a.Hsp.Score != null && b.Hsp.Score != null)
            {
                var c = a.Hsp.Score.Value.CompareTo(b.Hsp.Score.Value);
                // with equal scores, lower order no is better
                if (c != 0)
                    return c;
            }
            return a.OrderNo.CompareTo(b.OrderNo);
        }

        public static int CompareByOrder(BlastHspResult a, BlastHspResult b)
        {
            if (a == null)
            {
                if (b != null)
                    return -1;
                return 0;
            }
            if (b == null)
                return 1;
            // Negating reverses the order, so higher OrderNo sorts first: 5 against 2 gives -1.
            // Nulls are handled before the negation and still sort first.
            return -a.OrderNo.CompareTo(b.OrderNo);
        }
    }
}
