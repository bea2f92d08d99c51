namespace Qualara.Collections.Generic
{
    /// <summary>
    /// One slice of a table, with cells addressed by key.
    /// </summary>
    public interface ITableSlice<TKey, TCell>
    {
        // Allows the individual cells in the table slice to be
        // accessed by their key.
        TCell this[TKey key] { get; set; }
    }
}
