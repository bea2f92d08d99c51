/*
 * Kinds of user action to log, such as loading a map, searches, track creation, BLAST runs and
 * expression analysis. Values are implicit from 0, so reordering members changes their numbers.
 */
namespace NorveRel.Session
{
    public enum UserEventType
    {
        LOAD_MAP,
        SEARCH_MARKER,
        SEARCH_ANNOT,
        SEARCH_QTL,
        CREATE_TRACK,
        RUN_BLAST,
        SYNTENY_MATRIX,
        SNP_SEARCH,
        EXPRESSION_ANALYSIS,
        EXPRESSION_PLOT,
        LAUNCH,
        TOOLS_MARKER_DETAILS,
        TOOLS_DUMP_ANNOTS
    }
}
