using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NorveRel.MultiMap
{
    /// <summary>
    /// A small sample of a column's values, used to size the column: it keeps at most the given
    /// number of values and, once full, keeps the longest ones seen.
    /// </summary>
    public class SampleValuesCollection : Collection<string>, ICloneable
    {
        private readonly int maxValues;

        public SampleValuesCollection(int maxValues)
        {
            this.maxValues = maxValues;
        }

        public void AddRange(IEnumerable<string> values)
        {
            foreach (var value in values)
                Add(value);
        }

        protected override void InsertItem(int index, string item)
        {
            if (Count < maxValues)
            {
                base.InsertItem(index, item);
                return;
            }
            // Full: the new value replaces the shortest kept value if it is longer.
            int shortest = -1;
            for (int i = 0; i < Count; i++)
            {
                if (shortest < 0 || Length(this[i]) < Length(this[shortest]))
                    shortest = i;
            }
            if (shortest >= 0 && Length(item) > Length(this[shortest]))
                SetItem(shortest, item);
        }

        private static int Length(string value) => value?.Length ?? 0;

        public object Clone()
        {
            var copy = new SampleValuesCollection(maxValues);
            foreach (var value in this)
                copy.Add(value);
            return copy;
        }
    }
}
