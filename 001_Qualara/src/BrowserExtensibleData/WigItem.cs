/*
 * Represents wiggle data values over map regions. WigItem is a public valued region, and
 * InnerWigItem is an internal interval-based one. The three section types group values for one map
 * name (the grouping Key) and expand them lazily into WigItem objects. Each section also renders
 * its own text form: bedGraph rows, fixedStep, or variableStep with a header line. Every
 * GetEnumerator and ToString call enumerates the stored sequence again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Qualara.Common;

namespace Qualara.BrowserExtensibleData
{
    public class WigItem : MapRegion, IValuedRegion<float>
    {
        public WigItem(string mapName, int start, int end, float value) : base(mapName, start, end)
        {
            Value = value;
        }

        public float Value { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", base.ToString(), Value);
        }
    }

    internal class InnerWigItem : Interval<int>, IValuedRegion<float>
    {
        public InnerWigItem(int start, int end, float value) : base(start, end)
        {
            Value = value;
        }

        /// <summary>
        /// Length is inclusive of both ends, so 5..7 has Length 3.
        /// </summary>
        public int Length
        {
            get { return End - Start + 1; }
        }

        public float Value { get; set; }
    }

    public abstract class WigItemSectionBase : IGrouping<string, WigItem>
    {
        /// <summary>
        /// The map name becomes the grouping Key that each derived section stamps on the WigItems
        /// it yields, so null is rejected here.
        /// </summary>
        protected WigItemSectionBase(string mapName)
        {
            if (mapName == null)
                throw new ArgumentNullException("mapName");

            Key = mapName;
        }

        public abstract IEnumerator<WigItem> GetEnumerator();

        public string Key { get; private set; }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class BedGraphWigItemSection : WigItemSectionBase
    {
        private readonly IEnumerable<IValuedRegion<float>> valuedRegions;

        public BedGraphWigItemSection(string mapName, IEnumerable<IValuedRegion<float>> valuedRegions)
            : base(mapName)
        {
            this.valuedRegions = valuedRegions;
        }

        /// <summary>
        /// Each region keeps its own Start, End and Value, and only the map name comes from the
        /// section.
        /// </summary>
        public override IEnumerator<WigItem> GetEnumerator()
        {
            return valuedRegions.Select(item => new WigItem(Key, item.Start, item.End, item.Value))
                .GetEnumerator();
        }

        /// <summary>
        /// Each line holds the key, start, end and invariant-culture value, tab-separated and
        /// ending in '\n'.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            foreach (IValuedRegion<float> value in valuedRegions)
            {
                sb.AppendFormat("{0}\t{1}\t{2}\t{3}\n", Key, value.Start, value.End,
                    value.Value.ToString(CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }
    }

    public class FixedStepWigItemSection : WigItemSectionBase
    {
        private readonly IEnumerable<float> values;

        public FixedStepWigItemSection(string mapName, int start, int step, int span, IEnumerable<float> values)
            : base(mapName)
        {
            Start = start;
            Step = step;
            Span = span;
            this.values = values;
        }

        public int Start { get; private set; }

        public int Step { get; private set; }

        public int Span { get; private set; }

        /// <summary>
        /// Item i covers Start + i*Step to Start + i*Step + Span. For example, start 100, step 10
        /// and span 5 give the third value the range 120..125.
        /// </summary>
        public override IEnumerator<WigItem> GetEnumerator()
        {
            return values.Select((item, index) => new WigItem(Key, Start + index * Step,
                Start + index * Step + Span, item)).GetEnumerator();
        }

        /// <summary>
        /// The span attribute is written only when Span is above 1. The header ends in '\n', while
        /// each value line uses AppendLine and so ends in Environment.NewLine.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("fixedStep");
            sb.AppendFormat(" chrom={0}", Key);
            sb.AppendFormat(" start={0}", Start);
            sb.AppendFormat(" step={0}", Step);
            if (Span > 1)
                sb.AppendFormat(" span={0}", Span);
            sb.Append('\n');

            foreach (float value in values)
            {
                sb.AppendLine(value.ToString(CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }
    }

    public class VariableStepWigItemSection : WigItemSectionBase
    {
        private readonly IEnumerable<KeyValuePair<int, float>> startValuePairs;

        public VariableStepWigItemSection(string mapName, int span,
            IEnumerable<KeyValuePair<int, float>> startValuePairs)
            : base(mapName)
        {
            Span = span;
            this.startValuePairs = startValuePairs;
        }

        public int Span { get; private set; }

        /// <summary>
        /// Each pair's key is the start position, and the end is that start plus Span.
        /// </summary>
        public override IEnumerator<WigItem> GetEnumerator()
        {
            return startValuePairs.Select(x => new WigItem(Key, x.Key, x.Key + Span, x.Value)).GetEnumerator();
        }

        public override string ToString()
        {
            var sb = new StringBuilder("variableStep");
            sb.AppendFormat(" chrom={0}", Key);
            // As in fixedStep, a span of 1 or less is left out of the header.
            if (Span > 1)
                sb.AppendFormat(" span={0}", Span);
            sb.Append('\n');

            foreach (var pair in startValuePairs)
            {
                // Values here are formatted with the invariant culture.
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}\t{1}\n", pair.Key, pair.Value);
            }

            return sb.ToString();
        }
    }
}
