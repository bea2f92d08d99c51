/*
 * Checks whether a sequence of token kinds forms one well-formed html text element, driven by a
 * fixed transition table. The table is built once in the static constructor and shared by all
 * instances, while each instance keeps only its current state; callers feed tokens through
 * ProcessToken in order, read CurrentState and call Reset before a new element. Any pair not in
 * the table moves to Invalid, and neither Invalid nor Valid has outgoing entries, so after either
 * one every further token yields Invalid.
 */
using System.Collections.Generic;

namespace EvtaTo.HtmlTextParser.Lexer.HtmlTextParser.Lexer {

    /// <summary>class for constructing a finite state automaton for accepting patterns corresponding to html text</summary>
    public class HtmlTextAutomaton {
        /// <summary>patterns that the automaton will accept</summary>
        public enum HtmlTextState {
            Start,
            OpenTagStart,
            TagStarted,
            AttributeStart,
            AttributeEquals,
            AttributeOpenDoubleQuote,
            AttributeValue,
            TagClosed,
            TagValue,
            CloseTagStart,
            EndElement,
            EndTag,
            /// <summary>
            /// Reached when EndElement follows the tag name directly, the self-closing form.
            /// </summary>
            EndElementShort,
            /// <summary>
            /// Accepting state, reached only on CloseTag from EndTag or EndElementShort.
            /// </summary>
            Valid,
            Invalid
        }

        /// <summary>HTML Text patterns which are accepted by the automaton</summary>
        private static readonly IDictionary<KeyValuePair<HtmlTextState, HtmlTextToken>, HtmlTextState> TransitionTable;

        /// <summary>returns current state</summary>
        public HtmlTextState CurrentState { get; private set; }

        /// <summary>initialized html text transition table</summary>
        static HtmlTextAutomaton() {
            TransitionTable = CreateTransitions();
        }

        /// <summary>initializes the automaton in a "Start" state</summary>
        public HtmlTextAutomaton() {
            CurrentState = HtmlTextState.Start;
        }

        /// <summary>processes the next token which will result in a change of state</summary>
        /// <param name="token"></param>
        public void ProcessToken(HtmlTextToken token) {
            // The key pairs the current state with the token kind only, so the text of names is
            // never compared and a closing name need not match the opening one.
            var kvp = new KeyValuePair<HtmlTextState, HtmlTextToken>(CurrentState, token);
            HtmlTextState state;
            // Unknown pairs fall back to Invalid rather than throwing, so bad input never stops
            // processing.
            if (!TransitionTable.TryGetValue(kvp, out state))
                state = HtmlTextState.Invalid;

            CurrentState = state;
        }

        /// <summary>resets the automaton to a new state</summary>
        public void Reset() {
            CurrentState = HtmlTextState.Start;
        }

        /// <summary>builds the dictionary necessary for storing key-value transition pairs</summary>
        /// <returns>the dictionary mapping with key-value transition pairs</returns>
        private static IDictionary<KeyValuePair<HtmlTextState, HtmlTextToken>, HtmlTextState> CreateTransitions() {
            // Trace for an element with a body: OpenTag goes to OpenTagStart, AttributeName to
            // TagStarted, CloseTag to TagClosed, String to TagValue, OpenTag to CloseTagStart,
            // EndElement to EndElement, AttributeName to EndTag and CloseTag to Valid; the short
            // form is OpenTag, AttributeName, EndElement, CloseTag. A body holds at most one text
            // token, since TagValue accepts only OpenTag. An attribute value is one unquoted
            // String or one token between two AttributeValueSymbol tokens, so an empty quoted
            // value ends in Invalid.
            return new Dictionary<KeyValuePair<HtmlTextState, HtmlTextToken>, HtmlTextState> {
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.Start, HtmlTextToken.OpenTag),                  HtmlTextState.OpenTagStart },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.OpenTagStart, HtmlTextToken.AttributeName)   ,  HtmlTextState.TagStarted },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.TagStarted, HtmlTextToken.AttributeName),      HtmlTextState.AttributeStart },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.TagStarted, HtmlTextToken.CloseTag),            HtmlTextState.TagClosed },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.TagStarted, HtmlTextToken.EndElement),          HtmlTextState.EndElementShort },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.AttributeStart, HtmlTextToken.AttributeNameValueSeperator),   HtmlTextState.AttributeEquals},
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.AttributeEquals, HtmlTextToken.AttributeValueSymbol),  HtmlTextState.AttributeOpenDoubleQuote },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.AttributeEquals, HtmlTextToken.String),   HtmlTextState.TagStarted},
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.AttributeOpenDoubleQuote, HtmlTextToken.String),     HtmlTextState.AttributeValue },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.AttributeOpenDoubleQuote, HtmlTextToken.AttributeName), HtmlTextState.AttributeValue },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.AttributeOpenDoubleQuote, HtmlTextToken.StringNoSpaces), HtmlTextState.AttributeValue },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.AttributeValue, HtmlTextToken.AttributeValueSymbol), HtmlTextState.TagStarted },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.TagClosed, HtmlTextToken.String),       HtmlTextState.TagValue },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.TagClosed, HtmlTextToken.StringNoSpaces),       HtmlTextState.TagValue },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.TagClosed, HtmlTextToken.AttributeName),       HtmlTextState.TagValue },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.TagClosed, HtmlTextToken.OpenTag),      HtmlTextState.CloseTagStart },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.TagValue, HtmlTextToken.OpenTag),   HtmlTextState.CloseTagStart },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.CloseTagStart, HtmlTextToken.EndElement),   HtmlTextState.EndElement },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.EndElement, HtmlTextToken.AttributeName),   HtmlTextState.EndTag },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.EndTag, HtmlTextToken.CloseTag),   HtmlTextState.Valid },
                { new KeyValuePair<HtmlTextState, HtmlTextToken>(HtmlTextState.EndElementShort, HtmlTextToken.CloseTag),   HtmlTextState.Valid }
                };
        }
    }
}
