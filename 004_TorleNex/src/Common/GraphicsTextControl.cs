/*
 * Draws a list of text lines as graphics, sizes itself to fit the longest line, and can shade one
 * character column across the lines. Setting Lines, LinePitch or the font sets isDirty and calls
 * Refresh. The next Paint then measures the longest line, derives the width per character and the
 * line pitch, resizes the control and invalidates it so it is drawn again at the new size. With a
 * monospace font the highlight is one rectangle spanning the lines; otherwise each line measures
 * its own prefix to place it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using DevExpress.XtraEditors;

namespace TorleNex.Common
{
    [Description("Text displayed as graphics. Does not have limits on line length.")]
    [Category("Data")]
    public class GraphicsTextControl : XtraUserControl
    {
        #region constants
        /// <summary>
        /// A pitch below 1 means the pitch is taken from the measured text height in
        /// AutosizeToTextWidth.
        /// </summary>
        private const int DEFAULT_PITCH = -1;
        private const int DEFAULT_LINE_PADDING = 2;
        private static readonly Color DEFAULT_HIGHLIGHT_COLOR = Color.Yellow;

        /// <summary>
        /// Added to charWidth for the highlight width; for example charWidth 7.2 gives (int)8.2 = 8
        /// pixels.
        /// </summary>
        private const int HIGHLIGHT_PADDING = 1;
        #endregion

        private bool isMonoSpaceFont;
        /// <summary>
        /// Set whenever content or metrics change; Paint clears it and reruns autosizing once.
        /// </summary>
        private bool isDirty;
        /// <summary>
        /// The pitch actually used for drawing: the LinePitch value when it is 1 or more, otherwise
        /// the measured text height.
        /// </summary>
        private int realLinePitch;

        /// <summary>
        /// Average width of one character of the longest line, computed as measured width divided
        /// by length.
        /// </summary>
        private double charWidth;

        private readonly IList<string> _lines;
        private SolidBrush textBrush, highlightBrush;
        /// <summary>
        /// Fixed pixel shift added to column x positions, both in GetColumnOffset and in both
        /// highlight paths, so positions reported to callers match the painted highlight.
        /// </summary>
        private const int FONT_HACK = 2;

        private IContainer components;

        #region Non-designer properties

        [Description("Distance between lines in pixels. If less than 1, will be auto-discovered.")]
        [Category("Appearance")]
        [DefaultValue(DEFAULT_PITCH)]
        public int LinePitch
        {
            get => _linePitch;
            set
            {
                if (_linePitch != value)
                {
                    // A value below 1 stays in _linePitch as the request, while realLinePitch is
                    // later overwritten by the measured height.
                    _linePitch = realLinePitch = value;
                    isDirty = true;
                    Refresh();
                }
            }
        }

        [Description("Extra padding between lines; has no effect if LinePitch is specified.")]
        [Category("Appearance")]
        [DefaultValue(DEFAULT_LINE_PADDING)]
        public int LinePadding
        {
            get => _linePadding;
            set
            {
                if (_linePadding != value)
                {
                    _linePadding = value;
                    isDirty = true;
                    Refresh();
                }
            }
        }

        [Description("The color for the currently highlighted column (as set by the HighlightedColumn property).")]
        [Category("Appearance")]
        public Color HighlightColor
        {
            get => _highlightColor;
            set
            {
                if (!Equals(_highlightColor, value))
                {
                    _highlightColor = value;
                    // The old GDI brush is released before being replaced, since Paint only reads
                    // highlightBrush.
                    if (highlightBrush != null)
                    {
                        highlightBrush.Dispose();
                    }
                    highlightBrush = new SolidBrush(_highlightColor);
                    Refresh();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int HighlightedColumn
        {
            get => _highlightedColumn;
            set
            {
                // -1 means no highlight; Paint skips the fill for columns outside the line
                // lengths.
                if (_highlightedColumn != value)
                {
                    _highlightedColumn = value;
                    Refresh();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<string> Lines
        {
            get => _lines;
            set
            {
                _lines.Clear();
                if (value != null)
                {
                    // Blank or null lines are counted and only emitted when a non-blank line
                    // follows. Leading and inner blank lines become empty strings, and trailing
                    // ones are dropped; for example "a","","b","" gives "a","","b".
                    var countBlankLines = 0;
                    foreach (var line in value)
                    {
                        if (string.IsNullOrEmpty(line))
                        {
                            countBlankLines++;
                            continue;
                        }
                        while (countBlankLines > 0)
                        {
                            _lines.Add(string.Empty);
                            countBlankLines--;
                        }
                        _lines.Add(line);
                    }
                }
                isDirty = true;
                Refresh();
            }
        }

        [Description("Lines in a form of a string with linebreaks")]
        [DefaultValue("")]
        public string LinesText
        {
            // Because the setter drops trailing blank lines, the text read back can be shorter
            // than the text assigned.
            get => string.Join(Environment.NewLine, Lines);
            // Null is treated as empty text, which leaves Lines empty.
            set => Lines = (value ?? "").ReadLines();
        }
        #endregion

        #region Designer properties


        // ReSharper disable once ConvertToAutoProperty
        private int _linePadding;
        // ReSharper disable once ConvertToAutoProperty
        private int _linePitch;
        // ReSharper disable once ConvertToAutoProperty
        private Color _highlightColor;
        // ReSharper disable once ConvertToAutoProperty
        private int _highlightedColumn;
        #endregion

        private int maxLineLength;


        #region Lifecycle
        public GraphicsTextControl()
        {
            isMonoSpaceFont = false;
            _lines = new List<string>();

            InitializeComponent();

            textBrush = new SolidBrush(Color.Black);

            isDirty = true;
            _lines = new List<string>();
            // The backing fields start at 0 and Color.Empty, so each of these setters sees a
            // change. HighlightColor in particular creates highlightBrush here, which Paint needs.
            LinePitch = DEFAULT_PITCH;
            LinePadding = DEFAULT_LINE_PADDING;
            HighlightColor = DEFAULT_HIGHLIGHT_COLOR;

            maxLineLength = 0;
            // Set on the field directly to avoid a Refresh; in the designer column 3 is shaded so
            // the effect is visible.
            _highlightedColumn = GuiUtils.IsDesignMode(this) ? 3 : -1;
            // The brushes are released in this_Disposed rather than in the Dispose override.
            Disposed += this_Disposed;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // GraphicsTextControl
            // 
            Appearance.Font = new Font("Courier New", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            Appearance.Options.UseFont = true;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            DoubleBuffered = true;
            Name = "GraphicsTextControl";
            Size = new Size(175, 173);
            FontChanged += GraphicsTextControl_FontChanged;
            ForeColorChanged += GraphicsTextControl_ForeColorChanged;
            Paint += GraphicsTextControl_Paint;
            ResumeLayout(false);
        }
        #endregion

        #region Rendering support

        public double GetColumnWidth() => charWidth;

        /// <summary>
        /// The x offset of a column from the text start, without Padding.Left; for example
        /// charWidth 7.2 and column 3 give 21.6 + 2 = 23.6.
        /// </summary>
        public double GetColumnOffset(int columnIndex) => charWidth * columnIndex + FONT_HACK;

        /// <summary>
        /// Resize the control to the width of its contents
        /// </summary>
        private void AutosizeToTextWidth(Graphics gr)
        {
            // Finds the longest line; on equal lengths the first one wins and is used as the
            // measuring sample.
            string sampleText = null;
            maxLineLength = 0;
            foreach (var text in _lines)
            {
                if (text.Length > maxLineLength)
                {
                    maxLineLength = text.Length;
                    sampleText = text;
                }
            }

            if (!string.IsNullOrEmpty(sampleText))
            {
                isMonoSpaceFont = Font.IsMonoSpace(gr);

                var size = gr.MeasureString(sampleText, Font);
                // For example a sample measured at 72 pixels wide for 10 characters gives
                // charWidth 7.2 and Width 72 + horizontal padding + 1.
                charWidth = size.Width / sampleText.Length;
                Width = (int)(size.Width + Padding.Left + Padding.Right) + 1;
                if (_linePitch < 1)
                {
                    realLinePitch = (int)size.Height;
                }
                // Uses realLinePitch, so an explicit LinePitch also drives the height.
                Height = (realLinePitch * _lines.Count) + Padding.Top + Padding.Bottom;
            }
            else
            {
                // With no non-empty line the size falls back to a fixed 10 by 10 and charWidth
                // keeps its previous value.
                realLinePitch = 5;
                Width = 10;
                Height = 10;
            }
        }

        private void GraphicsTextControl_Paint(object sender, PaintEventArgs e)
        {
            // In the designer an empty control shows sample lines; at run time an empty control
            // paints nothing and keeps its size.
            if (_lines.Count == 0)
            {
                if (GuiUtils.IsDesignMode(this))
                {
                    Lines = new List<string>
                    {
                        "Some text",
                        "More lines"
                    };
                    isDirty = true;
                }
                else
                {
                    return;
                }
            }

            if (isDirty)
            {
                // Cleared before autosizing so the repaint caused by Invalidate does not measure
                // and resize again.
                isDirty = false;
                AutosizeToTextWidth(e.Graphics);
                Invalidate(); // drawn again at the new size: Mono drops what is drawn while the size changes
            }

            var gr = e.Graphics;
            var y = Padding.Top; // this matches the Left padding that DrawString, by default, inserts vertically
            if (isMonoSpaceFont)
            {
                // One rectangle covers the column over the full height, drawn only if the longest
                // line reaches that column.
                if (_highlightedColumn >= 0 && _highlightedColumn < maxLineLength)
                {
                    gr.FillRectangle(highlightBrush,
                        new Rectangle(Padding.Left + (int)(charWidth * _highlightedColumn) + FONT_HACK, y,
                                    (int) (charWidth + HIGHLIGHT_PADDING),
                                    realLinePitch * _lines.Count));
                }

                foreach (var line in Lines)
                {
                    gr.DrawString(line, Font, textBrush, Padding.Left, y);
                    y += realLinePitch;
                }
            }
            else
            {
                // Proportional fonts: the prefix before the column is measured to find its x
                // position, but the width is still the average charWidth.
                var highlightWidth = (int) (charWidth + HIGHLIGHT_PADDING);
                foreach (var line in Lines)
                {
                    // Lines shorter than the column get no highlight.
                    if (_highlightedColumn >= 0 && _highlightedColumn < line.Length)
                    {
                        var sub = line.Substring(0, _highlightedColumn);
                        var size = gr.MeasureString(sub, Font);
                        gr.FillRectangle(highlightBrush,
                            new Rectangle(Padding.Left + (int)size.Width + FONT_HACK, y, highlightWidth, (int)size.Height));
                    }
                    gr.DrawString(line, Font, textBrush, Padding.Left, y);
                    y += realLinePitch;
                }
            }
        }

        #endregion

        #region Event handlers
        private void this_Disposed(object sender, EventArgs e)
        {
            // The handler is removed so a repeated Disposed event does not run it again.
            Disposed -= this_Disposed;

            if (textBrush != null)
            {
                textBrush.Dispose();
                textBrush = null;
            }
            if (highlightBrush != null)
            {
                highlightBrush.Dispose();
                highlightBrush = null;
            }
        }

        /// <summary>
        /// A new font changes the measurements, so the next paint autosizes again.
        /// </summary>
        private void GraphicsTextControl_FontChanged(object sender, EventArgs e)
        {
            isDirty = true;
            Refresh();
        }

        private void GraphicsTextControl_ForeColorChanged(object sender, EventArgs e)
        {
            if (textBrush != null)
            {
                // Skips the brush swap and repaint when the colour did not change.
                if (Equals(textBrush.Color, ForeColor))
                {
                    return; // no need to re-render!
                }
                textBrush.Dispose();
            }
            textBrush = new SolidBrush(ForeColor);
            Refresh();
        }
        #endregion
    }
}
