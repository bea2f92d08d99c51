/*
 * A region that also exposes a read-only integer index.
 */
using System;

namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
	public interface IIndexedMapRegion : IRegion
    {
        int Index { get; }
    }
}
