using System;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
    /// <summary>
    /// One cell of a synteny matrix: the line across (FromLine) and the line down (ToLine). Cells
    /// are equal when their keys are.
    /// </summary>
    public struct VarietyLineCell : IEquatable<VarietyLineCell>
    {
        public readonly IVarietyLine FromLine;
        public readonly IVarietyLine ToLine;

        public VarietyLineCell(IVarietyLine fromLine, IVarietyLine toLine)
        {
            FromLine = fromLine;
            ToLine = toLine;
        }

        public ConnectorSetKey Key => new ConnectorSetKey(FromLine, ToLine);

        public bool Equals(VarietyLineCell other) => Key.Equals(other.Key);

        public override bool Equals(object obj) => obj is VarietyLineCell other && Equals(other);

        public override int GetHashCode() => Key.GetHashCode();
    }
}
