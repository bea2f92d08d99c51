/*
 * Builds a parser from the methods of a parser object: each production on a method becomes one
 * rule, the rules are grouped under their nonterminal, the grammar is checked, and a recursive
 * descent syntax parser is wrapped in the returned Parser. Problems are collected in the
 * BuildResult instead of being thrown. Any problem above a warning makes IsError true, but the
 * parser is still built and returned. ReadRule turns one rule string into clauses, and
 * NonTerminalName finds the nonterminal that a clause names, looking through a repetition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NorveRel.Config.SlyAdapted.BuildResult;
using NorveRel.Config.SlyAdapted.Parser.Parser;
using NorveRel.Config.SlyAdapted.Parser.Syntax;

namespace NorveRel.Config.SlyAdapted.Parser.Generator
{
    /// <summary>
    /// Marks a method that builds the value of one production, written "name : clause clause ...".
    /// A clause is a token kind or a nonterminal, and may end with * (zero or more) or + (one or
    /// more). The method takes one argument a clause: a token for a token kind, the built value for
    /// a nonterminal, and a list of these for a repeated clause.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ProductionAttribute : Attribute
    {
        public string RuleString { get; }

        public ProductionAttribute(string rule)
        {
            RuleString = rule;
        }
    }

    /// <summary>The grammar read from a parser object's productions, and where parsing starts.</summary>
    public class ParserConfiguration<IN, OUT> where IN : struct
    {
        public IDictionary<string, NonTerminal<IN>> NonTerminals { get; } = new Dictionary<string, NonTerminal<IN>>();
        public string StartingRule { get; set; }
        public object ParserInstance { get; set; }
    }

    /// <summary>
    /// Builds a parser from an object whose methods carry <see cref="ProductionAttribute"/>s.
    /// </summary>
    public class ParserBuilder<IN, OUT> where IN : struct
    {
        public BuildResult<Parser<IN, OUT>> BuildParser(object parserInstance, ParserType parserType, string rootRule)
        {
            var result = new BuildResult<Parser<IN, OUT>>();
            var configuration = new ParserConfiguration<IN, OUT> { ParserInstance = parserInstance, StartingRule = rootRule };

            // GetMethods gives no fixed order, so sorting by metadata token keeps each
            // nonterminal's alternatives in a repeatable order.
            var methods = parserInstance.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderBy(m => m.MetadataToken);
            foreach (var method in methods)
            {
                // A method may carry several productions, and each becomes its own rule with the
                // same method as its visitor.
                foreach (ProductionAttribute production in method.GetCustomAttributes(typeof(ProductionAttribute), false))
                {
                    var rule = ReadRule(production.RuleString, method, result);
                    // ReadRule has already recorded why this rule is malformed.
                    if (rule == null)
                        continue;
                    // The first rule with a name creates the nonterminal, and later ones are added
                    // to it: "expr : A" and "expr : B" are two alternatives of expr.
                    if (!configuration.NonTerminals.TryGetValue(rule.NonTerminalName, out var nonTerminal))
                    {
                        nonTerminal = new NonTerminal<IN>(rule.NonTerminalName);
                        configuration.NonTerminals[rule.NonTerminalName] = nonTerminal;
                    }
                    nonTerminal.Rules.Add(rule);
                }
            }

            // The missing root is recorded as fatal, but checking goes on so that every other
            // problem is reported too.
            if (rootRule == null || !configuration.NonTerminals.ContainsKey(rootRule))
                result.Errors.Add(new InitializationError(ErrorLevel.FATAL, $"The root rule '{rootRule}' is not defined"));
            foreach (var nonTerminal in configuration.NonTerminals.Values)
            {
                foreach (var rule in nonTerminal.Rules)
                {
                    // Token names were resolved in ReadRule, so a name that is neither a token
                    // kind nor a defined rule surfaces here.
                    foreach (var name in rule.Clauses.Select(NonTerminalName).Where(n => n != null))
                    {
                        if (!configuration.NonTerminals.ContainsKey(name))
                            result.Errors.Add(new InitializationError(ErrorLevel.ERROR, $"'{name}' in a rule of '{nonTerminal.Name}' is neither a token nor a rule"));
                    }
                    // The visitor must take one argument per clause: "pair : KEY EQ value" needs a
                    // method with three parameters.
                    if (rule.Visitor.GetParameters().Length != rule.Clauses.Count)
                        result.Errors.Add(new InitializationError(ErrorLevel.ERROR, $"{rule.Visitor.Name} does not take one argument a clause of its rule"));
                }
            }

            // The parser is built even when errors were recorded, so callers must check IsError.
            var syntaxParser = new EbnfRecursiveDescentSyntaxParser<IN, OUT>();
            syntaxParser.Init(configuration, rootRule);
            result.Result = new Parser<IN, OUT>(syntaxParser, configuration);
            return result;
        }

        private static string NonTerminalName(IClause<IN> clause)
        {
            // For a repeated clause such as "value*", the wrapped clause gives the name.
            if (clause is ManyClause<IN> many)
                clause = many.Clause;
            return (clause as NonTerminalClause<IN>)?.NonTerminalName;
        }

        private static Rule<IN> ReadRule(string ruleString, MethodInfo method, BuildResult<Parser<IN, OUT>> result)
        {
            int colon = ruleString.IndexOf(':');
            // A rule with no colon (-1) or with nothing before it (0) has no nonterminal name.
            if (colon <= 0)
            {
                result.Errors.Add(new InitializationError(ErrorLevel.ERROR, $"Bad rule '{ruleString}' on {method.Name}"));
                return null;
            }
            var rule = new Rule<IN> { NonTerminalName = ruleString.Substring(0, colon).Trim(), Visitor = method };
            // A null separator splits on white space.
            foreach (var item in ruleString.Substring(colon + 1).Split((char[]) null, StringSplitOptions.RemoveEmptyEntries))
            {
                var name = item.TrimEnd('*', '+');
                // Enum.IsDefined matches names exactly, so a misspelt token kind is read as a
                // nonterminal and is reported by the check in BuildParser.
                IClause<IN> clause = Enum.IsDefined(typeof(IN), name)
                    ? new TerminalClause<IN>((IN) Enum.Parse(typeof(IN), name))
                    : new NonTerminalClause<IN>(name);
                // All trailing marks were trimmed from the name, but only the last one decides
                // here: "A+*" is read as zero or more.
                if (item.EndsWith("*"))
                    clause = new ManyClause<IN>(clause, false);
                else if (item.EndsWith("+"))
                    clause = new ManyClause<IN>(clause, true);
                rule.Clauses.Add(clause);
            }
            return rule;
        }
    }
}
