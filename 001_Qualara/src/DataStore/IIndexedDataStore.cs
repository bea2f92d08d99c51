/*
 * Data store that can create indexes, either by name or by parent item type.
 */
using System;

namespace Qualara.DataStore
{
    public interface IIndexedDataStore : IDataStore
    {
        IDataStoreIndex CreateIndex(string name);
        IDataStoreIndex CreateIndex(Type parentItemType);
    }
}
