/*
 * Keeps a text and its visible rows, the selection and a set of styled ranges, and draws the rows
 * onto a host control with one fixed-width cell per character. Setting the text rebuilds the lines
 * and resets scroll and selection. Most changes end in Refresh, which works on the control's
 * thread: it fits the lines to the control, updates the scroll bars and invalidates, after which
 * OnPaint lays out again and paints runs of equal style. Until AttachEvents supplies the control,
 * Refresh does nothing. Copy cuts the selection into rows and puts plain text, and optionally RTF
 * built from the same styles, on the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Qualara.GUI.HugeTextBox
{
    /// <summary>
    /// The engine of the huge text box: it holds the text and its lines, scrolls, keeps the
    /// selection and the highlighted ranges, draws the visible lines with GDI+ on the canvas that
    /// it is attached to, and copies the selection to the clipboard. One character takes one cell.
    /// </summary>
    public class HugeTextBoxCore : IDisposable
    {
        /// <summary>
        /// OnPaint reads this for each run: Default draws the run as one string with tabs turned
        /// into spaces, while Custom draws each character at its column times the cell width.
        /// </summary>
        public enum TextDrawModeEnum
        {
            /// <summary>Each run of one style is drawn as one string.</summary>
            Default,
            /// <summary>Each character is drawn in its own cell, so columns stay exact.</summary>
            Custom,
        }

        private readonly TextSource textSource;
        private readonly MouseKeyboardProcessor processor;
        /// <summary>
        /// Start is where the selection began and End is the cursor, so Start may exceed End; Left
        /// and Right give the ordered ends.
        /// </summary>
        private readonly TextRange selection = new TextRange();
        /// <summary>
        /// Guarded by a lock on itself; painting and copying sort by id, so ranges added later mix
        /// on top of earlier ones.
        /// </summary>
        private readonly Dictionary<int, KeyValuePair<TextRange, TextStyle>> highlights = new Dictionary<int, KeyValuePair<TextRange, TextStyle>>();
        /// <summary>
        /// Style variants of BaseFont, made on first use; the regular style is never stored because
        /// GetFont returns BaseFont itself.
        /// </summary>
        private readonly Dictionary<FontStyle, Font> fonts = new Dictionary<FontStyle, Font>();
        private int nextHighlightId;
        /// <summary>
        /// Non-null only after SetText(ITextProvider); GetText reads the whole text from it when
        /// the text source holds only part.
        /// </summary>
        private ITextProvider provider;
        private Font baseFont = new Font("Courier New", 11F);
        private bool wordWrap = true;
        private int horizontalScrollValue;
        private IAnyScrollBar vScrollBar;
        private IAnyScrollBar hScrollBar;

        public event EventHandler SelectionChanged;
        public event KeyEventHandler PreKeyDown;
        public event EventHandler<CopyToClipboardEventArgs> CopyToClipboard;

        /// <summary>
        /// Until a canvas is attached, the lines are laid out for 80 columns and one row; CharSize
        /// is measured now because UpdateLayout divides by it.
        /// </summary>
        public HugeTextBoxCore()
        {
            textSource = new TextSource(this);
            TextLines = new TextLines(textSource);
            TextLines.VisibleCharactersCount = 80;
            TextLines.VisibleLinesCount = 1;
            processor = new MouseKeyboardProcessor(this);
            MeasureCharSize();
        }

        public TextLines TextLines { get; }

        public Control Canvas { get; private set; }

        public SizeF CharSize { get; private set; }

        public Color ForeColor { get; set; } = SystemColors.ControlText;
        public Color BackColor { get; set; } = SystemColors.Control;
        public Color ForeSelectColor { get; set; } = SystemColors.HighlightText;
        public Color BackSelectColor { get; set; } = SystemColors.Highlight;

        public bool AutoHideScrollbars { get; set; }
        public bool CursorVisible { get; set; } = true;
        /// <summary>True draws the cursor as a bar before the character, false as a frame round it.</summary>
        public bool CursorBeamMode { get; set; } = true;
        /// <summary>True hides the cursor while a selection is shown, which marks the place itself.</summary>
        public bool CursorShowBySelection { get; set; }
        public TextStyle.MixModeEnum StyleMixMode { get; set; } = TextStyle.MixModeEnum.ADD;
        public ITextStyleMixer TextStyleMixer { get; set; }
        public TextDrawModeEnum TextDrawMode { get; set; }
        public bool WrapCopiedLines { get; set; } = true;
        /// <summary>Selections of this length or more are copied as plain text only.</summary>
        public int MaxRtfCopyLength { get; set; } = 100000;
        public bool IgnoreCase { get; set; }

        /// <summary>Keys that the box takes as input instead of letting them move the focus.</summary>
        public Keys[] AllowedInputKeys { get; set; } =
        {
            Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.PageUp, Keys.PageDown, Keys.Home, Keys.End
        };

        public Font BaseFont
        {
            get { return baseFont; }
            set
            {
                if (value == null) return;
                baseFont = value;
                // The cached variants derive from the old font, so they are dropped and remade
                // from the new one; CharSize is measured again before the redraw.
                foreach (var f in fonts.Values) f.Dispose();
                fonts.Clear();
                MeasureCharSize();
                Refresh();
            }
        }

        public bool WordWrap
        {
            get { return wordWrap; }
            set
            {
                wordWrap = value;
                TextLines.WrapMode = value ? TextLines.CharacterWrapMode.CharacterWrap : TextLines.CharacterWrapMode.None;
                // With wrapping on, UpdateScrollBars reports zero columns, so the column offset
                // goes back to 0.
                HorizontalScrollValue = 0;
                Refresh();
            }
        }

        /// <summary>Row widths are rounded down to a multiple of this.</summary>
        public int LineLengthMultiple
        {
            get { return TextLines.WrapAllignCount; }
            set { TextLines.WrapAllignCount = value; }
        }

        /// <summary>This many first lines are never wrapped (a FASTA header, say).</summary>
        public int UnwrapLinesCount
        {
            get { return TextLines.UnwrappedLinesCount; }
            set { TextLines.UnwrappedLinesCount = value; }
        }

        /// <summary>The first visible column.</summary>
        public int HorizontalScrollValue
        {
            get { return horizontalScrollValue; }
            // With 200 columns and 80 visible, 500 becomes 121 and -3 becomes 0; a row narrower
            // than the view makes the upper bound negative, and the outer Max then gives 0.
            set { horizontalScrollValue = Math.Max(0, Math.Min(value, TextLines.CharactersInRow - TextLines.VisibleCharactersCount + 1)); }
        }

        public int SelectionStart => selection.Start;

        public int SelectionEnd => selection.End;

        public void SetSelection(int start, int end)
        {
            SetSelection(new TextRange(start, end));
        }

        /// <summary>End is the cursor; both ends are kept inside the text.</summary>
        public void SetSelection(TextRange range)
        {
            // Each end is clamped on its own: with TextLength 10, (-5, 20) becomes (0, 10) and
            // (20, 3) becomes (10, 3), so the direction is kept.
            int start = Math.Max(0, Math.Min(range.Start, TextLines.TextLength));
            int end = Math.Max(0, Math.Min(range.End, TextLines.TextLength));
            // SelectionChanged fires only on a real change, and this method does not repaint, so
            // callers call Refresh when they need a redraw.
            if (start == selection.Start && end == selection.End) return;
            selection.Start = start;
            selection.End = end;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SelectionClear()
        {
            SetSelection(selection.End, selection.End);
            Refresh();
        }

        public void SetText(string text)
        {
            // Dropping the provider makes GetText read the new text; null is stored as empty text.
            provider = null;
            textSource.SetText(text ?? "");
            OnTextSet();
        }

        public void SetText(ITextProvider textProvider)
        {
            provider = textProvider;
            textSource.SetText(textProvider);
            OnTextSet();
        }

        private void OnTextSet()
        {
            // The lines are rebuilt before the selection is reset because SetSelection clamps
            // against the new TextLines.TextLength.
            TextLines.Init();
            horizontalScrollValue = 0;
            SetSelection(0, 0);
            Refresh();
        }

        public string GetText()
        {
            return provider != null && !textSource.ContainAllText()
                ? provider.GetSubString(0, provider.TextLength)
                : textSource.GetText();
        }

        /// <summary>
        /// Marks [start, end) with a style (ends in any order); an empty colour leaves that colour
        /// as it is. Returns the id that removes the range again.
        /// </summary>
        public int AddHighlightingRange(int start, int end, Color textColor, Color bgColor, FontStyle fontStyle)
        {
            // Callers may add ranges from a worker thread while the box paints.
            lock (highlights)
            {
                int id = nextHighlightId++;
                // The ends are ordered so Start never exceeds End, as the half-open test in
                // GetStyle expects.
                highlights[id] = new KeyValuePair<TextRange, TextStyle>(
                    new TextRange(Math.Min(start, end), Math.Max(start, end)), new TextStyle(textColor, bgColor, fontStyle));
                return id;
            }
        }

        public void RemoveHighlightingRange(int id)
        {
            lock (highlights) highlights.Remove(id);
        }

        public void ClearHighlightingRanges()
        {
            lock (highlights) highlights.Clear();
            Refresh();
        }

        /// <summary>
        /// The style of the character at pos: the base colours, mixed with each highlighted range
        /// over it in the order they were added.
        /// </summary>
        private TextStyle GetStyle(int pos, IList<KeyValuePair<TextRange, TextStyle>> ranges)
        {
            var style = new TextStyle(ForeColor, BackColor, FontStyle.Regular);
            foreach (var h in ranges)
            {
                // Ranges are half-open: a range [5, 8) styles positions 5, 6 and 7.
                if (pos < h.Key.Start || pos >= h.Key.End) continue;
                if (TextStyleMixer != null)
                {
                    TextStyleMixer.Mix(style, h.Value);
                    continue;
                }
                // The style is cloned so the range's stored style stays unchanged. An empty colour
                // takes the colour built up so far, so a range with only a red background keeps
                // the text colour it finds.
                var mixed = (TextStyle)h.Value.Clone();
                if (mixed.TextColor.IsEmpty) mixed.TextColor = style.TextColor;
                if (mixed.BgColor.IsEmpty) mixed.BgColor = style.BgColor;
                style.Mix(mixed, StyleMixMode);
            }
            return style;
        }

        private List<KeyValuePair<TextRange, TextStyle>> RangesCrossing(int start, int end)
        {
            // The window reaches one past end so that position end itself is covered; the sorted
            // list is copied under the lock so callers can use it while other threads change the
            // ranges.
            var window = new TextRange(start, end + 1);
            lock (highlights)
                return highlights.OrderBy(h => h.Key).Select(h => h.Value).Where(h => h.Key.IsCrossing(window)).ToList();
        }

        /// <summary>
        /// Copies the selection, as plain text and, when rtf is set and no handler turns it off, as
        /// RTF with the highlighting. With WrapCopiedLines the rows are copied as they are shown.
        /// </summary>
        public void Copy(bool rtf)
        {
            // Handlers may change both switches or set StopCopy, and the values they leave are the
            // ones used.
            var args = new CopyToClipboardEventArgs { CopyRichTextFormat = rtf, WrapCopiedLines = WrapCopiedLines };
            CopyToClipboard?.Invoke(this, args);
            if (args.StopCopy || selection.Length == 0) return;

            var rows = SelectedRows(args.WrapCopiedLines);
            // Null means part of the selection is not loaded yet, so nothing is copied.
            if (rows == null) return;
            var data = new DataObject();
            data.SetData(DataFormats.UnicodeText, string.Join(Environment.NewLine, rows.Select(r => r.Value)));
            if (args.CopyRichTextFormat)
            {
                // The ranges are fetched once and shared by all rows; the RTF shows highlighting
                // but not the selection colours, since AppendRtf uses GetStyle, not CellStyle.
                var ranges = RangesCrossing(selection.Left, selection.Right);
                var rtfBuilder = new RtfBuilder();
                for (int i = 0; i < rows.Count; i++)
                {
                    if (i > 0) rtfBuilder.AppendNewLine();
                    AppendRtf(rtfBuilder, rows[i].Key, rows[i].Value, ranges);
                }
                data.SetData(DataFormats.Rtf, rtfBuilder.ToString());
            }
            // True asks Windows Forms to keep the data on the clipboard after the program exits.
            Clipboard.SetDataObject(data, true);
        }

        /// <summary>
        /// The selected text cut into rows (start position, text): the rows shown when wrap is
        /// set, else the lines between the text's own line breaks.
        /// </summary>
        private List<KeyValuePair<int, string>> SelectedRows(bool wrap)
        {
            var rows = new List<KeyValuePair<int, string>>();
            string text = TextLines.GetSubText(selection.Left, selection.Length);
            // A part of a provider's text that is not loaded yet gives nothing to copy.
            if (text.Length != selection.Length) return null;
            if (!wrap)
            {
                // pos advances by the untrimmed line plus its '\n', so "ab\r\ncd" selected from 10
                // gives rows (10, "ab") and (14, "cd").
                int pos = 0;
                foreach (var line in text.Split('\n'))
                {
                    rows.Add(new KeyValuePair<int, string>(selection.Left + pos, line.TrimEnd('\r')));
                    pos += line.Length + 1;
                }
                return rows;
            }
            var lines = new List<TextLines.LineInfo>();
            TextLines.ReCalculateVirtualLinesInfos(selection.Left, selection.Right, lines);
            foreach (var line in lines)
            {
                // Each row is clipped to the selection: with the selection running from 100 to
                // 130, a row from 96 to 116 gives 16 characters from offset 0; rows outside the
                // selection give start > end and are skipped.
                int start = Math.Max(line.StartPosition, selection.Left);
                int end = Math.Min(line.LastCharPos, selection.Right);
                if (start > end) continue;
                rows.Add(new KeyValuePair<int, string>(start, text.Substring(start - selection.Left, end - start)));
            }
            return rows;
        }

        private void AppendRtf(RtfBuilder builder, int start, string text, IList<KeyValuePair<TextRange, TextStyle>> ranges)
        {
            // Consecutive characters of equal style form one run; at the end next is null, which
            // flushes the last run, and an empty row writes nothing.
            int runStart = 0;
            var style = GetStyle(start, ranges);
            for (int i = 1; i <= text.Length; i++)
            {
                var next = i < text.Length ? GetStyle(start + i, ranges) : null;
                if (next != null && SameStyle(next, style)) continue;
                // Backslashes are escaped first so the ones added before braces are not doubled.
                string escaped = text.Substring(runStart, i - runStart).Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
                // Colours equal to the box's own are passed as null, so only differences carry
                // colour.
                builder.Append(escaped, style.TextColor.ToArgb() == ForeColor.ToArgb() ? null : style.TextColor,
                    style.BgColor.ToArgb() == BackColor.ToArgb() ? null : style.BgColor, style.FontStyle);
                runStart = i;
                style = next;
            }
        }

        private static bool SameStyle(TextStyle a, TextStyle b)
        {
            // Colours are compared by ARGB, so a named colour equals an unnamed one of the same
            // value, which Color's own equality would not grant.
            return a.TextColor.ToArgb() == b.TextColor.ToArgb() && a.BgColor.ToArgb() == b.BgColor.ToArgb() && a.FontStyle == b.FontStyle;
        }

        /// <summary>
        /// Scrolls so that the end of range (the cursor) is visible: in the middle of the view when
        /// center is set, else with the least move.
        /// </summary>
        public void ShowInterval(TextRange range, bool center)
        {
            UpdateLayout();
            // The cursor's line is looked up again after RefreshLines rebuilds the view, so the
            // second pass places the top line by the refreshed numbers.
            for (int pass = 0; pass < 2; pass++)
            {
                int line = TextLines.GetLineNumberForPos(range.End);
                int fully = Math.Max(1, TextLines.FullyVisibleLinesCount);
                if (center)
                    TextLines.TopLineNumber = line - fully / 2;
                else if (line < TextLines.TopLineNumber)
                    TextLines.TopLineNumber = line;
                else if (line >= TextLines.TopLineNumber + fully)
                    TextLines.TopLineNumber = line - fully + 1;
                TextLines.RefreshLines();
            }
            processor.MoveViewToCursor(range.End);
            // Without wrapping the column is centred too: a cursor 300 characters into its row,
            // with 80 visible columns, scrolls to 260, which the setter then clamps.
            if (center && !wordWrap)
            {
                int line = TextLines.GetLineNumberForPos(range.End);
                var info = TextLines.GetLineInfoInCurrentView(line - TextLines.TopLineNumber);
                if (info.IsValid())
                    HorizontalScrollValue = range.End - info.StartPosition - TextLines.VisibleCharactersCount / 2;
            }
            Refresh();
        }

        public bool IsInputKey(Keys keyData)
        {
            // Modifier bits are masked off, so Shift+Up counts as Up.
            return AllowedInputKeys != null && AllowedInputKeys.Contains(keyData & Keys.KeyCode);
        }

        /// <summary>
        /// Draws on canvas and takes its mouse and keyboard input; the two scroll bars scroll the
        /// lines and the columns.
        /// </summary>
        public void AttachEvents(Control canvas, IAnyScrollBar vertical, IAnyScrollBar horizontal)
        {
            Canvas = canvas;
            vScrollBar = vertical;
            hScrollBar = horizontal;
            canvas.Paint += OnPaint;
            canvas.Resize += (s, e) => Refresh();
            canvas.MouseDown += processor.MouseDown;
            canvas.MouseMove += processor.MouseMove;
            canvas.MouseUp += processor.MouseUp;
            canvas.MouseDoubleClick += processor.MouseDoubleClick;
            canvas.MouseWheel += processor.MouseWheel;
            canvas.KeyDown += (s, e) =>
            {
                // PreKeyDown handlers run first and can set Handled to keep a key from the default
                // processing.
                PreKeyDown?.Invoke(this, e);
                if (!e.Handled) processor.KeyDown(s, e);
            };
            vertical.ValueChanged += (s, e) =>
            {
                TextLines.TopLineNumber = (int)Math.Round(vScrollBar.Value);
                Refresh();
            };
            horizontal.ValueChanged += (s, e) =>
            {
                HorizontalScrollValue = (int)Math.Round(hScrollBar.Value);
                Refresh();
            };
            Refresh();
        }

        public void Refresh()
        {
            if (Canvas == null || Canvas.IsDisposed) return;
            if (Canvas.InvokeRequired)
            {
                Canvas.BeginInvoke(new Action(Refresh));
                return;
            }
            UpdateLayout();
            UpdateScrollBars();
            Canvas.Invalidate();
        }

        private Rectangle TextArea
        {
            get
            {
                var size = Canvas.ClientSize;
                // The sizes of visible bars are taken off, and the result never goes below zero.
                int w = size.Width - (vScrollBar != null && vScrollBar.Visible ? vScrollBar.ParentControl.Width : 0);
                int h = size.Height - (hScrollBar != null && hScrollBar.Visible ? hScrollBar.ParentControl.Height : 0);
                return new Rectangle(0, 0, Math.Max(0, w), Math.Max(0, h));
            }
        }

        /// <summary>Fits the lines to the canvas and brings the visible lines up to date.</summary>
        private void UpdateLayout()
        {
            if (Canvas != null)
            {
                var area = TextArea;
                // Paging counts whole rows while drawing counts partial ones: 100 pixels at 16 per
                // row give 6 full rows and 7 drawn.
                TextLines.VisibleCharactersCount = (int)(area.Width / CharSize.Width);
                TextLines.FullyVisibleLinesCount = (int)(area.Height / CharSize.Height);
                TextLines.VisibleLinesCount = (int)Math.Ceiling(area.Height / CharSize.Height);
            }
            TextLines.ReCalculateLinesCount();
            // Keeps the top line in range after the text or the view changed the line count;
            // assigning the field through the property below clamps the column again too.
            TextLines.TopLineNumber = Math.Min(TextLines.TopLineNumber, TextLines.MaxTopLineNumber);
            TextLines.RefreshLines();
            HorizontalScrollValue = horizontalScrollValue;
        }

        private void UpdateScrollBars()
        {
            if (vScrollBar == null) return;
            int lines = TextLines.LinesCount;
            int columns = wordWrap ? 0 : TextLines.CharactersInRow;
            SetBar(vScrollBar, lines, TextLines.FullyVisibleLinesCount, TextLines.TopLineNumber);
            SetBar(hScrollBar, columns, TextLines.VisibleCharactersCount, horizontalScrollValue);
        }

        private void SetBar(IAnyScrollBar bar, int total, int page, int value)
        {
            // A bar is needed only when the content exceeds one page; otherwise it is hidden when
            // AutoHideScrollbars is set, or its parent is disabled when it is not.
            bool needed = total > page;
            if (AutoHideScrollbars)
            {
                if (bar.Visible != needed) bar.Visible = needed;
            }
            else if (bar.ParentControl.Enabled != needed)
            {
                bar.ParentControl.Enabled = needed;
            }
            // Events are suspended so these writes raise no ValueChanged, whose handlers call
            // Refresh and would come back here.
            using (bar.SuspendEvents())
            {
                // Maximum and LargeChange stay at least 1, so an empty text still gives a valid
                // bar.
                bar.Maximum = Math.Max(1, total);
                bar.LargeChange = Math.Max(1, Math.Min(page, total));
                bar.SmallChange = 1;
                bar.Value = Math.Max(0, Math.Min(value, Math.Max(1, total)));
            }
        }

        private void MeasureCharSize()
        {
            using (var bitmap = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bitmap))
            {
                // The width is averaged over 100 characters in the typographic format, which
                // leaves out padding; both sizes are at least 1 so the layout never divides by
                // zero.
                var size = g.MeasureString(new string('W', 100), baseFont, PointF.Empty, StringFormat.GenericTypographic);
                CharSize = new SizeF(Math.Max(1, size.Width / 100), Math.Max(1, baseFont.GetHeight(g)));
            }
        }

        private Font GetFont(FontStyle style)
        {
            if (style == FontStyle.Regular) return baseFont;
            if (!fonts.TryGetValue(style, out Font font))
                fonts[style] = font = new Font(baseFont, style);
            return font;
        }

        private void OnPaint(object sender, PaintEventArgs e)
        {
            // Layout is redone because the canvas may have been resized since the last Refresh;
            // the clip below keeps text out from under the scroll bars.
            UpdateLayout();
            var g = e.Graphics;
            g.Clear(BackColor);
            var area = TextArea;
            g.SetClip(area);
            float cw = CharSize.Width, ch = CharSize.Height;
            var format = StringFormat.GenericTypographic;
            int cursorRow = CursorRow();

            for (int row = 0; row < TextLines.VisibleLinesCount; row++)
            {
                var info = TextLines.GetLineInfoInCurrentView(row);
                if (!info.IsValid()) break;
                // One more column than fits is read so a partly visible last cell is drawn; cell i
                // is text position start + i.
                string text = TextLines.GetLineText(info, horizontalScrollValue, TextLines.VisibleCharactersCount + 1);
                int start = info.StartPosition + horizontalScrollValue;
                var ranges = RangesCrossing(start, start + text.Length);
                float y = row * ch;
                int runStart = 0;
                var style = CellStyle(start, ranges);
                // This uses the same run grouping as AppendRtf but with CellStyle, so the
                // selection shows; each run fills its background, then draws its text from run
                // start times the cell width.
                for (int i = 1; i <= text.Length; i++)
                {
                    var next = i < text.Length ? CellStyle(start + i, ranges) : null;
                    if (next != null && SameStyle(next, style)) continue;
                    var font = GetFont(style.FontStyle);
                    using (var bg = new SolidBrush(style.BgColor))
                        g.FillRectangle(bg, runStart * cw, y, (i - runStart) * cw, ch);
                    using (var fg = new SolidBrush(style.TextColor))
                    {
                        if (TextDrawMode == TextDrawModeEnum.Custom)
                            for (int c = runStart; c < i; c++)
                                g.DrawString(text[c].ToString(), font, fg, c * cw, y, format);
                        else
                            g.DrawString(text.Substring(runStart, i - runStart).Replace('\t', ' '), font, fg, runStart * cw, y, format);
                    }
                    runStart = i;
                    style = next;
                }

                if (row == cursorRow)
                {
                    // With the row starting at 160, the cursor at 170 and 4 columns scrolled, the
                    // cursor is 6 cells in.
                    float x = (selection.End - info.StartPosition - horizontalScrollValue) * cw;
                    // A beam is a 2-pixel vertical line at the left edge of the cursor's cell;
                    // otherwise a 1-pixel frame is drawn round the cell.
                    using (var pen = new Pen(ForeColor, CursorBeamMode ? 2 : 1))
                    {
                        if (CursorBeamMode)
                            g.DrawLine(pen, x, y, x, y + ch - 1);
                        else
                            g.DrawRectangle(pen, x, y, cw, ch - 1);
                    }
                }
            }
        }

        /// <summary>A cell's style: a selected cell takes the selection colours.</summary>
        private TextStyle CellStyle(int pos, IList<KeyValuePair<TextRange, TextStyle>> ranges)
        {
            // The selection replaces only the colours, so a range's font style still shows.
            var style = GetStyle(pos, ranges);
            if (pos >= selection.Left && pos < selection.Right)
            {
                style.TextColor = ForeSelectColor;
                style.BgColor = BackSelectColor;
            }
            return style;
        }

        /// <summary>
        /// The visible row that shows the cursor, or -1. At a wrap the cursor stays at the end of
        /// the upper row only when it was put there.
        /// </summary>
        private int CursorRow()
        {
            if (!CursorVisible || (CursorShowBySelection && selection.Length > 0)) return -1;
            int pos = selection.End;
            for (int row = 0; row < TextLines.VisibleLinesCount; row++)
            {
                var info = TextLines.GetLineInfoInCurrentView(row);
                if (!info.IsValid()) break;
                if (pos < info.StartPosition || pos > info.LastCharPos) continue;
                // Where a wrapped row ends exactly at the next row's start, the cursor there
                // belongs to the next row. With rows starting at 0 and 80, position 80 draws on
                // the second row unless the processor marks it as at the end of the string, and
                // nothing draws if that row is below the view.
                var next = TextLines.GetLineInfoInCurrentView(row + 1);
                if (pos == info.LastCharPos && !processor.CursorOnEndOfString && next.IsValid() && next.StartPosition == pos)
                    return row + 1 < TextLines.VisibleLinesCount ? row + 1 : -1;
                return row;
            }
            return -1;
        }

        public void Dispose()
        {
            // Disposes the cached style variants, which never include BaseFont.
            foreach (var f in fonts.Values) f.Dispose();
            fonts.Clear();
        }
    }
}
