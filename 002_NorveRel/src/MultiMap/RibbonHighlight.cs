/*
 * Names a highlighted ribbon by value; two are equal when they join the same line pair and share a
 * cluster number.
 */
using System;

namespace NorveRel.MultiMap
{
    /// <summary>
    /// A ribbon picked out by the pair of lines it joins and its cluster number.
    /// </summary>
    public class RibbonHighlight : IEquatable<RibbonHighlight>
    {
        public readonly ConnectorSetKey Lines;
        public readonly int ClusterNo;

        public RibbonHighlight(ConnectorSetKey lines, int clusterNo)
        {
            Lines = lines;
            ClusterNo = clusterNo;
        }

        public bool Equals(RibbonHighlight other)
        {
            if (ReferenceEquals(null, other)) return false;
            // && binds tighter than ||, so distinct instances are equal only when ClusterNo and
            // Lines both match.
            return ReferenceEquals(this, other) || ClusterNo == other.ClusterNo && Lines.Equals(other.Lines);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RibbonHighlight);
        }

        public override int GetHashCode()
        {
            // * binds before ^, so the line pair's hash is multiplied by 397 before ClusterNo is
            // mixed in.
            return Lines.GetHashCode() * 397 ^ ClusterNo;
        }
    }
}
