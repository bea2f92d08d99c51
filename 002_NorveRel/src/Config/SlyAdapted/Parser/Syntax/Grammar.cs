using System.Collections.Generic;
using System.Reflection;
using NorveRel.Config.SlyAdapted.Lexer;

namespace NorveRel.Config.SlyAdapted.Parser.Syntax
{
    /// <summary>A part of a grammar: a nonterminal, a rule or a clause of a rule.</summary>
    public interface GrammarNode<T>
    {
    }

    /// <summary>A clause that expects one token of the given kind.</summary>
    public class TerminalClause<T> : IClause<T>
    {
        public T ExpectedToken { get; }
        public TerminalClause(T expectedToken) { ExpectedToken = expectedToken; }
        public bool MayBeEmpty() => false;
        public override string ToString() => ExpectedToken.ToString();
    }

    /// <summary>A clause that expects what a nonterminal of the grammar derives.</summary>
    public class NonTerminalClause<T> : IClause<T>
    {
        public string NonTerminalName { get; }
        public NonTerminalClause(string nonTerminalName) { NonTerminalName = nonTerminalName; }
        public bool MayBeEmpty() => false;
        public override string ToString() => NonTerminalName;
    }

    /// <summary>A clause repeated: zero or more times (X*), or one or more times (X+).</summary>
    public class ManyClause<T> : IClause<T>
    {
        public IClause<T> Clause { get; }
        public bool AtLeastOne { get; }
        public ManyClause(IClause<T> clause, bool atLeastOne) { Clause = clause; AtLeastOne = atLeastOne; }
        public bool MayBeEmpty() => !AtLeastOne || Clause.MayBeEmpty();
        public override string ToString() => Clause + (AtLeastOne ? "+" : "*");
    }

    /// <summary>One production: its clauses in order and the method that builds its value.</summary>
    public class Rule<T> : GrammarNode<T>
    {
        public string NonTerminalName { get; set; }
        public List<IClause<T>> Clauses { get; } = new List<IClause<T>>();
        public MethodInfo Visitor { get; set; }
    }

    /// <summary>A nonterminal and its productions, tried in the order they were declared.</summary>
    public class NonTerminal<T> : GrammarNode<T>
    {
        public string Name { get; }
        public List<Rule<T>> Rules { get; } = new List<Rule<T>>();
        public NonTerminal(string name) { Name = name; }
    }

    /// <summary>A node of the syntax tree that a parse builds.</summary>
    public interface ISyntaxNode<T>
    {
    }

    /// <summary>A token of the input, as a leaf of the syntax tree.</summary>
    public class SyntaxLeaf<T> : ISyntaxNode<T>
    {
        public Token<T> Token { get; }
        public SyntaxLeaf(Token<T> token) { Token = token; }
    }

    /// <summary>What one rule matched, or (with no rule) the items that a repeated clause matched.</summary>
    public class SyntaxNode<T> : ISyntaxNode<T>
    {
        public Rule<T> Rule { get; }
        public List<ISyntaxNode<T>> Children { get; } = new List<ISyntaxNode<T>>();
        public bool IsList => Rule == null;
        public SyntaxNode(Rule<T> rule) { Rule = rule; }
    }
}
