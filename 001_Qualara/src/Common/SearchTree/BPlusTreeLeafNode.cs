/*
 * Keeps a B+ tree leaf: a list of keys, a parallel list of values where Values[i] belongs to
 * Keys[i], and a Next link to a following leaf. The constructors check that both lists are present
 * and equal in length. The string forms print each pair as key->value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Common.SearchTree
{
    public class BPlusTreeLeafNode<TKey, TValue> : BPlusTreeNodeBase<TKey>
        where TKey : struct, IComparable, IComparable<TKey>, IEquatable<TKey>
        where TValue : class
    {
        #region Properties

        public override bool IsLeaf => true;

        public IList<TValue> Values { get; private set; }

        /// <summary>
        /// Null when this leaf is last or not linked.
        /// </summary>
        public BPlusTreeLeafNode<TKey, TValue> Next { get; set; }

        #endregion Properties



        #region Constructors

        public BPlusTreeLeafNode(IList<TKey> keys, IList<TValue> values, BPlusTreeLeafNode<TKey, TValue> next = null) : base(keys)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // Equal counts keep the index pairing that ToString relies on; Zip would otherwise
            // stop at the shorter list.
            if (keys.Count != values.Count)
            {
                throw new ArgumentException("Dimension mismatches.");
            }

            // The given list is stored as is, so later changes by the caller show up in this node.
            Values = values;
            Next = next;
        }

        /// <summary>
        /// Copies the pairs into two new lists, so this node owns its lists, unlike with the first
        /// constructor.
        /// </summary>
        public BPlusTreeLeafNode(IList<KeyValuePair<TKey, TValue>> keyValuePairs, BPlusTreeLeafNode<TKey, TValue> next = null) : this(keyValuePairs.Select(x => x.Key).ToList(), keyValuePairs.Select(x => x.Value).ToList(), next)
        {
            if (keyValuePairs == null)
            {
                throw new ArgumentNullException("keyValuePairs");
            }
        }

        public BPlusTreeLeafNode() : this(new List<TKey>(), new List<TValue>(), null)
        {
        }

        #endregion Constructors



        #region Methods

        public override string ToString()
        {
            // Example: keys [1, 2] and values "a", "b" give "1->a, 2->b". A null value prints as
            // nothing after the arrow.
            var ss = Keys.Zip(Values, (key, value) => key.ToString() + "->" + value);
            return string.Join(", ", ss);
        }

        public override void ToString(ref System.Text.StringBuilder stringBuilder, int level)
        {
            // Indents two spaces per level and adds no line break; callers put line breaks between
            // nodes.
            stringBuilder.AppendFormat("{0}{1}", string.Concat(Enumerable.Repeat("  ", level).ToArray()), this.ToString());
        }

        #endregion Methods
    }
}
