/*
 * Sorted list whose index-keyed pairs are read within the range given to SetViewport, with an
 * optional index margin.
 */
using System.Collections.Generic;

namespace Qualara.Collections.Generic
{
    public interface ISparseSortedList
    {
        void SetViewport(int from, int to, int indexMargin = 0);
        IEnumerable<KeyValuePair<int, T>> GetPairsInViewport<T>();
    }
}
