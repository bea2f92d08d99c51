// Stand-in for the DevExpress WinForms suite (DevExpress.XtraEditors.Controls, .Mask, .ViewInfo):
// the enums, items and event arguments that the editors use, written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
    public enum ButtonPredefines { Glyph, Close, Right, Left, Up, Down, Ellipsis, Undo, Redo, Plus, Minus, Delete, OK, Search, Clear, Separator, DropDown, Combo, SpinUp, SpinDown, SpinRight, SpinLeft }
    public enum CheckStyles { Standard, Radio, Style1, Style2, UserDefined }
    public enum ProgressViewStyle { Solid, Broken }
    public enum PictureSizeMode { Clip, Stretch, Zoom, StretchHorizontal, StretchVertical, Squeeze }
    public enum EditValueChangedFiringMode { Default, Buffered }
    public enum BestFitMode { None, BestFit, BestFitResizePopup, ShowFullContent }
    public enum PopupCloseMode { Normal, Cancel, Immediate, ButtonClick, CloseUpKey }

    /// <summary>A button of a ButtonEdit.</summary>
    public class EditorButton
    {
        private bool enabled = true, visible = true;
        internal event EventHandler Changed;

        public EditorButton() : this(ButtonPredefines.Ellipsis) { }
        public EditorButton(ButtonPredefines kind) { Kind = kind; }
        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft,
            ImageLocation imageLocation, Image image, KeyShortcut shortcut, AppearanceObject appearance, string toolTip,
            object tag, SuperToolTip superTip, bool enableImageTransparency)
        {
            Kind = kind; Caption = caption; Width = width; Enabled = enabled; Visible = visible; IsLeft = isLeft;
            ImageLocation = imageLocation; Image = image; Shortcut = shortcut; ToolTip = toolTip; Tag = tag; SuperTip = superTip;
            if (appearance != null) Appearance.Assign(appearance);
        }

        public ButtonPredefines Kind { get; set; }
        public string Caption { get; set; } = "";
        public int Width { get; set; } = -1;
        public bool Enabled { get => enabled; set { if (enabled == value) return; enabled = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool Visible { get => visible; set { if (visible == value) return; visible = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool IsLeft { get; set; }
        public ImageLocation ImageLocation { get; set; }
        public Image Image { get; set; }
        public KeyShortcut Shortcut { get; set; }
        public string ToolTip { get; set; }
        public object Tag { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public int Index { get; internal set; }

        /// <summary>The text shown on the button for its kind; a Glyph button shows its Caption.</summary>
        internal string GetCaption()
        {
            if (!string.IsNullOrEmpty(Caption) && Kind == ButtonPredefines.Glyph) return Caption;
            switch (Kind)
            {
                case ButtonPredefines.Combo: case ButtonPredefines.DropDown: case ButtonPredefines.Down: return "\u25BE";
                case ButtonPredefines.Ellipsis: return "...";
                case ButtonPredefines.Delete: case ButtonPredefines.Close: case ButtonPredefines.Clear: return "\u00D7";
                case ButtonPredefines.Plus: return "+";
                case ButtonPredefines.Minus: return "-";
                case ButtonPredefines.OK: return "OK";
                case ButtonPredefines.Up: case ButtonPredefines.SpinUp: return "\u25B4";
                case ButtonPredefines.Left: case ButtonPredefines.SpinLeft: return "<";
                case ButtonPredefines.Right: case ButtonPredefines.SpinRight: return ">";
                case ButtonPredefines.Search: return "?";
                default: return "";
            }
        }
    }

    public class EditorButtonCollection : Collection<EditorButton>
    {
        public event CollectionChangeEventHandler CollectionChanged;
        /// <summary>A designer's list is the editor's whole list: it takes the place of the buttons the editor made itself.</summary>
        public void AddRange(EditorButton[] buttons) { Clear(); foreach (var b in buttons) Add(b); }
        protected override void InsertItem(int index, EditorButton item) { base.InsertItem(index, item); item.Changed += OnButtonChanged; Renumber(); CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, item)); }
        protected override void RemoveItem(int index) { var item = this[index]; item.Changed -= OnButtonChanged; base.RemoveItem(index); Renumber(); CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, item)); }
        protected override void ClearItems() { foreach (var b in this) b.Changed -= OnButtonChanged; base.ClearItems(); CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null)); }
        /// <summary>A button shown or hidden, enabled or not, is a change of the list as the editor shows it.</summary>
        private void OnButtonChanged(object sender, EventArgs e) => CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, sender));
        private void Renumber() { for (int i = 0; i < Count; i++) this[i].Index = i; }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; }
    }
    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; }
        public object NewValue { get; set; }
    }
    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

    public class ClosedEventArgs : EventArgs
    {
        public ClosedEventArgs(PopupCloseMode closeMode) { CloseMode = closeMode; }
        public PopupCloseMode CloseMode { get; }
    }
    public delegate void ClosedEventHandler(object sender, ClosedEventArgs e);


    public class OpenLinkEventArgs : EventArgs
    {
        public OpenLinkEventArgs(object editValue) { EditValue = editValue; }
        public object EditValue { get; set; }
        public bool Handled { get; set; }
    }
    public delegate void OpenLinkEventHandler(object sender, OpenLinkEventArgs e);

    public class ItemCheckEventArgs : EventArgs
    {
        public ItemCheckEventArgs(int index, CheckState state) { Index = index; State = state; }
        public int Index { get; }
        public CheckState State { get; }
    }
    public delegate void ItemCheckEventHandler(object sender, ItemCheckEventArgs e);



    /// <summary>An item of a radio group: its value and the text it shows.</summary>
    public class RadioGroupItem
    {
        public RadioGroupItem() { }
        public RadioGroupItem(object value, string description) { Value = value; Description = description; }
        public RadioGroupItem(object value, string description, bool enabled) : this(value, description) { Enabled = enabled; }
        public object Value { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; } = true;
        public object Tag { get; set; }
        public override string ToString() => Description;
    }

    public class RadioGroupItemCollection : Collection<RadioGroupItem>
    {
        public event CollectionChangeEventHandler CollectionChanged;
        public void AddRange(RadioGroupItem[] items) { foreach (var i in items) Items.Add(i); Changed(); }
        public int GetItemIndexByValue(object value) { for (int i = 0; i < Count; i++) if (Equals(this[i].Value, value)) return i; return -1; }
        protected override void InsertItem(int index, RadioGroupItem item) { base.InsertItem(index, item); Changed(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed(); }
        protected override void ClearItems() { base.ClearItems(); Changed(); }
        private void Changed() => CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null));
    }

    /// <summary>An item of a list box: its value and the text it shows.</summary>
    public class ListBoxItem
    {
        public ListBoxItem() { }
        public ListBoxItem(object value) { Value = value; }
        public object Value { get; set; }
        public object Tag { get; set; }
        public override string ToString() => Convert.ToString(Value);
    }

    public class CheckedListBoxItem : ListBoxItem
    {
        private CheckState checkState;
        public CheckedListBoxItem() { }
        public CheckedListBoxItem(object value) : base(value) { }
        public CheckedListBoxItem(object value, bool isChecked) : base(value) { checkState = isChecked ? CheckState.Checked : CheckState.Unchecked; }
        public CheckedListBoxItem(object value, CheckState state) : base(value) { checkState = state; }
        public CheckedListBoxItem(object value, string description) : base(value) { Description = description; }
        public CheckedListBoxItem(object value, string description, CheckState state) : this(value, description) { checkState = state; }
        public CheckedListBoxItem(object value, string description, CheckState state, bool enabled) : this(value, description, state) { Enabled = enabled; }

        internal event EventHandler CheckStateChanged;
        public string Description { get; set; }
        public bool Enabled { get; set; } = true;
        public CheckState CheckState { get => checkState; set { if (checkState == value) return; checkState = value; CheckStateChanged?.Invoke(this, EventArgs.Empty); } }
        public override string ToString() => Description ?? base.ToString();
    }

    /// <summary>Items of an editor's list; tells its owner of each change.</summary>
    public class ComboBoxItemCollection : Collection<object>
    {
        private int updating;
        public event CollectionChangeEventHandler CollectionChanged;

        public void AddRange(IEnumerable items) { BeginUpdate(); foreach (var i in items) Add(i); EndUpdate(); }
        public void AddRange(object[] items) => AddRange((IEnumerable)items);
        public void BeginUpdate() => updating++;
        public void EndUpdate() { if (--updating <= 0) { updating = 0; OnChanged(CollectionChangeAction.Refresh, null); } }
        public void Assign(ComboBoxItemCollection other) { BeginUpdate(); Clear(); AddRange(other); EndUpdate(); }

        /// <summary>Adds an item, at the top when addToTop (as a list of recent entries does), once.</summary>
        public void Add(object item, bool addToTop)
        {
            if (Contains(item)) Remove(item);
            if (addToTop) Insert(0, item); else Add(item);
        }

        protected override void InsertItem(int index, object item) { base.InsertItem(index, item); OnChanged(CollectionChangeAction.Add, item); }
        protected override void RemoveItem(int index) { var item = this[index]; base.RemoveItem(index); OnChanged(CollectionChangeAction.Remove, item); }
        protected override void SetItem(int index, object item) { base.SetItem(index, item); OnChanged(CollectionChangeAction.Refresh, item); }
        protected override void ClearItems() { base.ClearItems(); OnChanged(CollectionChangeAction.Refresh, null); }

        protected void OnChanged(CollectionChangeAction action, object item)
        {
            if (updating == 0) CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(action, item));
        }
    }

    public class ImageComboBoxItem
    {
        public ImageComboBoxItem() { }
        public ImageComboBoxItem(object value) { Value = value; Description = Convert.ToString(value); }
        public ImageComboBoxItem(string description, object value) { Description = description; Value = value; }
        public ImageComboBoxItem(string description, object value, int imageIndex) : this(description, value) { ImageIndex = imageIndex; }
        public string Description { get; set; }
        public object Value { get; set; }
        public int ImageIndex { get; set; } = -1;
        public override string ToString() => Description;
    }

    public class ImageComboBoxItemCollection : ComboBoxItemCollection
    {
        public new ImageComboBoxItem this[int index] { get => (ImageComboBoxItem)base[index]; set => base[index] = value; }
        public void Add(ImageComboBoxItem item) => base.Add(item);
        public ImageComboBoxItem Add(string description, object value, int imageIndex) { var item = new ImageComboBoxItem(description, value, imageIndex); base.Add(item); return item; }
        public ImageComboBoxItem GetItem(object value) { foreach (ImageComboBoxItem i in this) if (Equals(i.Value, value)) return i; return null; }
    }

    public class CheckedListBoxItemCollection : Collection<CheckedListBoxItem>
    {
        private int updating;
        public event CollectionChangeEventHandler CollectionChanged;
        internal event EventHandler ItemCheckStateChanged;

        public CheckedListBoxItem Add(object value) { var item = value as CheckedListBoxItem ?? new CheckedListBoxItem(value); base.Add(item); return item; }
        public CheckedListBoxItem Add(object value, bool isChecked) { var item = new CheckedListBoxItem(value, isChecked); base.Add(item); return item; }
        public CheckedListBoxItem Add(object value, string description) { var item = new CheckedListBoxItem(value, description); base.Add(item); return item; }
        public CheckedListBoxItem Add(object value, string description, CheckState state, bool enabled) { var item = new CheckedListBoxItem(value, description, state, enabled); base.Add(item); return item; }
        public void AddRange(CheckedListBoxItem[] items) { BeginUpdate(); foreach (var i in items) base.Add(i); EndUpdate(); }
        public void BeginUpdate() => updating++;
        public void EndUpdate() { if (--updating <= 0) { updating = 0; Changed(); } }
        public CheckedListBoxItem this[object value] { get { foreach (var i in this) if (Equals(i.Value, value)) return i; return null; } }
        public IEnumerable<CheckedListBoxItem> GetCheckedItems() { foreach (var i in this) if (i.CheckState == CheckState.Checked) yield return i; }

        protected override void InsertItem(int index, CheckedListBoxItem item) { base.InsertItem(index, item); item.CheckStateChanged += OnItemCheck; Changed(); }
        protected override void RemoveItem(int index) { this[index].CheckStateChanged -= OnItemCheck; base.RemoveItem(index); Changed(); }
        protected override void ClearItems() { foreach (var i in this) i.CheckStateChanged -= OnItemCheck; base.ClearItems(); Changed(); }
        private void OnItemCheck(object sender, EventArgs e) => ItemCheckStateChanged?.Invoke(sender, e);
        private void Changed() { if (updating == 0) CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null)); }
    }

    /// <summary>A column of a look-up editor's list.</summary>
    public class LookUpColumnInfo
    {
        public LookUpColumnInfo() { }
        public LookUpColumnInfo(string fieldName) { FieldName = fieldName; Caption = fieldName; }
        public LookUpColumnInfo(string fieldName, string caption) { FieldName = fieldName; Caption = caption; }
        public LookUpColumnInfo(string fieldName, string caption, int width) : this(fieldName, caption) { Width = width; }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; } = 20;
        public bool Visible { get; set; } = true;
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; }
        public HorzAlignment Alignment { get; set; }
    }

    public class LookUpColumnInfoCollection : Collection<LookUpColumnInfo>
    {
        public LookUpColumnInfo this[string fieldName] { get { foreach (var c in this) if (c.FieldName == fieldName) return c; return null; } }
        public void AddRange(LookUpColumnInfo[] columns) { foreach (var c in columns) Add(c); }
    }
}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, Custom }

    public class MaskProperties
    {
        public MaskType MaskType { get; set; }
        public string EditMask { get; set; } = "";
        public bool UseMaskAsDisplayFormat { get; set; }
    }
}

