/*
 * List that raises ListChanged, takes bulk adds and removals, and brackets batches of changes
 * between BeginUpdate and EndUpdate.
 */
using System.Collections;
using System.ComponentModel;

namespace Qualara.Collections.Generic
{
    public interface IObservableList
    {
        event ListChangedEventHandler ListChanged;

        void BeginUpdate();
        void EndUpdate();
        void AddRange(IEnumerable items);
        int RemoveRange(IEnumerable items);
    }
}
