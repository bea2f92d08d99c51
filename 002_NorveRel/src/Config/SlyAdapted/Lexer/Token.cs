using System;
using System.Globalization;

namespace NorveRel.Config.SlyAdapted.Lexer
{
    /// <summary>
    /// Where a token starts in the source: the character index, and the 0-based line and column.
    /// </summary>
    public class TokenPosition
    {
        public int Index { get; }
        public int Line { get; }
        public int Column { get; }

        public TokenPosition(int index, int line, int column)
        {
            Index = index;
            Line = line;
            Column = column;
        }

        public override string ToString() => $"line {Line}, column {Column}";
    }

    /// <summary>
    /// A token read by a lexer: its kind, its text and where it starts. The typed values read the
    /// text with the invariant culture and are null when it does not parse.
    /// </summary>
    public class Token<T>
    {
        public T TokenId { get; }
        public string Value { get; }
        public TokenPosition Position { get; }
        public char StringDelimiter { get; }
        public CommentType CommentType { get; }

        public Token(T tokenId, string value, TokenPosition position, char stringDelimiter = '"', CommentType commentType = CommentType.No)
        {
            TokenId = tokenId;
            Value = value;
            Position = position;
            StringDelimiter = stringDelimiter;
            CommentType = commentType;
        }

        /// <summary>The text without the string delimiters around it, where it has them.</summary>
        public string StringWithoutQuotes
        {
            get
            {
                var value = Value;
                if (value != null && value.Length >= 2 && value[0] == StringDelimiter && value[value.Length - 1] == StringDelimiter)
                    return value.Substring(1, value.Length - 2);
                return value;
            }
        }

        public int? IntValue => int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;

        public double? DoubleValue => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;

        public bool? BoolValue => bool.TryParse(Value, out var v) ? v : null;

        public override string ToString() => $"{TokenId} [{Value}] at {Position}";
    }
}
