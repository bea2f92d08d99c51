namespace NorveRel.Version
{
    /// <summary>
    /// The kinds of data whose version is recorded; each is stored under its name in the
    /// data_version_category table (see DataVersion.DataVersionDescriptions).
    /// </summary>
    public enum DataVersionCategory
    {
        TRACK_NAME,
        ORTHOLOG_BLOCK,
        SYNTENY,
        MAP_SET,
        ORTHOLOGS
    }
}
