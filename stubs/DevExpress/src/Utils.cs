// Stand-in for the DevExpress WinForms suite (DevExpress.Utils): appearance objects, format info,
// tool tips and image collections, written from the project's callers over Windows Forms.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum WordWrap { Default, Wrap, NoWrap }
    public enum Trimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }
    public enum FormatType { None, Numeric, DateTime, Custom }
    public enum Locations { Default, Left, Top, Right, Bottom }
    public enum ToolTipType { Default, Standard, SuperTip, Flyout }
    public enum ToolTipLocation { Default, BottomLeft, BottomCenter, BottomRight, TopLeft, TopCenter, TopRight, LeftTop, LeftCenter, LeftBottom, RightTop, RightCenter, RightBottom, Fixed }
    public enum ToolTipIconType { None, Application, Asterisk, Error, Exclamation, Hand, Information, Question, Warning, WindLogo }

    /// <summary>Formats a value for display, as a column or editor shows it.</summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = "";
        public IFormatProvider Format { get; set; }

        public string GetDisplayText(object value)
        {
            if (value == null || value == DBNull.Value) return "";
            if (Format is ICustomFormatter custom)
                return custom.Format(FormatString, value, Format);
            if (FormatType == FormatType.None || string.IsNullOrEmpty(FormatString))
                return Convert.ToString(value);
            try
            {
                if (FormatString.Contains("{")) return string.Format(Format, FormatString, value);
                if (value is IFormattable f) return f.ToString(FormatString, Format);
            }
            catch (FormatException) { }
            return Convert.ToString(value);
        }
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
        public VertAlignment VAlignment { get; set; }
        public WordWrap WordWrap { get; set; }
        public Trimming Trimming { get; set; }

        public StringFormat GetStringFormat()
        {
            var sf = new StringFormat();
            sf.Alignment = ToAlignment(HAlignment);
            sf.LineAlignment = VAlignment == VertAlignment.Top ? StringAlignment.Near : VAlignment == VertAlignment.Bottom ? StringAlignment.Far : StringAlignment.Center;
            if (WordWrap != WordWrap.Wrap) sf.FormatFlags |= StringFormatFlags.NoWrap;
            // Character, EllipsisWord and EllipsisPath all become EllipsisCharacter in this stub.
            // DevExpress gives each of them the StringTrimming of the same name.
            sf.Trimming = Trimming == Trimming.None ? StringTrimming.None : Trimming == Trimming.Word ? StringTrimming.Word : StringTrimming.EllipsisCharacter;
            return sf;
        }

        internal static StringAlignment ToAlignment(HorzAlignment h) =>
            h == HorzAlignment.Center ? StringAlignment.Center : h == HorzAlignment.Far ? StringAlignment.Far : StringAlignment.Near;

        public void Assign(TextOptions other)
        {
            HAlignment = other.HAlignment; VAlignment = other.VAlignment; WordWrap = other.WordWrap; Trimming = other.Trimming;
        }
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseTextOptions { get; set; }
        public bool UseImage { get; set; }
        public bool UseImageAlign { get; set; }
        public bool UseLinkColor { get; set; }
        public bool UseVisitedColor { get; set; }
        public bool UsePressedColor { get; set; }
    }

    /// <summary>Colors, font and text options of a control element. Only carries the look.</summary>
    public class AppearanceObject
    {
        private Color backColor = Color.Empty, foreColor = Color.Empty;
        private Font font;

        public event EventHandler Changed;

        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();

        public Color BackColor { get => backColor; set { backColor = value; Options.UseBackColor = !value.IsEmpty; OnChanged(); } }
        public Color BackColor2 { get; set; } = Color.Empty;
        public Color ForeColor { get => foreColor; set { foreColor = value; Options.UseForeColor = !value.IsEmpty; OnChanged(); } }
        public Color BorderColor { get; set; } = Color.Empty;
        public Image Image { get; set; }
        public ContentAlignment ImageAlign { get; set; }
        public Font Font { get => font ?? Control.DefaultFont; set { font = value; Options.UseFont = value != null; OnChanged(); } }
        public int FontHeight => Font.Height;

        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        public virtual void Assign(AppearanceObject other)
        {
            if (other == null) return;
            backColor = other.backColor; foreColor = other.foreColor; font = other.font;
            BackColor2 = other.BackColor2; BorderColor = other.BorderColor; Image = other.Image;
            Options.UseBackColor = other.Options.UseBackColor; Options.UseForeColor = other.Options.UseForeColor;
            Options.UseFont = other.Options.UseFont; Options.UseTextOptions = other.Options.UseTextOptions;
            TextOptions.Assign(other.TextOptions);
            OnChanged();
        }

        public void Reset()
        {
            backColor = foreColor = BackColor2 = BorderColor = Color.Empty; font = null; Image = null;
            Options.UseBackColor = Options.UseForeColor = Options.UseFont = Options.UseTextOptions = false;
            OnChanged();
        }

        public Color GetForeColor() => foreColor.IsEmpty ? SystemColors.ControlText : foreColor;

        public void DrawString(GraphicsCache cache, string text, Rectangle bounds)
        {
            using (var brush = new SolidBrush(GetForeColor()))
            using (var sf = TextOptions.GetStringFormat())
                cache.Graphics.DrawString(text, Font, brush, bounds, sf);
        }

        public void FillRectangle(GraphicsCache cache, Rectangle bounds)
        {
            if (backColor.IsEmpty) return;
            using (var brush = new SolidBrush(backColor)) cache.Graphics.FillRectangle(brush, bounds);
        }


        /// <summary>Puts the colors and font that are set on a control.</summary>
        internal void ApplyTo(Control c)
        {
            if (Options.UseBackColor && !backColor.IsEmpty) c.BackColor = backColor;
            if (Options.UseForeColor && !foreColor.IsEmpty) c.ForeColor = foreColor;
            if (Options.UseFont && font != null) c.Font = font;
        }
    }

    public class SerializableAppearanceObject : AppearanceObject { }

    /// <summary>Wraps a Graphics for the custom draw events.</summary>
    public class GraphicsCache : IDisposable
    {
        public GraphicsCache(Graphics g) { Graphics = g; }
        public GraphicsCache(PaintEventArgs e) { Graphics = e.Graphics; }
        public Graphics Graphics { get; }
        public void FillRectangle(Color color, Rectangle r) { using (var b = new SolidBrush(color)) Graphics.FillRectangle(b, r); }
        public void DrawString(string text, Font font, Brush brush, Rectangle r, StringFormat sf) => Graphics.DrawString(text, font, brush, r, sf);
        public void Dispose() { }
    }

    public class KeyShortcut
    {
        public static readonly KeyShortcut Empty = new KeyShortcut(Keys.None);
        public KeyShortcut(Keys key) { Key = key; }
        public Keys Key { get; }
        /// <summary>
        /// In this stub, Keys.ToString gives a combined shortcut as names joined by commas, such as
        /// "S, Control". DevExpress shows a shortcut as text like "Ctrl+S".
        /// </summary>
        public override string ToString() => Key == Keys.None ? "" : Key.ToString();
    }

    /// <summary>A list of images, used where an ImageList would be.</summary>
    public class ImageCollection : Component
    {
        public ImageCollection() { }
        public ImageCollection(IContainer container) { container?.Add(this); }

        public List<Image> Images { get; } = new List<Image>();
        public Size ImageSize { get; set; } = new Size(16, 16);

        public void AddImage(Image image) => Images.Add(image);
        /// <summary>
        /// The key is ignored in this stub, so the image can only be found by index. DevExpress
        /// keeps the key, so images can be looked up by name.
        /// </summary>
        public void AddImage(Image image, string key) => Images.Add(image);
        public void Clear() => Images.Clear();

        public static Size GetImageListSize(object images)
        {
            if (images is ImageCollection c) return c.ImageSize;
            if (images is ImageList l) return l.ImageSize;
            return Size.Empty;
        }

        public static Image GetImageListImage(object images, int index)
        {
            if (index < 0) return null;
            if (images is ImageCollection c) return index < c.Images.Count ? c.Images[index] : null;
            if (images is ImageList l) return index < l.Images.Count ? l.Images[index] : null;
            return null;
        }

        public static void DrawImageListImage(GraphicsCache cache, object images, int index, Rectangle bounds)
        {
            var image = GetImageListImage(images, index);
            if (image != null) cache.Graphics.DrawImage(image, bounds);
        }
    }

    public class ToolTipItem
    {
        public string Text { get; set; }
        public Image Image { get; set; }
    }

    public class ToolTipTitleItem : ToolTipItem { }

    public class SuperToolTipSetupArgs
    {
        public ToolTipTitleItem Title { get; } = new ToolTipTitleItem();
        public ToolTipItem Contents { get; } = new ToolTipItem();
        public ToolTipTitleItem Footer { get; } = new ToolTipTitleItem();
    }

    public class SuperToolTip
    {
        public List<ToolTipItem> Items { get; } = new List<ToolTipItem>();
        public DefaultBoolean AllowHtmlText { get; set; }
        public int MaxWidth { get; set; }

        public void Setup(SuperToolTipSetupArgs args)
        {
            Items.Clear();
            if (!string.IsNullOrEmpty(args.Title.Text)) Items.Add(args.Title);
            if (!string.IsNullOrEmpty(args.Contents.Text)) Items.Add(args.Contents);
            if (!string.IsNullOrEmpty(args.Footer.Text)) Items.Add(args.Footer);
        }

        public override string ToString() => string.Join(Environment.NewLine, Items.ConvertAll(i => i.Text));
    }

    /// <summary>What a control's hint shows at a point: the object under the mouse and its text.</summary>
    public class ToolTipControlInfo
    {
        public ToolTipControlInfo() { }
        public ToolTipControlInfo(object obj, string text) { Object = obj; Text = text; }
        public ToolTipControlInfo(object obj, string text, string title) : this(obj, text) { Title = title; }

        public object Object { get; set; }
        public string Text { get; set; }
        public string Title { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public ToolTipType ToolTipType { get; set; }
        public DefaultBoolean AllowHtmlText { get; set; }
        public ToolTipLocation ToolTipLocation { get; set; }
        public Point ToolTipPosition { get; set; } = new Point(-10000, -10000);

        internal string GetText() => SuperTip != null && (ToolTipType == ToolTipType.SuperTip || string.IsNullOrEmpty(Text)) ? SuperTip.ToString() : Text;
    }

    public class ToolTipControllerGetActiveObjectInfoEventArgs : EventArgs
    {
        public ToolTipControllerGetActiveObjectInfoEventArgs(Control control, object selectedObject, ToolTipControlInfo info, Point controlMousePosition)
        {
            SelectedControl = control; SelectedObject = selectedObject; Info = info; ControlMousePosition = controlMousePosition;
        }
        public Control SelectedControl { get; }
        public object SelectedObject { get; set; }
        public ToolTipControlInfo Info { get; set; }
        public Point ControlMousePosition { get; }
    }

    public delegate void ToolTipControllerGetActiveObjectInfoEventHandler(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e);

    public class ToolTipControllerShowEventArgs : EventArgs
    {
        public string ToolTip { get; set; }
        public string Title { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public ToolTipType ToolTipType { get; set; }
        public ToolTipLocation ToolTipLocation { get; set; }
        public object SelectedObject { get; set; }
        public Control SelectedControl { get; set; }
    }

    /// <summary>Shows hints for controls through a Windows Forms ToolTip; asks the controls it is
    /// attached to for the hint at the mouse through GetActiveObjectInfo.</summary>
    public class ToolTipController : Component
    {
        private static ToolTipController defaultController;
        private readonly ToolTip toolTip = new ToolTip();
        private readonly HashSet<Control> attached = new HashSet<Control>();
        private object lastObject;
        private Control lastControl;

        public ToolTipController() { toolTip.ShowAlways = true; }
        public ToolTipController(IContainer container) : this() { container?.Add(this); }

        public static ToolTipController DefaultController => defaultController ?? (defaultController = new ToolTipController());

        public event ToolTipControllerGetActiveObjectInfoEventHandler GetActiveObjectInfo;
        public event EventHandler<ToolTipControllerShowEventArgs> BeforeShow;

        /// <summary>
        /// These four settings and Appearance are only stored in this stub and never reach the
        /// ToolTip. DevExpress uses them to draw HTML text, the beak, the hint type and the hint's
        /// place.
        /// </summary>
        public bool AllowHtmlText { get; set; }
        public bool ShowBeak { get; set; }
        public bool Active { get => toolTip.Active; set => toolTip.Active = value; }
        public ToolTipType ToolTipType { get; set; }
        public ToolTipLocation ToolTipLocation { get; set; }
        public int InitialDelay { get => toolTip.InitialDelay; set => toolTip.InitialDelay = Math.Max(0, value); }
        public int ReshowDelay { get => toolTip.ReshowDelay; set => toolTip.ReshowDelay = Math.Max(0, value); }
        public int AutoPopDelay { get => toolTip.AutoPopDelay; set => toolTip.AutoPopDelay = Math.Max(0, value); }
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public void SetToolTip(Control control, string text) { toolTip.SetToolTip(control, text); }
        public string GetToolTip(Control control) => toolTip.GetToolTip(control);
        /// <summary>
        /// The control is ignored: one title is set on the shared ToolTip and applies to every
        /// control. DevExpress keeps a title per control.
        /// </summary>
        public void SetTitle(Control control, string title) { toolTip.ToolTipTitle = title; }

        /// <summary>Hooks a control's mouse moves, to ask GetActiveObjectInfo for the hint there.</summary>
        public void AddClientControl(Control control)
        {
            if (control == null || !attached.Add(control)) return;
            control.MouseMove += OnClientMouseMove;
            control.MouseLeave += OnClientMouseLeave;
        }

        public void RemoveClientControl(Control control)
        {
            if (control == null || !attached.Remove(control)) return;
            control.MouseMove -= OnClientMouseMove;
            control.MouseLeave -= OnClientMouseLeave;
        }

        private void OnClientMouseMove(object sender, MouseEventArgs e)
        {
            var control = (Control)sender;
            var args = new ToolTipControllerGetActiveObjectInfoEventArgs(control, null, null, e.Location);
            GetActiveObjectInfo?.Invoke(this, args);
            var info = args.Info;
            if (info == null) { HideHint(); return; }
            if (Equals(info.Object, lastObject) && control == lastControl) return;
            lastObject = info.Object; lastControl = control;
            ShowHint(info, control.PointToScreen(new Point(e.X + 12, e.Y + 16)));
        }

        private void OnClientMouseLeave(object sender, EventArgs e) => HideHint();

        public void ShowHint(ToolTipControlInfo info)
        {
            ShowHint(info, info.ToolTipPosition.X > -10000 ? info.ToolTipPosition : Cursor.Position);
        }

        private void ShowHint(ToolTipControlInfo info, Point screen)
        {
            toolTip.ToolTipTitle = info.Title ?? "";
            ShowHint(info.GetText(), screen);
        }

        public void ShowHint(string text) => ShowHint(text, Cursor.Position);
        public void ShowHint(string text, string title) { toolTip.ToolTipTitle = title ?? ""; ShowHint(text, Cursor.Position); }
        /// <summary>
        /// Here and in the overloads below, the location and control arguments are ignored, and the
        /// hint shows at the cursor or at the given point. DevExpress places the hint by them.
        /// </summary>
        public void ShowHint(string text, ToolTipLocation location) => ShowHint(text, Cursor.Position);
        public void ShowHint(string text, ToolTipLocation location, Point screen) => ShowHint(text, screen);
        public void ShowHint(string text, string title, Control control, ToolTipLocation location) { toolTip.ToolTipTitle = title ?? ""; ShowHint(text, Cursor.Position); }
        public void ShowHint(ToolTipControllerShowEventArgs args) { toolTip.ToolTipTitle = args.Title ?? ""; ShowHint(args.SuperTip?.ToString() ?? args.ToolTip, Cursor.Position); }

        /// <summary>Shows the text at a point of the screen, on the form under it.</summary>
        public void ShowHint(string text, Point screenPoint)
        {
            if (string.IsNullOrEmpty(text)) { HideHint(); return; }
            var owner = lastControl ?? Form.ActiveForm;
            if (owner == null || owner.IsDisposed) return;
            // Changes a handler makes to these arguments are not used in this stub. In DevExpress,
            // a BeforeShow handler can change the hint's text and title.
            BeforeShow?.Invoke(this, new ToolTipControllerShowEventArgs { ToolTip = text, SelectedControl = owner });
            // The hint stays for at least 5000 ms even when AutoPopDelay is smaller. DevExpress
            // uses AutoPopDelay as set.
            toolTip.Show(text, owner, owner.PointToClient(screenPoint), Math.Max(AutoPopDelay, 5000));
        }

        public void HideHint()
        {
            if (lastControl != null && !lastControl.IsDisposed) toolTip.Hide(lastControl);
            else if (Form.ActiveForm != null) toolTip.Hide(Form.ActiveForm);
            lastObject = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.Utils.Drawing
{
    public enum ObjectState { Normal = 0, Hot = 1, Pressed = 2, Disabled = 4, Selected = 8 }
    public enum ProgressAnimationMode { Default, Cycle, PingPong }

    public class ObjectInfoArgs
    {
        public ObjectState State { get; set; }
        public System.Drawing.Rectangle Bounds { get; set; }
        public GraphicsCache Cache { get; set; }
        public System.Drawing.Graphics Graphics => Cache?.Graphics;
        /// <summary>The default painting of the element, which a painter's DrawObject does.</summary>
        public System.Action DefaultPaint { get; set; }
    }
}
