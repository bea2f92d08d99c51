namespace NorveRel.Files
{
    /// <summary>
    /// Enumeration of valid statuses for an ExternalFileRecord.
    /// </summary>
    public enum FileStatus
    {
        /// <summary>
        /// This record is new - it hasn't been started yet.
        /// </summary>
        NEW,

        /// <summary>
        /// This record is currently being loaded.
        /// </summary>
        LOADING,

        /// <summary>
        /// This record has been loaded successfully.
        /// </summary>
        COMPLETE,

        /// <summary>
        /// This record has been removed (perhaps the user deleted it, or it wasn't selected for loading).
        /// </summary>
        REMOVED,

        /// <summary>
        /// An error occurred while loading this record.
        /// </summary>
        ERROR,

        /// <summary>
        /// The file this record represents doesn't exist anymore.
        /// </summary>
        MISSING,

        /// <summary>
        /// The user cancelled the loading of this file.
        /// </summary>
        CANCELLED
    }
}
