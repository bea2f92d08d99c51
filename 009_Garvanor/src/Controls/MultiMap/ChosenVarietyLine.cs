using Qualara.Db;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
    /// <summary>
    /// A line that the multi map displays. Two of them are equal when they hold the same line.
    /// </summary>
    public class ChosenVarietyLine
    {
        public readonly VarietyLine Line;

        public ChosenVarietyLine(VarietyLine line)
        {
            Line = line;
        }

        public NumId LineId => Line.LineId;

        public override bool Equals(object obj) => obj is ChosenVarietyLine other && Equals(Line, other.Line);

        public override int GetHashCode() => Line?.GetHashCode() ?? 0;

        public override string ToString() => Line?.ToString() ?? string.Empty;
    }
}
