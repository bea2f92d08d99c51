/*
 * Enumerates qualifier table targets from samples to quantitative runs, with Unknown first and All
 * last.
 */
namespace NorveRel.CommonModels {
    public enum QualifierTable {
        Unknown,
        Sample,
        Annotation,
        MapSet,
        Mapping,
        Marker,
        Qtl,
        Study,
        TrackConnector,
        BlastAlignedSequence,
        QuantitativeRun,
        All,
    }
}