namespace DevExpress.XtraEditors.ViewInfo
{
    /// <summary>What an editor shows, as its custom draw events hand it on.</summary>
    public class BaseEditViewInfo
    {
        public BaseEditViewInfo(object owner) { Owner = owner; }
        public object Owner { get; }
        public Rectangle Bounds { get; set; }
        public object EditValue { get; set; }
        public string DisplayText { get; set; }
    }

    /// <summary>A button of an editor as drawn.</summary>
    public class EditorButtonObjectInfoArgs : Utils.Drawing.ObjectInfoArgs
    {
        public EditorButtonObjectInfoArgs(Controls.EditorButton button) { Button = button; }
        public Controls.EditorButton Button { get; }
    }

    /// <summary>A button editor as drawn: copies of its buttons, on the right and on the left.</summary>
    public class ButtonEditViewInfo : BaseEditViewInfo
    {
        public ButtonEditViewInfo(object owner) : base(owner)
        {
            if (owner is Repository.RepositoryItemButtonEdit item)
                foreach (var b in item.Buttons)
                {
                    if (!b.Visible) continue;
                    var copy = new Controls.EditorButton(b.Kind, b.Caption, b.Width, b.Enabled, b.Visible, b.IsLeft, b.ImageLocation, b.Image, b.Shortcut, b.Appearance, b.ToolTip, b.Tag, b.SuperTip, true);
                    (b.IsLeft ? LeftButtons : RightButtons).Add(new EditorButtonObjectInfoArgs(copy));
                }
        }
        public List<EditorButtonObjectInfoArgs> RightButtons { get; } = new List<EditorButtonObjectInfoArgs>();
        public List<EditorButtonObjectInfoArgs> LeftButtons { get; } = new List<EditorButtonObjectInfoArgs>();
    }
}
