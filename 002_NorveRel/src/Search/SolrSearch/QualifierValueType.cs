/*
 * Stored type of a qualifier value: long, double, string or date.
 */
namespace NorveRel.Search.SolrSearch
{
    public enum QualifierValueType
    {
        LONG = 0,
        DOUBLE = 1,
        STRING = 2,
        DATE = 3
    }
}
