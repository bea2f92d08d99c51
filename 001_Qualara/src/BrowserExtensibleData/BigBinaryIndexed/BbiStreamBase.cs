using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
    /// <summary>
    /// Bigbed and BigWig are big binary indexed format. They have similar underlying data structure.
    /// </summary>
    public abstract class BbiStreamBase
    {
        /// <summary>
        /// The stream that section reads seek into. It must stay open while search results are
        /// enumerated.
        /// </summary>
        public System.IO.Stream Input { get; set; }

        public BbiStreamHeader BbiStreamHeader { get; set; }

        public IEnumerable<ZoomLevel> ZoomLevels { get; set; }

        public string AutoSql { get; set; }

        public TotalSummary TotalSummary { get; set; }

        public Qualara.Common.SearchTree.BPlusTree<int, BTreeNodeValue> BPlusTree { get; set; }

        public Qualara.Common.SearchTree.RPlusTree<IndexedMapPosition, RTreeNodeValue> RPlusTree { get; set; }

        /// <summary>
        /// Maps the integer map indexes used in the trees back to map names.
        /// </summary>
        public IDictionary<int, string> IndexToMapMapping { get; set; }
    }
}
