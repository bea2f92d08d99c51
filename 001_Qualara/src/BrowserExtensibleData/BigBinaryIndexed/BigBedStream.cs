/*
 * Searches the R+ tree for a region, then lazily reads each hit from Input as a BigBed section;
 * Input, header and map names must be set before enumerating.
 */
using System.Collections.Generic;
using System.Linq;

namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
    public sealed class BigBedStream: BbiStreamBase
    {
        public IEnumerable<BigBedItemSection> GetBigBedItemSections(SpanningIndexedMapRegion region)
        {
            return this.RPlusTree.Search(region).Select(value => 
                BbiStreamReader.ReadBigBedItemSection(region, Input, value, true, BbiStreamHeader.UncompressedBufferSize, IndexToMapMapping));
        }
    }
}
