// Stand-in for the DevExpress WinForms suite (DevExpress.XtraEditors.Repository): the settings of
// each editor ("Properties"), which an editor applies to the Windows Forms control it stands on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// Imitates the DevExpress editor settings classes. Each RepositoryItem holds one editor's
    /// options and raises PropertiesChanged when a setting changes. While BeginUpdate or BeginInit
    /// calls are open it holds the event back, and the EndUpdate that closes the last of them
    /// raises it once. GetDisplayText turns a value into the editor's text, and combo, lookup and
    /// radio group items override it to show the matching row or description. DataMembers reads
    /// named members of rows for those lookups.
    /// </summary>
    public enum ScrollThumbStyle { Default, Bar, ArrowDownRight, ArrowUpLeft }

    /// <summary>The settings of an editor. A change raises PropertiesChanged, which the editor applies.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        private bool readOnly;
        private int updating;

        public event EventHandler PropertiesChanged;
        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;

        public string Name { get; set; }
        public object Tag { get; set; }
        public bool AutoHeight { get; set; } = true;
        public BorderStyles BorderStyle { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public FormatInfo EditFormat { get; } = new FormatInfo();
        public string NullText { get; set; } = "";
        /// <summary>The name of the editor the item belongs to: ComboBoxEdit for a combo box, CheckEdit for a check edit.</summary>
        public string EditorTypeName { get { var name = GetType().Name.Replace("RepositoryItem", ""); return name.EndsWith("Edit") ? name : name + "Edit"; } }
        public Control OwnerEdit { get; internal set; }

        public bool ReadOnly { get => readOnly; set { readOnly = value; OnPropertiesChanged(); } }

        public void BeginUpdate() => updating++;
        public void EndUpdate() { if (--updating <= 0) { updating = 0; OnPropertiesChanged(); } }
        public void BeginInit() => BeginUpdate();
        public void EndInit() => EndUpdate();

        protected internal void OnPropertiesChanged()
        {
            if (updating == 0) PropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseEditValueChanged(object sender, EventArgs e) => EditValueChanged?.Invoke(sender, e);
        internal bool RaiseEditValueChanging(object sender, ChangingEventArgs e) { EditValueChanging?.Invoke(sender, e); return !e.Cancel; }

        /// <summary>The text that the editor shows for a value.</summary>
        public virtual string GetDisplayText(object editValue)
        {
            if (editValue == null || editValue == DBNull.Value) return NullText ?? "";
            return DisplayFormat.GetDisplayText(editValue);
        }

        public virtual string GetDisplayText(FormatInfo format, object editValue) => format.GetDisplayText(editValue);

        /// <summary>
        /// Copies only the read-only flag, AutoHeight, BorderStyle, NullText, the appearance, and
        /// the type and string of both formats. Of the subclasses only the combo box adds to this,
        /// so Clone of a text or spin edit here drops MaxLength, Mask, MinValue and the like.
        /// DevExpress Assign copies every setting of the item. The read-only flag is set through
        /// its field, so Assign raises no PropertiesChanged for it.
        /// </summary>
        public virtual void Assign(RepositoryItem item)
        {
            readOnly = item.readOnly; AutoHeight = item.AutoHeight; BorderStyle = item.BorderStyle; NullText = item.NullText;
            Appearance.Assign(item.Appearance);
            DisplayFormat.FormatType = item.DisplayFormat.FormatType; DisplayFormat.FormatString = item.DisplayFormat.FormatString;
            EditFormat.FormatType = item.EditFormat.FormatType; EditFormat.FormatString = item.EditFormat.FormatString;
        }

        public virtual RepositoryItem Clone()
        {
            var copy = (RepositoryItem)Activator.CreateInstance(GetType());
            copy.Assign(this);
            return copy;
        }

    }


    public class RepositoryItemCollection : Collection<RepositoryItem>
    {
        public void AddRange(RepositoryItem[] items) { foreach (var i in items) Add(i); }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private int maxLength;
        private CharacterCasing casing;
        private char passwordChar;
        private bool hideSelection = true;

        public MaskProperties Mask { get; } = new MaskProperties();
        public int MaxLength { get => maxLength; set { maxLength = value; OnPropertiesChanged(); } }
        public CharacterCasing CharacterCasing { get => casing; set { casing = value; OnPropertiesChanged(); } }
        public char PasswordChar { get => passwordChar; set { passwordChar = value; OnPropertiesChanged(); } }
        /// <summary>
        /// This and the settings below it are plain auto-properties, so setting them raises no
        /// PropertiesChanged in this stub and the editor is not told of the change. In DevExpress,
        /// changing an editor setting notifies the editor.
        /// </summary>
        public bool UseSystemPasswordChar { get; set; }
        public bool HideSelection { get => hideSelection; set { hideSelection = value; OnPropertiesChanged(); } }
        public string NullValuePrompt { get; set; }
        public bool NullValuePromptShowForEmptyValue { get; set; }
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
        public HorzAlignment TextAlignment { get; set; }
        public DefaultBoolean AllowNullInput { get; set; }
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        private ScrollBars scrollBars = ScrollBars.Vertical;
        private bool wordWrap = true;
        public ScrollBars ScrollBars { get => scrollBars; set { scrollBars = value; OnPropertiesChanged(); } }
        public bool WordWrap { get => wordWrap; set { wordWrap = value; OnPropertiesChanged(); } }
        public bool AcceptsTab { get; set; }
        public bool AcceptsReturn { get; set; } = true;
    }

    /// <summary>Shows a value in RTF as its text; any other value as it is.</summary>
    public class RepositoryItemRichTextEdit : RepositoryItem
    {
        public override string GetDisplayText(object editValue)
        {
            if (!(editValue is string rtf) || !rtf.StartsWith(@"{\rtf")) return base.GetDisplayText(editValue);
            using (var box = new RichTextBox { Rtf = rtf }) return box.Text;
        }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        private TextEditStyles textEditStyle;

        public RepositoryItemButtonEdit()
        {
            Buttons.CollectionChanged += (s, e) => OnPropertiesChanged();
        }

        public event ButtonPressedEventHandler ButtonClick;
        public event ButtonPressedEventHandler ButtonPressed;

        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public TextEditStyles TextEditStyle { get => textEditStyle; set { textEditStyle = value; OnPropertiesChanged(); } }

        internal void RaiseButtonClick(object sender, ButtonPressedEventArgs e) => ButtonClick?.Invoke(sender, e);
        internal void RaiseButtonPressed(object sender, ButtonPressedEventArgs e) => ButtonPressed?.Invoke(sender, e);
    }

    public class RepositoryItemPopupBase : RepositoryItemButtonEdit
    {
        public event ClosedEventHandler Closed;
        public event CancelEventHandler QueryPopUp;
        public event EventHandler Popup;

        public Size PopupFormSize { get; set; }
        public Size PopupFormMinSize { get; set; }
        public bool PopupSizeable { get; set; } = true;

        internal void RaiseClosed(object sender, ClosedEventArgs e) => Closed?.Invoke(sender, e);
        internal bool RaiseQueryPopUp(object sender) { var e = new CancelEventArgs(); QueryPopUp?.Invoke(sender, e); return !e.Cancel; }
        internal void RaisePopup(object sender, EventArgs e) => Popup?.Invoke(sender, e);
    }

    public class RepositoryItemComboBox : RepositoryItemPopupBase
    {
        private int dropDownRows = 7;

        private readonly ComboBoxItemCollection items;

        public RepositoryItemComboBox() : this(new ComboBoxItemCollection()) { }

        protected RepositoryItemComboBox(ComboBoxItemCollection items)
        {
            this.items = items;
            Buttons.Add(new EditorButton(ButtonPredefines.Combo));
            items.CollectionChanged += (s, e) => OnPropertiesChanged();
        }

        public event EventHandler SelectedIndexChanged;
        public event EventHandler SelectedValueChanged;

        public ComboBoxItemCollection Items => items;
        public int DropDownRows { get => dropDownRows; set { dropDownRows = value; OnPropertiesChanged(); } }

        internal void RaiseSelectedIndexChanged(object sender, EventArgs e) { SelectedIndexChanged?.Invoke(sender, e); SelectedValueChanged?.Invoke(sender, e); }

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemComboBox c) { Items.Assign(c.Items); TextEditStyle = c.TextEditStyle; DropDownRows = c.DropDownRows; }
        }
    }

    public class RepositoryItemMRUEdit : RepositoryItemComboBox
    {
        public bool AllowRemoveMRUItems { get; set; } = true;
        public int MaxItemCount { get; set; } = 10;
    }

    public class RepositoryItemImageComboBox : RepositoryItemComboBox
    {
        public RepositoryItemImageComboBox() : base(new ImageComboBoxItemCollection()) { }

        public new ImageComboBoxItemCollection Items => (ImageComboBoxItemCollection)base.Items;
        public object SmallImages { get; set; }

        public override string GetDisplayText(object editValue)
        {
            var item = Items.GetItem(editValue);
            return item != null ? item.Description : base.GetDisplayText(editValue);
        }
    }

    public class RepositoryItemCheckedComboBoxEdit : RepositoryItemPopupBase
    {
        public RepositoryItemCheckedComboBoxEdit()
        {
            Buttons.Add(new EditorButton(ButtonPredefines.Combo));
            Items.CollectionChanged += (s, e) => OnPropertiesChanged();
        }

        public CheckedListBoxItemCollection Items { get; } = new CheckedListBoxItemCollection();
        public object DataSource { get; set; }
        public string DisplayMember { get; set; } = "";
        public string ValueMember { get; set; } = "";
        public char SeparatorChar { get; set; } = ',';
        public bool SynchronizeEditValueWithCheckedItems { get; set; } = true;
        public bool AllowMultiSelect { get; set; }
        public int DropDownRows { get; set; } = 7;

        /// <summary>Fills Items from DataSource, through DisplayMember and ValueMember.</summary>
        public void GetItems()
        {
            if (!(DataSource is IEnumerable list)) return;
            var old = new Dictionary<object, CheckState>();
            foreach (var i in Items) if (i.Value != null && !old.ContainsKey(i.Value)) old[i.Value] = i.CheckState;
            Items.BeginUpdate();
            Items.Clear();
            foreach (var row in list)
            {
                var value = string.IsNullOrEmpty(ValueMember) ? row : DataMembers.GetValue(row, ValueMember);
                var text = string.IsNullOrEmpty(DisplayMember) ? Convert.ToString(row) : Convert.ToString(DataMembers.GetValue(row, DisplayMember));
                old.TryGetValue(value ?? "", out var state);
                Items.Add(new CheckedListBoxItem(value, text, state));
            }
            Items.EndUpdate();
        }
    }

    public class RepositoryItemLookUpEditBase : RepositoryItemPopupBase
    {
        private object dataSource;
        private string displayMember = "", valueMember = "";

        public RepositoryItemLookUpEditBase() { Buttons.Add(new EditorButton(ButtonPredefines.Combo)); }

        public object DataSource { get => dataSource; set { dataSource = value; OnPropertiesChanged(); } }
        public string DisplayMember { get => displayMember; set { displayMember = value ?? ""; OnPropertiesChanged(); } }
        public string ValueMember { get => valueMember; set { valueMember = value ?? ""; OnPropertiesChanged(); } }
        public bool ShowFooter { get; set; } = true;
        public BestFitMode BestFitMode { get; set; }

        /// <summary>The row of the data source whose ValueMember is the given value.</summary>
        public object GetRowByKeyValue(object keyValue)
        {
            if (!(dataSource is IEnumerable list) || keyValue == null) return null;
            foreach (var row in list)
            {
                var v = string.IsNullOrEmpty(valueMember) ? row : DataMembers.GetValue(row, valueMember);
                if (Equals(v, keyValue) || (v != null && keyValue != null && v.ToString() == keyValue.ToString() && v.GetType() == keyValue.GetType())) return row;
            }
            return null;
        }


        public object GetKeyValue(object row) => row == null ? null : string.IsNullOrEmpty(valueMember) ? row : DataMembers.GetValue(row, valueMember);

        public string GetDisplayTextByRow(object row) => row == null ? NullText : Convert.ToString(string.IsNullOrEmpty(displayMember) ? row : DataMembers.GetValue(row, displayMember));

        public override string GetDisplayText(object editValue)
        {
            var row = GetRowByKeyValue(editValue);
            return row != null ? GetDisplayTextByRow(row) : base.GetDisplayText(editValue);
        }
    }

    public class RepositoryItemLookUpEdit : RepositoryItemLookUpEditBase
    {
        public LookUpColumnInfoCollection Columns { get; } = new LookUpColumnInfoCollection();
        public bool ShowHeader { get; set; } = true;
        public int DropDownRows { get; set; } = 7;
        public int DropDownItemHeight { get; set; }
        public HighlightStyle HighlightedItemStyle { get; set; }
        public bool ShowLines { get; set; } = true;

        public void PopulateColumns()
        {
            Columns.Clear();
            foreach (var name in DataMembers.GetNames(DataSource)) Columns.Add(new LookUpColumnInfo(name));
        }
    }

    public class RepositoryItemGridLookUpEdit : RepositoryItemLookUpEditBase
    {
        private XtraGrid.Views.Grid.GridView view;
        public XtraGrid.Views.Grid.GridView View { get => view ?? (view = new XtraGrid.Views.Grid.GridView()); set => view = value; }
        public string KeyMember { get; set; } = "";
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        private decimal minValue, maxValue, increment = 1;
        private bool isFloatValue = true;

        public decimal MinValue { get => minValue; set { minValue = value; OnPropertiesChanged(); } }
        public decimal MaxValue { get => maxValue; set { maxValue = value; OnPropertiesChanged(); } }
        public decimal Increment { get => increment; set { increment = value; OnPropertiesChanged(); } }
        public bool IsFloatValue { get => isFloatValue; set { isFloatValue = value; OnPropertiesChanged(); } }

        /// <summary>The digits after the point, from the mask or the display format ("n2", "f3", "0.00").</summary>
        internal int GetDecimalPlaces()
        {
            if (!isFloatValue) return 0;
            foreach (var f in new[] { Mask.EditMask, DisplayFormat.FormatString, EditFormat.FormatString })
            {
                if (string.IsNullOrEmpty(f)) continue;
                if (f.Length >= 2 && "nNfFpP".IndexOf(f[0]) >= 0 && int.TryParse(f.Substring(1), out int d)) return d;
                int dot = f.IndexOf('.');
                if (dot >= 0) { int n = 0; for (int i = dot + 1; i < f.Length && (f[i] == '0' || f[i] == '#'); i++) n++; return n; }
                if (f.Length >= 1 && "nNfF".IndexOf(f[0]) >= 0 && f.Length == 1) return 2;
            }
            return 2;
        }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private string caption = "";

        public string Caption { get => caption; set { caption = value ?? ""; OnPropertiesChanged(); } }
        public CheckStyles CheckStyle { get; set; }
        public int RadioGroupIndex { get; set; } = -1;
        public bool AutoWidth { get; set; }
        public bool AllowGrayed { get; set; }
        public object ValueChecked { get; set; } = true;
        public object ValueUnchecked { get; set; } = false;
        public object ValueGrayed { get; set; }
    }


    public class RepositoryItemHyperLinkEdit : RepositoryItemTextEdit
    {
        public event OpenLinkEventHandler OpenLink;
        public bool StartLinkOnClickingEmptySpace { get; set; } = true;
        public string Caption { get; set; }
        public Color LinkColor { get; set; } = Color.Empty;
        internal void RaiseOpenLink(object sender, OpenLinkEventArgs e) => OpenLink?.Invoke(sender, e);
    }

    public class RepositoryItemPictureEdit : RepositoryItem
    {
        private PictureSizeMode sizeMode;
        public PictureSizeMode SizeMode { get => sizeMode; set { sizeMode = value; OnPropertiesChanged(); } }
        public bool ShowMenu { get; set; } = true;
        public System.Drawing.Drawing2D.InterpolationMode PictureInterpolationMode { get; set; }
    }

    public class RepositoryItemBaseProgressBar : RepositoryItem
    {
        public ProgressViewStyle ProgressViewStyle { get; set; }
        public bool ShowTitle { get; set; }
        public ProgressKind ProgressKind { get; set; }
        public Padding ProgressPadding { get; set; }
    }

    public enum ProgressKind { Horizontal, Vertical }

    public class RepositoryItemProgressBar : RepositoryItemBaseProgressBar
    {
        private int minimum, maximum = 100, step = 10;
        public int Minimum { get => minimum; set { minimum = value; OnPropertiesChanged(); } }
        public int Maximum { get => maximum; set { maximum = value; OnPropertiesChanged(); } }
        public int Step { get => step; set { step = value; OnPropertiesChanged(); } }
        public bool PercentView { get; set; } = true;
        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
    }

    public class RepositoryItemMarqueeProgressBar : RepositoryItemBaseProgressBar
    {
        private int speed = 100;
        public int MarqueeAnimationSpeed { get => speed; set { speed = value; OnPropertiesChanged(); } }
        public ProgressAnimationMode ProgressAnimationMode { get; set; }
        public bool Stopped { get; set; }
    }

    /// <summary>A label drawn under a track bar at a value.</summary>
    public class TrackBarLabel
    {
        public TrackBarLabel() { }
        public TrackBarLabel(string label, int value) { Label = label; Value = value; }
        public string Label { get; set; }
        public int Value { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class TrackBarLabelCollection : Collection<TrackBarLabel>
    {
        public void AddRange(TrackBarLabel[] labels) { foreach (var l in labels) Add(l); }
    }

    /// <summary>The two ends of a range track bar's value.</summary>
    public struct TrackBarRange
    {
        public TrackBarRange(int minimum, int maximum) { Minimum = minimum; Maximum = maximum; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public override string ToString() => Minimum + " - " + Maximum;
    }

    public class RepositoryItemTrackBar : RepositoryItem
    {
        private int minimum, maximum = 10, tickFrequency = 1, smallChange = 1, largeChange = 5;
        private TickStyle tickStyle = TickStyle.BottomRight;
        private Orientation orientation = Orientation.Horizontal;

        public RepositoryItemTrackBar() { }

        public int Minimum { get => minimum; set { minimum = value; OnPropertiesChanged(); } }
        public int Maximum { get => maximum; set { maximum = value; OnPropertiesChanged(); } }
        public int TickFrequency { get => tickFrequency; set { tickFrequency = value; OnPropertiesChanged(); } }
        public int SmallChange { get => smallChange; set { smallChange = value; OnPropertiesChanged(); } }
        public int LargeChange { get => largeChange; set { largeChange = value; OnPropertiesChanged(); } }
        public TickStyle TickStyle { get => tickStyle; set { tickStyle = value; OnPropertiesChanged(); } }
        public Orientation Orientation { get => orientation; set { orientation = value; OnPropertiesChanged(); } }
        public TrackBarLabelCollection Labels { get; } = new TrackBarLabelCollection();
        public AppearanceObject LabelAppearance { get; } = new AppearanceObject();
        public bool ShowLabels { get; set; }
        public bool ShowValueToolTip { get; set; }
        public bool AutoSize { get; set; } = true;
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
        public int EditValueChangedDelay { get; set; }
    }

    public class RepositoryItemRangeTrackBar : RepositoryItemTrackBar { }

    public class RepositoryItemZoomTrackBar : RepositoryItemTrackBar
    {
        public int Middle { get; set; }
        public ScrollThumbStyle ScrollThumbStyle { get; set; }
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        private int columns;

        public RepositoryItemRadioGroup() { Items.CollectionChanged += (s, e) => OnPropertiesChanged(); }

        public RadioGroupItemCollection Items { get; } = new RadioGroupItemCollection();
        public int Columns { get => columns; set { columns = value; OnPropertiesChanged(); } }
        public RadioGroupItemsLayout ItemsLayout { get; set; }

        public override string GetDisplayText(object editValue)
        {
            int i = Items.GetItemIndexByValue(editValue);
            return i >= 0 ? Items[i].Description : base.GetDisplayText(editValue);
        }
    }


    /// <summary>Reads a named member (a property path like "Item.Name", or a column of a DataRowView) of a row.</summary>
    public static class DataMembers
    {
        public static object GetValue(object row, string member)
        {
            if (row == null || string.IsNullOrEmpty(member)) return row;
            object current = row;
            foreach (var part in member.Split('.'))
            {
                if (current == null) return null;
                if (current is System.Data.DataRowView drv) { current = drv.Row.Table.Columns.Contains(part) ? drv[part] : null; continue; }
                if (current is System.Data.DataRow dr) { current = dr.Table.Columns.Contains(part) ? dr[part] : null; continue; }
                var prop = TypeDescriptor.GetProperties(current.GetType()).Find(part, false);
                if (prop != null) { current = prop.GetValue(current); continue; }
                var field = current.GetType().GetField(part);
                if (field != null) { current = field.GetValue(current); continue; }
                return null;
            }
            return current;
        }

        public static void SetValue(object row, string member, object value)
        {
            if (row == null || string.IsNullOrEmpty(member)) return;
            int dot = member.LastIndexOf('.');
            if (dot > 0) { row = GetValue(row, member.Substring(0, dot)); member = member.Substring(dot + 1); }
            if (row is System.Data.DataRowView drv) { drv[member] = value ?? DBNull.Value; return; }
            var prop = TypeDescriptor.GetProperties(row).Find(member, false);
            if (prop != null && !prop.IsReadOnly) prop.SetValue(row, value);
        }

        /// <summary>The names of the columns of a data source: a DataTable's columns or the item type's properties.</summary>
        public static IEnumerable<string> GetNames(object dataSource)
        {
            if (dataSource is System.Data.DataView dv) dataSource = dv.Table;
            if (dataSource is System.Data.DataTable table) { foreach (System.Data.DataColumn c in table.Columns) yield return c.ColumnName; yield break; }
            var props = GetItemProperties(dataSource);
            if (props == null) yield break;
            foreach (PropertyDescriptor p in props) if (p.IsBrowsable) yield return p.Name;
        }

        public static PropertyDescriptorCollection GetItemProperties(object dataSource)
        {
            if (dataSource == null) return null;
            if (dataSource is ITypedList typed) return typed.GetItemProperties(null);
            if (dataSource is IListSource ls) return GetItemProperties(ls.GetList());
            var type = dataSource.GetType();
            foreach (var i in type.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)) return TypeDescriptor.GetProperties(i.GetGenericArguments()[0]);
            if (dataSource is IList list && list.Count > 0 && list[0] != null) return TypeDescriptor.GetProperties(list[0]);
            return null;
        }
    }
}

namespace DevExpress.XtraEditors
{
    public enum HighlightStyle { Default, Standard, Skinned }
    public enum RadioGroupItemsLayout { Default, Column, Flow }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum AutoCompleteMode { Default, None }
}
