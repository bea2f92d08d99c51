/*
 * Defines shared constants and enums: coordinate origin, a schema name, subject type flags and the
 * supported data file formats. Each named SubjectTypes bit carries a display description and the
 * TrackType it corresponds to.
 */
using System;
using System.ComponentModel;
using NorveRel.Tracks;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Common {
    /// <summary>
    /// Tells whether positions count from zero or from one.
    /// </summary>
    public enum CoordinateSystem {
        ZeroBased,
        OneBased
    }

    public static class SchemaConstants {
        public const string ANALYSIS = "Analysis";
    }

    [Flags]
    public enum SubjectTypes : byte {
        NONE = 0,
        
        [Description("Annotations")]
        [TrackType(TrackType.ANNOT_TRACK)]
        ANNOTATION = 1 << 0,

        [Description("Markers")]
        [TrackType(TrackType.GENERIC_BP_TRACK)]
        MARKER = 1 << 1,

        [Description("QTLs")]
        [TrackType(TrackType.QTL_TRACK)]
        QTL = 1 << 2,

        [Description("Scaffolds")]
        [TrackType(TrackType.SCAFFOLD_BP_TRACK)]
        SCAFFOLD = 1 << 3,

        [Description("BLAST HSPs")]
        [TrackType(TrackType.BLAST_RUN_TRACK)]
        BLAST = 1 << 4,

        /// <summary>
        /// Sets all eight bits, including the three that no named member uses.
        /// </summary>
        ALL = byte.MaxValue,
    }

    public enum SupportedDataFileType {
        Text, Fasta, GenBank, Embl, Sam, Bam, Gff, Gtf_TE, Gvf, Vcf, Bcf, SnpMatrix, Chain, Blast, BlastTab, TeraBlast, Excel
    }
}
