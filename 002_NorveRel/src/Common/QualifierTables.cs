/*
 * Names the qualifier tables for annotations, markers, mappings, QTLs, DNA libraries and studies.
 */
namespace NorveRel.Common {
    public enum QualifierTables {
        GENBANK_ANNOT_QUALIFIER,

        MARKER_QUALIFIER,

        MAPPING_QUALIFIER,

        QTL_QUALIFIER,

        DNA_LIBRARY_QUALIFIER,

        STUDY_QUALIFIER
    }
}
