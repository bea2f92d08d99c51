using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NorveRel.Config.SlyAdapted.Lexer
{
    /// <summary>
    /// Gives the pattern of a token kind, on the field of the token enumeration.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class LexemeAttribute : Attribute
    {
        public string Pattern { get; }
        public bool IsSkippable { get; set; }

        public LexemeAttribute(string pattern)
        {
            Pattern = pattern;
        }
    }

    /// <summary>
    /// A token kind and the regular expression that matches it; skipped tokens (white space,
    /// comments) are matched but not returned.
    /// </summary>
    public class TokenDefinition<T>
    {
        public T TokenId { get; }
        public Regex Regex { get; }
        public bool IsIgnored { get; }

        public TokenDefinition(T tokenId, string pattern, bool isIgnored = false)
        {
            TokenId = tokenId;
            Regex = new Regex(@"\G(?:" + pattern + ")", RegexOptions.Compiled);
            IsIgnored = isIgnored;
        }
    }

    /// <summary>
    /// A lexer built from token definitions: at each position the first definition that matches
    /// gives the token. Text that no definition matches throws.
    /// </summary>
    public class GenericLexer<IN> : ILexer<IN> where IN : struct
    {
        private readonly List<TokenDefinition<IN>> definitions = new List<TokenDefinition<IN>>();

        public void AddDefinition(TokenDefinition<IN> tokenDefinition)
        {
            definitions.Add(tokenDefinition);
        }

        public IEnumerable<Token<IN>> Tokenize(string source)
        {
            int index = 0, line = 0, column = 0;
            while (index < source.Length)
            {
                System.Text.RegularExpressions.Match match = null;
                TokenDefinition<IN> definition = null;
                foreach (var d in definitions)
                {
                    var m = d.Regex.Match(source, index);
                    if (m.Success && m.Length > 0)
                    {
                        match = m;
                        definition = d;
                        break;
                    }
                }
                if (match == null)
                    throw new FormatException($"Unrecognized text at line {line}, column {column}");
                if (!definition.IsIgnored)
                    yield return new Token<IN>(definition.TokenId, match.Value, new TokenPosition(index, line, column));
                foreach (char c in match.Value)
                {
                    if (c == '\n') { line++; column = 0; }
                    else column++;
                }
                index += match.Length;
            }
        }
    }
}
