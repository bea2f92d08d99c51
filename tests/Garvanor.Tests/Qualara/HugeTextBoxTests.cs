/*
 * Drives a HugeTextBox subclass through its protected key and mouse handlers, then checks the text
 * positions, clipboard contents and line layout that its core reports. Box reaches those handlers
 * without a real window message. NewBox builds a sized control, sets its text and refreshes the
 * core, so lines are laid out before any input arrives. Other tests cover a line-feed text long
 * enough to be wrapped, a text source whose stale fetch finishes after new text is set, and a file
 * provider whose lines appear only after background loading.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Qualara.GUI.HugeTextBox;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    /// <summary>
    /// The huge text box turns clicks and keys into text positions through its lines.
    /// </summary>
    public class HugeTextBoxTests
    {
        class Box : HugeTextBox
        {
            /// <summary>
            /// Calls OnKeyDown directly, so the box needs neither focus nor a running message loop.
            /// </summary>
            public void Key(Keys keys) => OnKeyDown(new KeyEventArgs(keys));

            public void Click(int column, int row)
            {
                var cell = Core.CharSize;
                // Aims at the middle of the cell so that truncation cannot land on a cell edge:
                // column 3 and row 2 give x = 3.5 × width and y = 2.5 × height.
                var e = new MouseEventArgs(MouseButtons.Left, 1, (int)((column + 0.5) * cell.Width), (int)((row + 0.5) * cell.Height), 0);
                // Down followed by up with the same arguments makes one complete click.
                OnMouseDown(e);
                OnMouseUp(e);
            }
        }

        static Box NewBox(string text, bool wordWrap = false)
        {
            var box = new Box { WordWrap = wordWrap, Size = new Size(400, 300) };
            box.CreateControl();
            box.SetText(text);
            // Refreshing the core lays out the lines now, so the first key or click already finds
            // them.
            box.Core.Refresh();
            return box;
        }

        [Fact]
        public void ArrowsMoveTheCursorByLinesAndShiftExtendsTheSelection()
        {
            using (var box = NewBox("ACGTT\r\nAC\nGGGGGG"))
            {
                // Positions in this text are ACGTT 0–4, \r\n 5–6, AC 7–8, \n 9 and GGGGGG 10–15,
                // so End on the first line gives 5.
                box.Key(Keys.End);
                Assert.Equal(5, box.Core.SelectionEnd);

                // Down keeps the column, or stops at the end of a shorter line.
                box.Key(Keys.Down);
                Assert.Equal(9, box.Core.SelectionEnd);
                Assert.Equal(9, box.Core.SelectionStart);

                // The column comes from the clamped position (9 − 7 = 2), not the earlier 5, so
                // the result is 10 + 2 = 12; Shift keeps the start at 9.
                box.Key(Keys.Down | Keys.Shift);
                Assert.Equal(12, box.Core.SelectionEnd);
                Assert.Equal(9, box.Core.SelectionStart);

                // Left from a line start steps over the whole line break.
                box.Key(Keys.Home);
                box.Key(Keys.Up);
                // Home and Up put the cursor at 7, and Left then moves back two characters, past
                // \r\n, to 5.
                box.Key(Keys.Left);
                Assert.Equal(5, box.Core.SelectionEnd);

                box.Key(Keys.A | Keys.Control);
                Assert.Equal(0, box.Core.SelectionStart);
                Assert.Equal(box.TextLength, box.Core.SelectionEnd);
            }
        }

        [Fact]
        public void AClickPutsTheCursorOnTheCellItHits()
        {
            using (var box = NewBox("ACGTT\nAC\nGGGGGG"))
            {
                // The handler is attached after NewBox, so setting the text is not counted.
                int changes = 0;
                box.Core.SelectionChanged += (s, e) => changes++;

                // With \n breaks, row 2 starts at 9, so column 3 is position 12.
                box.Click(3, 2);
                Assert.Equal(12, box.Core.SelectionStart);
                Assert.Equal(12, box.Core.SelectionEnd);

                // A click past the end of a line lands at its end.
                box.Click(30, 1);
                Assert.Equal(8, box.Core.SelectionStart);
                Assert.Equal(8, box.Core.SelectionEnd);
                // Each click raises SelectionChanged exactly once.
                Assert.Equal(2, changes);
            }
        }

        [Fact]
        public void CtrlCCopiesTheSelectedLinesWithTheHighlightingAsRtf()
        {
            using (var box = NewBox("ACGTT\r\nAC\nGGGGGG"))
            {
                box.Core.WrapCopiedLines = false;
                box.Core.AddHighlightingRange(3, 1, Color.Red, Color.Empty, FontStyle.Bold);
                box.Core.SetSelection(1, 12);

                box.Key(Keys.C | Keys.Control);

                // Position 1 up to 12 covers CGTT, AC and GG, and the lines are joined with
                // Environment.NewLine whether the source used \r\n or \n.
                Assert.Equal(string.Join(Environment.NewLine, "CGTT", "AC", "GG"), Clipboard.GetText());
                Assert.Contains(@"{\cf1\b CG}TT\line", (string)Clipboard.GetData(DataFormats.Rtf));
            }
        }

        [Fact]
        public void AWrappedLongTextWithLineFeedsKeepsTheLastCharacterOfEachLine()
        {
            // Past five million characters wrapped lines are counted from the text itself.
            var text = new System.Text.StringBuilder().Insert(0, "ACGTT\n", 1000000).Append("GG").ToString();
            using (var box = NewBox(text, true))
            {
                var lines = box.Core.TextLines;
                Assert.Equal("ACGTT", lines.GetLineText(lines.GetLineInfoInCurrentView(0)));
                Assert.Equal("ACGTT", lines.GetLineText(lines.GetLineInfoInCurrentView(1)));
            }
        }

        /// <summary>A text provider that holds its fetch until Release is set.</summary>
        class HeldText : ITextProvider
        {
            /// <summary>
            /// Holds the text that each fetch returns.
            /// </summary>
            private readonly string text;
            /// <summary>
            /// Fetching signals that a fetch has begun, and Release lets it return.
            /// </summary>
            public readonly ManualResetEventSlim Fetching = new ManualResetEventSlim(), Release = new ManualResetEventSlim();
            public HeldText(string text) { this.text = text; }
            public int TextLength => text.Length;
            public string GetSubString(int start, int length)
            {
                Fetching.Set();
                // Gives up after five seconds and returns anyway, so a test that never sets
                // Release cannot hang.
                Release.Wait(5000);
                return text.Substring(start, length);
            }
        }

        [Fact]
        public void AFetchOfTheOldTextThatEndsLateLeavesTheNewTextAlone()
        {
            var source = new TextSource(new HugeTextBoxCore());
            HeldText old = new HeldText("AAAA"), fresh = new HeldText("CCCC");
            // The fresh provider is released ahead of time, so its fetch returns at once.
            fresh.Release.Set();
            source.SetText(old);
            // This fetch blocks inside the old provider; its result is ignored.
            source.TryGet(0, 4, out string text);
            Assert.True(old.Fetching.Wait(5000));

            source.SetText(fresh);
            // Polls for up to 250 × 20 ms, about five seconds, until the fresh text is served.
            for (int i = 0; i < 250 && !source.TryGet(0, 4, out text); i++)
                Thread.Sleep(20);
            // The old fetch is released only now, so its result arrives after the fresh text is in
            // place; the sleep gives it time to land.
            old.Release.Set();
            Thread.Sleep(300);

            Assert.True(source.TryGet(0, 4, out text));
            Assert.Equal("CCCC", text);
        }

        [Fact]
        public void AFileShorterThanARowIsLoadedInTheBackgroundAndSplitIntoItsLines()
        {
            string path = Path.GetTempFileName();
            // Twelve characters in total: ACGT ends at 4, \n is 4, GGCC is 5–8, \n is 9 and TT is
            // 10–11.
            File.WriteAllText(path, "ACGT\nGGCC\nTT");
            try
            {
                using (var box = new Box { WordWrap = false, Size = new Size(400, 300) })
                {
                    box.CreateControl();
                    box.SetText(new FileTextProvider(path));
                    var lines = box.Core.TextLines;
                    // Polls for up to 100 × 20 ms; DoEvents lets queued window messages run while
                    // the file loads.
                    for (int i = 0; i < 100 && !lines.GetLineInfoInCurrentView(2).IsValid(); i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }

                    Assert.Equal(5, lines.GetLineInfoInCurrentView(1).StartPosition);
                    Assert.Equal(4, lines.GetLineInfoInCurrentView(1).CharactersCount);
                    Assert.Equal("TT", lines.GetLineText(lines.GetLineInfoInCurrentView(2)));
                }
            }
            finally
            {
                // Runs in finally, so the temporary file is removed even when an assertion fails.
                File.Delete(path);
            }
        }
    }
}
