using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace Qualara.GUI.HugeTextBox
{
    /// <summary>
    /// Textbox control for displaying very long text in read only mode.
    /// User can select text with mouse or 
    /// keyboard and copy selected area to clipboard, but text cannot be edited.
    /// Control support colored text (rich text). User can marked highlight areas
    /// in two methods: by area 'AddHighlightingRange(start, end, attr)',
    /// and by text pattern 'AddHighlightingPattern(substring, attr)'.
    /// Control support wrap and notwrap mode for text.
    /// </summary>
    [Description(
    @"Textbox control for displaying very long text in read only mode.
User can select text with mouse or 
keyboard and copy selected area to clipboard, but text cannot be edited.
Control support colored text (rich text). User can marked highlight areas
in two methods: by area 'AddHighlightingRange(start, end, attr)',
and by text pattern 'AddHighlightingPattern(substring, attr)'.
Control support wrap and notwrap mode for text.")
    ]
    public partial class HugeTextBox : System.Windows.Forms.UserControl, IHugeTextBox
    {
        /// <summary>
        /// Field initializers run before the base constructor, so core exists even if base code
        /// reads the overridden colors or font.
        /// </summary>
        private readonly HugeTextBoxCore core = new HugeTextBoxCore();

        /// <summary>
        /// Direct access to core for advanced usage
        /// </summary>
        [Browsable(false)]
        public HugeTextBoxCore Core { get { return core; } }

        /// <summary>
        /// Enable double buffer to prevent flickering
        /// </summary>
        private static void SetDoubleBuffered(System.Windows.Forms.Control c)
        {
            //Taxes: Remote Desktop Connection and painting
            //http://blogs.msdn.com/oldnewthing/archive/2006/01/03/508694.aspx
            typeof(System.Windows.Forms.Control).GetProperty(
                 "DoubleBuffered", System.Reflection.BindingFlags.NonPublic |
                      System.Reflection.BindingFlags.Instance).SetValue(c, true, null);

        }

        /// <summary>
        /// Enable keys to work within control
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            // The core decides first, so keys it claims arrive as input instead of moving focus to
            // another control.
            if (core.IsInputKey(keyData))
                return true;
            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Construct Huge textbox with readonly
        /// text control inside a scrollbars
        /// </summary>
        public HugeTextBox()
        {
            InitializeComponent();

            // This must follow InitializeComponent, which creates both scroll bars; before that
            // call the fields are null.
            this.core.AttachEvents(this, new TorleNex.Common.WinFormsScrollBar(this.vScrollBar),
                new TorleNex.Common.WinFormsScrollBar(this.hScrollBar));
            SetDoubleBuffered(this);

            // The designer Dispose does not release core, so it is disposed here together with the
            // control.
            this.Disposed += (s, e) => {
                core.Dispose();
            };
        }

        [DefaultValue(typeof(Color), "ControlText")]
        public override Color ForeColor
        {
            get { return core.ForeColor; }
            set { core.ForeColor = value; }
        }

        [DefaultValue(typeof(Color), "Control")]
        public override Color BackColor
        {
            get { return core.BackColor; }
            set { core.BackColor = value; }
        }

        [DefaultValue(typeof(Color), "HighlightText")]
        [Description("Foreground color of the selection text.")]
        public Color ForeSelectColor
        {
            get { return core.ForeSelectColor; }
            set { core.ForeSelectColor = value; }
        }

        [DefaultValue(typeof(Color), "Highlight")]
        [Description("Background color for the selection.")]
        public Color BackSelectColor
        {
            get { return core.BackSelectColor; }
            set { core.BackSelectColor = value; }
        }

        /// <summary>
        /// DefaultValue only steers designer serialization and reset; the actual font comes from
        /// core.BaseFont.
        /// </summary>
        [DefaultValue(typeof(Font), "Courier New; 11pt")]
        public override Font Font
        {
            get { return core.BaseFont; }
            set { core.BaseFont = value; }
        }

        [DefaultValue(typeof(bool), "false")]
        [Description("Hide scrollbar if nothing to scroll, or disable it")]
        public bool AutoHideScrollbars { get { return core.AutoHideScrollbars; } set { core.AutoHideScrollbars = value; } }

        [DefaultValue(typeof(bool), "true")]
        [Description("Hide or show cursor bar on text.")]
        public bool CursorVisible { get { return core.CursorVisible; } set { core.CursorVisible = value; } }

        [DefaultValue(typeof(TextStyle.MixModeEnum), "ADD")]
        [Description("Color mixing mode for hightlighted ranges in text")]
        public TextStyle.MixModeEnum StyleMixMode { get { return core.StyleMixMode; } set { core.StyleMixMode = value; } }

        /// <summary>
        /// The text lives in core, not in the base Control, and setting it goes through the same
        /// path as SetText.
        /// </summary>
        public override string Text
        {
            get
            {
                return core.GetText();
            }
            set
            {
                this.SetText(value);
            }
        }

        /// <summary>
        /// Lets the caller supply text through a provider instead of building one large string.
        /// </summary>
        public void SetText(ITextProvider provider)
        {
            core.SetText(provider);
        }

        public void SetText(string text)
        {
            core.SetText(text);
        }

        [DefaultValue(typeof(bool), "true")]
        [Description("Wraping text")]
        public bool WordWrap
        {
            get
            {
                return core.WordWrap;
            }
            set
            {
                core.WordWrap = value;
            }
        }

        [Description("Return size of text.")]
        [Browsable(false)]
        public int TextLength
        {
            get
            {
                // Reads the length from the core's line store instead of going through Text and
                // GetText.
                return core.TextLines.TextLength;
            }
        }
    }
}
