/*
 * Turns source text into a value in two passes: Parser.Parse tokenizes with its lexer, hands the
 * tokens to a syntax parser, then walks the tree and calls each rule's visitor with its children
 * already converted to the visitor's parameter types. The recursive-descent parser treats a
 * nonterminal's rules as ordered choices. While it fails, it records the furthest token index at
 * which a terminal was tried, with the kinds wanted there, and that becomes the single error when
 * the input does not fit. Lexer and syntax failures come back inside the result; exceptions from
 * visitor methods propagate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NorveRel.Config.SlyAdapted.Lexer;
using NorveRel.Config.SlyAdapted.Parser.Generator;
using NorveRel.Config.SlyAdapted.Parser.Syntax;

namespace NorveRel.Config.SlyAdapted.Parser.Parser
{
    /// <summary>A problem found in the input, with the 0-based line and column where it is.</summary>
    public class ParseError
    {
        public string ErrorMessage { get; protected set; }
        public int Line { get; protected set; }
        public int Column { get; protected set; }

        public ParseError(string errorMessage, int line, int column)
        {
            ErrorMessage = errorMessage;
            Line = line;
            Column = column;
        }
    }

    /// <summary>
    /// A token (or the end of the input, as a token with an empty value) that no rule allows where
    /// it stands, and the token kinds that would have been allowed there.
    /// </summary>
    public class UnexpectedTokenSyntaxError<T> : ParseError
    {
        public Token<T> UnexpectedToken { get; }
        public List<T> ExpectedTokens { get; }

        public UnexpectedTokenSyntaxError(Token<T> unexpectedToken, List<T> expectedTokens)
            : base(null, unexpectedToken.Position?.Line ?? 0, unexpectedToken.Position?.Column ?? 0)
        {
            UnexpectedToken = unexpectedToken;
            ExpectedTokens = expectedTokens;
            ErrorMessage = $"unexpected {(string.IsNullOrEmpty(unexpectedToken.Value) ? unexpectedToken.TokenId.ToString() : "\"" + unexpectedToken.Value + "\"")} at line {Line + 1}, column {Column + 1}"
                           + (expectedTokens.Count > 0 ? ", expecting " + string.Join(", ", expectedTokens) : "");
        }
    }

    /// <summary>The syntax tree of a parse, or the errors that stopped it.</summary>
    public class SyntaxParseResult<IN>
    {
        public ISyntaxNode<IN> Root { get; set; }
        public List<UnexpectedTokenSyntaxError<IN>> Errors { get; } = new List<UnexpectedTokenSyntaxError<IN>>();
        public bool IsError => Errors.Count > 0;
    }

    /// <summary>The value built from the input, or the errors found in it.</summary>
    public class ParseResult<IN, OUT>
    {
        public OUT Result { get; set; }
        public List<ParseError> Errors { get; } = new List<ParseError>();
        public bool IsError => Errors.Count > 0;
    }

    /// <summary>
    /// Parses a token list by recursive descent over an EBNF grammar. Each nonterminal tries its
    /// productions in order and takes the first that matches, going back when one fails; a
    /// repeated clause takes as many items as match. When the input does not fit, the error is
    /// reported at the furthest token reached, with the token kinds expected there.
    /// </summary>
    public class EbnfRecursiveDescentSyntaxParser<IN, OUT> : ISyntaxParser<IN, OUT> where IN : struct
    {
        private ParserConfiguration<IN, OUT> configuration;
        private IList<Token<IN>> tokens;
        /// <summary>
        /// Index of the furthest failed terminal, or -1 before any; with expectedAtFurthest it is
        /// state of the current Parse call, so one instance runs one parse at a time.
        /// </summary>
        private int furthest;
        private List<IN> expectedAtFurthest;

        public string StartingNonTerminal { get; set; }
        public bool LogParsing { get; set; }

        public void Init(ParserConfiguration<IN, OUT> configuration, string root)
        {
            this.configuration = configuration;
            // A null root falls back to the configuration's starting rule; a name passed to Parse
            // overrides both.
            StartingNonTerminal = root ?? configuration.StartingRule;
        }

        public SyntaxParseResult<IN> Parse(IList<Token<IN>> tokens, string startingNonTerminal = null)
        {
            this.tokens = tokens;
            furthest = -1;
            expectedAtFurthest = new List<IN>();
            var result = new SyntaxParseResult<IN>();
            var root = ParseNonTerminal(startingNonTerminal ?? StartingNonTerminal, 0, out int end);
            // The root must match and also consume every token; a match that stops early is still
            // an error.
            if (root != null && end == tokens.Count)
            {
                result.Root = root;
                return result;
            }
            // If the root matched with tokens left over and got past every failed terminal, the
            // error moves to the first leftover token with no expected kinds: 5 tokens, root
            // ending at 3, furthest 2 gives an error at token 3. Otherwise the furthest failure is
            // kept.
            if (root != null && end > furthest)
            {
                furthest = end;
                expectedAtFurthest.Clear();
            }
            // Several failed paths can expect the same kind at one token, hence Distinct.
            result.Errors.Add(new UnexpectedTokenSyntaxError<IN>(TokenAt(furthest), expectedAtFurthest.Distinct().ToList()));
            return result;
        }

        /// <summary>
        /// Any index out of range, including -1, yields an empty token of the default kind just
        /// past the last token: a last token "abc" at index 10, column 4 gives index 13, column 7
        /// on the same line; with no tokens or no position it sits at 0,0,0.
        /// </summary>
        private Token<IN> TokenAt(int index)
        {
            if (index >= 0 && index < tokens.Count)
                return tokens[index];
            var last = tokens.Count > 0 ? tokens[tokens.Count - 1].Position : null;
            var position = last == null
                ? new TokenPosition(0, 0, 0)
                : new TokenPosition(last.Index + (tokens[tokens.Count - 1].Value?.Length ?? 0), last.Line, last.Column + (tokens[tokens.Count - 1].Value?.Length ?? 0));
            return new Token<IN>(default(IN), string.Empty, position);
        }

        /// <summary>
        /// Tries the rules in declared order from the same position and returns the first whose
        /// clauses all match, with end just past it; a failed rule's node is dropped. The choice is
        /// final: if the caller's next clause fails, this nonterminal's other rules are not
        /// retried. An unknown name or no match returns null.
        /// </summary>
        private SyntaxNode<IN> ParseNonTerminal(string name, int position, out int end)
        {
            end = position;
            if (!configuration.NonTerminals.TryGetValue(name, out var nonTerminal))
                return null;
            foreach (var rule in nonTerminal.Rules)
            {
                var node = new SyntaxNode<IN>(rule);
                int p = position;
                bool matched = true;
                foreach (var clause in rule.Clauses)
                {
                    var child = ParseClause(clause, p, out p);
                    if (child == null)
                    {
                        matched = false;
                        break;
                    }
                    node.Children.Add(child);
                }
                if (matched)
                {
                    end = p;
                    return node;
                }
            }
            return null;
        }

        private ISyntaxNode<IN> ParseClause(IClause<IN> clause, int position, out int end)
        {
            end = position;
            switch (clause)
            {
                case TerminalClause<IN> terminal:
                    // Past the end a terminal always fails, recording what was wanted there.
                    if (position < tokens.Count && tokens[position].TokenId.Equals(terminal.ExpectedToken))
                    {
                        end = position + 1;
                        return new SyntaxLeaf<IN>(tokens[position]);
                    }
                    Expect(position, terminal.ExpectedToken);
                    return null;
                case NonTerminalClause<IN> nonTerminal:
                    return ParseNonTerminal(nonTerminal.NonTerminalName, position, out end);
                // Greedy repetition: items are taken until one fails; that failure still records
                // its expected kinds, so an error at that token lists them.
                case ManyClause<IN> many:
                    var list = new SyntaxNode<IN>(null);
                    int p = position;
                    while (true)
                    {
                        var item = ParseClause(many.Clause, p, out int next);
                        // An item that consumed nothing stops the loop, or an item that can match
                        // empty would repeat forever at the same index.
                        if (item == null || next == p)
                            break;
                        list.Children.Add(item);
                        p = next;
                    }
                    // X+ with no items fails; X* with none succeeds as an empty list ending where
                    // it started.
                    if (many.AtLeastOne && list.Children.Count == 0)
                        return null;
                    end = p;
                    return list;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A later index replaces the list, the same index adds to it, an earlier one is ignored:
        /// expecting A at 2, then B at 4, then C at 4 leaves [B, C] at 4.
        /// </summary>
        private void Expect(int position, IN token)
        {
            if (position > furthest)
            {
                furthest = position;
                expectedAtFurthest.Clear();
            }
            if (position == furthest)
                expectedAtFurthest.Add(token);
        }
    }

    /// <summary>
    /// A parser built from a grammar: it reads the text with its lexer, parses the tokens and
    /// builds the value by calling each matched production's method, innermost first.
    /// </summary>
    public class Parser<IN, OUT> where IN : struct
    {
        public ILexer<IN> Lexer { get; set; }
        public ISyntaxParser<IN, OUT> SyntaxParser { get; }
        public ParserConfiguration<IN, OUT> Configuration { get; }

        public Parser(ISyntaxParser<IN, OUT> syntaxParser, ParserConfiguration<IN, OUT> configuration)
        {
            SyntaxParser = syntaxParser;
            Configuration = configuration;
        }

        public ParseResult<IN, OUT> Parse(string source, string startingNonTerminal = null)
        {
            var result = new ParseResult<IN, OUT>();
            IList<Token<IN>> tokens;
            try
            {
                // ToList runs a lazy lexer here, so its exceptions are caught and reported as one
                // error at 0,0.
                tokens = Lexer.Tokenize(source).ToList();
            }
            catch (Exception ex)
            {
                result.Errors.Add(new ParseError(ex.Message, 0, 0));
                return result;
            }
            var syntax = SyntaxParser.Parse(tokens, startingNonTerminal);
            if (syntax.IsError)
            {
                result.Errors.AddRange(syntax.Errors);
                return result;
            }
            // The root is visited as OUT, so the starting rule's visitor must return that type.
            result.Result = (OUT) Visit(syntax.Root, typeof(OUT));
            return result;
        }

        private object Visit(ISyntaxNode<IN> node, Type expectedType)
        {
            switch (node)
            {
                case SyntaxLeaf<IN> leaf:
                    // A terminal's visitor parameter receives the Token<IN> itself.
                    return leaf.Token;
                case SyntaxNode<IN> list when list.IsList:
                    // For IList<Token<X>> each item is visited as Token<X>; a non-generic target
                    // visits items as object.
                    var itemType = expectedType.IsGenericType ? expectedType.GetGenericArguments()[0] : typeof(object);
                    // A production may take its repeated items as an interface, such as IList<T>.
                    var typed = (IList) Activator.CreateInstance(expectedType.IsInterface || expectedType.IsAbstract
                        ? typeof(List<>).MakeGenericType(itemType) : expectedType);
                    foreach (var child in list.Children)
                        typed.Add(Visit(child, itemType));
                    return typed;
                case SyntaxNode<IN> ruleNode:
                    MethodInfo visitor = ruleNode.Rule.Visitor;
                    // Children are matched to parameters by position, so a visitor takes at most
                    // as many parameters as its rule has clauses; extra children are not passed.
                    var parameters = visitor.GetParameters();
                    var args = new object[parameters.Length];
                    for (int i = 0; i < args.Length; i++)
                        args[i] = Visit(ruleNode.Children[i], parameters[i].ParameterType);
                    try
                    {
                        // Static visitors are called without an instance, others on the
                        // configuration's parser instance.
                        return visitor.Invoke(visitor.IsStatic ? null : Configuration.ParserInstance, args);
                    }
                    catch (TargetInvocationException ex) when (ex.InnerException != null)
                    {
                        // Callers see the visitor's own exception instead of the reflection
                        // wrapper.
                        throw ex.InnerException;
                    }
                default:
                    return null;
            }
        }
    }
}
