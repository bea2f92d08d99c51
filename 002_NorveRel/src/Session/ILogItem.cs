namespace NorveRel.Session
{
    /// <summary>
    /// An item that the session logger batches and the session DAO records: a user event, an
    /// exception or a performance measure.
    /// </summary>
    public interface ILogItem
    {
    }
}
