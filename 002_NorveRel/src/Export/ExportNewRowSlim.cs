/*
 * Flat, mutable record for one exported row: shared position and naming fields, then annotation,
 * marker and QTL fields, then two pairs of string lists. Every property is a reference type or a
 * nullable value type, so a value that is absent is null rather than 0 or an empty string.
 */
using System.Collections.Generic;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Export
{
    public class ExportNewRowSlim
    {
        public ComplexId RowId { get; set; }
        public string MapName { get; set; }
        /// <summary>
        /// Start and End are nullable doubles, so a missing coordinate is null and stays distinct
        /// from a position of 0.
        /// </summary>
        public double? Start { get; set; }
        public double? End { get; set; }
        public string Description { get; set; }
        public string MapSetName { get; set; }
        public string TrackName { get; set; }

        public NumId? AnnotId { get; set; }
        public string Strand { get; set; }
        public string Protein { get; set; }
        public string SplicedSeq { get; set; }
        public string UnsplicedSeq { get; set; }
        public int? ExonCount { get; set; }
        public string Promoter { get; set; }
        public int? SplicedSeqLength { get; set; }
        public int? UnsplicedSeqLength { get; set; }

        public NumId? MarkerId { get; set; }
        public string PrimaryName { get; set; }
        public string MarkerType { get; set; }
        public string SourceId { get; set; }
        public string SourceOrganism { get; set; }
        public double? Score { get; set; }
        public string OtherNames { get; set; }

        public string AssayType { get; set; }
        
        public NumId? QtlId { get; set; }
        public NumId? QtlMappingId { get; set; }
        public string QtlName { get; set; }
        public string LeftName { get; set; }
        public string RightName { get; set; }
        public string Trait { get; set; }
        public double? PeakPos { get; set; }
        public double? AvgLodScore { get; set; }
        public double? ConfidenceStart { get; set; }
        public double? ConfidenceEnd { get; set; }

        /// <summary>
        /// The lists start as null because nothing creates them, so code that adds to them must
        /// assign a list first.
        /// </summary>
        public List<string> QualNames { get; set; }
        public List<string> QualValues { get; set; }
        public List<string> SeqNames { get; set; }
        public List<string> SeqValues { get; set; }

        
        /// <summary>
        /// Leaves every property null; callers fill the fields they need through the setters.
        /// </summary>
        public ExportNewRowSlim() { }
        
    }
}
