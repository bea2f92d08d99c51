/*
 * Enumerates qualifier name types, one for each source format listed.
 */
namespace NorveRel.CommonModels {
    public enum QualifierNameType {
        Text, Gff, Vcf, FeatureTable, Excel
    }
}
