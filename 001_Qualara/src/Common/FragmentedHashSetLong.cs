/*
 * A set of longs split across a power-of-two number of HashSet fragments, each value placed by its
 * low bits. The constructor derives the fragment count from fragmentsMinCount and builds a bit
 * mask. Add, Remove and Contains all route through that mask, and Count sums the fragments on each
 * call. The nested enumerator walks the fragments in index order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Common {
    public class FragmentedHashSetLong : IEnumerable<long> {
        private readonly int fragmentsDividerBits;
        private readonly int fragmentsCount;
        private readonly int fragmentsModsBits;
        private readonly HashSet<long>[] data;

        public FragmentedHashSetLong(int fragmentsMinCount = 256) {
            fragmentsDividerBits = 1;
            // For 256 the loop stops at 8 bits because 256 >> 9 is 0, giving 256 fragments; inputs
            // up to 3 leave 1 bit and 2 fragments.
            while(fragmentsMinCount >> (fragmentsDividerBits + 1) > 0) {
                fragmentsDividerBits++;
            }
            fragmentsCount = 1 << fragmentsDividerBits;
            fragmentsModsBits = 0;
            for(int i = 0; i < fragmentsDividerBits; i++) {
                // Builds a mask of fragmentsDividerBits ones, e.g. 8 bits gives 255.
                fragmentsModsBits = (fragmentsModsBits << 1) | 1;
            }
            data = new HashSet<long>[fragmentsCount];
            for(int i = 0; i < fragmentsCount; i++) {
                data[i] = new HashSet<long>();
            }
        }

        public int Count {
            get { return data.Sum(h => h.Count); }
        }

        public bool IsReadOnly {
            get { return false; }
        }
        
        public bool Add(long item) {
            // The mask keeps only the low bits, so the index stays in range even for negatives: -1
            // & 255 is 255.
            long hash = item & fragmentsModsBits;
            return data[hash].Add(item);
        }

        public bool Remove(long item) {
            long hash = item & fragmentsModsBits;
            return data[hash].Remove(item);
        }

        public void Clear() {
            for(int i = 0; i < fragmentsCount; i++) {
                data[i].Clear();
            }
        }

        public bool Contains(long item) {
            long hash = item & fragmentsModsBits;
            return data[hash].Contains(item);
        }

        public IEnumerator<long> GetEnumerator() {
            return new FragmantedHashSetEnum(this);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return new FragmantedHashSetEnum(this);
        }

        public class FragmantedHashSetEnum : IEnumerator<long> {
            private int fragmentIndex;
            private FragmentedHashSetLong parent;
            /// <summary>
            /// Not readonly, because HashSet's enumerator is a struct and a readonly field would
            /// make MoveNext act on copies.
            /// </summary>
            private HashSet<long>.Enumerator enumerator;

            public FragmantedHashSetEnum(FragmentedHashSetLong parent) {
                this.parent = parent;
                Reset();
            }

            public long Current {
                get { return enumerator.Current; }
            }

            object IEnumerator.Current {
                get { return Current; }
            }

            public void Dispose() {
            }

            public bool MoveNext() {
                // When a fragment is exhausted, moves on to the next one, so empty fragments are
                // skipped; returns false only after the last fragment runs out.
                while(!enumerator.MoveNext()) {
                    if(fragmentIndex >= parent.fragmentsCount - 1) {
                        return false;
                    }
                    fragmentIndex++;
                    enumerator = parent.data[fragmentIndex].GetEnumerator();
                }
                return true;
            }

            public void Reset() {
                fragmentIndex = 0;
                enumerator = parent.data[0].GetEnumerator();
            }
        }
    }
}
