/*
 * Splits source text into HTML-like tokens one character at a time, keeping its scanning state in
 * fields that Tokenize resets. While currentToken is Unknown, ProcessNewToken either emits a
 * one-character structural token or starts a longer token. The matching Process method then
 * extends that token to its stop character and emits it through NextToken. Whether a word becomes
 * a tag name, an attribute name, an unquoted value or text depends on the kinds of recently
 * emitted tokens held in tokenBuffer. Whitespace between tokens is skipped; HtmlTextLexer restores
 * it from token positions.
 */
using System.Collections.Generic;
using System.Text;
using NorveRel.Config.SlyAdapted.Lexer;

namespace EvtaTo.HtmlTextParser.Lexer
{
    public class HtmlTextInnerLexer: ILexer<HtmlTextToken>
    {
        const char INVALID_CHAR = '\0';

        public char OpenTag { get; }
        public char CloseTag { get; }
        public char EndElement { get; }
        public char AttributeValueSymbol { get; }
        public char AttributeKeyValueSeperator { get; }
        
        /// <summary>
        /// Length is 0 when there is no source, so Tokenize(null) yields nothing.
        /// </summary>
        protected int Length => currentSource?.Length ?? 0;
        protected char CurrentChar => currentSource?[currentPosition] ?? INVALID_CHAR;
        protected char PreviousChar => currentPosition == 0 ? INVALID_CHAR : currentSource?[currentPosition - 1] ?? INVALID_CHAR;
        
        /// <summary>
        /// currentPosition indexes currentSource. Line and column are zero-based and are changed
        /// only by Advance and Reset.
        /// </summary>
        protected int currentPosition;
        protected int currentColumn;
        protected int currentLine;
        
        protected string currentSource;
        
        protected HtmlTextToken currentToken;
        /// <summary>
        /// Start index, line and column of the token under construction, captured by TokenFound
        /// before its first character is consumed.
        /// </summary>
        protected int currentTokenPosition;
        protected int currentTokenColumn;
        protected int currentTokenLine;
        
        /// <summary>
        /// Kinds of emitted tokens, inserted by NextToken and read back by ProcessNewToken through
        /// GetNewest; the buffer is created with capacity 5.
        /// </summary>
        protected readonly TokenBuffer<HtmlTextToken> tokenBuffer;
        
        protected StringBuilder currentValue;
        
        /// <summary>
        /// The defaults are &lt;, &gt;, /, " and =. ProcessNewToken tests them in this order, so if
        /// two share a character, the earlier one wins.
        /// </summary>
        public HtmlTextInnerLexer(
            char openTag = '<',
            char closeTag = '>',
            char endElement = '/',
            char attributeValueSymbol = '"',
            char attributeKeyValueSeperator = '=')
        {
            OpenTag = openTag;
            CloseTag = closeTag;
            EndElement = endElement;
            AttributeValueSymbol = attributeValueSymbol;
            AttributeKeyValueSeperator = attributeKeyValueSeperator;
            
            tokenBuffer = new TokenBuffer<HtmlTextToken>(5);
            currentValue = new StringBuilder();
        }
    
        public void AddDefinition(TokenDefinition<HtmlTextToken> tokenDefinition)
        {
        }

        public IEnumerable<Token<HtmlTextToken>> Tokenize(string source)
        {
            Init(source);

            while (currentPosition < Length)
            {
                Token<HtmlTextToken> token = null;
                switch (currentToken)
                {
                    case HtmlTextToken.Unknown:
                        token = ProcessNewToken();
                        break;
                    case HtmlTextToken.TagName:
                        token = ProcessTag();
                        break;
                    case HtmlTextToken.AttributeName:
                        token = ProcessAttrName();
                        break;
                    case HtmlTextToken.String:
                        token = ProcessString();
                        break;
                    case HtmlTextToken.StringNoSpaces:
                        token = ProcessStringNoSpaces();
                        break;
                    case HtmlTextToken.AttributeValueSymbol:
                        break;
                    case HtmlTextToken.AttributeNameValueSeperator:
                        break;
                }

                if (token != null)
                {
                    yield return token;
                }
            }

            // A token started on the last character is emitted only here. For example, for input
            // "a", ProcessNewToken starts a String with "a" and advances past the end, so the loop
            // exits before ProcessString runs.
            if (currentToken != HtmlTextToken.Unknown)
            {
                yield return NextToken();
            }
        }

