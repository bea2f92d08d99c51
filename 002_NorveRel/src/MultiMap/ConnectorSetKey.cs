/*
 * Keys an unordered pair of lines. The constructor rejects null lines, and Equals accepts the pair
 * in either order. The hash XORs both lines' hashes, which gives the same value for A x B and B x
 * A and keeps equal keys in the same hash bucket.
 */
using System;
using JetBrains.Annotations;

namespace NorveRel.MultiMap
{
    public struct ConnectorSetKey : IEquatable<ConnectorSetKey>
    {
        [NotNull] public readonly IVarietyLine FromLine;
        [NotNull] public readonly IVarietyLine ToLine;

        public ConnectorSetKey([NotNull] IVarietyLine fromLine,
            [NotNull] IVarietyLine toLine)
        {
            if (fromLine == null) throw new ArgumentNullException("fromLine");
            if (toLine == null) throw new ArgumentNullException("toLine");
            FromLine = fromLine;
            ToLine = toLine;
        }

        public bool Equals(ConnectorSetKey other)
        {
            return Equals(FromLine, other.FromLine) && Equals(ToLine, other.ToLine) 
                || Equals(FromLine, other.ToLine) && Equals(ToLine, other.FromLine);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return obj is ConnectorSetKey && Equals((ConnectorSetKey)obj);
        }

        public override int GetHashCode()
        {
            // XOR also makes a line paired with itself hash to zero.
            return (FromLine.GetHashCode() ^ ToLine.GetHashCode());
        }

        public override string ToString()
        {
            return $"{FromLine} x {ToLine}";
        }

        /// <summary>
        /// True when the line equals either end, using the lines' own Equals.
        /// </summary>
        public bool Involves(IVarietyLine line)
        {
            return Equals(FromLine, line) || Equals(ToLine,line);
        }
    }
}
