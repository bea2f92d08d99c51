namespace NorveRel.Export
{
    /// <summary>
    /// Defines the possible statuses for an export task
    /// </summary>
    public enum ExportTaskStatus
    {
        /// <summary>
        /// Implicit values run from 0 to 4, so PENDING is the default status.
        /// </summary>
        PENDING,
        BUSY,
        COMPLETE,
        ERROR,
        CANCELLED
    }
}