        /// <summary>
        /// Reads text up to the next OpenTag, the next AttributeValueSymbol or the end. Whitespace,
        /// CloseTag and EndElement stay in the value, so "a &gt; b&lt;" yields String "a &gt; b".
        /// </summary>
        protected Token<HtmlTextToken> ProcessString()
        {
            for (char c = CurrentChar; c != OpenTag && c != AttributeValueSymbol; c = CurrentChar)
            {
                currentValue.Append(c);
                Advance();
                if (currentPosition >= Length)
                {
                    break;
                }
            }

            return NextToken();
        }
        
        /// <summary>
        /// Reads an unquoted attribute value up to whitespace, CloseTag or the end, e.g. w=10&gt;
        /// yields StringNoSpaces "10".
        /// </summary>
        protected Token<HtmlTextToken> ProcessStringNoSpaces()
        {
            for (char c = CurrentChar; !char.IsWhiteSpace(c) && c != CloseTag; c = CurrentChar)
            {
                currentValue.Append(c);
                Advance();
                if (currentPosition >= Length)
                {
                    break;
                }
            }

            return NextToken();
        }
        
        /// <summary>
        /// Extends a tag name over ASCII letters, digits, _, - and '.'. An exact, case-sensitive
        /// "br" switches the kind to BrTagName, which the grammar's br rules need: &lt;br&gt;
        /// matches them, but &lt;BR&gt; stays TagName.
        /// </summary>
        protected Token<HtmlTextToken> ProcessTag()
        {
            for (char c = CurrentChar; IsTagChar(c); c = CurrentChar)
            {
                currentValue.Append(c);
                Advance();
                if (currentPosition >= Length)
                {
                    break;
                }
            }

            if (currentValue.ToString().Equals("br"))
            {
                ChangeToken(HtmlTextToken.BrTagName);
            }
            
            return NextToken();
        }

        /// <summary>
        /// Extends an attribute name over letters, _, - and '.', but not digits. Stopping at =,
        /// CloseTag, whitespace or the end emits an AttributeName. Any other stop character turns
        /// the token into StringNoSpaces and returns null, so the next pass continues it in
        /// ProcessStringNoSpaces. For example, x1 in &lt;a x1&gt; becomes StringNoSpaces "x1".
        /// </summary>
        protected Token<HtmlTextToken> ProcessAttrName()
        {
            char c = CurrentChar;
            for (; IsAttrNameChar(c); c = CurrentChar)
            {
                currentValue.Append(c);
                Advance();
                if (currentPosition >= Length)
                {
                    return NextToken();
                }
            }

            if (c == AttributeKeyValueSeperator || c == CloseTag || char.IsWhiteSpace(c))
            {
                return NextToken();
            }
            
            ChangeToken(HtmlTextToken.StringNoSpaces);
            return null;
        }
        
        protected void Advance()
        {
            currentPosition++;
            
            // Callers check currentPosition against Length before reading CurrentChar again.
            if (currentPosition >= Length)
            {
                return;
            }

            char c = CurrentChar;

            if (c == '\r' || c == '\n')
            {
                char p = PreviousChar;
                if (p != '\r' && p != '\n')
                {
                    currentLine++;
                    currentColumn = 0;
                }
                else
                {
                    currentColumn++;
                }
            }
            else
            {
                currentColumn++;
            }
        }

