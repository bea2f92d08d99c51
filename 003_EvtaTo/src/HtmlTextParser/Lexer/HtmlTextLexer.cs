/*
 * Passes HtmlTextInnerLexer's tokens through an HtmlTagAutomaton so that only complete elements
 * reach the parser as tag tokens; everything else is merged back into String tokens copied from
 * the source. Tokens of a tag in progress wait in htmlTokenBuffer. When the automaton accepts,
 * they are emitted after any pending text. When it rejects, or the closing name differs from the
 * opening one, they move to stringTokenBuffer. Text is rebuilt from source positions, so
 * whitespace the inner lexer skipped is kept.
 */
using System.Collections.Generic;
using System.Text;
using NorveRel.Config.SlyAdapted;
using NorveRel.Config.SlyAdapted.Lexer;

namespace EvtaTo.HtmlTextParser.Lexer
{
    public class HtmlTextLexer: ILexer<HtmlTextToken>
    {
        private readonly ILexer<HtmlTextToken> innerLexer;

        private readonly IList<Token<HtmlTextToken>> stringTokenBuffer;
        /// <summary>
        /// Holds the element being matched, in order. The token that makes the automaton valid is
        /// not added here; it is emitted directly.
        /// </summary>
        private readonly IList<Token<HtmlTextToken>> htmlTokenBuffer;

        private Token<HtmlTextToken> previousToken;
        
        private readonly SimpleAutomaton<HtmlTextToken, HtmlElementState> fullHtmlTagAutomaton;
        private string currentSource;

        public HtmlTextLexer(
            char openTag = '<',
            char closeTag = '>',
            char endElement = '/',
            char attributeValueSymbol = '"',
            char attributeKeyValueSeperator = '=')
        {
            innerLexer = new HtmlTextInnerLexer(openTag, closeTag, endElement, attributeValueSymbol, attributeKeyValueSeperator);
            fullHtmlTagAutomaton = HtmlTagAutomaton.CreateFullAutomaton();
            stringTokenBuffer = new List<Token<HtmlTextToken>>();
            htmlTokenBuffer = new List<Token<HtmlTextToken>>();

            previousToken = null;
        }

        public void AddDefinition(TokenDefinition<HtmlTextToken> tokenDefinition)
        {
        }

