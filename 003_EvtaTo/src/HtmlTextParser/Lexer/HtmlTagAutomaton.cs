/*
 * Holds the transition table of a small automaton that recognises one complete HTML element from
 * the inner lexer's token kinds. HtmlTextLexer feeds it one token at a time and uses its valid and
 * invalid outcomes to decide whether buffered tokens form a tag or plain text. The table is built
 * once in the static constructor. Each CreateFullAutomaton call wraps that same dictionary, with
 * Start as the start state, Invalid as the reject state and Valid as the accepting state.
 */
using System.Collections.Generic;
using NorveRel.Config.SlyAdapted;

namespace EvtaTo.HtmlTextParser.Lexer
{
    public static class HtmlTagAutomaton
    {
        /// <summary>
        /// Keys pair the current state with the incoming token kind; the value is the next state.
        /// </summary>
        private static readonly IDictionary<KeyValuePair<HtmlElementState, HtmlTextToken>, HtmlElementState> FullTransitionTable;

        static HtmlTagAutomaton()
        {
            FullTransitionTable = CreateTransitions();
        }

        /// <summary>
        /// Each call constructs a new SimpleAutomaton over the shared table; HtmlTextLexer creates
        /// one per lexer instance.
        /// </summary>
        public static SimpleAutomaton<HtmlTextToken, HtmlElementState> CreateFullAutomaton()
        {
            return new SimpleAutomaton<HtmlTextToken, HtmlElementState>(
                HtmlElementState.Start,
                HtmlElementState.Invalid,
                HtmlElementState.Valid,
                FullTransitionTable);
        }

        /// <summary>
        /// A full element starts OpenTag TagName, then either CloseTag, an optional String and
        /// OpenTag EndElement TagName CloseTag, or EndElement CloseTag. A br element takes
        /// BrTagName followed by CloseTag or by EndElement CloseTag. For example,
        /// &lt;b&gt;x&lt;/b&gt; runs Start, OpenTagStart, TagStarted, TagClosed, TagValue,
        /// CloseTagStart, EndElement, EndTag, Valid.
        /// </summary>
        private static IDictionary<KeyValuePair<HtmlElementState, HtmlTextToken>, HtmlElementState> CreateTransitions()
        {
            // An attribute name moves to AttributeStart, where further names loop and CloseTag
            // closes the tag. After = the table expects either StringNoSpaces or quote, String,
            // quote; both return to TagStarted so more attributes can follow.
            return new Dictionary<KeyValuePair<HtmlElementState, HtmlTextToken>, HtmlElementState>
            {
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.Start, HtmlTextToken.OpenTag), HtmlElementState.OpenTagStart},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.OpenTagStart, HtmlTextToken.TagName), HtmlElementState.TagStarted},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.TagStarted, HtmlTextToken.AttributeName), HtmlElementState.AttributeStart},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.TagStarted, HtmlTextToken.CloseTag), HtmlElementState.TagClosed},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.TagStarted, HtmlTextToken.EndElement), HtmlElementState.EndElementShort},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.AttributeStart, HtmlTextToken.AttributeNameValueSeperator), HtmlElementState.AttributeEquals},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.AttributeStart, HtmlTextToken.AttributeName), HtmlElementState.AttributeStart},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.AttributeStart, HtmlTextToken.CloseTag), HtmlElementState.TagClosed},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.AttributeEquals, HtmlTextToken.AttributeValueSymbol), HtmlElementState.AttributeOpenDoubleQuote},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.AttributeEquals, HtmlTextToken.StringNoSpaces), HtmlElementState.TagStarted},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.AttributeOpenDoubleQuote, HtmlTextToken.String), HtmlElementState.AttributeValue},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.AttributeValue, HtmlTextToken.AttributeValueSymbol), HtmlElementState.TagStarted},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.TagClosed, HtmlTextToken.String), HtmlElementState.TagValue},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.TagClosed, HtmlTextToken.OpenTag), HtmlElementState.CloseTagStart},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.TagValue, HtmlTextToken.OpenTag), HtmlElementState.CloseTagStart},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.CloseTagStart, HtmlTextToken.EndElement), HtmlElementState.EndElement},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.EndElement, HtmlTextToken.TagName), HtmlElementState.EndTag},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.EndTag, HtmlTextToken.CloseTag), HtmlElementState.Valid},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.EndElementShort, HtmlTextToken.CloseTag), HtmlElementState.Valid},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.OpenTagStart, HtmlTextToken.BrTagName), HtmlElementState.BrTagStart},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.BrTagStart, HtmlTextToken.CloseTag), HtmlElementState.Valid},
                {new KeyValuePair<HtmlElementState, HtmlTextToken>(HtmlElementState.BrTagStart, HtmlTextToken.EndElement), HtmlElementState.EndElementShort},
            };
        }
    }
}
