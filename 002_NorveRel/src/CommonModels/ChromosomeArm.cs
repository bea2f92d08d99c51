/*
 * Enumerates chromosome arms: short P, long Q, or Unknown.
 */
namespace NorveRel.CommonModels {
    public enum ChromosomeArm {
        Unknown,
        P,
        Q
    }
}
