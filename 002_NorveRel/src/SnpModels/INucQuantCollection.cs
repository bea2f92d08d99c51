/*
 * Store of per-nucleotide quantities. INucQuantLookup reads one value by int key or all values
 * within a range. INucQuantCollection adds removing a range and merging data for a range. The
 * value type is chosen by the generic parameter on each call.
 */
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Common;
using JetBrains.Annotations;

namespace NorveRel.SnpModels
{
    public interface INucQuantCollection : INucQuantLookup
    {
        /// <summary>
        /// An escape hatch to expose the strongly typed internals.
        /// </summary>
        object RawCoverage { get; }

        void Remove(Interval range);
        /// <summary>
        /// Takes the range the data covers together with int-keyed values for that range.
        /// </summary>
        void Merge<T>(Interval nucRange, IEnumerable<KeyValuePair<int, T>> nucData);
    }

    public interface INucQuantLookup
    {
        bool TryGetValue<T>(int key, out T value);
        IEnumerable<KeyValuePair<int, T>> GetCoverage<T>(Interval viewportNucs);
    }
}