        public IEnumerable<Token<HtmlTextToken>> Tokenize(string source)
        {
            Clear();
            currentSource = source;
            
            // currentTag holds the opening tag name. startStringIndex is the source index just
            // after the last accepted element, where pending text begins.
            string currentTag = string.Empty;
            int startStringIndex = 0;
            foreach (Token<HtmlTextToken> token in innerLexer.Tokenize(currentSource))
            {
                fullHtmlTagAutomaton.ProcessToken(token.TokenId);

                // On rejection, the partial tag and the current token become text, and matching
                // restarts with the next token.
                if (fullHtmlTagAutomaton.IsInvalid)
                {
                    foreach (Token<HtmlTextToken> htmlToken in htmlTokenBuffer)
                    {
                        stringTokenBuffer.Add(htmlToken);
                    }

                    stringTokenBuffer.Add(token);
                    htmlTokenBuffer.Clear();
                    fullHtmlTagAutomaton.Reset();
                    currentTag = string.Empty;
                }
                else if (fullHtmlTagAutomaton.IsValid)
                {
                    if (stringTokenBuffer.Count > 0)
                    {
                        Token<HtmlTextToken> stringToken = AggregateTokensAsString(startStringIndex, htmlTokenBuffer[0].Position.Index - 1);
                        yield return NextToken(stringToken);
                    }
                    else if (previousToken != null)
                    {
                        // With no text tokens, the only text before the element is whitespace that
                        // the inner lexer skipped. For example, in "<b>x</b> <i>y</i>",
                        // previousToken is > at index 7, so index becomes 8, the second element
                        // starts at 9, and a String " " at index 8 is emitted.
                        int index = previousToken.Position.Index + previousToken.Value.Length;
                        if (index != htmlTokenBuffer[0].Position.Index)
                        {
                            StringBuilder value = new StringBuilder();
                            for (int i = index; i < htmlTokenBuffer[0].Position.Index; i++)
                            {
                                value.Append(currentSource[i]);
                            }

                            yield return new Token<HtmlTextToken>(HtmlTextToken.String, value.ToString(), new TokenPosition(index, htmlTokenBuffer[0].Position.Line, 0));
                        }
                    }

                    foreach (Token<HtmlTextToken> htmlToken in htmlTokenBuffer)
                    {
                        yield return NextToken(htmlToken);
                    }

                    startStringIndex = token.Position.Index + token.Value.Length;

                    yield return NextToken(token);
                    htmlTokenBuffer.Clear();
                    fullHtmlTagAutomaton.Reset();
                    currentTag = string.Empty;
                }
                else
                {
                    bool stayInBuffer = true;

                    // The state is read after the transition, so TagStarted together with a
                    // TagName token means the opening name was just read.
                    if (fullHtmlTagAutomaton.CurrentState == HtmlElementState.TagStarted && token.TokenId == HtmlTextToken.TagName)
                    {
                        currentTag = token.Value;
                    }

                    // A closing name that differs from the opening one (string.Equals,
                    // case-sensitive) makes the whole element text, e.g. <b>x</i>.
                    if (fullHtmlTagAutomaton.CurrentState == HtmlElementState.EndTag && !string.Equals(currentTag, token.Value))
                    {
                        stayInBuffer = false;
                        
                        foreach (Token<HtmlTextToken> htmlToken in htmlTokenBuffer)
                        {
                            stringTokenBuffer.Add(htmlToken);
                        }

                        stringTokenBuffer.Add(token);
                        htmlTokenBuffer.Clear();
                        fullHtmlTagAutomaton.Reset();
                        currentTag = string.Empty;
                    }
                    
                    if (stayInBuffer)
                    {
                        htmlTokenBuffer.Add(token);
                    }
                }
            }
            
            // Tokens of an element still open at the end become text, and all remaining text up to
            // the last source character is emitted as one String.
            foreach (Token<HtmlTextToken> htmlToken in htmlTokenBuffer)
            {
                stringTokenBuffer.Add(htmlToken);
            }

            if (stringTokenBuffer.Count > 0)
            {
                yield return NextToken(AggregateTokensAsString(startStringIndex, source.Length - 1));
            }
        }
        
        protected Token<HtmlTextToken> NextToken(Token<HtmlTextToken> nextToken)
        {
            previousToken = nextToken;
            return nextToken;
        }
        
        /// <summary>
        /// Joins the buffered text tokens into one String. The value starts with the source from
        /// startIndex up to the first token, then copies source gaps between tokens, then appends
        /// the tail from right after the last token through endIndex. For example, in "hi
        /// &lt;b&gt;x&lt;/b&gt; yo" with "yo" buffered at 12, startIndex 11 and endIndex 13 give "
        /// yo".
        /// </summary>
        protected Token<HtmlTextToken> AggregateTokensAsString(int startIndex, int endIndex)
        {
            Token<HtmlTextToken> token = stringTokenBuffer[0];
            string value = token.Value;
            TokenPosition position = token.Position;
            StringBuilder tokenValueBuffer = new StringBuilder(value);
            StringBuilder preData = new StringBuilder();

            for (; startIndex < token.Position.Index; startIndex++)
            {
                preData.Append(currentSource[startIndex]);
            }

            for (int i = 1; i < stringTokenBuffer.Count; ++i)
            {
                Token<HtmlTextToken> nextToken = stringTokenBuffer[i];
                string nextValue = nextToken.Value;

                for (int j = token.Position.Index + value.Length; j < nextToken.Position.Index; ++j)
                {
                    tokenValueBuffer.Append(currentSource[j]);
                }

                tokenValueBuffer.Append(nextValue);

                token = nextToken;
                value = token.Value;
            }

            for (int i = position.Index + tokenValueBuffer.Length; i <= endIndex; i++)
            {
                tokenValueBuffer.Append(currentSource[i]);
            }

            stringTokenBuffer.Clear();

            // The first loop leaves startIndex at the first token's index, so that index is the
            // returned position even though the value begins with preData.
            return new Token<HtmlTextToken>(HtmlTextToken.String, preData + tokenValueBuffer.ToString(), new TokenPosition(startIndex, position.Line, position.Column));
        }
        
        private void Clear()
        {
            stringTokenBuffer.Clear();
            htmlTokenBuffer.Clear();
            fullHtmlTagAutomaton.Reset();
            previousToken = null;
            currentSource = null;
        }
    }
}
