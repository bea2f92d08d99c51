/*
 * Stores per-nucleotide values keyed by position and lets callers read, filter, merge and remove
 * them as any numeric type, converting with Convert.ChangeType when the requested type differs
 * from the stored one. The base uses a plain Dictionary; NucCoverage and the two sorted variants
 * pass in a SparseSortedList and report IsSorted as true, and the sorted variants take bulk paths
 * in Remove and Merge when store and data match.
 */
using Qualara.Collections.Generic;
using Qualara.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.SnpModels
{
    public class NucQuantCollection<TN>: INucQuantCollection, INucQuantLookup
    {
        public IDictionary<int, TN> Coverage { get; protected internal set; }

        public NucQuantCollection(): this(new Dictionary<int, TN>())
        {
        }

        protected NucQuantCollection(IDictionary<int, TN> coverage)
        {
            Coverage = coverage;
        }

        /// <summary>
        /// Exposes the same store untyped, for callers that cast it back themselves.
        /// </summary>
        public object RawCoverage => Coverage;
    
        public IEnumerable<KeyValuePair<int, T>> GetCoverage<T>(Interval viewportNucs)
        {
            return CastCoverage<T,TN>(Coverage, viewportNucs);
        }

        public bool TryGetValue<T>(int key, out T value)
        {
            // On a hit the stored value is converted to T, so a stored byte 200 read as float
            // gives 200f; a miss returns false and default(T).
            if (Coverage.TryGetValue(key, out var v))
            {
                value = (T)Convert.ChangeType(v, typeof(T));
                return true;
            }
            value = default(T);
            return false;
        }

        public static IEnumerable<KeyValuePair<int, T>> CastCoverage<T,T2>(IEnumerable<KeyValuePair<int, T2>> coverage, Interval viewportNucs)
        {
            // When T equals the stored type the sequence is cast without copying; otherwise every
            // kept pair is converted lazily as it is enumerated. Both viewport ends are inclusive:
            // for Left 10 and Right 20, keys 10 and 20 are kept and 9 and 21 dropped.
            var t = typeof(T);

            if (t == typeof(T2))
            {
                var coverageT = (IEnumerable<KeyValuePair<int, T>>) coverage;
                return Interval.IsNullOrEmpty(viewportNucs) ? coverageT : coverageT.Where(kvp => kvp.Key >= viewportNucs.Left && kvp.Key <= viewportNucs.Right);
            }
        
            // A null or empty viewport skips filtering here, as in the same-type branch.
            var filtered = Interval.IsNullOrEmpty(viewportNucs) ? coverage : coverage.Where(kvp => kvp.Key >= viewportNucs.Left && kvp.Key <= viewportNucs.Right);
            return filtered.Select(kvp => new KeyValuePair<int, T>(kvp.Key, (T) Convert.ChangeType(kvp.Value, t)));
        }

        public virtual void Remove(Interval range)
        {
            // Keys are collected into a list first so the store isn't modified while its keys are
            // being enumerated.
            var keysToRemove = Coverage.Keys.Where(range.Contains).ToList();
            foreach (var key in keysToRemove)
            {
                Coverage.Remove(key);
            }
        }

        public virtual void Merge<T>(Interval nucRange, IEnumerable<KeyValuePair<int, T>> nucData)
        {
            // Writes each pair over any existing value at that key, so later pairs win; data not
            // already of the stored type is converted one by one, so an int 300 merged into byte
            // coverage throws OverflowException.
            if (nucData is IEnumerable<KeyValuePair<int, TN>> nucDataT)
            {
                foreach (var kvp in nucDataT)
                {
                    Coverage[kvp.Key] = kvp.Value;
                }
            }
            else
            {
                var tn = typeof(TN);
                foreach (var kvp in nucData)
                {
                    Coverage[kvp.Key] = (TN) Convert.ChangeType(kvp.Value, tn);
                }        
            }
        }

        /// <summary>
        /// Reported false here; subclasses that build on a SparseSortedList override it to true.
        /// </summary>
        public virtual bool IsSorted => false;
    }

    public class NucCoverage : NucQuantCollection<byte>
    {
        public NucCoverage(): base(new SparseSortedList<byte>())
        {
        }

        public NucCoverage(IDictionary<int, byte> coverage): base(coverage)
        {
        }

        public IEnumerable<KeyValuePair<int, byte>> GetCoverage()
        {
            return Coverage;
        }

        public bool TryGetCoverage(int key, out byte value)
        {
            return Coverage.TryGetValue(key, out value);
        }

        public override bool IsSorted => true;
    }

    /// <summary>
    /// Uses the base plain Dictionary, so unlike the other subclasses it stays unsorted.
    /// </summary>
    public class NucExpression : NucQuantCollection<float>
    {
        public NucExpression()
        {
        }

        public IEnumerable<KeyValuePair<int, float>> GetCoverage()
        {
            return Coverage;
        }

        public bool TryGetCoverage(int key, out float value)
        {
            return Coverage.TryGetValue(key, out value);
        }
    }

    public class SortedNucExpression : NucQuantCollection<float>
    {
        public SortedNucExpression() : base(new SparseSortedList<float>())
        {
        }
    
        public virtual IEnumerable<KeyValuePair<int, float>> GetCoverage()
        {
            return Coverage;
        }
    
        public virtual bool TryGetCoverage(int key, out float value)
        {
            return Coverage.TryGetValue(key, out value);
        }

        public override void Remove(Interval range)
        {
            // Removes the whole span from Left to Right in one range call when the store is a
            // SparseSortedList, falling back to key-by-key removal otherwise.
            if (Coverage is SparseSortedList<float> coverageList)
            {
                coverageList.RemoveRange(range.Left, range.Right);
            }
            else
            {
                base.Remove(range);
            }
        }

        public override void Merge<T>(Interval nucRange, IEnumerable<KeyValuePair<int, T>> nucData)
        {
            // The bulk AddRange path needs both a SparseSortedList store and float data; anything
            // else, such as int data, goes through the base per-key conversion.
            if (Coverage is SparseSortedList<float> coverageList && nucData is IEnumerable<KeyValuePair<int, float>> dataT)
            {
                coverageList.AddRange(nucRange, dataT);
            }
            else
            {
                base.Merge(nucRange, nucData);
            }
        }

        public override bool IsSorted => true;
    }

    public class SortedNucExpressionD : NucQuantCollection<double>
    {
        public SortedNucExpressionD() : base(new SparseSortedList<double>())
        {
        }
    
        public virtual IEnumerable<KeyValuePair<int, double>> GetCoverage()
        {
            return Coverage;
        }

        public override void Remove(Interval range)
        {
            if (Coverage is SparseSortedList<double> coverageList)
            {
                coverageList.RemoveRange(range.Left, range.Right);
            }
            else
            {
                base.Remove(range);
            }
        }

        public override void Merge<T>(Interval nucRange, IEnumerable<KeyValuePair<int, T>> nucData)
        {
            // Same dispatch as SortedNucExpression, for double values: only double data reaches
            // the bulk AddRange.
            if (Coverage is SparseSortedList<double> coverageList && nucData is IEnumerable<KeyValuePair<int, double>> dataT)
            {
                coverageList.AddRange(nucRange, dataT);
            }
            else
            {
                base.Merge(nucRange, nucData);
            }
        }

        public override bool IsSorted => true;
    }
}
