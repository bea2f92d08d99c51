using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Common.SearchTree
{
    /// <summary>
    /// Represents the base class of nodes of R-tree.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    public abstract class RTreeNodeBase<TKey> : SearchTreeNodeBase, IComparable, IComparable<RTreeNodeBase<TKey>>, IEquatable<RTreeNodeBase<TKey>> where TKey : IComparable, IComparable<TKey>, IEquatable<TKey>
    {
        #region Properties

        /// <summary>
        /// When built from keys, Bound spans the smallest Start to the largest End of those keys.
        /// </summary>
        public IInterval<TKey> Bound { get; private set; }

        public IList<IInterval<TKey>> Keys { get; private set; }

        public int N => Keys.Count;

        #endregion Properties



        #region Constructors

        protected RTreeNodeBase(IInterval<TKey> bound, IList<IInterval<TKey>> keys)
        {
            if (bound == null)
            {
                throw new ArgumentNullException("bound");
            }

            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            Bound = bound;
            Keys = keys;
        }

        protected RTreeNodeBase(IInterval<TKey> bound)
        {
            if (bound == null)
            {
                throw new ArgumentNullException("bound");
            }

            Bound = bound;
            Keys = new List<IInterval<TKey>>();
        }

        /// <summary>
        /// An empty key list makes GetBound return null, so Bound is null here, unlike in the other
        /// constructors, which reject a null bound.
        /// </summary>
        protected RTreeNodeBase(IList<IInterval<TKey>> keys)
        {
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            Bound = GetBound(keys);
            Keys = keys;
        }

        #endregion Constructors



        #region Static Methods

        /// <summary>
        /// Get the bound of the specified key list.
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        protected static IInterval<TKey> GetBound(IList<IInterval<TKey>> keys)
        {
            // Null or empty input gives null, not an empty interval.
            if (keys == null || keys.Count == 0)
            {
                return null;
            }

            // Starts from a new interval, so widening Start and End never changes keys[0]. For
            // example, keys [3,5], [1,4] and [2,7] give [1,7].
            IInterval<TKey> bound = new Interval<TKey>(keys[0].Start, keys[0].End);
            foreach (var key in keys.Skip(1))
            {
                if (bound.Start.CompareTo(key.Start) > 0)
                {
                    bound.Start = key.Start;
                }

                if (bound.End.CompareTo(key.End) < 0)
                {
                    bound.End = key.End;
                }
            }

            return bound;
        }

        #endregion Static Methods



        #region Methods

        /// <summary>
        /// Compares this instance to a specified object and returns an indication of their relative values.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(object other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            if (!(other is RTreeNodeBase<TKey>))
            {
                throw new InvalidCastException("The 'other' argument is not a RTreeNode object.");
            }

            return CompareTo(other as RTreeNodeBase<TKey>);
        }

        /// <summary>
        /// Compares this instance to a specified object and returns an indication of their relative values.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(RTreeNodeBase<TKey> other) => this.Bound.CompareTo(other.Bound);

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(RTreeNodeBase<TKey> other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality is by Bound only, so two distinct nodes with the same Bound are equal.
            return this.Bound.Equals(other.Bound);
        }

        #endregion Methods
    }
}
