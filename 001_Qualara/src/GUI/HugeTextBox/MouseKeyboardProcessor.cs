/*
 * Turns mouse and keyboard events on the canvas into cursor, selection and scroll changes on a
 * HugeTextBoxCore. Pointer pixels are first reduced to a character cell (column, row relative to
 * the view) using CharSize, then mapped to an absolute text offset through TextLines line info for
 * the current view. The new range goes back through SetSelection, followed by MoveViewToCursor or
 * ShowInterval and Refresh. Two flags carry over between calls: whether a button is held, which
 * lets MouseMove drag a selection between MouseDown and MouseUp, and cursorOnEndOfString, which
 * settles where to draw an offset that is both one line's end and the next line's start.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI.HugeTextBox
{
    public class MouseKeyboardProcessor
    {
        private readonly HugeTextBoxCore hugeTextBoxCore;
        /// <summary>
        /// Set only by a left-button MouseDown and cleared by MouseUp for any button; while it is
        /// true, MouseMove extends the selection.
        /// </summary>
        private bool mouseButtonIsPressed;
        /// <summary>
        /// When the cursor offset equals the start position of a line, true means it is treated as
        /// sitting after the last character of the line above. Clicks, arrow keys, Home/End and
        /// Ctrl+Home/End update it.
        /// </summary>
        private bool cursorOnEndOfString;
        public delegate void EventSelectionChanged();

        /// <summary>
        /// Refreshed on every MouseMove, even with no button held; the row is relative to the top
        /// visible line and the column does not include horizontal scrolling.
        /// </summary>
        public Point TextPosUnderMouse { get; private set; }

        public bool CursorOnEndOfString
        {
            get { return cursorOnEndOfString; }
        }

        public MouseKeyboardProcessor(HugeTextBoxCore core)
        {
            hugeTextBoxCore = core;
        }

        /// <summary>
        /// Truncates pixel coordinates to whole cells, e.g. with CharSize 8x16 the point (35, 50)
        /// gives column 4, row 3. Negative results are clamped to 0, but there is no upper clamp,
        /// so callers must handle rows or columns past the text.
        /// </summary>
        private Point GetTextPositionFromMousePos(Point mousePos)
        {
            int xPixels = mousePos.X;
            int y = (int) (mousePos.Y/hugeTextBoxCore.CharSize.Height);
            int x = (int) (xPixels/hugeTextBoxCore.CharSize.Width);

            if (y < 0) y = 0;
            if (x < 0) x = 0;


            return new Point(x, y);
        }

        /// <summary>
        /// Takes a view-relative cell and moves SelectionEnd there, keeping SelectionStart only
        /// when extending. If the row has no line info, a row past the last text line puts the
        /// cursor at the text end. A row at or beyond the last visible row puts it at the end of
        /// the last visible line. Otherwise End stays where it was.
        /// </summary>
        private void MoveCursorToPosRelativeView(Point pos, bool extendSelection)
        {
            TextRange tempSel = new TextRange(hugeTextBoxCore.SelectionStart, hugeTextBoxCore.SelectionEnd);
            TextLines.LineInfo lineInfo = hugeTextBoxCore.TextLines.GetLineInfoInCurrentView(pos.Y, true);
            if (!lineInfo.IsValid())
            {
                if (pos.Y + hugeTextBoxCore.TextLines.TopLineNumber >= hugeTextBoxCore.TextLines.LinesCount)
                {
                    tempSel.End = hugeTextBoxCore.TextLines.TextLength;
                }
                else if (pos.Y >= hugeTextBoxCore.TextLines.VisibleLinesCount - 1)
                {
                    lineInfo = hugeTextBoxCore.TextLines.GetLineInfoInCurrentView(hugeTextBoxCore.TextLines.VisibleLinesCount - 1, false);
                    if (lineInfo.IsValid())
                        tempSel.End = lineInfo.StartPosition + lineInfo.CharactersCount;
                }

                if (!extendSelection) tempSel.Start = tempSel.End;
                hugeTextBoxCore.SetSelection(tempSel);
                return;
            }

            // Adds horizontal scrolling and clamps to the line length. For example, scroll 10,
            // column 5 and a 12-character line give min(12, 15) = 12, which is the line end, so
            // cursorOnEndOfString becomes true.
            int newCharInd = Math.Min(lineInfo.CharactersCount, pos.X + hugeTextBoxCore.HorizontalScrollValue);
            tempSel.End = lineInfo.StartPosition + newCharInd;
            if (!extendSelection) tempSel.Start = tempSel.End;

            //is cursor placed at end of string? (is new line char after cursor)
            cursorOnEndOfString = (newCharInd == lineInfo.CharactersCount);

            hugeTextBoxCore.SetSelection(tempSel);
        }

        /// <summary>
        /// move view when cursor is out of visible interval
        /// </summary>
        /// <returns>is view scrolled</returns>
        public bool MoveViewToCursor(int cursorPos = -1)
        {
            // The default -1 means the current cursor, SelectionEnd.
            if (cursorPos < 0) cursorPos = hugeTextBoxCore.SelectionEnd;
            TextLines tl = hugeTextBoxCore.TextLines;
            int lineNumber = tl.GetLineNumberForPos(cursorPos);
            TextLines.LineInfo lineInfo = tl.GetLineInfoInCurrentView(lineNumber - tl.TopLineNumber, false);
            // With no line info for the cursor's row, nothing scrolls and false is returned.
            if (!lineInfo.IsValid()) return false;

            // The offset is the start of this line but is flagged as the end of the previous one,
            // so the previous line decides the scrolling.
            if (cursorOnEndOfString && cursorPos == lineInfo.StartPosition)
            {
                lineNumber -= 1;
                lineInfo = tl.GetLineInfoInCurrentView(lineNumber - tl.TopLineNumber, false);
                if (!lineInfo.IsValid()) return false;
            }

            //scroll top line number
            if (lineNumber < tl.TopLineNumber)
            {
                tl.TopLineNumber = lineNumber;
            }
            else if (lineNumber >= tl.TopLineNumber + tl.VisibleLinesCount)
            {
                tl.TopLineNumber = lineNumber - tl.VisibleLinesCount + 2;
            }

            //horizontal scroll
            int posInd = cursorPos - lineInfo.StartPosition;

            if (posInd == lineInfo.CharactersCount && posInd > 0)
                posInd--; //cursor at end of string, not in visible area (on next line)

            // Scrolls left to the cursor column, or right only once it is more than
            // VisibleCharactersCount past the scroll. For example, with 80 visible, column 100 and
            // scroll 10, 10 < 20 so the scroll becomes 20.
            if (hugeTextBoxCore.HorizontalScrollValue > posInd)
            {
                hugeTextBoxCore.HorizontalScrollValue = posInd;
            }
            else if (hugeTextBoxCore.HorizontalScrollValue < posInd - tl.VisibleCharactersCount)
            {
                hugeTextBoxCore.HorizontalScrollValue = posInd - tl.VisibleCharactersCount;
            }

            return true;
        }

        /// <summary>
        /// While dragging, extends the selection to the pointer and scrolls it into view. A pointer
        /// outside the canvas scrolls one line or column per move event, so auto-scroll advances
        /// only as move events arrive.
        /// </summary>
        public void MouseMove(object sender, MouseEventArgs e)
        {
            TextPosUnderMouse = GetTextPositionFromMousePos(e.Location);

            if (mouseButtonIsPressed)
            {
                MoveCursorToPosRelativeView(TextPosUnderMouse, true);

                MoveViewToCursor();

                //auto scroll
                if (e.Location.Y < 0)
                {
                    hugeTextBoxCore.TextLines.TopLineNumber -= 1;
                }
                else if (e.Location.Y > hugeTextBoxCore.Canvas.Height)
                {
                    hugeTextBoxCore.TextLines.TopLineNumber += 1;
                }

                // Left scrolling stops at column 0 here, and right scrolling has no bound in this
                // method.
                if (e.Location.X < 0 && hugeTextBoxCore.HorizontalScrollValue > 0)
                {
                    hugeTextBoxCore.HorizontalScrollValue--;
                }
                else if (e.Location.X > hugeTextBoxCore.Canvas.Width)
                {
                    hugeTextBoxCore.HorizontalScrollValue++;
                }

                hugeTextBoxCore.Refresh();
            }
        }

        public void MouseDown(object sender, MouseEventArgs e)
        {
            // Gives the canvas focus so later key presses reach KeyDown.
            hugeTextBoxCore.Canvas.Focus();

            if (e.Button == MouseButtons.Left)
            {
                Point cursorTextPos = GetTextPositionFromMousePos(e.Location);
                // Extends only when Shift is the sole modifier, so Ctrl+Shift+click collapses the
                // selection like a plain click.
                MoveCursorToPosRelativeView(cursorTextPos, Control.ModifierKeys == Keys.Shift);

                MoveViewToCursor();

                mouseButtonIsPressed = true;
                hugeTextBoxCore.Refresh();
            }
        }

        /// <summary>
        /// Selects the view line under the pointer from its start position across CharactersCount
        /// characters; horizontal scroll is ignored because the whole line is taken.
        /// </summary>
        public void MouseDoubleClick(object sender, MouseEventArgs e)
        {
            hugeTextBoxCore.Canvas.Focus();

            if (e.Button == MouseButtons.Left)
            {
                Point cursorTextPos = GetTextPositionFromMousePos(e.Location);
                TextLines.LineInfo lineInfo = hugeTextBoxCore.TextLines.GetLineInfoInCurrentView(cursorTextPos.Y, false);
                if (lineInfo.IsValid())
                {
                    hugeTextBoxCore.SetSelection(lineInfo.StartPosition, lineInfo.StartPosition + lineInfo.CharactersCount);
                    hugeTextBoxCore.Refresh();
                }
            }
        }

        public void MouseWheel(object sender, MouseEventArgs e)
        {
            // Delta is 120 per wheel notch, and multiplying before dividing keeps finer deltas.
            // With 3 scroll lines, one notch (120) scrolls 3 lines and a delta of 40 scrolls 1.
            // Positive deltas move the view up.
            int lines = e.Delta*SystemInformation.MouseWheelScrollLines/120;
            hugeTextBoxCore.TextLines.TopLineNumber -= lines;
            hugeTextBoxCore.Refresh();
        }

        public void MouseUp(object sender, MouseEventArgs e)
        {
            mouseButtonIsPressed = false;
        }

        /// <summary>
        /// Works on a copy of the selection, treating End as the cursor and Start as the anchor,
        /// and writes it back at the end. Keys that match no branch return before anything changes.
        /// </summary>
        public void KeyDown(object sender, KeyEventArgs e)
        {
            TextRange tempSel = new TextRange(hugeTextBoxCore.SelectionStart, hugeTextBoxCore.SelectionEnd);
            TextLines tl = hugeTextBoxCore.TextLines;

            //ctrl + A - select all text
            if (e.Control && e.KeyCode == Keys.A)
            {
                tempSel.Start = 0;
                tempSel.End = tl.TextLength;
            }
            //ctrl + C - copy to clipbord
            else if (e.Control && e.KeyCode == Keys.C)
            {
                // End may come before Start after a backward selection, hence Math.Abs. Copy
                // receives whether the length is below MaxRtfCopyLength, and the method then
                // continues to the common refresh with the range unchanged.
                int selLen = Math.Abs(hugeTextBoxCore.SelectionEnd - hugeTextBoxCore.SelectionStart);
                hugeTextBoxCore.Copy(selLen < hugeTextBoxCore.MaxRtfCopyLength);
            }
            //ctrl + Home
            else if (e.Control && e.KeyCode == Keys.Home)
            {
                cursorOnEndOfString = false;
                tempSel.End = 0;
                // Holding Shift keeps the anchor, so the selection runs from the old anchor to the
                // text start.
                if (!e.Shift) tempSel.Start = 0;
            }
            //ctrl + End
            else if (e.Control && e.KeyCode == Keys.End)
            {
                tempSel.End = tl.TextLength;
                cursorOnEndOfString = true;
                if (!e.Shift) tempSel.Start = tl.TextLength;
            }

            //keyboard navigation
            else if (e.KeyCode == Keys.Up ||
                e.KeyCode == Keys.Down ||
                e.KeyCode == Keys.Left ||
                e.KeyCode == Keys.Right ||
                e.KeyCode == Keys.PageUp ||
                e.KeyCode == Keys.PageDown ||
                e.KeyCode == Keys.Home ||
                e.KeyCode == Keys.End)
            {
                int selEnd = hugeTextBoxCore.SelectionEnd;
                int curLine = tl.GetLineNumberForPos(selEnd);

                //move view if cursor position is not visible
                if (curLine < tl.TopLineNumber)
                {
                    tl.TopLineNumber = curLine;
                    tl.RefreshLines();
                    curLine = tl.GetLineNumberForPos(selEnd);
                }
                if (curLine >= tl.TopLineNumber + tl.VisibleLinesCount)
                {
                    tl.TopLineNumber = curLine - tl.VisibleLinesCount + 1;
                    tl.RefreshLines();
                    curLine = tl.GetLineNumberForPos(selEnd);
                }
                int curLineInd = curLine - tl.TopLineNumber;

                TextLines.LineInfo CurLineInfo = tl.GetLineInfoInCurrentView(curLineInd, false);
                // The key is ignored when the cursor offset does not fall within the found line,
                // measured with RealCharactersCount.
                if (!CurLineInfo.IsValid() || CurLineInfo.StartPosition > selEnd || CurLineInfo.StartPosition + CurLineInfo.RealCharactersCount < selEnd)
                    return;

                // The cursor offset is the start of this row but is flagged as the end of the row
                // above, so the row above becomes the current line. curLineInd > 0 ensures that
                // row is in view.
                if (cursorOnEndOfString && curLine > 0 && curLineInd > 0 && CurLineInfo.CharactersCount > 0 && selEnd <= CurLineInfo.StartPosition)
                {
                    //cursor is on end of string (last_char + new_line), but view shows first_char
                    curLine--;
                    curLineInd--;
                    CurLineInfo = tl.GetLineInfoInCurrentView(curLineInd, false);
                }

                // At a line start the cursor jumps back over the previous line's
                // EndLineCharactersCount, with a minimum of 1. For example, start 100 with 2
                // end-of-line characters gives 98, flagged as end of string.
                if (e.KeyCode == Keys.Left && selEnd > 0)
                {
                    int delta = 1;
                    if (selEnd == CurLineInfo.StartPosition)
                    {
                        TextLines.LineInfo lineInfo = curLineInd > 0
                            ? tl.GetLineInfoInCurrentView(curLineInd - 1, false)
                            : CurLineInfo;

                        if (lineInfo.IsValid()) delta = Math.Max(delta, lineInfo.EndLineCharactersCount);
                        cursorOnEndOfString = true;
                    }
                    else
                    {
                        cursorOnEndOfString = false;
                    }
                    selEnd -= delta;
                }
                // At or past LastCharPos the step skips the line's end-of-line characters, with a
                // minimum of 1, so the cursor lands on the next line's start.
                if (e.KeyCode == Keys.Right && selEnd < tl.TextLength)
                {
                    int delta = 1;
                    if (selEnd >= CurLineInfo.LastCharPos)
                    {
                        delta = Math.Max(delta, CurLineInfo.EndLineCharactersCount);
                        cursorOnEndOfString = false;
                    }
                    else
                    {
                        cursorOnEndOfString = true;
                    }
                    selEnd += delta;
                }
                if (e.KeyCode == Keys.Home)
                {
                    selEnd = CurLineInfo.StartPosition;
                    cursorOnEndOfString = false;
                }
                if (e.KeyCode == Keys.End)
                {
                    selEnd = CurLineInfo.LastCharPos;
                    cursorOnEndOfString = true;
                }

                //change selected line
                if (e.KeyCode == Keys.Up) curLine -= 1;
                if (e.KeyCode == Keys.Down) curLine += 1;
                // Paging moves VisibleLinesCount - 1 lines, e.g. 19 with 20 visible, so one line
                // stays on screen in both views.
                if (e.KeyCode == Keys.PageUp) curLine -= tl.VisibleLinesCount - 1;
                if (e.KeyCode == Keys.PageDown) curLine += tl.VisibleLinesCount - 1;
                if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown )
                {
                    if (curLine < 0) curLine = 0;
                    // Clamps the target to the range 0 to LinesCount - 1. If the target row has no
                    // line info in the current view, the key is ignored.
                    if (curLine >= tl.LinesCount) curLine = tl.LinesCount - 1;

                    TextLines.LineInfo NewLineInfo = tl.GetLineInfoInCurrentView(curLine - tl.TopLineNumber, false);
                    if (!NewLineInfo.IsValid()) return;

                    //calculate X pos
                    int Xpos = selEnd - CurLineInfo.StartPosition;
                    if (NewLineInfo.CharactersCount > Xpos)
                    {
                        selEnd = NewLineInfo.StartPosition + Xpos;
                        cursorOnEndOfString = false;
                    }
                    else
                    {
                        selEnd = NewLineInfo.StartPosition + NewLineInfo.CharactersCount;
                        cursorOnEndOfString = true;
                    }

                    if (selEnd < 0) selEnd = 0;
                }

                tempSel.End = selEnd;
                if (!e.Shift) tempSel.Start = selEnd;
            }
            else return;

            //refreash gui
            hugeTextBoxCore.SetSelection(tempSel);
            // Scrolls the new range into view here rather than through MoveViewToCursor.
            hugeTextBoxCore.ShowInterval(tempSel, false);
            hugeTextBoxCore.Refresh();
        }
    }
}
