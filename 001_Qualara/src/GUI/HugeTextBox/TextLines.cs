/*
 * Maps text held by a TextSource onto display rows, split at line breaks and, in wrap mode, also
 * at a row width, and tracks a scroll position in those rows. Real lines are split only at breaks
 * and built over the whole text when it is all in memory. A window of rows a few pages around the
 * top row is rebuilt from the real lines, or by scanning buffered text. After settings change,
 * ReCalculateLinesCount fixes the total row count, exact or estimated, and RefreshLines then moves
 * or rebuilds the window for TopLineNumber. The wrap, alignment, maximum-width and unwrapped-count
 * setters clear the window and set oldTopLineNumber to -1, which forces a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Qualara.GUI.HugeTextBox
{
    public class TextLines
    {
        /// <summary>
        /// In wrap mode, texts at least this long are not split into real lines unless
        /// UnwrappedLinesCount is set; their row count is then estimated from samples.
        /// </summary>
        const int MIN_CHARACTER_FOR_CALCULATION_LINES_COUNT_APPROXIMATELY = 5000000;
        /// <summary>
        /// How many pages of rows the window must reach after the top row (forward) and before it
        /// (backward) for RefreshLines to reuse it rather than rebuild it; the forward count also
        /// sizes rebuilt windows in characters.
        /// </summary>
        const int CALCULATING_PAGES_FORWARD = 3;
        const int CALCULATING_PAGES_BACKWARD = 2;
        /// <summary>
        /// When true, line-break characters are left out of each row's CharactersCount and counted
        /// in EndLineCharactersCount; when false they stay in CharactersCount.
        /// </summary>
        public bool HideNewLineSymbols = true;
        /// <summary>
        /// Tab stop width used when measuring rows; the setter keeps it at least 1 because tab
        /// columns are rounded by dividing by it.
        /// </summary>
        private int _tabIndent = 8;
        public int TabIndent
        {
            get { return _tabIndent; }
            set
            {
                if (value < 1)
                {
                    _tabIndent = 1;
                }
                else
                {
                    _tabIndent = value;
                }
            }
        }
        /// <summary>
        /// Rows split only at line breaks over the whole text; empty until
        /// ReCalculateRealLinesInfos runs, which ReCalculateLinesCount does only when all text is
        /// in memory.
        /// </summary>
        readonly List<LineInfo> _realLinesInfo = new List<LineInfo>();
        /// <summary>
        /// Window of rows around the top row; topLineInVirtual indexes the top row inside it, so
        /// the global number of window row i is TopLineNumber - topLineInVirtual + i.
        /// </summary>
        readonly List<LineInfo> _virtualLinesInfo = new List<LineInfo>();
        /// <summary>
        /// Positions where a row's content ends before a line break, gathered by wrapped scans;
        /// RefreshLines uses only the largest one when rebuilding near the end.
        /// </summary>
        readonly HashSet<int> newLinesPositions = new HashSet<int>();
        /// <summary>
        /// Top row at the last RefreshLines; set to -1 together with clearing the window, it makes
        /// the next RefreshLines skip its early return and rebuild.
        /// </summary>
        private int oldTopLineNumber = -1;
        private int topLineInVirtual = 0;
        private int topLineNumber = 0;
        /// <summary>
        /// Setting clamps to 0..MaxTopLineNumber and stores the fraction of LinesCount in
        /// topInPercent, which ReCalculateLinesCount uses to keep the same relative place when the
        /// count changes; the window only moves on the next RefreshLines.
        /// </summary>
        public int TopLineNumber
        {
            get { return topLineNumber; }
            set
            {
                if (topLineNumber == value)
                {
                    return;
                }

                if (value < 0)
                {
                    value = 0;
                }
                topLineNumber = Math.Min(MaxTopLineNumber, value);

                if (LinesCount != 0)
                {
                    topInPercent = topLineNumber / (float)LinesCount;
                }
            }
        }

        /// <summary>
        /// Example: 1,000 rows with 40 visible gives 961; fewer rows than visible lines gives 0.
        /// </summary>
        public int MaxTopLineNumber => Math.Max(0, _linesCount - VisibleLinesCount + 1);
        /// <summary>
        /// Top row as a fraction of LinesCount when it was last set, not scaled to 100.
        /// </summary>
        private float topInPercent = 0;


        /// <summary>
        /// Brings the window and topLineInVirtual in line with TopLineNumber. It reuses the window
        /// when the new top still has enough pages on both sides. Otherwise it rebuilds from the
        /// text start when the top is near the start, from near the end when the top is near the
        /// end, and around a character position elsewhere.
        /// </summary>
        public void RefreshLines()
        {
            if (topLineNumber == oldTopLineNumber && _virtualLinesInfo.Count > 0)
            {
                return;
            }
            // With a zero row count there is no position to map, and the estimate below would
            // divide by zero.
            if (_linesCount <= 0)
            {
                return;
            }
            bool reCalculateVirtualLines = true;
            // Estimated character position of the top row, assuming equal characters per row: top
            // 2,500 of 10,000 rows in 1,000,000 characters gives 250,000. The long cast keeps the
            // product from overflowing int.
            int positionPercent = (int)(topLineNumber * (long)TextLength / _linesCount);
            // Where the new top would sit if the window stayed as it is: the old index shifted by
            // how far the top moved.
            int topNewLineInVirtual = topLineInVirtual + topLineNumber - oldTopLineNumber;


            // The window can be kept only if three pages of rows follow the new top and more than
            // two pages precede it.
            var canRefreshFromPos = topNewLineInVirtual + VisibleLinesCount * CALCULATING_PAGES_FORWARD < _virtualLinesInfo.Count && topNewLineInVirtual - VisibleLinesCount * CALCULATING_PAGES_BACKWARD > 0;
            // Within two pages of the last row or of row 0 the window cannot extend evenly on both
            // sides, so these cases are handled apart.
            bool topMaxed = topLineNumber > _linesCount - VisibleLinesCount * CALCULATING_PAGES_BACKWARD;
            bool topMined = topLineNumber < VisibleLinesCount * CALCULATING_PAGES_BACKWARD;
            // Near the start, the window is kept only if its first row begins at position 0.
            if (canRefreshFromPos && 
                ((topMined == false && topMaxed == false) || (topMined && _virtualLinesInfo[0].StartPosition == 0) || (topMaxed && (_virtualLinesInfo[_virtualLinesInfo.Count - 1].CharactersCount >= TextLength - 1))))
            {
                topLineInVirtual = topNewLineInVirtual;
            }
            else
            {
                // If the new top is inside the current window, its row start is a better anchor
                // than the uniform estimate.
                if (topNewLineInVirtual < _virtualLinesInfo.Count && topNewLineInVirtual > 0)
                {
                    positionPercent = _virtualLinesInfo[topNewLineInVirtual].StartPosition;
                }

                if (topMaxed)
                {
                    // Rebuilds from six pages of characters before the end; for example 40 visible
                    // rows of 100 characters start 24,000 characters before the end.
                    int maxNewLinePosition = TextLength - VisibleLinesCount * CALCULATING_PAGES_FORWARD * 2 * CharactersInRow;
                    var maxNewLine = (newLinesPositions.Count == 0 ? 0 : newLinesPositions.Max());
                    int outOfMaxNewLine = (TextLength - maxNewLine) % CharactersInRow;
                    maxNewLinePosition -= outOfMaxNewLine;
                    ReCalculateVirtualLinesInfos(maxNewLinePosition, TextLength);
                    // Counts back from the window's last row, taken as the text's last row: with
                    // 10,000 rows, top 9,980 and 150 window rows, the top sits at index 130. An
                    // index outside the window falls through to the general rebuild.
                    topNewLineInVirtual = _virtualLinesInfo.Count - (_linesCount - topLineNumber);
                    if (topNewLineInVirtual >= 0 && topNewLineInVirtual < _virtualLinesInfo.Count)
                    {
                        topLineInVirtual = topNewLineInVirtual;
                        reCalculateVirtualLines = false;
                    }
                }
                else if (topMined)
                {
                    // Near the start the window begins at position 0, so window index equals the
                    // global row number; it is kept only if a full page fits after the top.
                    ReCalculateVirtualLinesInfos(0, VisibleLinesCount * CALCULATING_PAGES_FORWARD * 2 * CharactersInRow);
                    topNewLineInVirtual = topLineNumber;
                    if (topNewLineInVirtual + VisibleLinesCount < _virtualLinesInfo.Count)
                    {
                        topLineInVirtual = topNewLineInVirtual;
                        reCalculateVirtualLines = false;
                    }
                }

                if (reCalculateVirtualLines)
                {
                    // General case: three pages of characters on each side of the anchor, e.g.
                    // anchor 250,000 with 40 rows of 100 characters covers 238,000 to 262,000.
                    ReCalculateVirtualLinesInfos(positionPercent - VisibleLinesCount * CALCULATING_PAGES_FORWARD * CharactersInRow,
                        positionPercent + VisibleLinesCount * CALCULATING_PAGES_FORWARD * CharactersInRow);
                    topLineInVirtual = -1;
                    // Finds the row holding the anchor character; if none does, for example when
                    // the scan found no buffered text, the middle index is used.
                    for (int i = 0; i < _virtualLinesInfo.Count; i++)
                    {
                        var lineInfo = _virtualLinesInfo[i];
                        if (positionPercent >= lineInfo.StartPosition && positionPercent < lineInfo.StartPosition + lineInfo.CharactersCount)
                        {
                            topLineInVirtual = i;
                            break;
                        }
                    }

                    if (topLineInVirtual < 0)
                    {
                        topLineInVirtual = _virtualLinesInfo.Count / 2;
                    }
                }
            }

            // Recorded so the next call can tell how far the top moved and shift within the
            // window.
            oldTopLineNumber = topLineNumber;
        }



        /// <summary>
        /// Returns a row's text from offset, up to length characters or the rest of the row when
        /// length is negative, without hidden break characters. Invalid rows (CharactersCount -1),
        /// empty rows and offsets past the row give an empty string. Text not yet buffered also
        /// gives an empty string, while TryGet starts a fetch.
        /// </summary>
        public string GetLineText(LineInfo info, int offset = 0, int length = -1)
        {
            if (info.CharactersCount <= 0)
            {
                return "";
            }

            if (offset >= info.CharactersCount)
            {
                return "";
            }

            if (length < 0)
            {
                length = info.CharactersCount;
            }

            string t;

            textSource.TryGet(info.StartPosition + offset, Math.Min(info.CharactersCount - offset, length), out t);

            return t;
        }

        /// <summary>
        /// Reads from absolute positions; length is clipped to the text end, and an offset at or
        /// past the end gives an empty string through TryGet.
        /// </summary>
        public string GetSubText(int offset, int length)
        {
            if (offset < 0)
            {
                return "";
            }

            if (length <= 0)
            {
                return "";
            }

            textSource.TryGet(offset, Math.Min(TextLength - offset, length), out string t);

            return t;
        }

        public enum CharacterWrapMode
        {
            None,
            CharacterWrap,
        }

        CharacterWrapMode _wrapMode = CharacterWrapMode.CharacterWrap;
        /// <summary>
        /// Without the whole text in memory the getter reports CharacterWrap; the stored choice
        /// comes back into effect once ContainAllText is true.
        /// </summary>
        public CharacterWrapMode WrapMode
        {
            get
            {
                if (textSource.ContainAllText() == false)
                {
                    return CharacterWrapMode.CharacterWrap;
                }
                return _wrapMode;
            }
            set
            {
                if (_wrapMode == value)
                {
                    return;
                }
                _wrapMode = value;
                _needRecalcLinesCount = true;
                _virtualLinesInfo.Clear();
                oldTopLineNumber = -1;
            }
        }

        /// <summary>
        /// In wrap mode, row widths are rounded down to a multiple of this (see CharactersInRow);
        /// kept at least 1.
        /// </summary>
        int _wrapAllignCount = 1;
        public int WrapAllignCount
        {
            get
            {
                return _wrapAllignCount;
            }
            set
            {
                if (value < 1)
                {
                    value = 1;
                }
                if (_wrapAllignCount == value)
                {
                    return;
                }
                _wrapAllignCount = value;
                _needRecalcLinesCount = true;
                _virtualLinesInfo.Clear();
                oldTopLineNumber = -1;
            }
        }

        /// <summary>
        /// Longest row found by any scan since the last reset; used as CharactersInRow in no-wrap
        /// mode.
        /// </summary>
        int _maxCharactersInRowReal = 1;

        int _visibleCharactersCount;
        int _maxCharactersInRowPreset;
        int _unwrapLinesCount;
        /// <summary>
        /// Total row count set by ReCalculateLinesCount, either exact from real lines or estimated.
        /// </summary>
        int _linesCount;
        int _visibleLines = 0;

        /// <summary>
        /// Set by the width and wrap setters and by Init; ReCalculateLinesCount does nothing while
        /// it is false.
        /// </summary>
        bool _needRecalcLinesCount = true;
        readonly TextSource textSource;

        public int LinesCount => _linesCount;

        /// <summary>
        /// Init runs before textSource is assigned; it only resets row lists and positions.
        /// </summary>
        public TextLines(TextSource textSource)
        {
            Init();
            this.textSource = textSource;
        }

        public int TextLength => textSource.TextLength;

        /// <summary>
        /// View width in characters, capped by MaxCharactersInRow when that is set; setting it
        /// marks a recount but leaves the window as is.
        /// </summary>
        public int VisibleCharactersCount
        {
            get
            {
                if (MaxCharactersInRow > 0)
                {
                    return Math.Min(MaxCharactersInRow, _visibleCharactersCount);
                }
                return _visibleCharactersCount;
            }
            set
            {
                value = Math.Max(1, value);
                _visibleCharactersCount = value;
                _needRecalcLinesCount = true;
            }
        }

        /// <summary>
        /// 0 means no cap; values below 1 become 0.
        /// </summary>
        public int MaxCharactersInRow
        {
            get
            {
                return _maxCharactersInRowPreset;
            }
            set
            {
                if (value < 1)
                {
                    value = 0;
                }
                if (_maxCharactersInRowPreset == value)
                {
                    return;
                }
                _maxCharactersInRowPreset = value;
                _needRecalcLinesCount = true;
                _virtualLinesInfo.Clear();
                oldTopLineNumber = -1;
            }
        }

        /// <summary>
        /// Number of leading real lines that wrapped windows keep as single rows (see
        /// ReCalculateFromReal); a positive value also makes ReCalculateLinesCount build real lines
        /// for long texts.
        /// </summary>
        public int UnwrappedLinesCount
        {
            get
            {
                return _unwrapLinesCount;
            }
            set
            {
                if (value < 1)
                {
                    value = 0;
                }
                if (_unwrapLinesCount == value)
                {
                    return;
                }
                _unwrapLinesCount = value;
                _needRecalcLinesCount = true;
                _virtualLinesInfo.Clear();
                oldTopLineNumber = -1;
            }
        }

        /// <summary>
        /// Rows per page; it sizes the window and the estimate samples but does not by itself
        /// trigger a recount.
        /// </summary>
        public int VisibleLinesCount
        {
            get
            {
                return _visibleLines;
            }
            set
            {
                if (_visibleLines == value)
                {
                    return;
                }
                _visibleLines = value;
            }
        }

        public int FullyVisibleLinesCount { get; set; }

        /// <summary>
        /// Row width used for splitting: the longest line in no-wrap mode; otherwise the visible
        /// width rounded down to a multiple of WrapAllignCount but never below it; then capped by
        /// MaxCharactersInRow. Example: 83 visible with alignment 8 gives 80, and 5 visible gives
        /// 8.
        /// </summary>
        public int CharactersInRow
        {
            get
            {
                int result;

                if (WrapMode == CharacterWrapMode.None)
                {
                    result = _maxCharactersInRowReal;
                }
                else if (WrapAllignCount > 1)
                {
                    result = VisibleCharactersCount > WrapAllignCount ? (VisibleCharactersCount / WrapAllignCount) * WrapAllignCount : WrapAllignCount;
                }
                else
                {
                    result = VisibleCharactersCount;
                }

                if (MaxCharactersInRow > 0)
                {
                    result = Math.Min(MaxCharactersInRow, result);
                }

                return result;
            }
        }

        /// <summary>
        /// Resets to an empty layout with the top at row 0 and a recount pending.
        /// </summary>
        public void Init()
        {
            _realLinesInfo.Clear();
            _virtualLinesInfo.Clear();
            _needRecalcLinesCount = true;
            oldTopLineNumber = -1;
            topLineNumber = 0;
        }

        /// <summary>
        /// Recomputes LinesCount when a layout setting changed, returning false if nothing was
        /// pending. With all text in memory, the count is exact from real lines when there are 1 to
        /// 9,999 of them, and estimated from three samples otherwise. When the count may have
        /// changed, the window is cleared and a top row other than 0 is rescaled to its previous
        /// fraction.
        /// </summary>
        public bool ReCalculateLinesCount()
        {
            if (_needRecalcLinesCount == false)
            {
                return false;
            }
            // Cleared before real lines are rebuilt; that rebuild switches WrapMode through its
            // setter, which sets the flag again when the mode differs, so the next call recounts.
            _needRecalcLinesCount = false;

            if (textSource.ContainAllText()) //full text in memory
            {
                if (_realLinesInfo.Count == 0)
                {
                    if (WrapMode == CharacterWrapMode.None || TextLength < MIN_CHARACTER_FOR_CALCULATION_LINES_COUNT_APPROXIMATELY
                        ||_unwrapLinesCount > 0)
                    {
                        ReCalculateRealLinesInfos();
                    }
                }

                if (_realLinesInfo.Count != 0 && _realLinesInfo.Count < 10000)
                {
                    if (WrapMode == CharacterWrapMode.None)
                    {
                        _linesCount = _realLinesInfo.Count;
                    }
                    else
                    {
                        // Each real line takes one row plus one per row width it exceeds: with 80
                        // per row, a 200-character line takes 1 + 200 / 80 = 3 rows.
                        int charactersInRow = CharactersInRow;
                        _linesCount = 0;
                        for (int i = 0; i < _realLinesInfo.Count; i++)
                        {
                            _linesCount++;
                            if (_realLinesInfo[i].CharactersCount > charactersInRow)
                            {
                                _linesCount += _realLinesInfo[i].CharactersCount / charactersInRow;
                            }
                        }
                    }
                }
                else
                {
                    // Samples three equal stretches at the start, middle and end, then scales rows
                    // per character to the whole text. Example: 40 visible rows of 100 characters
                    // make stretches of 4,000, and 135 rows in 12,000 characters of a
                    // 6,000,000-character text give 67,500. The window list serves as scratch
                    // space.
                    int count = Math.Max(30, VisibleLinesCount) * CharactersInRow;
                    int linesCount = 0;
                    ReCalculateLinesInfos(_virtualLinesInfo, 0, count - 1, CharactersInRow);
                    linesCount += _virtualLinesInfo.Count;

                    ReCalculateLinesInfos(_virtualLinesInfo, TextLength / 2,
                        TextLength / 2 + count - 1, CharactersInRow);
                    linesCount += _virtualLinesInfo.Count;

                    ReCalculateLinesInfos(_virtualLinesInfo, TextLength - count,
                        TextLength, CharactersInRow);
                    linesCount += _virtualLinesInfo.Count;

                    count *= 3;
                    _linesCount = (int)((long)TextLength * linesCount / count);
                }
                // In wrap mode, or when the window is not a full copy of the real lines, the
                // window is dropped. A top not at row 0 keeps its fraction: 0.25 of a new count of
                // 10,000 becomes row 2,500.
                if (WrapMode != CharacterWrapMode.None || _virtualLinesInfo.Count != _realLinesInfo.Count)
                {
                    _virtualLinesInfo.Clear();
                    oldTopLineNumber = -1;
                    if (topLineNumber != 0)
                    {
                        topLineNumber = (int)(_linesCount * topInPercent);
                    }
                }
            }
            else
            {
                _virtualLinesInfo.Clear();
                oldTopLineNumber = -1;
                // Without the full text, the count assumes every row is full, and a last part row
                // counts as one. Line breaks are ignored here.
                _linesCount = (TextLength + CharactersInRow - 1) / CharactersInRow;
                if (topLineNumber != 0)
                {
                    topLineNumber = (int)(_linesCount * topInPercent);
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds _realLinesInfo with width -1, so only line breaks split rows. WrapMode is set
        /// to None around the scan because the scan reads the property. When the mode differs,
        /// going through the setter also clears the window and requests a recount.
        /// </summary>
        public void ReCalculateRealLinesInfos(List<LineInfo> listLines = null)
        {
            if (listLines == null)
            {
                listLines = _realLinesInfo;
            }

            _maxCharactersInRowReal = 1;
            var wrapMod = WrapMode;
            WrapMode = CharacterWrapMode.None;
            ReCalculateLinesInfos(_realLinesInfo, 0, TextLength, -1);
            WrapMode = wrapMod;
        }

        /// <summary>
        /// Fills the window for fromPos to toPos, slicing the real lines when there are any and
        /// scanning buffered text otherwise.
        /// </summary>
        public void ReCalculateVirtualLinesInfos(int fromPos, int toPos, List<LineInfo> destLines = null)
        {
            if (destLines == null)
            {
                destLines = _virtualLinesInfo;
            }

            if (_realLinesInfo.Count > 0)
            {
                ReCalculateFromReal(destLines, fromPos, toPos, CharactersInRow);
            }
            else
            {
                ReCalculateLinesInfos(destLines, fromPos, toPos, CharactersInRow);
            }
        }

        /// <summary>
        /// Scans the text between fromPos and toPos into rows. Without wrapping, only line breaks
        /// split rows. With wrapping, a row also ends before a visible character that takes it past
        /// maxCharactersInRow; a width of 0 or less disables that. If the range is not buffered,
        /// the list stays empty while TryGet starts a fetch.
        /// </summary>
        private void ReCalculateLinesInfos(List<LineInfo> listLines, int fromPos, int toPos, int maxCharactersInRow)
        {
            listLines.Clear();
            if (fromPos < 0)
            {
                fromPos = 0;
            }
            if (toPos < 0)
            {
                toPos = TextLength;
            }
            if (toPos >= TextLength)
            {
                toPos = TextLength;
            }

            int count = toPos - fromPos;
            if (!textSource.TryGet(fromPos, count, out string t))
            {
                return;
            }

            int startPos = fromPos;
            int length = 0;

            if (WrapMode == CharacterWrapMode.None)
            {
                int i;
                // \r\n counts as one break, and a lone \r or \n also ends a line; i indexes t, so
                // fromPos is added for absolute positions.
                while ((i = t.IndexOfAny(new char[] { '\n', '\r' }, startPos - fromPos)) > -1)
                {
                    int endLineCharacters = 0;
                    if (HideNewLineSymbols)
                    {
                        endLineCharacters++;
                    }

                    if (t[i] == '\r' && i < count - 1 && t[i + 1] == '\n')
                    {
                        // A \r\n ending the text stops the loop and leaves the last line to the
                        // tail handling below, which trims the break: "ab\r\n" gives one row of 2
                        // characters with 2 break characters.
                        if (i + 1 >= TextLength - 1)
                        {
                            break;
                        }
                        i++;
                        if (HideNewLineSymbols)
                        {
                            endLineCharacters++;
                        }
                    }

                    i++;

                    // With hidden breaks, "ab\r\ncd" gives a first row at 0 with 2 characters and
                    // 2 break characters, and the next row starts at 4.
                    LineInfo line = new LineInfo
                    {
                        StartPosition = startPos,
                        CharactersCount = i + fromPos - startPos - endLineCharacters,
                        EndLineCharactersCount = endLineCharacters,
                    };
                    if (_maxCharactersInRowReal < line.CharactersCount)
                    {
                        _maxCharactersInRowReal = line.CharactersCount;
                    }
                    listLines.Add(line);

                    startPos = i + fromPos;
                }
            }
            else
            {
                for (int i = fromPos; i < toPos; i++)
                {
                    char c = t[i - fromPos];

                    // A break is seen one character late, at the character after \n or after a
                    // lone \r, so a \r followed by \n waits for the \n; the split goes before the
                    // current character.
                    bool split = false;
                    int endLineCharacters = 0;
                    if (i > fromPos)
                    {
                        var lastChar = t[i - 1 - fromPos];
                        if (lastChar == '\n' ||
                            (lastChar == '\r' && c != '\n'))
                        {
                            split = true;
                            if (HideNewLineSymbols)
                            {
                                endLineCharacters++;
                                if (lastChar == '\n' && i - 2 >= fromPos && t[i - 2 - fromPos] == '\r')
                                {
                                    endLineCharacters++;
                                }
                            }
                            // Records where the row's content ends: the first break character when
                            // breaks are hidden, otherwise the current position.
                            newLinesPositions.Add(i - endLineCharacters);
                        }
                    }
                    if (maxCharactersInRow > 0)
                    {
                        // Printable characters add one column; a tab moves to the next multiple of
                        // TabIndent (with 8, column 5 goes to 8 and column 8 to 16); other control
                        // characters add none.
                        if (c >= ' ')
                        {
                            length++;
                        }
                        else
                        {
                            if (c == '\t')
                            {
                                length = ((length + _tabIndent) / _tabIndent) * _tabIndent;
                            }
                        }

                        // Only a character above space starts a new row for width, so spaces and
                        // control characters can run past the width at a row end.
                        if (length > maxCharactersInRow && c > ' ')
                        {
                            split = true;
                        }
                    }

                    if (split)
                    {
                        LineInfo line = new LineInfo
                        {
                            StartPosition = startPos,
                            CharactersCount = i - startPos - endLineCharacters,
                            EndLineCharactersCount = endLineCharacters,
                        };
                        if (_maxCharactersInRowReal < line.CharactersCount)
                        {
                            _maxCharactersInRowReal = line.CharactersCount;
                        }
                        listLines.Add(line);

                        startPos = i;
                        // The current character is the first of the new row, so the width restarts
                        // at 1.
                        length = 1;
                    }
                }
            }

            // Text after the last split forms a final row; when breaks are hidden, trailing \r and
            // \n characters move from its count to EndLineCharactersCount.
            if (startPos < toPos)
            {
                LineInfo line = new LineInfo
                {
                    StartPosition = startPos,
                    CharactersCount = toPos - startPos
                };
                if (HideNewLineSymbols)
                {
                    int i = toPos - fromPos - 1;
                    while (i >= startPos && (t[i] == '\r' || t[i] == '\n'))
                    {
                        i--;
                        line.CharactersCount--;
                        line.EndLineCharactersCount++;
                    }
                }
                if (_maxCharactersInRowReal < line.CharactersCount)
                {
                    _maxCharactersInRowReal = line.CharactersCount;
                }
                listLines.Add(line);
            }
        }

        /// <summary>
        /// Builds rows for fromPos..toPos from the real lines without rescanning text. Lines ending
        /// before fromPos are skipped, the loop stops at the first line starting after toPos, and
        /// lines crossing an edge are clipped. An empty range is widened to the one character
        /// before toPos.
        /// </summary>
        private void ReCalculateFromReal(List<LineInfo> listLines, int fromPos, int toPos, int maxCharactersInRow)
        {
            if (toPos <= 0 || toPos > TextLength)
            {
                toPos = TextLength;
            }

            if (fromPos <= 0)
            {
                fromPos = 0;
            }

            if (fromPos >= toPos && TextLength > 0)
            {
                fromPos = toPos - 1;
            }
            if (WrapMode == CharacterWrapMode.None)
            {
                // A whole-text request without wrapping is the real line list itself; the copy is
                // skipped when the counts already agree.
                if (fromPos == 0 && toPos >= TextLength)
                {
                    if (listLines.Count != _realLinesInfo.Count)
                    {
                        listLines.Clear();
                        listLines.AddRange(_realLinesInfo);
                    }
                    return;
                }

                listLines.Clear();
                for (int i = 0; i < _realLinesInfo.Count; i++)
                {
                    var line = _realLinesInfo[i];

                    if (line.StartPosition > toPos)
                    {
                        break;
                    }
                    if (line.StartPosition + line.CharactersCount < fromPos)
                    {
                        continue;
                    }
                    // Lines fully inside the range, break characters included, are kept unchanged.
                    if (line.StartPosition >= fromPos && line.StartPosition + line.CharactersCount < toPos &&
                        line.StartPosition + line.RealCharactersCount < toPos)
                    {
                        listLines.Add(line);
                        continue;
                    }

                    // A clipped line keeps only the part of its break characters still inside the
                    // range: the clipped full length minus the clipped visible length.
                    int start = Math.Max(line.StartPosition, fromPos);
                    int charactersCount = Math.Min(line.StartPosition + line.CharactersCount, toPos) - start;
                    int realCharacters = Math.Min(line.StartPosition + line.RealCharactersCount, toPos) - start;


                    listLines.Add(new LineInfo
                    {
                        StartPosition = start,
                        CharactersCount = charactersCount,
                        EndLineCharactersCount = realCharacters - charactersCount
                    });
                }
            }
            else
            {
                listLines.Clear();
                for (int i = 0; i < _realLinesInfo.Count; i++)
                {
                    var line = _realLinesInfo[i];

                    if (line.StartPosition > toPos)
                    {
                        break;
                    }
                    if (line.StartPosition + line.CharactersCount < fromPos)
                    {
                        continue;
                    }

                    {
                        int start = Math.Max(line.StartPosition, fromPos);
                        int charactersCount = Math.Min(line.StartPosition + line.CharactersCount, toPos) - start;
                        int offset;

                        // The first UnwrappedLinesCount real lines stay one row each, however
                        // long.
                        if (i < UnwrappedLinesCount)
                        {
                            listLines.Add(new LineInfo
                            {
                                CharactersCount = charactersCount,
                                StartPosition = start,
                                EndLineCharactersCount = line.EndLineCharactersCount,
                            });
                        }
                        else
                        {
                            // offset is where the clipped piece starts inside its real line; rows
                            // are cut at multiples of the row width from the line start, so rows
                            // keep the same boundaries whichever window start clips the line.
                            offset = start - line.StartPosition;
                            if (line.CharactersCount > maxCharactersInRow)
                            {
                                // Example with width 80: a piece at offset 100 with 300 characters
                                // first gets a 60-character row up to offset 160, then 3 full
                                // rows, and nothing is left.
                                if (offset != 0 && (offset % maxCharactersInRow != 0) && (offset / maxCharactersInRow < (offset + charactersCount) / maxCharactersInRow))
                                {
                                    LineInfo firstPart = new LineInfo
                                    {
                                        StartPosition = line.StartPosition + offset,
                                        CharactersCount = maxCharactersInRow - offset % maxCharactersInRow,
                                    };
                                    offset += firstPart.CharactersCount;
                                    charactersCount -= firstPart.CharactersCount;
                                    listLines.Add(firstPart);
                                }

                                int countLine = charactersCount / maxCharactersInRow;
                                // LineInfo is a struct, so the array elements are filled in place.
                                var lines = new LineInfo[countLine];
                                for (int j = 0; j < countLine; j++)
                                {
                                    lines[j].StartPosition = line.StartPosition + offset;
                                    lines[j].CharactersCount = maxCharactersInRow;
                                    offset += lines[j].CharactersCount;
                                    charactersCount -= lines[j].CharactersCount;
                                }
                                listLines.AddRange(lines);

                                // A piece ending exactly on a row boundary gets no empty last row;
                                // -1 marks that.
                                if (charactersCount == 0)
                                {
                                    charactersCount = -1;
                                }
                            }

                            // The last, shorter row carries the line's break count; a real line no
                            // longer than the row width arrives here whole as one row.
                            if (charactersCount >= 0)
                            {
                                LineInfo lastPart = new LineInfo
                                {
                                    StartPosition = line.StartPosition + offset,
                                    CharactersCount = charactersCount,
                                    EndLineCharactersCount = line.EndLineCharactersCount,
                                };
                                listLines.Add(lastPart);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// lineNumber counts from the top visible row. Outside the window it returns a row with
        /// CharactersCount -1, which IsValid reports as invalid, unless getLastFirst asks for the
        /// nearest end row of the window.
        /// </summary>
        public LineInfo GetLineInfoInCurrentView(int lineNumber, bool getLastFirst = false)
        {
            int pos = lineNumber + topLineInVirtual;
            if (pos >= _virtualLinesInfo.Count || pos < 0)
            {
                if (getLastFirst && _virtualLinesInfo.Count > 0)
                {
                    if (pos >= _virtualLinesInfo.Count)
                    {
                        return _virtualLinesInfo[_virtualLinesInfo.Count - 1];
                    }
                    if (pos < 0)
                    {
                        return _virtualLinesInfo[0];
                    }
                }
                return new LineInfo { CharactersCount = -1 };
            }
            return _virtualLinesInfo[pos];
        }


        /// <summary>
        /// Finds the global row for a character position: exactly when a window row holds it,
        /// otherwise by estimating from average characters per row. RefreshLines runs first so the
        /// window matches TopLineNumber.
        /// </summary>
        public int GetLineNumberForPos(int characterPos)
        {
            RefreshLines();
            if (characterPos < 0)
            {
                return 0;
            }
            if (characterPos >= TextLength)
            {
                characterPos = TextLength - 1;
            }

            for (int i = 0; i < _virtualLinesInfo.Count; i++)
            {
                var currentLine = _virtualLinesInfo[i];

                // A row holds the position when the position lies within the row including its
                // break characters. If a row starts past the position, the row before is returned;
                // if the first row already starts past it, the window does not cover it.
                if (currentLine.StartPosition <= characterPos)
                {
                    if (currentLine.StartPosition + currentLine.RealCharactersCount > characterPos)
                    {
                        return TopLineNumber - topLineInVirtual + i;
                    }
                }
                else
                {
                    if (i == 0)
                    {
                        break;
                    }

                    return TopLineNumber - topLineInVirtual + (i - 1);
                }
            }

            int linNumber;
            // Near the window (within 30% of the text length from its start) and away from both
            // text ends, the estimate counts from the window's middle row. Elsewhere it is
            // position over the average: 1,000,000 characters in 10,000 rows give 100 per row, so
            // position 500,000 maps to row 5,000.
            if ((_virtualLinesInfo.Count > 0 && Math.Abs(characterPos - _virtualLinesInfo[0].StartPosition) / (float)TextLength < 0.3 &&
                (float)characterPos / TextLength > 0.1) && ((float)characterPos / TextLength < 0.9))
            {
                int index = (_virtualLinesInfo.Count / 2);
                linNumber = index + TopLineNumber - topLineInVirtual +
                    (int)((characterPos - _virtualLinesInfo[index].StartPosition) / (TextLength / (float)LinesCount));
            }
            else
            {
                linNumber = (int)(characterPos / (TextLength / (float)LinesCount));
            }

            // The estimate is clamped to 0..LinesCount - 1, and to 0 when there are no rows.
            if (linNumber >= LinesCount)
            {
                linNumber = LinesCount - 1;
            }

            if (linNumber < 0)
            {
                linNumber = 0;
            }
            return linNumber;
        }

        /// <summary>
        /// Indexes real lines directly; out of range gives a row with CharactersCount -1.
        /// </summary>
        public LineInfo GetRealLineInfo(int lineNumber)
        {
            if (lineNumber >= _realLinesInfo.Count || lineNumber < 0)
            {
                return new LineInfo { CharactersCount = -1 };
            }
            return _realLinesInfo[lineNumber];
        }

        public int GetRealLinesCount()
        {
            return _realLinesInfo.Count;
        }

        /// <summary>
        /// A row's place in the text; as a value type, copies taken from the lists can change
        /// without touching the lists.
        /// </summary>
        public struct LineInfo
        {
            public int StartPosition;
            /// <summary>
            /// Visible characters; -1 marks the invalid row returned by out-of-range lookups.
            /// </summary>
            public int CharactersCount;
            /// <summary>
            /// Break characters after the visible ones, nonzero only when breaks are hidden.
            /// </summary>
            public int EndLineCharactersCount;

            public int RealCharactersCount => CharactersCount + EndLineCharactersCount;
            /// <summary>
            /// Exclusive end of the visible characters.
            /// </summary>
            public int LastCharPos => StartPosition + CharactersCount;
            public bool IsValid() => CharactersCount >= 0;
        }
    }
}
