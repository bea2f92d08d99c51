/*
 * Splits configuration text in a JSON-like syntax into a sequence of typed tokens, with
 * configurable punctuation characters, null keyword and comment markers. Tokenize walks the input
 * one character at a time as a state machine. While no token is open, ProcessNewToken picks a
 * token kind from the current character, and later passes hand each character to the matching
 * Process method until it returns a finished token. Scan position, line and column, the value
 * being built, and the comment, escape and string states all live in instance fields that these
 * methods share and Reset clears. NextToken packages the collected text and clears the per-token
 * state, so each Process method that ends a token goes through it.
 */
using Qualara.IO;
using NorveRel.Config.SlyAdapted.Lexer;
using System;
using System.Collections.Generic;
using System.Text;

namespace NorveRel.Config.ConfigJsonParser
{
    /// <summary>
    /// Values that start like a number, boolean or null but then hold other characters are demoted
    /// to a String token rather than rejected.
    /// </summary>
    public class ConfigJsonLexer : ILexer<ConfigJsonToken>
    {
        public char ListStart { get; }
        public char ListEnd { get; }
        public char ListSeparator { get; }
        public char ValueSeparator { get; }
        public char OpenObject { get; }
        public char CloseObject { get; }
        public char EscapeChar { get; }
        public char OpenString { get; }
        public char CloseString { get; }
        public string NullString { get; }
        public string SingleLineComment { get; }
        public MultiLineCommentInfo MultiLineComment { get; }

        public ConfigJsonLexer(char listStart = '[',
            char listEnd = ']', 
            char listSeparator = ',',
            char valueSeparator = ':',
            char openObject = '{',
            char closeObject = '}',
            char openString = '"',
            char closeString = '"',
            char escapeCharacter = '\\',
            string nullString = "null",
            string singleLineComment = "//",
            MultiLineCommentInfo? multiLineComment = null)
        {
            ListStart = listStart;
            ListEnd = listEnd;
            ListSeparator = listSeparator;
            ValueSeparator = valueSeparator;
            OpenObject = openObject;
            CloseObject = closeObject;
            OpenString = openString;
            CloseString = closeString;
            EscapeChar = escapeCharacter;
            NullString = nullString;
            // Must be created before Reset runs, because Reset clears this builder.
            currentValue = new StringBuilder();
            SingleLineComment = singleLineComment;
            if (!multiLineComment.HasValue)
                multiLineComment = new MultiLineCommentInfo("/*", "*/");
            MultiLineComment = (MultiLineCommentInfo)multiLineComment;
            Reset();
        }

        public void AddDefinition(TokenDefinition<ConfigJsonToken> tokenDefinition)
        {
        }


        /// <summary>
        /// Because this is an iterator, Reset and the scan only run when enumeration begins, and
        /// each enumeration restarts from the start of source. The state sits in instance fields,
        /// so enumerations running side by side on one instance share it.
        /// </summary>
        public IEnumerable<Token<ConfigJsonToken>> Tokenize(string source)
        {
            Reset();
            inputSource = source;
            length = source.Length;

            while (currentPosition < length)
            {
                currentChar = source[currentPosition];
                // Once CheckComment has matched a marker, the rest of the comment is consumed here
                // before any token handling resumes.
                if (commentStatus.InComment)
                {
                    SkipComment();
                    continue;
                }
                // Comments are only looked for here between tokens. Inside a token the Process
                // methods call CheckComment themselves, and quoted strings never do, so a marker
                // inside quotes stays part of the value.
                if (currentToken == ConfigJsonToken.Unknown && CheckComment())
                {
                    continue;
                }

                // The escape character itself is dropped and only flags the next character.
                // ProcessString is the only place that appends that character literally and clears
                // the flag.
                if (!isEscaped && currentChar == EscapeChar)
                {
                    isEscaped = true;
                    Advance();
                    continue;
                }
                // Newline characters are consumed here, before the token handler runs:
                // CheckNewLine moves currentPosition past them, which is why the handlers skip
                // Advance when currentChar is '\r' or '\n'.
                CheckNewLine();
                Token<ConfigJsonToken> yieldToken = null;
                switch (currentToken)
                {
                    case ConfigJsonToken.String: yieldToken = ProcessString(); break;
                    case ConfigJsonToken.Int: yieldToken = ProcessInt(); break;
                    case ConfigJsonToken.Double: yieldToken = ProcessDouble(); break;
                    case ConfigJsonToken.Boolean: yieldToken = ProcessBoolean(); break;
                    case ConfigJsonToken.Null: yieldToken = ProcessNull(); break;
                    case ConfigJsonToken.Unknown: yieldToken = ProcessNewToken(); break;
                }
                if (yieldToken != null)
                    yield return yieldToken;
            }
            // Input that ends inside a token, such as a trailing unquoted value, still yields that
            // token.
            if (currentToken != ConfigJsonToken.Unknown)
                yield return NextToken();
        }

