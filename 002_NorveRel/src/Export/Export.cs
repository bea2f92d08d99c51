/*
 * Holds constants shared by export code: row caps for demo and preview, a default preview string
 * length, sentinel values, a default extra sequence length, and the column-name strings for basic,
 * sequence, analysis, mapping, QTL and scaffold map data. All members are const. Their values are
 * therefore compiled into each assembly that uses them, so changing one here has no effect on such
 * an assembly until it is rebuilt. The name strings are plain literals, and nothing in this class
 * checks that they are distinct.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;

using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;

using Humanizer;

using JetBrains.Annotations;

namespace NorveRel.Export
{
    public static class Export
    {
        public const int MAX_DEMO_ROWS = 5;

        /// <summary>
        /// Upper bound for preview rows; DEFAULT_NUM_PREVIEW_ROWS, at 1000, is well below it, and
        /// MAX_DEMO_ROWS, at 5, is far smaller still.
        /// </summary>
        public const int MAX_PREVIEW_ROWS = 100000;

        /// <summary>
        /// Holds -1, the same value IExportRequest.MaxStringColumnValueLength documents as imposing
        /// no limit.
        /// </summary>
        public const int UNKNOWN_STRING_LENGTH = -1;

        public const int DEFAULT_PREVIEW_STRING_LENGTH = 1000;

        // Basic columns

        public const string ID_NAME = "Id";

        public const string TRACK_NAME_NAME = "TrackName";

        public const string MAPSET_NAME_NAME = "MapSetName";

        public const string MAP_NAME_NAME = "MapName";

        public const string START_NAME = "Start";

        public const string END_NAME = "End";

        public const string DESCRIPTION_NAME = "Description";

        public const string ANNOTATION_ID_NAME = "AnnotId";

        public const string STRAND_NAME = "Strand";

        // Sequence columns

        public const string PROTEIN_NAME = "Protein";

        public const string CDS_NAME = "CDS";

        public const string SPLICED_SEQUENCE_NAME = "SplicedSeq";

        public const string UNSPLICED_SEQUENCE_NAME = "UnsplicedSeq";

        public const string EXON_COUNT_NAME = "ExonCount";

        public const string UPSTREAM_SEQ_NAME = "UpstreamSeq";

        public const string DOWNSTREAM_SEQ_NAME = "DownstreamSeq";

        // Analysis columns

        public const string SPLICED_SEQ_LENGTH_NAME = "SplicedSeqLength";

        public const string UNSPLICED_SEQ_LENGTH_NAME = "UnsplicedSeqLength";

        public const string CDS_START_NAME = "CdsStart";

        public const string CDS_END_NAME = "CdsEnd";

        public const string CDS_LENGTH_NAME = "CdsLength";

        public const string SEQ_COMPLEXITY_NAME = "SeqComplexity";

        // Mapping column names (for back-end use only)

        public const string MAPPING_ID_NAME = "MappingId";

        public const string MARKER_ID_NAME = "MarkerId";

        public const string PRIMARY_NAME_NAME = "PrimaryName";

        public const string MARKER_TYPE_NAME = "MarkerType";

        public const string SOURCE_ID_NAME = "SourceId";

        public const string SOURCE_ORGANISM_NAME = "SourceOrganism";

        public const string SCORE_NAME = "Score";

        public const string OTHER_NAMES_NAME = "OtherNames";


        public const string ASSAY_TYPE_NAME = "AssayType";

        public const string QTL_ID_NAME = "QtlId";

        public const string QTL_NAME_NAME = "QtlName";

        public const string LEFT_MARKER_NAME = "LeftMarkerName";

        public const string RIGHT_MARKER_NAME = "RightMarkerName";

        public const string TRAIT_NAME = "Trait";

        public const string PEAK_POSITION_NAME = "PeakPos";

        public const string AVERAGE_LOD_SCORE_NAME = "AvgLodScore";

        public const string START_CONFIDENCE_NAME = "ConfidenceIntervalStart";

        public const string END_CONFIDENCE_NAME = "ConfidenceIntervalEnd";

        /// <summary>
        /// Genome physical map id name.
        /// </summary>
        public const string SCAFFOLD_BP_MAP_ID_NAME = "ScaffoldMapId";

        /// <summary>
        /// The name column that goes with SCAFFOLD_BP_MAP_ID_NAME.
        /// </summary>
        public const string SCAFFOLD_BP_MAP_NAME = "ScaffoldMapName";

        public const int DEFAULT_EXTRA_SEQUENCE_LENGTH = 1000;

        /// <summary>
        /// Marks a total that is not known in advance. IExportSerializer uses it as the default
        /// expectedRowCount, and the -1 defaults in IExportWriter hold the same value.
        /// </summary>
        public const int UNKNOWN_ROW_COUNT = -1;

        public const int DEFAULT_NUM_PREVIEW_ROWS = 1000;
    }
}
