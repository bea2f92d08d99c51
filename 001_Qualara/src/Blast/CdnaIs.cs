namespace Qualara.Blast
{
    /// <summary>
    /// Whether the cDNA is the query or the subject of an alignment. DnaMultiplesOfThree, used
    /// where a search's own query is chained onto its subjects, takes the query as the cDNA.
    /// </summary>
    public enum CdnaIs
    {
        Query, Subject, AS_QUERY = Query, DnaMultiplesOfThree = Query
    }
}
