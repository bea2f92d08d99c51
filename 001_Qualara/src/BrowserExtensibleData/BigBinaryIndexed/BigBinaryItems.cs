using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
    /// <summary>
    /// A BED item read from a BigBed file, numbered by Index in the order read.
    /// </summary>
    public class BigBedItem : BedItem, IBigBedItem
    {
        public BigBedItem(int index, string mapName, int start, int end) : base(mapName, start, end)
        {
            Index = index;
        }

        public int Index { get; set; }

        public string ToFieldsString() => BigBedFields.Of(this);
    }

    public class StandardBigBedItem : StandardBedItem, IBigBedItem
    {
        public StandardBigBedItem(int index, string mapName, int start, int end, string name, int score, char strand, int thickStart,
            int thickEnd, Color color, IList<Block> blocks) : base(mapName, start, end, name, score, strand, thickStart, thickEnd, color, blocks)
        {
            Index = index;
        }

        public int Index { get; set; }

        public string ToFieldsString() => BigBedFields.Of(this);
    }

    public class BigBedDetailItem : BedDetailItem, IBigBedItem
    {
        public BigBedDetailItem(int index, string mapName, int start, int end, string linkId, string description)
            : base(mapName, start, end, linkId, description)
        {
            Index = index;
        }

        public int Index { get; set; }

        public string ToFieldsString() => BigBedFields.Of(this);
    }

    public class CustomBigBedItem : CustomBedItem, IBigBedItem
    {
        public CustomBigBedItem(int index, string mapName, int start, int end, IList<string> fields) : base(mapName, start, end, fields)
        {
            Index = index;
        }

        public int Index { get; set; }

        public string ToFieldsString() => BigBedFields.Of(this);
    }

    internal static class BigBedFields
    {
        /// <summary>
        /// The item as its BED line: the item's own text, tab-separated.
        /// </summary>
        public static string Of(BedItem item) => item.ToString();
    }

    /// <summary>
    /// The items of one data section of a BigBed file, all on one map, from Start to End.
    /// </summary>
    public class BigBedItemSection : IEnumerable<IBigBedItem>
    {
        private readonly IList<IBigBedItem> items;

        public BigBedItemSection(IDictionary<int, string> indexToMapMapping, int mapIndex, int start, int end, IList<IBigBedItem> items)
        {
            MapIndex = mapIndex;
            string name;
            MapName = indexToMapMapping.TryGetValue(mapIndex, out name) ? name : null;
            Start = start;
            End = end;
            this.items = items;
        }

        public int MapIndex { get; }
        public string MapName { get; }
        public int Start { get; }
        public int End { get; }

        public IEnumerator<IBigBedItem> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A value over a region, read from a BigWig file, on the map with the given index.
    /// </summary>
    public class BigWigItem : WigItem, IIndexedMapRegion
    {
        public BigWigItem(int index, string mapName, int start, int end, float value) : base(mapName, start, end, value)
        {
            Index = index;
        }

        public int Index { get; }
    }

    /// <summary>
    /// One data section of a BigWig file: the items of the WIG section it holds, on the map with
    /// the given index.
    /// </summary>
    public abstract class BigWigItemSectionBase : WigItemSectionBase
    {
        private readonly WigItemSectionBase section;

        protected BigWigItemSectionBase(int mapIndex, WigItemSectionBase section) : base(section.Key)
        {
            MapIndex = mapIndex;
            this.section = section;
        }

        public int MapIndex { get; }

        public override IEnumerator<WigItem> GetEnumerator() => section.GetEnumerator();

        public override string ToString() => section.ToString();
    }

    public class FixedStepBigWigItemSection : BigWigItemSectionBase
    {
        public FixedStepBigWigItemSection(int mapIndex, string mapName, int start, int step, int span, IEnumerable<float> values)
            : base(mapIndex, new FixedStepWigItemSection(mapName, start, step, span, values))
        {
        }
    }

    public class VariableStepBigWigItemSection : BigWigItemSectionBase
    {
        public VariableStepBigWigItemSection(int mapIndex, string mapName, int span, IEnumerable<KeyValuePair<int, float>> startValuePairs)
            : base(mapIndex, new VariableStepWigItemSection(mapName, span, startValuePairs))
        {
        }
    }

    public class BedGraphBigWigItemSection : BigWigItemSectionBase
    {
        public BedGraphBigWigItemSection(int mapIndex, string mapName, IEnumerable<BigWigItem> items)
            : base(mapIndex, new BedGraphWigItemSection(mapName, items))
        {
        }
    }
}
