namespace NorveRel.Search.SolrSearch
{
    /// <summary>
    /// The item_type value that each BaseSolrItem kind is indexed under: the numbers of SolrItemType.
    /// </summary>
    public enum BaseItemType
    {
        AnnotItemType = SolrItemType.ANNOTATION,
        MarkerItemType = SolrItemType.MARKER,
        QtlItemType = SolrItemType.QTL,
        QualifierItemType = SolrItemType.QUALIFIER,
        MapItemType = SolrItemType.MAP,
        TrackItemType = SolrItemType.TRACK,
        MapSetItemType = SolrItemType.MAPSET
    }
}
