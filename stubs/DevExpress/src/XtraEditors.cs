// Stand-in for the DevExpress WinForms suite (DevExpress.XtraEditors): forms, labels, buttons,
// panels and the text, check and number editors, each a subclass of the Windows Forms control
// that does the same work. Skins, appearance and look-and-feel only keep their values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Builds the DevExpress editor classes on the matching Windows Forms controls. Each editor
    /// reads its Properties object in ApplyProperties and applies it again whenever it changes.
    /// EditValue and the shown text are kept in step through the display format and the parsing of
    /// typed text, and editor buttons are shown as small Windows Forms buttons docked inside the
    /// editor. EditorHelper holds the one shared ToolTip and the conversions from DevExpress
    /// alignments to Windows Forms ones. Look-and-feel, skins and most appearance settings are
    /// stored but not drawn, whereas DevExpress paints its controls with them.
    /// </summary>
    public enum ImageLocation { Default, TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }
    public enum ImageAlignToText { None, LeftTop, LeftCenter, LeftBottom, RightTop, RightCenter, RightBottom, TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight }
    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }
    public enum SplitCollapsePanel { None, Panel1, Panel2 }
    public enum SplitFixedPanel { None, Panel1, Panel2 }
    public enum SplitPanelVisibility { Both, Panel1, Panel2 }

    /// <summary>Shares a style between editors. Only keeps it.</summary>
    public interface IStyleController { }

    /// <summary>
    /// Nothing here reads this controller's Appearance, LookAndFeel or BorderStyle, and the
    /// editors' StyleController properties only hold the reference. In DevExpress, an editor linked
    /// to a StyleController takes its appearance and look-and-feel from it.
    /// </summary>
    public class StyleController : Component, IStyleController
    {
        public StyleController() { }
        public StyleController(IContainer container) { container?.Add(this); }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public BorderStyles BorderStyle { get; set; }
    }

    /// <summary>What the editors share: a tool tip per control and the plain text of HTML-like markup.</summary>
    internal static class EditorHelper
    {
        private static ToolTip toolTip;

        public static void SetToolTip(Control control, string text)
        {
            if (toolTip == null) toolTip = new ToolTip { ShowAlways = true };
            toolTip.SetToolTip(control, text);
        }

        private static readonly Regex Tags = new Regex(@"<\s*/?\s*(b|i|u|s|br|color|backcolor|size|href|font|image|r|nbsp)\b[^>]*>", RegexOptions.IgnoreCase);

        public static string StripTags(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return Tags.Replace(text.Replace("<br>", Environment.NewLine).Replace("<br/>", Environment.NewLine), "");
        }

        public static ContentAlignment ToContentAlignment(HorzAlignment h, VertAlignment v)
        {
            int col = h == HorzAlignment.Center ? 1 : h == HorzAlignment.Far ? 2 : 0;
            int row = v == VertAlignment.Top ? 0 : v == VertAlignment.Bottom ? 2 : 1;
            return (ContentAlignment)(1 << (row * 4 + col));
        }

        public static ContentAlignment ToContentAlignment(ImageLocation location)
        {
            switch (location)
            {
                case ImageLocation.TopLeft: return ContentAlignment.TopLeft;
                case ImageLocation.TopCenter: return ContentAlignment.TopCenter;
                case ImageLocation.TopRight: return ContentAlignment.TopRight;
                case ImageLocation.MiddleLeft: return ContentAlignment.MiddleLeft;
                case ImageLocation.MiddleRight: return ContentAlignment.MiddleRight;
                case ImageLocation.BottomLeft: return ContentAlignment.BottomLeft;
                case ImageLocation.BottomCenter: return ContentAlignment.BottomCenter;
                case ImageLocation.BottomRight: return ContentAlignment.BottomRight;
                default: return ContentAlignment.MiddleCenter;
            }
        }

        public static HorizontalAlignment ToHorizontal(HorzAlignment h) =>
            h == HorzAlignment.Center ? HorizontalAlignment.Center : h == HorzAlignment.Far ? HorizontalAlignment.Right : HorizontalAlignment.Left;

        public static bool ValueEquals(object a, object b) => Equals(a, b) || (a != null && b != null && a.Equals(b));

        /// <summary>
        /// Shows an editor's visible buttons, but those of the kind it draws itself, as small buttons in it in place of
        /// the ones shown before; a click on one calls click, a left press calls pressed.
        /// </summary>
        public static void ShowButtons(Control edit, List<Button> shown, EditorButtonCollection buttons, ButtonPredefines? drawn, Action<EditorButton> click, Action<EditorButton> pressed)
        {
            foreach (var b in shown) { edit.Controls.Remove(b); b.Dispose(); }
            shown.Clear();
            foreach (var editorButton in buttons)
            {
                if (!editorButton.Visible || editorButton.Kind == drawn) continue;
                var eb = editorButton;
                var caption = eb.Image == null ? eb.GetCaption() : "";
                var b = new Button
                {
                    Image = eb.Image,
                    Enabled = eb.Enabled,
                    Dock = eb.IsLeft ? DockStyle.Left : DockStyle.Right,
                    Width = eb.Width > 0 ? eb.Width : 18,
                    FlatStyle = FlatStyle.Flat,
                    TabStop = false,
                    Cursor = Cursors.Default,
                    AccessibleName = caption,
                    Tag = eb
                };
                b.FlatAppearance.BorderSize = 0;
                // Mono's Button draws no text in a box this small, so the caption is drawn here
                b.Paint += (s, e) => TextRenderer.DrawText(e.Graphics, caption, b.Font, b.ClientRectangle, b.Enabled ? b.ForeColor : SystemColors.GrayText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                b.MouseDown += (s, e) => { if (e.Button == MouseButtons.Left) pressed?.Invoke(eb); };
                b.Click += (s, e) => click(eb);
                if (!string.IsNullOrEmpty(eb.ToolTip)) SetToolTip(b, eb.ToolTip);
                shown.Add(b);
                edit.Controls.Add(b);
            }
        }
    }

    /// <summary>
    /// Every overload shows a plain Windows Forms MessageBox, and the UserLookAndFeel overloads
    /// drop that argument. DevExpress instead draws the box with the skin of the given
    /// look-and-feel.
    /// </summary>
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text) => MessageBox.Show(EditorHelper.StripTags(text));
        public static DialogResult Show(string text, string caption) => MessageBox.Show(EditorHelper.StripTags(text), caption);
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(EditorHelper.StripTags(text), caption, buttons);
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(EditorHelper.StripTags(text), caption, buttons, icon);
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => MessageBox.Show(EditorHelper.StripTags(text), caption, buttons, icon, defaultButton);
        public static DialogResult Show(IWin32Window owner, string text) => MessageBox.Show(owner, EditorHelper.StripTags(text));
        public static DialogResult Show(IWin32Window owner, string text, string caption) => MessageBox.Show(owner, EditorHelper.StripTags(text), caption);
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(owner, EditorHelper.StripTags(text), caption, buttons);
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(owner, EditorHelper.StripTags(text), caption, buttons, icon);
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => MessageBox.Show(owner, EditorHelper.StripTags(text), caption, buttons, icon, defaultButton);
        public static DialogResult Show(UserLookAndFeel lookAndFeel, string text) => Show(text);
        public static DialogResult Show(UserLookAndFeel lookAndFeel, string text, string caption) => Show(text, caption);
        public static DialogResult Show(UserLookAndFeel lookAndFeel, string text, string caption, MessageBoxButtons buttons) => Show(text, caption, buttons);
        public static DialogResult Show(UserLookAndFeel lookAndFeel, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => Show(text, caption, buttons, icon);
        public static DialogResult Show(UserLookAndFeel lookAndFeel, IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => Show(owner, text, caption, buttons, icon);
        public static DialogResult Show(UserLookAndFeel lookAndFeel, IWin32Window owner, string text, string caption) => Show(owner, text, caption);
        public static DialogResult Show(UserLookAndFeel lookAndFeel, IWin32Window owner, string text, string caption, MessageBoxButtons buttons) => Show(owner, text, caption, buttons);
    }

    /// <summary>The icon of a form.</summary>
    public class FormIconOptions
    {
        private readonly Form form;
        internal FormIconOptions(Form form) { this.form = form; }
        public Icon Icon { get => form.Icon; set => form.Icon = value; }
        public bool ShowIcon { get => form.ShowIcon; set => form.ShowIcon = value; }
        /// <summary>
        /// The image is only kept here, while DevExpress shows an IconOptions.Image as the form's
        /// icon.
        /// </summary>
        public Image Image { get; set; }
    }

    public class XtraForm : Form
    {
        public FormIconOptions IconOptions { get; }
        public UserLookAndFeel LookAndFeel { get; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public XtraForm() { LookAndFeel = new UserLookAndFeel(this); IconOptions = new FormIconOptions(this); }
    }

    public class XtraUserControl : UserControl
    {
        public UserLookAndFeel LookAndFeel { get; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public XtraUserControl()
        {
            LookAndFeel = new UserLookAndFeel(this);
            Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
        }
    }

    public class XtraScrollableControl : Panel
    {
        public XtraScrollableControl() { AutoScroll = true; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        /// <summary>
        /// These two options are only kept and do not change how this Panel scrolls, whereas
        /// DevExpress acts on them when focus moves or the mouse wheel turns.
        /// </summary>
        public bool AlwaysScrollActiveControlIntoView { get; set; } = true;
        public bool FireScrollEventOnMouseWheel { get; set; }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout(true);
        private BorderStyles borderStyle;
        public PanelControl()
        {
            base.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
        }
        public new BorderStyles BorderStyle
        {
            get => borderStyle;
            set { borderStyle = value; base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout(true);
        private string caption = "";
        private bool showCaption = true;
        public GroupControl() { Appearance.Changed += (s, e) => Appearance.ApplyTo(this); }
        public override string Text { get => caption; set { caption = value ?? ""; base.Text = showCaption ? caption : ""; } }
        public bool ShowCaption { get => showCaption; set { showCaption = value; base.Text = value ? caption : ""; } }
        /// <summary>
        /// Only kept: the GroupBox frame is drawn the same for every value, while DevExpress hides
        /// the frame for NoBorder.
        /// </summary>
        public BorderStyles BorderStyle { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);

        /// <summary>The preferred size of the child that fills the group, in the group's frame (Mono's GroupBox
        /// takes that child's bounds, below the caption, and adds the caption again: an AutoSize group grew at each layout).</summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            Control fill = null;
            foreach (Control c in Controls) if (c.Dock == DockStyle.Fill) fill = c;
            if (fill == null) return base.GetPreferredSize(proposedSize);
            Size frame = Size - DisplayRectangle.Size;
            return fill.GetPreferredSize(proposedSize - frame) + frame;
        }
    }

    public class SimpleButtonImageOptions
    {
        private readonly SimpleButton owner;
        private ImageLocation location;
        internal SimpleButtonImageOptions(SimpleButton owner) { this.owner = owner; }
        public Image Image { get => owner.Image; set => owner.Image = value; }
        public int ImageIndex { get => owner.ImageIndex; set => owner.ImageIndex = value; }
        public object ImageList { get => owner.ImageList; set => owner.ImageList = value as ImageList; }
        public ImageLocation Location { get => location; set { location = value; owner.ApplyImageLayout(); } }
        public ImageAlignToText ImageToTextAlignment { get => owner.ImageToTextAlignment; set => owner.ImageToTextAlignment = value; }
    }

    public class SimpleButton : Button
    {
        private ImageAlignToText imageToText;
        private string toolTip;

        public SimpleButton()
        {
            ImageOptions = new SimpleButtonImageOptions(this);
            Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
        }

        public SimpleButtonImageOptions ImageOptions { get; }

        /// <summary>The size that shows the whole text and image.</summary>
        public Size CalcBestSize() => GetPreferredSize(Size.Empty);

        /// <summary>Mono's Button draws its text only where a whole line fits the button less 4 px a side (none in a
        /// 20 px button at 8.25 pt); then the text is drawn here, on one line, centred and clipped.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Image != null || ClientSize.Height - Padding.Vertical - 8 >= TextRenderer.MeasureText(e.Graphics, Text, Font).Height) return;
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText,
                TextFormatFlags.SingleLine | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public IStyleController StyleController { get; set; }
        /// <summary>
        /// SuperTip is only kept and never shown, while DevExpress shows it as a rich tool tip on
        /// hover. Only ToolTip below reaches the screen, through the shared plain ToolTip.
        /// </summary>
        public SuperToolTip SuperTip { get; set; }
        public string ToolTip { get => toolTip; set { toolTip = value; EditorHelper.SetToolTip(this, value); } }
        public ImageLocation ImageLocation { get => ImageOptions.Location; set => ImageOptions.Location = value; }
        public ImageAlignToText ImageToTextAlignment { get => imageToText; set { imageToText = value; ApplyImageLayout(); } }

        /// <summary>Puts the image beside the text as ImageToTextAlignment asks, else where ImageLocation says.</summary>
        internal void ApplyImageLayout()
        {
            switch (imageToText)
            {
                case ImageAlignToText.LeftTop: case ImageAlignToText.LeftCenter: case ImageAlignToText.LeftBottom:
                    TextImageRelation = TextImageRelation.ImageBeforeText; ImageAlign = ContentAlignment.MiddleLeft; return;
                case ImageAlignToText.RightTop: case ImageAlignToText.RightCenter: case ImageAlignToText.RightBottom:
                    TextImageRelation = TextImageRelation.TextBeforeImage; ImageAlign = ContentAlignment.MiddleRight; return;
                case ImageAlignToText.TopLeft: case ImageAlignToText.TopCenter: case ImageAlignToText.TopRight:
                    TextImageRelation = TextImageRelation.ImageAboveText; return;
                case ImageAlignToText.BottomLeft: case ImageAlignToText.BottomCenter: case ImageAlignToText.BottomRight:
                    TextImageRelation = TextImageRelation.TextAboveImage; return;
            }
            var loc = ImageOptions.Location;
            if (loc == ImageLocation.Default || loc == ImageLocation.MiddleLeft)
            {
                TextImageRelation = string.IsNullOrEmpty(Text) ? TextImageRelation.Overlay : TextImageRelation.ImageBeforeText;
                ImageAlign = string.IsNullOrEmpty(Text) ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft;
            }
            else
            {
                TextImageRelation = TextImageRelation.Overlay;
                ImageAlign = EditorHelper.ToContentAlignment(loc);
            }
        }
    }

    public class LabelControl : Label
    {
        private string rawText;
        private LabelAutoSizeMode autoSizeMode;
        private string toolTip;
        private bool allowHtml;
        private BorderStyles borderStyle;

        public LabelControl()
        {
            AutoSize = true;
            Appearance.Changed += (s, e) => ApplyAppearance();
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        /// <summary>
        /// The hovered and pressed appearances are kept but never applied, whereas DevExpress
        /// switches to them while the mouse is over the label or presses it.
        /// </summary>
        public AppearanceObject AppearanceHovered { get; } = new AppearanceObject();
        public AppearanceObject AppearancePressed { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public IStyleController StyleController { get; set; }
        /// <summary>
        /// ImageAlignToText and LineLocation are only kept here. DevExpress uses them to place the
        /// label's image against its text and to draw a line beside the text.
        /// </summary>
        public ImageAlignToText ImageAlignToText { get; set; }
        public LineLocation LineLocation { get; set; }

        /// <summary>NoBorder and Default draw no border; the others a single line.</summary>
        public new BorderStyles BorderStyle
        {
            get => borderStyle;
            set { borderStyle = value; base.BorderStyle = value == BorderStyles.NoBorder || value == BorderStyles.Default ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }
        public SuperToolTip SuperTip { get; set; }
        public string ToolTip { get => toolTip; set { toolTip = value; EditorHelper.SetToolTip(this, value); } }
        public ToolTipIconType ToolTipIconType { get; set; }
        public string ToolTipTitle { get; set; }

        public bool AllowHtmlString { get => allowHtml; set { allowHtml = value; Text = Text; } }

        /// <summary>The text as set; with AllowHtmlString the label shows it without its tags.</summary>
        public override string Text
        {
            get => rawText ?? base.Text;
            set { rawText = value; base.Text = allowHtml ? EditorHelper.StripTags(value) : value; FitHeight(); }
        }

        public LabelAutoSizeMode AutoSizeMode
        {
            get => autoSizeMode;
            set { autoSizeMode = value; AutoSize = value == LabelAutoSizeMode.Default || value == LabelAutoSizeMode.Horizontal; FitHeight(); }
        }

        /// <summary>With AutoSizeMode Vertical the label keeps its width and takes the height of its wrapped text.</summary>
        private void FitHeight()
        {
            if (autoSizeMode != LabelAutoSizeMode.Vertical || Width <= 0) return;
            var size = TextRenderer.MeasureText(base.Text ?? "", Font, new Size(ClientSize.Width - Padding.Horizontal, int.MaxValue), TextFormatFlags.WordBreak);
            Height = size.Height + Padding.Vertical + Height - ClientSize.Height;
        }

        /// <summary>The text's size with the padding and the border (Mono's Label leaves the border out, and draws no
        /// text where the border and padding leave less than a whole line).</summary>
        public override Size GetPreferredSize(Size proposedSize) => base.GetPreferredSize(proposedSize) + (Size - ClientSize);

        protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); if (autoSizeMode == LabelAutoSizeMode.Vertical) FitHeight(); }
        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); FitHeight(); }
        protected override void OnCreateControl() { base.OnCreateControl(); ApplyAppearance(); }

        protected virtual void ApplyAppearance()
        {
            Appearance.ApplyTo(this);
            if (Appearance.Image != null) { Image = Appearance.Image; ImageAlign = ContentAlignment.MiddleLeft; }
            if (Appearance.Options.UseTextOptions)
                TextAlign = EditorHelper.ToContentAlignment(Appearance.TextOptions.HAlignment, Appearance.TextOptions.VAlignment);
            if (Appearance.TextOptions.Trimming == Trimming.EllipsisCharacter) AutoEllipsis = true;
        }
    }

    public enum LineLocation { Default, Left, Top, Right, Bottom, Center }

    public class HyperlinkClickEventArgs : EventArgs
    {
        public string Link { get; set; }
        public string Text { get; set; }
        public MouseEventArgs MouseArgs { get; set; }
    }
    public delegate void HyperlinkClickEventHandler(object sender, HyperlinkClickEventArgs e);

    public class HyperlinkLabelAppearance : AppearanceObject
    {
        public Color LinkColor { get; set; } = Color.Empty;
        /// <summary>
        /// Only LinkColor is used, in ApplyAppearance. VisitedColor and PressedColor have no effect
        /// here, unlike DevExpress, which colours a visited or pressed link with them.
        /// </summary>
        public Color VisitedColor { get; set; } = Color.Empty;
        public Color PressedColor { get; set; } = Color.Empty;
    }

    /// <summary>A label that shows a link and raises HyperlinkClick on a click; the link is the
    /// href of &lt;href=...&gt; markup in the text, else the text itself.</summary>
    public class HyperlinkLabelControl : LabelControl
    {
        private static readonly Regex Href = new Regex(@"<href\s*=?\s*([^>]*)>(.*?)</href>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private LinkBehavior linkBehavior = LinkBehavior.SystemDefault;

        public HyperlinkLabelControl()
        {
            AllowHtmlString = true;
            Cursor = Cursors.Hand;
            Appearance.Changed += (s, e) => ApplyAppearance();
        }

        public event HyperlinkClickEventHandler HyperlinkClick;

        public new HyperlinkLabelAppearance Appearance { get; } = new HyperlinkLabelAppearance();

        public LinkBehavior LinkBehavior
        {
            get => linkBehavior;
            set
            {
                linkBehavior = value;
                var style = value == LinkBehavior.NeverUnderline ? Font.Style & ~FontStyle.Underline : Font.Style | FontStyle.Underline;
                if (style != Font.Style) Font = new Font(Font, style);
            }
        }

        protected override void ApplyAppearance()
        {
            base.ApplyAppearance();
            var a = Appearance;
            if (a == null) return;
            a.ApplyTo(this);
            if (!a.LinkColor.IsEmpty) ForeColor = a.LinkColor;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left) return;
            var m = Href.Match(Text ?? "");
            var args = new HyperlinkClickEventArgs
            {
                Link = m.Success ? m.Groups[1].Value.Trim('"', '\'', ' ') : Text,
                Text = m.Success ? m.Groups[2].Value : base.Text,
                MouseArgs = e
            };
            HyperlinkClick?.Invoke(this, args);
        }
    }

    // ---------------------------------------------------------------- text editors

    /// <summary>A text box whose Properties are a RepositoryItemTextEdit and whose EditValue is the value it shows.</summary>
    public class TextEdit : TextBox
    {
        private readonly RepositoryItem properties;
        private object editValue;
        private bool settingText;
        private string toolTip;

        public TextEdit()
        {
            properties = CreateRepositoryItem();
            properties.OwnerEdit = this;
            properties.PropertiesChanged += (s, e) => ApplyProperties();
            properties.Appearance.Changed += (s, e) => properties.Appearance.ApplyTo(this);
            ApplyProperties();
        }

        protected virtual RepositoryItem CreateRepositoryItem() => new RepositoryItemTextEdit();

        public RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)properties;

        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;

        public UserLookAndFeel LookAndFeel => properties.LookAndFeel;
        public IStyleController StyleController { get; set; }
        public bool EnterMoveNextControl { get; set; }
        /// <summary>
        /// As on SimpleButton, SuperTip is kept without being shown, while DevExpress shows it as a
        /// rich hover tip.
        /// </summary>
        public SuperToolTip SuperTip { get; set; }
        public string ToolTip { get => toolTip; set { toolTip = value; EditorHelper.SetToolTip(this, value); } }

        /// <summary>The value; set, the box shows it through the display format, and a change raises EditValueChanged.</summary>
        public virtual object EditValue
        {
            get => editValue;
            set
            {
                if (EditorHelper.ValueEquals(editValue, value) && Text == GetDisplayText(value)) return;
                var changing = new ChangingEventArgs(editValue, value);
                EditValueChanging?.Invoke(this, changing);
                if (changing.Cancel || !properties.RaiseEditValueChanging(this, changing)) { ShowValue(); return; }
                editValue = changing.NewValue;
                ShowValue();
                OnEditValueChanged();
            }
        }


        protected virtual string GetDisplayText(object value) => properties.GetDisplayText(value);

        protected void ShowValue()
        {
            settingText = true;
            try { base.Text = GetDisplayText(editValue); }
            finally { settingText = false; }
        }

        protected virtual void OnEditValueChanged()
        {
            EditValueChanged?.Invoke(this, EventArgs.Empty);
            properties.RaiseEditValueChanged(this, EventArgs.Empty);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (settingText) return;
            var old = editValue;
            var parsed = ParseText(base.Text);
            if (EditorHelper.ValueEquals(old, parsed)) return;
            var changing = new ChangingEventArgs(old, parsed);
            EditValueChanging?.Invoke(this, changing);
            if (changing.Cancel) { ShowValue(); return; }
            editValue = changing.NewValue;
            OnEditValueChanged();
        }

        /// <summary>The value of typed text: a number for a numeric mask or where the value was a number.</summary>
        protected virtual object ParseText(string text)
        {
            if (Properties.Mask.MaskType == Mask.MaskType.Numeric || (editValue != null && IsNumber(editValue)))
            {
                if (string.IsNullOrWhiteSpace(text)) return null;
                if (decimal.TryParse(text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out var d))
                {
                    if (editValue != null && IsNumber(editValue))
                        try { return Convert.ChangeType(d, editValue.GetType()); } catch (OverflowException) { }
                    return d;
                }
            }
            return text;
        }

        private static bool IsNumber(object v) => v is int || v is long || v is double || v is float || v is decimal || v is short || v is byte;

        protected virtual void ApplyProperties()
        {
            var p = properties as RepositoryItemTextEdit;
            ReadOnly = properties.ReadOnly;
            if (p == null) return;
            MaxLength = p.MaxLength > 0 ? p.MaxLength : 32767;
            CharacterCasing = p.CharacterCasing;
            if (p.PasswordChar != '\0') PasswordChar = p.PasswordChar;
            UseSystemPasswordChar = p.UseSystemPasswordChar;
            HideSelection = p.HideSelection;
            if (properties.Appearance.Options.UseTextOptions) TextAlign = EditorHelper.ToHorizontal(properties.Appearance.TextOptions.HAlignment);
            BorderStyle = properties.BorderStyle == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.Fixed3D;
            if (editValue != null) ShowValue();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (EnterMoveNextControl && e.KeyCode == Keys.Enter && !Multiline) { Parent?.SelectNextControl(this, true, true, true, true); e.Handled = true; }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            if (!settingText && editValue != null && !(editValue is string)) ShowValue();
        }

        public void SelectAll(bool _) => SelectAll();
    }

    public class MemoEdit : TextEdit
    {
        public MemoEdit() { Multiline = true; AcceptsReturn = true; ApplyProperties(); }
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemMemoEdit();
        public new RepositoryItemMemoEdit Properties => (RepositoryItemMemoEdit)base.Properties;

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            var p = base.Properties as RepositoryItemMemoEdit;
            if (p == null || !Multiline) return;
            ScrollBars = p.ScrollBars;
            WordWrap = p.WordWrap;
            AcceptsTab = p.AcceptsTab;
        }

    }

    /// <summary>A text editor with buttons beside the text; a click on a button raises ButtonClick.</summary>
    public class ButtonEdit : TextEdit
    {
        private readonly List<Button> buttonControls = new List<Button>();

        public ButtonEdit() { ApplyProperties(); }

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemButtonEdit();
        public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)base.Properties;

        public event ButtonPressedEventHandler ButtonClick;
        public event ButtonPressedEventHandler ButtonPressed;

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            if (!(base.Properties is RepositoryItemButtonEdit p)) return;
            if (p.TextEditStyle != TextEditStyles.Standard) ReadOnly = true;
            SyncButtons(p);
        }

        private void SyncButtons(RepositoryItemButtonEdit p) => EditorHelper.ShowButtons(this, buttonControls, p.Buttons, null, PerformClick, OnButtonPressed);

        protected virtual void OnButtonPressed(EditorButton button)
        {
            var e = new ButtonPressedEventArgs(button);
            ButtonPressed?.Invoke(this, e);
            Properties.RaiseButtonPressed(this, e);
        }

        public virtual void PerformClick(EditorButton button)
        {
            if (button == null || !button.Enabled) return;
            var e = new ButtonPressedEventArgs(button);
            ButtonClick?.Invoke(this, e);
            Properties.RaiseButtonClick(this, e);
        }
    }

    public class HScrollBar : ScrollBarBase { public HScrollBar() : base(new System.Windows.Forms.HScrollBar()) { } }
    public class VScrollBar : ScrollBarBase { public VScrollBar() : base(new System.Windows.Forms.VScrollBar()) { } }

    /// <summary>A scroll bar: holds the Windows Forms scroll bar of its direction and passes its range, value and events on.</summary>
    public abstract class ScrollBarBase : Control
    {
        private readonly ScrollBar bar;

        protected ScrollBarBase(ScrollBar bar)
        {
            this.bar = bar;
            bar.Dock = DockStyle.Fill;
            bar.ValueChanged += (s, e) => OnValueChanged(e);
            bar.Scroll += (s, e) => OnScroll(e);
            Controls.Add(bar);
            Size = bar.Size;
        }

        public event EventHandler ValueChanged;
        public event ScrollEventHandler Scroll;

        public int Minimum { get => bar.Minimum; set => bar.Minimum = value; }
        public int Maximum { get => bar.Maximum; set => bar.Maximum = value; }
        public int SmallChange { get => bar.SmallChange; set => bar.SmallChange = value; }
        public int LargeChange { get => bar.LargeChange; set => bar.LargeChange = value; }
        public int Value { get => bar.Value; set => bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, value)); }
        /// <summary>
        /// The look-and-feel is kept only: the bar is always drawn by the Windows Forms ScrollBar,
        /// whereas DevExpress skins its scroll bars with it.
        /// </summary>
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public ScrollBar ScrollBar => bar;

        protected virtual void OnValueChanged(EventArgs e) => ValueChanged?.Invoke(this, e);
        protected virtual void OnScroll(ScrollEventArgs e) => Scroll?.Invoke(this, e);
    }
}
