namespace Qualara.DataStore
{
    /// <summary>
    /// A named secondary index that groups items under index keys.
    /// </summary>
    public interface IDataStoreIndex
    {
        string Name { get; }
        int Count { get; }
        void Add<TIndexKey, TItemKey, TItemValue>(TIndexKey indexKey, TItemKey itemKey, TItemValue item);
        /// <summary>
        /// Flushes the items held under a single index key.
        /// </summary>
        void Flush<TIndexKey>(TIndexKey key);
        void Clean();               // removes all items in the index
        void Reset();               // removes all items in the index
    }
}