        /// <summary>
        /// Quote characters are not in this set, so they do not end an unquoted value or a number.
        /// </summary>
        protected bool IsCurrentCharTokenSeparator()
        {
            return currentChar == ListSeparator || currentChar == ListStart || currentChar == ListEnd || currentChar == OpenObject ||
                currentChar == CloseObject || currentChar == ValueSeparator;
        }

        protected bool IsCurrentCharTokenSeparatorOrNewline()
        {
            return IsCurrentCharTokenSeparator() || currentChar == '\r' || currentChar == '\n';
        }

        /// <summary>
        /// Records where a run of whitespace after a value began, so it can be put back if the run
        /// turns out to be inside a longer String. whiteSpaceStart stays -1 while no run is open.
        /// </summary>
        bool CheckWhiteSpace()
        {
            if(char.IsWhiteSpace(currentChar))
            {
                if (whiteSpaceStart < 0)
                    whiteSpaceStart = currentPosition;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the recorded whitespace run from the input into the value. For example, in "12
        /// ab" the space at offset 2 is restored before 'a', so the String reads "12 ab" rather
        /// than "12ab".
        /// </summary>
        void AppendSkippedWhiteSpace()
        {
            if (whiteSpaceStart >= 0)
            {
                while(whiteSpaceStart < currentPosition)
                {
                    currentValue.Append(inputSource[whiteSpaceStart]);
                    whiteSpaceStart++;
                }
            }
            whiteSpaceStart = -1;
        }

        protected Token<ConfigJsonToken> ProcessString()
        {
            // An escaped character is taken literally, so an escaped quote does not close a quoted
            // string.
            if (isEscaped)
            {
                currentValue.Append(currentChar);
                Advance();
                isEscaped = false;
                return null;
            }

            // Enclosure '\0' marks an unquoted string, which ends at a separator, a newline or a
            // comment. When the current char is whitespace, CheckComment looks past it, so "abc //
            // x" ends as "abc".
            if (stringStatus.EnclosureCharacter == '\0')
            {
                if (IsCurrentCharTokenSeparatorOrNewline())
                {
                    stringStatus = new StringStatus('\0', false);
                    return NextToken();
                }
                else if (CheckComment(char.IsWhiteSpace(currentChar)))
                {
                    return NextToken();
                }
                else
                {
                    currentValue.Append(currentChar);
                    Advance();
                }
            }
            else
            {
                // currentChar still holds the character read before Advance, so the check below
                // tests the character just consumed. A newline was already consumed by
                // CheckNewLine and is kept in the value like any other character.
                if (currentChar != '\r' && currentChar != '\n')
                    Advance();

                // The string closes on the same character that opened it, and that character is
                // not added to the value.
                if (currentChar == stringStatus.EnclosureCharacter)
                {
                    stringStatus = new StringStatus('\0', false);
                    return NextToken();
                }
                else
                    currentValue.Append(currentChar);
            }

            return null;
        }

        protected Token<ConfigJsonToken> ProcessInt()
        {
            // A '.' turns the Int into a Double and, by clearing isNewDouble, forbids a second
            // '.'. For example, "1.5.2" becomes the String "1.5.2".
            if ((currentChar == '.'))
            {
                currentToken = ConfigJsonToken.Double;
                isNewDouble = false;
                currentValue.Append(currentChar);
                Advance();
                return null;
            }

            if (char.IsDigit(currentChar))
            {
                currentValue.Append(currentChar);
                Advance();
                return null;
            }

            // After the digits, a separator or newline ends the Int, whitespace is skipped but
            // remembered, and a comment ends it. Any other character demotes it to a String, with
            // the skipped whitespace restored.
            if (IsCurrentCharTokenSeparatorOrNewline())
                return NextToken();
            else if(CheckWhiteSpace())
            {
                Advance();
                return null;
            }
            else if (CheckComment())
            {
                return NextToken();
            }

            currentToken = ConfigJsonToken.String;
            AppendSkippedWhiteSpace();
            currentValue.Append(currentChar);
            Advance();
            return null;
        }

        /// <summary>
        /// A '.' is accepted here only while isNewDouble is true, which holds only for a Double
        /// that began with '.' and has not yet consumed it.
        /// </summary>
        protected Token<ConfigJsonToken> ProcessDouble()
        {
            if (char.IsDigit(currentChar))
            {
                currentValue.Append(currentChar);
                Advance();
                return null;
            }

            if (IsCurrentCharTokenSeparatorOrNewline())
            {
                return NextToken();
            }
            else if ((currentChar == '.') && isNewDouble)
            {
                isNewDouble = false;
                currentValue.Append(currentChar);
                Advance();
                return null;
            }
            else if (CheckWhiteSpace())
            {
                Advance();
                return null;
            }
            else if (CheckComment())
            {
                return NextToken();
            }

            currentToken = ConfigJsonToken.String;
            currentValue.Append(currentChar);
            Advance();
            return null;
        }

        protected Token<ConfigJsonToken> ProcessBoolean()
        {
            // valueToSkip is the offset of currentChar within the word, counted from where
            // TokenFound recorded the start. Offset 0 chooses whether "True" or "False" is the
            // target.
            int valueToSkip = (currentPosition - currentTokenPosition);

            if (valueToSkip == 0)
            {
                switch (currentChar)
                {
                    case 't':
                        inTrue = true;
                        inFalse = false;
                        break;
                    case 'f':
                        inTrue = false;
                        inFalse = true;
                        break;
                    default:
                        inTrue = false;
                        inFalse = false;
                        currentToken = ConfigJsonToken.String;
                        break;
                }
                currentValue.Append(currentChar);
                Advance();
                return null;
            }

            // Matching is case-insensitive against Boolean.TrueString or FalseString, so "tRUE"
            // stays Boolean, though ProcessNewToken only starts a Boolean on a lowercase 't' or
            // 'f'.
            string targetString = (inTrue) ? Boolean.TrueString : Boolean.FalseString;

            if (valueToSkip < targetString.Length)
            {
                currentValue.Append(currentChar);
                Advance();
                // This compares the character at offset valueToSkip, consumed just above. For
                // "tree", the 'e' at offset 2 differs from 'u', so the token becomes a String.
                if (char.ToLowerInvariant(currentChar) != char.ToLowerInvariant(targetString[valueToSkip]))
                    currentToken = ConfigJsonToken.String;
                return null;
            }
            else
            {
                // Once the whole word is read, a separator, a newline or a comment (optionally
                // after whitespace) ends the Boolean. Other whitespace is skipped, and any other
                // character makes it a String.
                if (IsCurrentCharTokenSeparatorOrNewline())
                {
                    return NextToken();
                }

                if(CheckComment(char.IsWhiteSpace(currentChar)))
                {
                    return NextToken();
                }

                if (CheckWhiteSpace())
                {
                    Advance();
                    return null;
                }

                currentToken = ConfigJsonToken.String;
                AppendSkippedWhiteSpace();
                currentValue.Append(currentChar);
                Advance();
                return null;
            }
        }

        protected Token<ConfigJsonToken> ProcessNull()
        {
            // Uses the same offset scheme as ProcessBoolean, but the comparison with NullString is
            // case-sensitive.
            int valueToSkip = (currentPosition - currentTokenPosition);

            if (valueToSkip < NullString.Length)
            {
                currentValue.Append(currentChar);
                Advance();
                if (currentChar != NullString[valueToSkip])
                    currentToken = ConfigJsonToken.String;
                return null;
            }

            if (currentChar == ListStart || currentChar == ListEnd || currentChar == ListSeparator || currentChar == CloseObject ||
                currentChar == OpenObject || currentChar == ValueSeparator || currentChar == '\r' || currentChar == '\n' )
            {
                return NextToken();
            }
            else if (CheckComment(char.IsWhiteSpace(currentChar)))
            {
                return NextToken();
            }
            else
            {
                // Characters after the complete word are appended. Whitespace keeps the Null token
                // open, since NextToken trims it, while anything else makes it a String, e.g.
                // "nullx" or "null x".
                currentValue.Append(currentChar);
                Advance();
                if(!char.IsWhiteSpace(currentChar))
                    currentToken = ConfigJsonToken.String; 
                return null;
            }
        }

        /// <summary>
        /// Punctuation tokens are complete in one character and are returned at once with that
        /// character as their value. For value tokens only the kind and start are recorded and the
        /// character is not consumed, so the next pass hands the same character to the matching
        /// Process method.
        /// </summary>
        protected Token<ConfigJsonToken> ProcessNewToken()
        {
            // The opening quote is consumed but not stored, so the String value starts with the
            // next character.
            if (currentChar == OpenString)
            {
                TokenFound(ConfigJsonToken.String);
                stringStatus.InString = true;
                stringStatus.EnclosureCharacter = OpenString;
                Advance();
            }
            else if (currentChar == OpenObject)
            {
                TokenFound(ConfigJsonToken.ObjectStart);
                currentValue.Append(currentChar);
                Advance();
                return NextToken();
            }
            else if (currentChar == CloseObject)
            {
                TokenFound(ConfigJsonToken.ObjectEnd);
                currentValue.Append(currentChar);
                Advance();
                return NextToken();
            }
            else if (currentChar == ListStart)
            {
                TokenFound(ConfigJsonToken.ListStart);
                currentValue.Append(currentChar);
                Advance();
                return NextToken();
            }
            else if (currentChar == ListEnd)
            {
                TokenFound(ConfigJsonToken.ListEnd);
                currentValue.Append(currentChar);
                Advance();
                return NextToken();
            }
            else if (currentChar == ValueSeparator)
            {
                TokenFound(ConfigJsonToken.ValueSeperator);
                currentValue.Append(currentChar);
                Advance();
                return NextToken();
            }
            else if (currentChar == ListSeparator)
            {
                TokenFound(ConfigJsonToken.Seperator);
                currentValue.Append(currentChar);
                Advance();
                return NextToken();
            }
            else if (!char.IsWhiteSpace(currentChar))
            {
                if (char.IsDigit(currentChar))
                {
                    TokenFound(ConfigJsonToken.Int);
                }
                else if ((currentChar == '.'))
                {
                    // A Double that starts with '.' may still take that one '.', which
                    // ProcessDouble consumes on the next pass.
                    isNewDouble = true;
                    TokenFound(ConfigJsonToken.Double);
                }
                else if (currentChar == 't')
                {
                    TokenFound(ConfigJsonToken.Boolean);
                }
                else if (currentChar == 'f')
                {
                    TokenFound(ConfigJsonToken.Boolean);
                }
                else if(!string.IsNullOrEmpty(NullString) && currentChar == NullString[0])
                {
                    TokenFound(ConfigJsonToken.Null);
                }
                else
                {
                    TokenFound(ConfigJsonToken.String);
                }
            }
            else if (currentChar != '\r' && currentChar != '\n')
                Advance();
            
            return null;
        }

        protected Token<ConfigJsonToken> NextToken()
        {
            // The value is trimmed, so leading and trailing whitespace is dropped even inside
            // quotes. Whitespace survives only between other characters.
            Token<ConfigJsonToken> token = new Token<ConfigJsonToken>(currentToken, currentValue.ToString().Trim(),
            new TokenPosition(currentTokenPosition, currentTokenLine, currentTokenColumn), '"', CommentType.No);
            currentValue.Clear();
            currentToken = ConfigJsonToken.Unknown;
            currentTokenPosition = 0;
            currentTokenLine = 0;
            currentTokenColumn = 0;
            whiteSpaceStart = -1;
            return token;
        }

        /// <summary>
        /// The line marker is tried before the block marker, so if both start alike the line form
        /// wins. On a match, the marker and any whitespace skipped before it are already consumed,
        /// and Tokenize switches to SkipComment on its next pass.
        /// </summary>
        protected bool CheckComment(bool skipWhiteSpace = false)
        {
            if (CheckSingleLineComment(skipWhiteSpace))
            {
                commentStatus = new CommentStatus(true, false);
                return true;
            }
            else if (CheckMultiLineComment(skipWhiteSpace))
            {
                commentStatus = new CommentStatus(true, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A line comment ends at the first newline, which CheckNewLine consumes and counts. A
        /// block comment ends right after CommentEnd, which CheckCommentSyntax matches and
        /// consumes. Reaching the end of input inside a comment simply stops the scan.
        /// </summary>
        protected void SkipComment()
        {
            while (commentStatus.InComment && currentPosition < length)
            {
                currentChar = inputSource[currentPosition];
                bool foundNewLine = CheckNewLine();
                if (commentStatus.IsMultiLine)
                {
                    if (CheckCommentSyntax(MultiLineComment.CommentEnd))
                    {
                        commentStatus = new CommentStatus(false, false);
                        continue;
                    }
                }
                else if (foundNewLine)
                    commentStatus = new CommentStatus(false, false);

                if (currentChar != '\n' && currentChar != '\r')
                    Advance();
            }
        }

        /// <summary>
        /// Treats "\r\n" or "\n\r" as one line break: a newline char different from the one just
        /// seen only moves the position and returns false, while a repeat of the same char counts a
        /// new line. So "\r\n\r\n" and "\n\n" each count two lines, and any other character clears
        /// the remembered newline.
        /// </summary>
        protected bool CheckNewLine()
        {
            if (currentChar == '\r' || currentChar == '\n')
            {
                if (previousNewLine == '\0')
                {
                    previousNewLine = currentChar;
                    AdvanceLine();
                    return true;
                }
                else if (previousNewLine != currentChar)
                {
                    currentPosition++;
                    return false;
                }
                else
                {
                    AdvanceLine();
                    return true;
                }
            }
            else
                previousNewLine = '\0';
            return false;
        }

        protected bool CheckSingleLineComment(bool skipWhiteSpace = false)
        {
            return (!string.IsNullOrEmpty(SingleLineComment) && CheckCommentSyntax(SingleLineComment, skipWhiteSpace));
        }

        protected bool CheckMultiLineComment(bool skipWhiteSpace = false)
        {
            return (MultiLineComment.Allowed && CheckCommentSyntax(MultiLineComment.CommentStart, skipWhiteSpace));
        }

        /// <summary>
        /// Compares commentSyntax with the input at currentPosition, after skipping whitespace if
        /// asked. Only on a full match does it advance past the whitespace and the marker; e.g. "
        /// //" with skipWhiteSpace advances 2 + 2 = 4 characters. On a mismatch nothing is
        /// consumed.
        /// </summary>
        protected bool CheckCommentSyntax(string commentSyntax, bool skipWhiteSpace = false)
        {
            int whiteSpaceOffset = 0;
            if (skipWhiteSpace)
            {
                while (char.IsWhiteSpace(inputSource[currentPosition + whiteSpaceOffset]))
                {
                    whiteSpaceOffset++;
                    if (currentPosition + whiteSpaceOffset >= length)
                        return false;
                }
            }
            
            if (inputSource[currentPosition + whiteSpaceOffset] != commentSyntax[0])
                return false;
            int i = 1;
            for (; i < commentSyntax.Length; i++)
            {
                if (currentPosition + i + whiteSpaceOffset >= length - 1)
                    return false;
                if (inputSource[currentPosition + i + whiteSpaceOffset] != commentSyntax[i])
                    return false;
            }
            for (int j = 0; j < (i + whiteSpaceOffset); j++)
            {
                Advance();
            }
            return true;
        }

        protected void Advance()
        {
            currentPosition++;
            currentColumn++;
        }

        protected void AdvanceLine()
        {
            currentPosition++;
            currentLine++;
            currentColumn = 0;
        }

        /// <summary>
        /// ProcessBoolean and ProcessNull rely on currentTokenPosition recorded here to compute the
        /// offset within their keyword.
        /// </summary>
        protected void TokenFound(ConfigJsonToken token)
        {
            currentToken = token;
            currentTokenPosition = currentPosition;
            currentTokenLine = currentLine;
            currentTokenColumn = currentColumn;
        }

        /// <summary>
        /// Called by the constructor and at the start of each Tokenize run, which replaces
        /// inputSource right after.
        /// </summary>
        protected void Reset()
        {
            currentChar = '\0';
            currentPosition = 0;
            currentLine = 0;
            currentColumn = 0;
            currentTokenPosition = 0;
            currentTokenLine = 0;
            currentTokenColumn = 0;
            length = 0;
            currentValue.Clear();
            currentToken = ConfigJsonToken.Unknown;
            isEscaped = false;
            stringStatus = new StringStatus('\0', false);
            commentStatus = new CommentStatus(false, false);
            previousNewLine = '\0';
            inTrue = false;
            inFalse = false;
            whiteSpaceStart = -1;
        }

        /// <summary>
        /// EnclosureCharacter is the quote that opened the current String, or '\0' while the String
        /// is unquoted.
        /// </summary>
        protected struct StringStatus
        {
            public char EnclosureCharacter;
            public bool InString;

            public StringStatus(char enclosureCharacter, bool inString)
            {
                EnclosureCharacter = enclosureCharacter;
                InString = inString;
            }
        }

        /// <summary>
        /// InComment tells Tokenize to hand characters to SkipComment. IsMultiLine selects whether
        /// the comment ends at a newline or at the block end marker.
        /// </summary>
        protected struct CommentStatus
        {
            public readonly bool IsMultiLine;
            public readonly bool InComment;

            public CommentStatus(bool inComment, bool isMultiLine)
            {
                InComment = inComment;
                IsMultiLine = isMultiLine;
            }
        }

        private const char NO_ENCLOSURE_CHAR = '\0';
        protected readonly StringBuilder currentValue;
        protected int currentPosition;
        protected int currentLine;
        protected int currentColumn;
        protected int length;
        protected ConfigJsonToken currentToken;
        protected char currentChar;
        protected bool isEscaped;
        /// <summary>
        /// Holds the newline character just consumed, or '\0' after any other character, so
        /// CheckNewLine can pair "\r\n".
        /// </summary>
        protected char previousNewLine;
        protected StringStatus stringStatus;
        protected int currentTokenPosition;
        protected int currentTokenLine;
        protected int currentTokenColumn;
        /// <summary>
        /// True while a Double that began with '.' has not yet consumed that '.'.
        /// </summary>
        protected bool isNewDouble;
        /// <summary>
        /// Selects "True" rather than "False" as the word ProcessBoolean matches.
        /// </summary>
        protected bool inTrue;
        protected bool inFalse;
        protected CommentStatus commentStatus;
        protected string inputSource;
        protected int whiteSpaceStart;
    }

    /// <summary>
    /// Block comments are enabled only when both markers are non-empty; otherwise
    /// CheckMultiLineComment never matches.
    /// </summary>
    public struct MultiLineCommentInfo
    {
        public readonly bool Allowed;
        public readonly string CommentStart;
        public readonly string CommentEnd;
        public MultiLineCommentInfo(string commentStart = null, string commentEnd = null)
        {
            Allowed = (!string.IsNullOrEmpty(commentStart) && !string.IsNullOrEmpty(commentEnd));
            CommentStart = commentStart;
            CommentEnd = commentEnd;
        }
    }
}
