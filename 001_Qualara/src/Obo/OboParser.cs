/*
 * Reads a line-based text format of [Name] stanza headers and tag:value lines, and reports its
 * structure to an IOboParseHandler as header, stanza and pair events. ReadLine builds one logical
 * line at a time: it joins lines that end in a backslash and drops blank lines and '!' comments.
 * ParseNextLine classifies that line as a stanza header or a tag:value pair, splits off a trailing
 * {name=value} list, and sends the handler's Begin and End calls according to the inHeader,
 * inStanza and headerAllowed flags. The static scanning helpers respect backslash escapes, and
 * subclasses reuse them to take values apart. ParseToEnd repeats ParseNextLine until the input
 * runs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Qualara.Common;
using Qualara.Exceptions;
using JetBrains.Annotations;

namespace Qualara.Obo
{
    public class OboParser : IDisposable
    {
        /// <summary>
        /// Counts physical lines read so far, including skipped blank, comment and continuation
        /// lines, so a ParseException on a continued line reports its last physical line.
        /// </summary>
        protected int LineNo { get; private set; }
        protected int ColNo { get; private set; }
        private readonly TextReader file;
        protected readonly IOboParseHandler handler;
        /// <summary>
        /// True from the first pair seen before any stanza until the first stanza header or end of
        /// input, so that EndHeader is sent exactly once.
        /// </summary>
        private bool inHeader;
        /// <summary>
        /// Cleared at the first stanza header; any later pair outside a stanza is an error, so the
        /// header can only come first.
        /// </summary>
        private bool headerAllowed;
        /// <summary>
        /// True once a stanza has begun; the next stanza header or end of input closes it with
        /// EndStanza.
        /// </summary>
        private bool inStanza;
        /// <summary>
        /// The scanners take the character after a backslash literally, and UnEscape translates it.
        /// </summary>
        protected const char ESCAPE = '\\';
        public const char QUOTE = '"';

        public OboParser([NotNull] TextReader file, [NotNull] IOboParseHandler handler)
        {
            this.file = file;
            this.handler = handler;
            headerAllowed = true;
            inHeader = false;
            inStanza = false;
            LineNo = 0;
            ColNo = 0;
        }

        /// <summary>
        /// Wraps the stream in a StreamReader, so Dispose disposes that reader and the stream with
        /// it.
        /// </summary>
        public OboParser([NotNull] Stream stream, [NotNull] IOboParseHandler handler)
            : this(new StreamReader(stream), handler)
        {
        }

        /// <summary>
        /// Returns the next logical line with any '!' comment cut off, or null at end of input.
        /// Lines that are empty, start with '!' or hold only whitespace before the comment are
        /// skipped. A line that ends in a backslash and has no comment is stored without the
        /// backslash and joined directly to the following lines, so 'name: a \' followed by 'b'
        /// gives 'name: a b'.
        /// </summary>
        protected string ReadLine()
        {
            StringBuilder completeLineBuilder = null;
            string line;
            while ((line = file.ReadLine()) != null)
            {
                LineNo++;

                // Skip empty lines
                if (line.Length == 0)
                {
                    // Empty lines are skipped even in the middle of a continuation and do not end
                    // it.
                    continue;
                }

                // Cut line off at comment
                var commSep = IndexOfUnEscaped(line, '!');

                // OK to start with comment
                if (commSep == 0)
                {
                    // An unescaped '!' in the first column makes the whole line a comment.
                    continue;
                }

                // No comment, but line continuation (backslash)
                if ((commSep == -1) && line.EndsWith(@"\"))
                {
                    // Store line without backslash and keep reading
                    if (completeLineBuilder == null)
                    {
                        completeLineBuilder = new StringBuilder();
                    }

                    completeLineBuilder.Append(line);
                    // Removes the trailing backslash just appended; no space is inserted between
                    // the joined lines.
                    completeLineBuilder.Remove(completeLineBuilder.Length - 1, 1);
                }
                else if ((completeLineBuilder != null) || ((commSep == -1 ? line : line.Substring(0, commSep)).Trim().Length > 0))
                {
                    // Normal line: Skip empty ones
                    if (commSep != -1)
                    {
                        // A comment ends the logical line, so text gathered from continued lines
                        // is joined with the text before the '!'.
                        if (completeLineBuilder != null)
                        {
                            completeLineBuilder.Append(line, 0, commSep);
                            return completeLineBuilder.ToString();
                        }

                        // Whitespace before the '!' is kept; ParseNextLine trims the tag and value
                        // later.
                        return line.Substring(0, commSep);
                    }

                    // A line with no comment and no trailing backslash ends the loop and is joined
                    // below with any stored continuation.
                    break;
                }

                // Nothing to parse in line: Skip
            }

            // This is also reached at end of input while a continuation is pending; line is then
            // null, and the stored text is returned instead of null.
            if (completeLineBuilder != null)
            {
                if (line != null)
                {
                    completeLineBuilder.Append(line);
                }

                line = completeLineBuilder.ToString();
            }

            // Return stored line
            return line;
        }

        /// <summary>
        /// Processes one logical line and returns false only at end of input, after closing any
        /// open header or stanza so that each Begin call gets its End. Throws ParseException for a
        /// malformed stanza header, for a pair after the header has closed, for a line with no ':'
        /// after its first character, and for non-whitespace after a trailing modifier list.
        /// </summary>
        public virtual bool ParseNextLine()
        {
            var line = ReadLine();

            if (line == null)
            {
                // EOF
                if (inHeader)
                {
                    // We were in header because it ended without stanzas
                    inHeader = false;
                    handler.EndHeader();
                }

                if (inStanza)
                {
                    // We were in stanza because it ended prematurely
                    inStanza = false;
                    handler.EndStanza();
                }

                return false;
            }

            if (line.StartsWith("["))
            {
                // We have a stanza header
                if (IndexOfUnEscaped(line, ']', 1) != (line.Length - 1))
                {
                    // The first unescaped ']' must be the last character. '[Term]' passes, while
                    // '[Term] x' fails, and so does '[Term]' followed by a space.
                    throw new ParseException(LineNo, "Malformed stanza header");
                }

                headerAllowed = false;
                if (inHeader)
                {
                    // End header since we're starting a stanza
                    inHeader = false;
                    handler.EndHeader();
                }

                if (inStanza)
                {
                    // End reading the previous stanza
                    handler.EndStanza();
                }

                // Begin new stanza
                inStanza = true;
                // Unescapes the text between the brackets: for '[Term]' (length 6) the range is
                // 1..4, which gives 'Term'.
                handler.BeginStanza(UnEscape(line, 1, line.Length - 2));
            }
            else
            {
                // Pairs seen before the first stanza form the header, and BeginHeader is sent on
                // the first such pair only.
                if (!inStanza)
                {
                    // Envisage header
                    if (!headerAllowed)
                    {
                        // Header already used
                        throw new ParseException(LineNo, "Found tag-value pair outside of header or stanza");
                    }

                    if (!inHeader)
                    {
                        // Start header
                        inHeader = true;
                        handler.BeginHeader();
                    }
                }

                // Find tag:value pairs
                var tagValSep = IndexOfUnEscaped(line, ':');
                // Fails when there is no unescaped ':' and also when the ':' is at index 0.
                if (tagValSep <= 0)
                {
                    throw new ParseException(LineNo, "Expected tag:value pair, but got " + line.TrimWithEllipsis(40));
                }

                var pair = new TagValuePair {Tag = UnEscape(line, 0, tagValSep - 1).Trim()};
                var valueStart = tagValSep + 1;

                // Has this tag trailing modifiers?
                var modStart = LastIndexOfUnEscaped(line, ']', valueStart); // We only parse from the back
                // The modifier list is searched for only after the last unescaped ']' of the
                // value, so braces inside a bracketed list are not taken as modifiers. Without any
                // ']' the search starts right after the colon.
                if (modStart == -1)
                {
                    // Default: No modifiers at all
                    modStart = valueStart;
                }

                int listOpenPos, listClosePos;
                // Example: for 'def: "x" [A:1] {k=v}' the '{' after the ']' opens the list, Value
                // becomes '"x" [A:1]' and TrailingModifiers holds k=v.
                var modifiers = ParseModifiers(line, out listOpenPos, out listClosePos, modStart);

                if (listOpenPos == -1)
                {
                    // No modifiers at all
                    pair.Value = line.Substring(valueStart).Trim();
                }
                else
                {
                    // A '{' directly after the colon leaves an empty value. An empty '{}' still
                    // cuts the value but gives null modifiers.
                    pair.Value = listOpenPos <= valueStart ? "" : line.Substring(valueStart, listOpenPos - valueStart).Trim();

                    pair.TrailingModifiers = modifiers;

                    // Check there are only comments after the trailing modifiers
                    for (var i = listClosePos + 1; i < line.Length; i++)
                    {
                        // Only whitespace may follow the list, because ReadLine has already
                        // removed any comment.
                        if (!char.IsWhiteSpace(line[i]))
                        {
                            throw new ParseException(LineNo, "Unexpected character after trailing modifiers list: " + line[i]);
                        }
                    }
                }

                handler.GotTagValuePair(pair);
            }

            return true;
        }

        /// <summary>
        /// Finds the first '{...}' list in start..end and splits each comma-separated item at its
        /// first unescaped '=' into a trimmed name and value. listStart is the '{' index, or -1
        /// when there is no list. listEnd is the index right after the last item, which is the '}'
        /// for '{a=b}'. Returns null when the list is absent or empty, and throws for an item
        /// without '='.
        /// </summary>
        protected IList<KeyValuePair<string, string>> ParseModifiers(string line, out int listStart, out int listEnd,
            int start = 0, int end = -1)
        {
            if (end == -1)
            {
                end = line.Length - 1;
            }

            var modIntervals = ParseList(line, '{', '}', out listStart, start: start, end: end);
            if (modIntervals == null)
            {
                listEnd = -1;
                return null;
            }

            if (modIntervals.Count > 0)
            {
                var modPairs = new KeyValuePair<string, string>[modIntervals.Count];
                var i = 0;
                foreach (var iv in modIntervals)
                {
                    var sep = IndexOfUnEscaped(line, '=', iv.Start, iv.End);
                    if (sep == -1)
                    {
                        throw new ParseException(LineNo, "Expected name=value pair, but could not find the '=' character");
                    }

                    var modName = line.Substring(iv.Start, sep - iv.Start).Trim();
                    // When the '=' is the item's last character, the value is the empty string.
                    var modVal = sep == iv.End ? "" : line.Substring(sep + 1, iv.End - sep).Trim();
                    modPairs[i] = new KeyValuePair<string, string>(modName, modVal);
                    i++;
                }

                listEnd = modIntervals[modIntervals.Count - 1].End + 1;
                return modPairs;
            }

            // For an empty '{}' list, listEnd points at the '}' right after the '{'.
            listEnd = listStart + 1;
            return null;
        }

        /// <summary>
        /// On return the handler has received the End call for any header or stanza left open.
        /// </summary>
        public void ParseToEnd()
        {
            while (true)
            {
                if (!ParseNextLine())
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Finds the first unescaped open character in start..end and returns the inclusive index
        /// ranges of the items before the first unescaped close, split at unescaped separators.
        /// Returns null with listStart -1 when there is no open character, and throws when no close
        /// follows. Empty items are left out, so '[a,,b]' gives two ranges and '[]' none. Quotes do
        /// not shield separators; only a backslash does.
        /// </summary>
        public IList<Interval> ParseList(string line, char open, char close, out int listStart, char separator = ',',
            int start = 0, int end = -1)
        {
            if (end == -1)
            {
                end = line.Length - 1;
            }

            listStart = IndexOfUnEscaped(line, open, start, end);
            if (listStart == -1)
            {
                return null;
            }

            var seps = new[] {separator, close};
            var parsedList = new List<Interval>();
            var itemStart = listStart + 1;
            while (itemStart <= end)
            {
                char separator_;
                var nextSep = IndexOfUnEscaped(line, seps, out separator_, itemStart, end);
                if (nextSep == -1)
                {
                    // Malformed xref list: Not closed
                    throw new ParseException(LineNo, "List is not closed");
                }

                // Example: for '[a,b]' at index 0, the first pass finds ',' at 2 and records 1..1,
                // and the second finds ']' at 4 and records 3..3.
                var itemEnd = nextSep - 1;
                if (itemEnd >= itemStart)
                {
                    parsedList.Add(new Interval(itemStart, itemEnd));
                }

                if (separator_ == close)
                {
                    // List end
                    break;
                }

                itemStart = nextSep + 1;
            }

            return parsedList;
        }

        /// <summary>
        /// Returns s[start..end] (inclusive) with each backslash pair replaced: backslash-n gives a
        /// newline, backslash-t a tab, backslash-W a space, and any other character stands for
        /// itself, so 'a\:b' becomes 'a:b'. Without a backslash the plain substring is returned. A
        /// backslash that is the last character of the range is dropped.
        /// </summary>
        public static string UnEscape(string s, int start = 0, int end = -1)
        {
            StringBuilder sb = null;

            if (end == -1)
            {
                end = s.Length - 1;
            }

            var lastCharIndex = start;
            for (var i = start; i <= end; i++)
            {
                if (s[i] == ESCAPE)
                {
                    if (sb == null)
                    {
                        sb = new StringBuilder();
                    }

                    sb.Append(s, lastCharIndex, i - lastCharIndex);
                    if (i < end)
                    {
                        i++;
                        var c = s[i];
                        switch (c)
                        {
                            case 'n':
                                sb.Append('\n');
                                break;

                            case 't':
                                sb.Append('\t');
                                break;

                            case 'W':
                                sb.Append(' ');
                                break;

                            default:
                                sb.Append(c);
                                break;
                        }

                        lastCharIndex = i + 1;
                    }
                    else
                    {
                        // The escape char is the last character in the line, and thus in the segment to parse
                        lastCharIndex = end + 1;
                    }
                }
            }

            if (sb == null)
            {
                return s.Substring(start, end - start + 1);
            }

            // Copies the text after the last escape pair.
            if (lastCharIndex <= end)
            {
                sb.Append(s, lastCharIndex, end - lastCharIndex + 1);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the first index in start..end (inclusive) holding sep that is not escaped, or
        /// -1. The character after a backslash is skipped, so '\!' never matches. When start
        /// directly follows a backslash, the character at start counts as escaped and is skipped.
        /// </summary>
        public static int IndexOfUnEscaped(string s, char sep, int start = 0, int end = -1)
        {
            var pos = start;

            // Don't interpret the first character as escape in case we start in a segment
            if ((pos > 0) && (s[pos - 1] == ESCAPE))
            {
                pos++;
            }

            if (end == -1)
            {
                end = s.Length - 1;
            }

            while (pos <= end)
            {
                var c = s[pos];
                if (c == ESCAPE)
                {
                    pos++; // Skip over escaped character
                }
                else if (c == sep)
                {
                    return pos;
                }

                pos++;
            }

            return -1;
        }

        /// <summary>
        /// Scans backward from end to start and returns the last index holding sep whose preceding
        /// character is not a backslash, or -1.
        /// </summary>
        public static int LastIndexOfUnEscaped(string s, char sep, int start = 0, int end = -1)
        {
            if (end == -1)
            {
                end = s.Length - 1;
            }

            for (var pos = end; pos >= start; pos--)
            {
                if (s[pos] == sep)
                {
                    // Steps to the preceding character to test for an escape; the loop's own
                    // decrement then moves past it as well.
                    pos--;
                    if ((pos >= 0) && (s[pos] != ESCAPE))
                    {
                        return pos + 1;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Works like the single-character overload but stops at the first unescaped character from
        /// separators, returns which one in foundSeparator, and reports '\0' with -1 when none is
        /// found.
        /// </summary>
        public static int IndexOfUnEscaped(string s, char[] separators, out char foundSeparator, int start = 0, int end = -1)
        {
            var pos = start;

            // Don't interpret the first character as escape in case we start in a segment
            if ((pos > 0) && (s[pos - 1] == ESCAPE))
            {
                pos++;
            }

            if (end == -1)
            {
                end = s.Length - 1;
            }

            while (pos <= end)
            {
                var c = s[pos];
                if (c == ESCAPE)
                {
                    pos++; // Skip over escaped character
                }
                else
                {
                    foreach (var sep in separators)
                    {
                        if (sep == c)
                        {
                            foundSeparator = sep;
                            return pos;
                        }
                    }
                }

                pos++;
            }

            foundSeparator = '\0';
            return -1;
        }

        /// <summary>
        /// Returns line[start..end] with surrounding whitespace removed and one quote removed at
        /// each end where present, so '  "abc"  ' gives 'abc'. The two quotes need not pair up.
        /// Returns '' when start is past the end of the line.
        /// </summary>
        public static string StripQuotes(string line, int start = 0, int end = -1)
        {
            if (start >= line.Length)
            {
                return "";
            }

            if (end == -1)
            {
                end = line.Length - 1;
            }

            var inStart = start;
            for (var i = start; i <= end; i++)
            {
                var c = line[i];
                if (c == QUOTE)
                {
                    // Stop at first quote
                    inStart = i + 1;
                    break;
                }

                if (!char.IsWhiteSpace(c))
                {
                    // Nonwhitespace
                    inStart = i;
                    break;
                }
            }

            var inEnd = end;
            for (var i = end; i >= inStart; i--)
            {
                var c = line[i];
                if (c == QUOTE)
                {
                    // A quote preceded by a backslash is content, so '"a\""' gives 'a\"', which
                    // UnEscape later turns into 'a"'.
                    if ((i > 0) && (line[i - 1] == ESCAPE))
                    {
                        // Has been escaped with backslash, so this quote doesn't count
                        inEnd = i;
                        break;
                    }

                    // Stop at first quote
                    inEnd = i - 1;
                    break;
                }

                if (!char.IsWhiteSpace(c))
                {
                    // Nonwhitespace character
                    inEnd = i;
                    break;
                }
            }

            // Return substring or empty string if no nonwhitespace between both quotes
            var substrLen = inEnd - inStart + 1;
            // For '""', inStart is 1 and inEnd is 0, so the length is 0 and '' is returned.
            return substrLen <= 0 ? "" : line.Substring(inStart, substrLen);
        }

        /// <summary>
        /// Disposes the reader that was passed in, or the one the Stream constructor created.
        /// </summary>
        public void Dispose()
        {
            if (file != null)
            {
                file.Dispose();
            }
        }
    }
}
