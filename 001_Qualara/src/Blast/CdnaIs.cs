namespace Qualara.Blast
{
    /// <summary>
    /// Whether the cDNA is the query or the subject of an alignment.
    /// </summary>
    public enum CdnaIs
    {
        Query, Subject, AS_QUERY = Query
    }
}
