/*
 * Searches the R+ tree for a region, then lazily reads each hit from Input as a BigWig section;
 * Input, header and map names must be set before enumerating.
 */
using System.Collections.Generic;
using System.Linq;

namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
    public sealed class BigWigStream: BbiStreamBase
    {
        public IEnumerable<BigWigItemSectionBase> GetBigWigItemSections(SpanningIndexedMapRegion region)
        {
            return RPlusTree.Search(region).Select(value => 
                BbiStreamReader.ReadBigWigItemSection(region, Input, value, true, BbiStreamHeader.UncompressedBufferSize, IndexToMapMapping));
        }
    }
}
