/*
 * Enumerates generic list kinds, numbered from 1: marker and location qualifier values.
 */
namespace NorveRel.Common {
    public enum GenericListType {
        MarkerQualifiersValues = 1,
        LocationQualifiersValues = 2
    }
}
