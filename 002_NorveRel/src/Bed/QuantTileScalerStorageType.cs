/*
 * Enumerates three numeric storage widths for quant tile scaler data.
 */
namespace NorveRel.Bed {
    internal enum QuantTileScalerStorageType {
        USE_SHORT,
        USE_FLOAT,
        USE_DOUBLE
    }
}
