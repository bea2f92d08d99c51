namespace NorveRel.DataParsers
{
    /// <summary>Enumeration of skipping types used by parsers.</summary>
    public enum SkipType
    {
        /// <summary>No skipping if type is specified if the parser data source requires it.</summary>
        None,

        /// <summary>Skip a line if type is specified one. The type depends on parser data source.</summary>
        SkipLine,

        /// <summary>Skip all data related to one MRNA object if type is specified one. 
        /// The type depends on parser data source.</summary>
        SkipMRNA
    }
}
