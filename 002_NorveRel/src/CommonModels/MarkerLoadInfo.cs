/*
 * Bit flags that choose which marker data to load. All combines the four single-bit options, 1 + 2
 * + 4 + 8, so All equals 15.
 */
using System;

namespace NorveRel.CommonModels {
    [Flags]
    public enum MarkerLoadInfo {
        None = 0,
        BasicDetails = 1 << 0,
        MappingDetails = 1 << 1,
        MarkerQualifiers = 1 << 2,
        MarkerNames = 1 << 3,
        All = BasicDetails | MappingDetails | MarkerQualifiers | MarkerNames
    }
}
