/*
 * Keeps an R-tree leaf: interval keys with a parallel list of values, where Values[i] goes with
 * Keys[i]. RTree search yields Values[i] when Keys[i] overlaps the query range. One string form
 * shows the node alone; the other indents it within a tree print.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Qualara.Common.SearchTree
{
    public class RTreeLeafNode<TKey, TValue> : RTreeNodeBase<TKey> where TKey : IComparable, IComparable<TKey>, IEquatable<TKey> where TValue : class
    {
        #region Properties

        public IList<TValue> Values { get; private set; }

        public override bool IsLeaf => true;

        #endregion Properties



        #region Constructors

        public RTreeLeafNode(IInterval<TKey> bound, IList<IInterval<TKey>> keys, IList<TValue> values) : base(bound, keys)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // The equal count keeps the index pairing that search and both string forms use.
            if (this.N != values.Count)
            {
                throw new ArgumentException("Values must have matching keys.");
            }

            Values = values;
        }

        #endregion Constructors



        #region Methods

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            // The doubled brace writes one literal "{".
            stringBuilder.AppendFormat("{0}: {{", this.Bound);
            for (var i = 0; i < this.N; i++)
            {
                stringBuilder.AppendFormat("{0}, ", this.Values[i]);
            }

            // Drops the trailing ", " after the last value. With values a and b the result ends
            // "{a, b}"; with none it ends "{}".
            if (this.N > 0)
            {
                stringBuilder.Remove(stringBuilder.Length - 2, 2);
            }

            stringBuilder.Append("}");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes the indentation, the bound in brackets and the key:value pairs, but no line
        /// break; the parent node adds one before each child.
        /// </summary>
        public override void ToString(ref System.Text.StringBuilder stringBuilder, int level)
        {
            stringBuilder.Append(string.Concat(Enumerable.Repeat("  ", level).ToArray()));
            stringBuilder.AppendFormat("[{0}]", this.Bound);
            for (var i = 0; i < this.N; i++)
            {
                stringBuilder.AppendFormat("{0}:{1}, ", this.Keys[i], this.Values[i]);
            }

            if (this.N > 0)
            {
                stringBuilder.Remove(stringBuilder.Length - 2, 2);
            }
        }

        #endregion Methods
    }
}