        /// <summary>
        /// Handles one character while no token is open. Structural characters become one-character
        /// tokens that are returned at once. Other non-whitespace starts a token, and this method
        /// returns null for it. Whitespace is consumed without producing a token.
        /// </summary>
        protected Token<HtmlTextToken> ProcessNewToken()
        {
            bool finish = false;
            HtmlTextToken token = HtmlTextToken.Unknown;
            char c = CurrentChar;

            if (c == OpenTag)
            {
                token = HtmlTextToken.OpenTag;
                finish = true;
            }
            else if (c == CloseTag)
            {
                token = HtmlTextToken.CloseTag;
                finish = true;
            }
            else if (c == EndElement)
            {
                token = HtmlTextToken.EndElement;
                finish = true;
            }
            else if (c == AttributeValueSymbol)
            {
                token = HtmlTextToken.AttributeValueSymbol;
                finish = true;
            }
            else if (c == AttributeKeyValueSeperator)
            {
                token = HtmlTextToken.AttributeNameValueSeperator;
                finish = true;
            }
            else if (!char.IsWhiteSpace(c))
            {
                // A tag character after OpenTag or EndElement starts a TagName; after TagName,
                // AttributeName or StringNoSpaces it starts an AttributeName; after = it starts
                // StringNoSpaces. After a quote it starts a quoted String if that quote followed
                // =, and otherwise an AttributeName following a closing quote. Anything else, such
                // as text after CloseTag, starts a String.
                HtmlTextToken newest = tokenBuffer.GetNewest(0);
                HtmlTextToken previous = tokenBuffer.GetNewest(1);
                
                if (IsTagChar(c))
                {
                    switch (newest)
                    {
                        case HtmlTextToken.TagName:
                            token = HtmlTextToken.AttributeName;
                            break;
                        case HtmlTextToken.AttributeValueSymbol:
                            token = previous == HtmlTextToken.AttributeNameValueSeperator ? HtmlTextToken.String : HtmlTextToken.AttributeName;
                            break;
                        case HtmlTextToken.AttributeName:
                            token = HtmlTextToken.AttributeName;
                            break;
                        case HtmlTextToken.OpenTag:
                        case HtmlTextToken.EndElement:
                            token = HtmlTextToken.TagName;
                            break;
                        case HtmlTextToken.AttributeNameValueSeperator:
                            token = HtmlTextToken.StringNoSpaces;
                            break;
                        case HtmlTextToken.StringNoSpaces:
                            token = HtmlTextToken.AttributeName;
                            break;
                        default:
                            token = HtmlTextToken.String;
                            break;
                    }
                }
                else
                {
                    // A non-tag character, such as ! or a non-ASCII letter, starts text.
                    token = HtmlTextToken.String;
                }
            }

            if (token != HtmlTextToken.Unknown)
            {
                currentValue.Append(c);
                TokenFound(token);
            }

            Advance();

            if (!finish)
            {
                return null;
            }

            return NextToken();
        }

        /// <summary>
        /// Builds the token from the value and the start recorded by TokenFound, and records its
        /// kind for ProcessNewToken's look-back. It then clears the state, so the next character
        /// begins in Unknown.
        /// </summary>
        protected Token<HtmlTextToken> NextToken()
        {
            var token = new Token<HtmlTextToken>(currentToken, currentValue.ToString(), new TokenPosition(currentTokenPosition, currentTokenLine, currentTokenColumn));
            tokenBuffer.Insert(currentToken);
            
            currentValue.Clear();
            currentToken = HtmlTextToken.Unknown;
            currentTokenPosition = 0;
            currentTokenLine = 0;
            currentTokenColumn = 0;
            
            return token;
        }

        protected void TokenFound(HtmlTextToken token)
        {
            currentToken = token;
            
            currentToken = token;
            // The start is captured before Advance, so Position.Index is the index of the token's
            // first character. HtmlTextLexer relies on this to copy source text between tokens.
            currentTokenPosition = currentPosition;
            currentTokenLine = currentLine;
            currentTokenColumn = currentColumn;
        }

        protected void ChangeToken(HtmlTextToken newToken)
        {
            currentToken = newToken;
        }
        
        protected void Init(string source)
        {
            Reset();
            currentSource = source;
        }

        protected void Reset()
        {
            currentLine = 0;
            currentPosition = 0;
            currentColumn = 0;
            currentToken = HtmlTextToken.Unknown;
            currentValue.Clear();
        }
        
        /// <summary>
        /// Tag characters and attribute-name characters differ only in digits. Only ASCII letters
        /// count as letters, so other letters fall through to String in ProcessNewToken.
        /// </summary>
        private bool IsTagChar(char c)
        {
            return IsEnglishLetter(c) || char.IsDigit(c) || c == '_' || c == '-' || c == '.';
        }
        
        private bool IsAttrNameChar(char c)
        {
            return IsEnglishLetter(c) || c == '_' || c == '-' || c == '.';
        }

        private static bool IsEnglishLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }
        
        private bool IsHtmlTagCharacter(char c)
        {
            return c == OpenTag || c == CloseTag || c == AttributeKeyValueSeperator || c == AttributeValueSymbol || c == EndElement;
        }
        
    }
}
