namespace NorveRel
{
    /// <summary>
    /// Base class for generic DAO extension point
    /// </summary>
    public interface IDao
    {
        /// <summary>
        /// Whether the data source can currently be used.
        /// </summary>
        bool IsAvailable { get; }

        /// <summary>
        /// Returns whether reconnecting succeeded.
        /// </summary>
        bool Reconnect();
    }
}
