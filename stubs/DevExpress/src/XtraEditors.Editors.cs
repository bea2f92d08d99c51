// Stand-in for the DevExpress WinForms suite (DevExpress.XtraEditors): check, spin, combo, list,
// look-up, radio, track bar, progress, picture and link editors and the split container, each a
// subclass of the Windows Forms control that does the same work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class CheckEdit : CheckBox
    {
        private string toolTip;
        private bool applying;

        public CheckEdit()
        {
            Properties = CreateRepositoryItem();
            Properties.OwnerEdit = this;
            Properties.PropertiesChanged += (s, e) => ApplyProperties();
            Properties.Appearance.Changed += (s, e) => Properties.Appearance.ApplyTo(this);
            ApplyProperties();
        }

        protected virtual RepositoryItemCheckEdit CreateRepositoryItem() => new RepositoryItemCheckEdit { Caption = "Check" };

        public RepositoryItemCheckEdit Properties { get; }
        public event EventHandler EditValueChanged;
        public UserLookAndFeel LookAndFeel => Properties.LookAndFeel;
        /// <summary>
        /// StyleController is only stored in this stub, while DevExpress applies the controller's
        /// appearance and look-and-feel settings to the editor.
        /// </summary>
        public IStyleController StyleController { get; set; }
        public bool AutoSizeInLayoutControl { get; set; }
        public string ToolTip { get => toolTip; set { toolTip = value; EditorHelper.SetToolTip(this, value); } }
        /// <summary>
        /// SuperTip is only stored in this stub and is never shown, while DevExpress shows the
        /// super tooltip when the pointer rests on the editor.
        /// </summary>
        public SuperToolTip SuperTip { get; set; }

        /// <summary>The caption is Properties.Caption, as in the designer files.</summary>
        public override string Text { get => Properties == null ? base.Text : Properties.Caption; set { if (Properties == null) base.Text = value; else Properties.Caption = value; } }

        /// <summary>ValueChecked when checked, ValueUnchecked when not, ValueGrayed when indeterminate.</summary>
        public object EditValue
        {
            get => CheckState == CheckState.Checked ? Properties.ValueChecked : CheckState == CheckState.Indeterminate ? Properties.ValueGrayed : Properties.ValueUnchecked;
            set
            {
                if (EditorHelper.ValueEquals(value, Properties.ValueChecked) || (value is bool b && b)) CheckState = CheckState.Checked;
                else if (value == null || value == DBNull.Value) CheckState = Properties.AllowGrayed ? CheckState.Indeterminate : CheckState.Unchecked;
                else CheckState = CheckState.Unchecked;
            }
        }

        private void ApplyProperties()
        {
            if (applying) return;
            applying = true;
            try
            {
                base.Text = Properties.Caption;
                ThreeState = Properties.AllowGrayed;
                AutoCheck = !Properties.ReadOnly && Properties.RadioGroupIndex < 0;
            }
            finally { applying = false; }
        }

        protected override void OnClick(EventArgs e)
        {
            // In a radio group (RadioGroupIndex >= 0) a click checks the edit and unchecks the others of its group.
            if (Properties.RadioGroupIndex >= 0 && !Properties.ReadOnly) Checked = true;
            base.OnClick(e);
        }

        protected override void OnCheckStateChanged(EventArgs e)
        {
            base.OnCheckStateChanged(e);
            if (Checked && Properties.RadioGroupIndex >= 0 && Parent != null)
                foreach (Control c in Parent.Controls)
                    if (c != this && c is CheckEdit other && other.Properties.RadioGroupIndex == Properties.RadioGroupIndex) other.Checked = false;
            EditValueChanged?.Invoke(this, EventArgs.Empty);
            Properties.RaiseEditValueChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>A number editor; Properties.MinValue and MaxValue both 0 leave it unbounded.</summary>
    public class SpinEdit : NumericUpDown
    {
        private const decimal Unbounded = 1000000000000000m;
        private string toolTip;

        public SpinEdit()
        {
            Properties = new RepositoryItemSpinEdit();
            Properties.OwnerEdit = this;
            Properties.PropertiesChanged += (s, e) => ApplyProperties();
            ApplyProperties();
        }

        public RepositoryItemSpinEdit Properties { get; }
        public event EventHandler EditValueChanged;
        public UserLookAndFeel LookAndFeel => Properties.LookAndFeel;
        public IStyleController StyleController { get; set; }
        /// <summary>
        /// EnterMoveNextControl is only stored in this stub, so Enter does nothing extra, while in
        /// DevExpress true makes Enter move focus to the next control in tab order.
        /// </summary>
        public bool EnterMoveNextControl { get; set; }
        public string ToolTip { get => toolTip; set { toolTip = value; EditorHelper.SetToolTip(this, value); } }

        /// <summary>As EditValue: a value set in code outside MinValue..MaxValue does not throw.</summary>
        public new decimal Value { get => base.Value; set => EditValue = value; }

        public object EditValue
        {
            get => Value;
            set
            {
                decimal v;
                if (value == null || value == DBNull.Value) v = 0;
                else if (value is string s) { if (!decimal.TryParse(s, out v)) v = 0; }
                else v = Convert.ToDecimal(value);
                base.Value = Math.Max(Minimum, Math.Min(Maximum, v));
            }
        }

        private void ApplyProperties()
        {
            bool unbounded = Properties.MinValue == 0 && Properties.MaxValue == 0;
            var min = unbounded ? -Unbounded : Properties.MinValue;
            var max = unbounded ? Unbounded : Math.Max(Properties.MinValue, Properties.MaxValue);
            var current = Value;
            Minimum = Math.Min(min, Minimum);
            Maximum = Math.Max(max, Maximum);
            Value = Math.Max(min, Math.Min(max, current));
            Minimum = min; Maximum = max;
            Increment = Properties.Increment;
            DecimalPlaces = Properties.GetDecimalPlaces();
            ReadOnly = Properties.ReadOnly;
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            EditValueChanged?.Invoke(this, EventArgs.Empty);
            Properties.RaiseEditValueChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>A combo box whose items are Properties.Items and whose EditValue is the selected item, or the text typed.</summary>
    public class ComboBoxEdit : ComboBox
    {
        private readonly RepositoryItemComboBox properties;
        private readonly List<Button> buttonControls = new List<Button>();
        private object editValue;
        private bool syncing;
        private bool applying;
        private string toolTip;

        public ComboBoxEdit()
        {
            properties = (RepositoryItemComboBox)CreateRepositoryItem();
            properties.OwnerEdit = this;
            properties.PropertiesChanged += (s, e) => ApplyProperties();
            properties.Appearance.Changed += (s, e) => properties.Appearance.ApplyTo(this);
            ApplyProperties();
        }

        protected virtual RepositoryItem CreateRepositoryItem() => new RepositoryItemComboBox();

        public RepositoryItemComboBox Properties => properties;
        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;
        public event ButtonPressedEventHandler ButtonClick;
        public event ClosedEventHandler Closed;
        public event CancelEventHandler QueryPopUp;
        public UserLookAndFeel LookAndFeel => properties.LookAndFeel;
        public IStyleController StyleController { get; set; }
        public bool EnterMoveNextControl { get; set; }
        public bool IsPopupOpen => DroppedDown;
        public string ToolTip { get => toolTip; set { toolTip = value; EditorHelper.SetToolTip(this, value); } }
        public SuperToolTip SuperTip { get; set; }

        public virtual object EditValue
        {
            get => editValue;
            set
            {
                if (EditorHelper.ValueEquals(editValue, value)) return;
                var changing = new ChangingEventArgs(editValue, value);
                EditValueChanging?.Invoke(this, changing);
                if (changing.Cancel) return;
                editValue = changing.NewValue;
                ShowEditValue();
                OnEditValueChanged();
            }
        }

        /// <summary>The selected item, or the value when no item stands for it (items refilled without it), as DevExpress's.</summary>
        public new object SelectedItem { get => SelectedIndex >= 0 ? Items[SelectedIndex] : editValue; set => base.SelectedItem = value; }

        /// <summary>The item that stands for a value: the item itself here, the item with that Value in an image combo.</summary>
        protected virtual int IndexOfValue(object value)
        {
            for (int i = 0; i < Items.Count; i++) if (EditorHelper.ValueEquals(Items[i], value)) return i;
            return -1;
        }

        protected virtual object ValueOfItem(object item) => item;

        private void ShowEditValue()
        {
            syncing = true;
            try
            {
                int i = IndexOfValue(editValue);
                if (i >= 0) SelectedIndex = i;
                else
                {
                    SelectedIndex = -1;
                    if (DropDownStyle != ComboBoxStyle.DropDownList) Text = properties.GetDisplayText(editValue);
                }
            }
            finally { syncing = false; }
        }

        protected virtual void OnEditValueChanged()
        {
            EditValueChanged?.Invoke(this, EventArgs.Empty);
            properties.RaiseEditValueChanged(this, EventArgs.Empty);
        }

        protected virtual void ApplyProperties()
        {
            DropDownStyle = properties.TextEditStyle == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            MaxDropDownItems = Math.Max(1, Math.Min(100, properties.DropDownRows));
            syncing = applying = true;
            try
            {
                BeginUpdate();
                Items.Clear();
                foreach (var item in properties.Items) if (item != null) Items.Add(item);
                EndUpdate();
                int i = IndexOfValue(editValue);
                if (i >= 0) SelectedIndex = i;
                else if (editValue != null && DropDownStyle != ComboBoxStyle.DropDownList) Text = properties.GetDisplayText(editValue);
            }
            finally { syncing = applying = false; }
            ShowButtons();
        }

        /// <summary>The buttons but Combo (the native arrow stands for it).</summary>
        private void ShowButtons()
        {
            EditorHelper.ShowButtons(this, buttonControls, properties.Buttons, ButtonPredefines.Combo, PerformClick, null);
            PlaceButtons();
        }

        /// <summary>The shown buttons, in the list's order, over the right of the text, left of the arrow.</summary>
        private void PlaceButtons()
        {
            int right = ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
            foreach (var b in Enumerable.Reverse(buttonControls)) { b.Dock = DockStyle.None; right -= b.Width; b.SetBounds(right, 0, b.Width, ClientSize.Height); }
        }

        protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); PlaceButtons(); }

        /// <summary>New items leave the value as it is, so they raise no SelectedValueChanged.</summary>
        protected override void OnSelectedValueChanged(EventArgs e)
        {
            if (!applying) base.OnSelectedValueChanged(e);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (syncing) return;
            base.OnSelectedIndexChanged(e);
            properties.RaiseSelectedIndexChanged(this, e);
            if (SelectedIndex >= 0) SetValueFromControl(ValueOfItem(Items[SelectedIndex]));
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (syncing || DropDownStyle == ComboBoxStyle.DropDownList) return;
            // a text item's value is its text (the index Mono leaves on an item when the text is cleared does not stand for it)
            if (SelectedIndex >= 0 && Items[SelectedIndex]?.ToString() == Text && !(Items[SelectedIndex] is string)) return;
            SetValueFromControl(Text);
        }

        private void SetValueFromControl(object value)
        {
            if (EditorHelper.ValueEquals(editValue, value)) return;
            var changing = new ChangingEventArgs(editValue, value);
            EditValueChanging?.Invoke(this, changing);
            if (changing.Cancel) { ShowEditValue(); return; }
            editValue = changing.NewValue;
            OnEditValueChanged();
        }

        protected override void OnDropDown(EventArgs e)
        {
            var q = new CancelEventArgs();
            QueryPopUp?.Invoke(this, q);
            if (q.Cancel || !properties.RaiseQueryPopUp(this)) { DroppedDown = false; return; }
            base.OnDropDown(e);
            properties.RaisePopup(this, e);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            var args = new ClosedEventArgs(PopupCloseMode.Normal);
            Closed?.Invoke(this, args);
            properties.RaiseClosed(this, args);
        }

        public void ShowPopup() => DroppedDown = true;
        public void ClosePopup() => DroppedDown = false;
        public void PerformClick(EditorButton button) { var e = new ButtonPressedEventArgs(button); ButtonClick?.Invoke(this, e); properties.RaiseButtonClick(this, e); }
    }

    /// <summary>A combo box that puts each value entered at the top of its items.</summary>
    public class MRUEdit : ComboBoxEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemMRUEdit();
        public new RepositoryItemMRUEdit Properties => (RepositoryItemMRUEdit)base.Properties;

        protected override void OnValidated(EventArgs e)
        {
            base.OnValidated(e);
            var text = Text;
            if (string.IsNullOrEmpty(text) || SelectedIndex >= 0) return;
            var items = base.Properties.Items;
            items.BeginUpdate();
            for (int i = items.Count - 1; i >= 0; i--) if (items[i]?.ToString() == text) items.RemoveAt(i);
            items.Insert(0, text);
            var max = Properties.MaxItemCount;
            while (max > 0 && items.Count > max) items.RemoveAt(items.Count - 1);
            items.EndUpdate();
        }
    }

    /// <summary>A combo box of ImageComboBoxItems; EditValue is the Value of the selected item.</summary>
    public class ImageComboBoxEdit : ComboBoxEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemImageComboBox();
        public new RepositoryItemImageComboBox Properties => (RepositoryItemImageComboBox)base.Properties;

        protected override int IndexOfValue(object value)
        {
            for (int i = 0; i < Items.Count; i++) if (Items[i] is ImageComboBoxItem item && (EditorHelper.ValueEquals(item.Value, value) || ReferenceEquals(item, value))) return i;
            return -1;
        }

        protected override object ValueOfItem(object item) => item is ImageComboBoxItem i ? i.Value : item;
    }

    // ---------------------------------------------------------------- lists

    public class ListBoxControl : ListBox, ISupportInitialize
    {
        public void BeginInit() => BeginUpdate();
        public void EndInit() => EndUpdate();
        public ListBoxControl() { IntegralHeight = false; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        /// <summary>
        /// Appearance is a fresh object that this stub never applies to the list, while DevExpress
        /// draws the items with its font and colors.
        /// </summary>
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public object GetItem(int index) => index >= 0 && index < Items.Count ? Items[index] : null;
        public string GetItemText(int index) => GetItemText(GetItem(index));
    }

    /// <summary>A checked list whose Items are CheckedListBoxItems; ItemCheck tells of a check after it is made.</summary>
    public class CheckedListBoxControl : CheckedListBox, ISupportInitialize
    {
        public void BeginInit() => BeginUpdate();
        public void EndInit() => EndUpdate();
        private bool syncing;

        public CheckedListBoxControl()
        {
            CheckOnClick = true;
            IntegralHeight = false;
            Items.CollectionChanged += (s, e) => SyncItems();
            Items.ItemCheckStateChanged += (s, e) => { if (!syncing) SyncItems(); };
        }

        public new CheckedListBoxItemCollection Items { get; } = new CheckedListBoxItemCollection();
        public new event Controls.ItemCheckEventHandler ItemCheck;
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        /// <summary>
        /// AllowHtmlDraw is only stored in this stub, so item text is always drawn as plain text,
        /// while DevExpress renders its supported HTML tags when this is True.
        /// </summary>
        public DefaultBoolean AllowHtmlDraw { get; set; }
        public bool IncrementalSearch { get; set; }
        public int CheckedItemsCount => Items.Count(i => i.CheckState == CheckState.Checked);

        private SelectionMode selectionMode = SelectionMode.One;

        /// <summary>The selection mode asked for. A check list box selects one item at most, so
        /// the multiple modes are kept here and select one item.</summary>
        public new SelectionMode SelectionMode
        {
            get => selectionMode;
            set { selectionMode = value; base.SelectionMode = value == SelectionMode.None ? SelectionMode.None : SelectionMode.One; }
        }

        private SortOrder sortOrder;

        /// <summary>Shows the items sorted by their text; None keeps their order.</summary>
        public SortOrder SortOrder { get => sortOrder; set { sortOrder = value; SyncItems(); } }

        public void SelectAll()
        {
            if (SelectionMode == SelectionMode.One || SelectionMode == SelectionMode.None) return;
            for (int i = 0; i < base.Items.Count; i++) SetSelected(i, true);
        }

        private void SyncItems()
        {
            syncing = true;
            try
            {
                BeginUpdate();
                base.Items.Clear();
                IEnumerable<CheckedListBoxItem> items = Items;
                if (sortOrder == SortOrder.Ascending) items = items.OrderBy(i => i.ToString(), StringComparer.CurrentCulture);
                else if (sortOrder == SortOrder.Descending) items = items.OrderByDescending(i => i.ToString(), StringComparer.CurrentCulture);
                foreach (var item in items) base.Items.Add(item, item.CheckState);
                EndUpdate();
            }
            finally { syncing = false; }
        }

        protected override void OnItemCheck(System.Windows.Forms.ItemCheckEventArgs ice)
        {
            base.OnItemCheck(ice);
            if (syncing || ice.Index < 0 || ice.Index >= base.Items.Count) return;
            syncing = true;
            var item = (CheckedListBoxItem)base.Items[ice.Index];
            try { item.CheckState = ice.NewValue; }
            finally { syncing = false; }
            ItemCheck?.Invoke(this, new Controls.ItemCheckEventArgs(Items.IndexOf(item), ice.NewValue));
        }

        public void CheckAll() { foreach (var i in Items) i.CheckState = CheckState.Checked; }
        public void UnCheckAll() { foreach (var i in Items) i.CheckState = CheckState.Unchecked; }
        public new void SetItemChecked(int index, bool value) => Items[index].CheckState = value ? CheckState.Checked : CheckState.Unchecked;
    }

    // ---------------------------------------------------------------- popup editors

    /// <summary>A button editor that opens a drop-down holding the control that CreatePopupControl gives.</summary>
    public abstract class PopupBaseEdit : ButtonEdit
    {
        private ToolStripDropDown dropDown;
        private Control popupControl;

        protected PopupBaseEdit()
        {
            ButtonClick += (s, e) => { if (IsPopupOpen) ClosePopup(); else ShowPopup(); };
        }

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemPopupBase();
        public new RepositoryItemPopupBase Properties => (RepositoryItemPopupBase)base.Properties;

        public event CancelEventHandler QueryPopUp;
        public event EventHandler Popup;
        public event ClosedEventHandler Closed;

        public bool IsPopupOpen => dropDown != null && dropDown.Visible;

        protected abstract Control CreatePopupControl();
        protected virtual void FillPopup(Control popup) { }
        protected virtual void OnPopupClosing(Control popup) { }

        public void ShowPopup()
        {
            var q = new CancelEventArgs();
            QueryPopUp?.Invoke(this, q);
            if (q.Cancel || !Properties.RaiseQueryPopUp(this)) return;
            if (dropDown == null)
            {
                popupControl = CreatePopupControl();
                var host = new ToolStripControlHost(popupControl) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false };
                dropDown = new ToolStripDropDown { Padding = Padding.Empty };
                dropDown.Items.Add(host);
                dropDown.Closed += (s, e) => OnClosed(e.CloseReason == ToolStripDropDownCloseReason.ItemClicked ? PopupCloseMode.Normal : PopupCloseMode.Cancel);
            }
            var size = Properties.PopupFormSize;
            if (size.Width <= 0) size.Width = Math.Max(Width, Properties.PopupFormMinSize.Width);
            if (size.Height <= 0) size.Height = Math.Max(150, Properties.PopupFormMinSize.Height);
            popupControl.Size = size;
            dropDown.Items[0].Size = size;
            FillPopup(popupControl);
            dropDown.Show(this, new Point(0, Height));
            Popup?.Invoke(this, EventArgs.Empty);
            Properties.RaisePopup(this, EventArgs.Empty);
        }

        public void ClosePopup() { if (IsPopupOpen) dropDown.Close(ToolStripDropDownCloseReason.ItemClicked); }

        private void OnClosed(PopupCloseMode mode)
        {
            OnPopupClosing(popupControl);
            var e = new ClosedEventArgs(mode);
            Closed?.Invoke(this, e);
            Properties.RaiseClosed(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) dropDown?.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>A text editor with a drop-down list of checked items; EditValue is the checked values joined by the separator.</summary>
    public class CheckedComboBoxEdit : PopupBaseEdit
    {
        public CheckedComboBoxEdit()
        {
            base.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            Properties.Items.ItemCheckStateChanged += (s, e) => UpdateValue();
            Properties.Items.CollectionChanged += (s, e) => UpdateValue();
        }

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemCheckedComboBoxEdit();
        public new RepositoryItemCheckedComboBoxEdit Properties => (RepositoryItemCheckedComboBoxEdit)base.Properties;

        private string Separator => Properties.SeparatorChar + " ";

        private void UpdateValue()
        {
            if (!Properties.SynchronizeEditValueWithCheckedItems && !(EditValue is string)) { ShowValue(); return; }
            EditValue = string.Join(Separator, Properties.Items.GetCheckedItems().Select(i => Convert.ToString(i.Value)));
        }

        protected override string GetDisplayText(object value) =>
            string.Join(Separator, Properties.Items.GetCheckedItems().Select(i => i.ToString()));

        public void SetEditValue(object value)
        {
            var parts = new HashSet<string>(Convert.ToString(value ?? "").Split(Properties.SeparatorChar).Select(p => p.Trim()));
            Properties.Items.BeginUpdate();
            foreach (var i in Properties.Items) i.CheckState = parts.Contains(Convert.ToString(i.Value)) ? CheckState.Checked : CheckState.Unchecked;
            Properties.Items.EndUpdate();
        }


        protected override Control CreatePopupControl()
        {
            var list = new CheckedListBox { CheckOnClick = true, IntegralHeight = false, BorderStyle = System.Windows.Forms.BorderStyle.None };
            list.ItemCheck += (s, e) =>
            {
                if (list.Tag != null || e.Index < 0 || e.Index >= Properties.Items.Count) return;
                Properties.Items[e.Index].CheckState = e.NewValue;
            };
            return list;
        }

        protected override void FillPopup(Control popup)
        {
            var list = (CheckedListBox)popup;
            list.Tag = this;
            list.Items.Clear();
            foreach (var i in Properties.Items) list.Items.Add(i, i.CheckState);
            list.Tag = null;
        }
    }

    /// <summary>A look-up editor: EditValue is the ValueMember of the row chosen from the data source in its drop-down grid.</summary>
    public class LookUpEditBase : PopupBaseEdit
    {
        public LookUpEditBase() { base.Properties.TextEditStyle = TextEditStyles.DisableTextEditor; }

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemLookUpEdit();
        public new RepositoryItemLookUpEditBase Properties => (RepositoryItemLookUpEditBase)base.Properties;

        protected override string GetDisplayText(object value) => Properties.GetDisplayText(value);

        public object GetSelectedDataRow() => Properties.GetRowByKeyValue(EditValue);

        protected virtual IEnumerable<KeyValuePair<string, string>> PopupColumns()
        {
            var member = string.IsNullOrEmpty(Properties.DisplayMember) ? null : Properties.DisplayMember;
            yield return new KeyValuePair<string, string>(member, member ?? "");
        }

        protected override Control CreatePopupControl()
        {
            var grid = new DataGridView
            {
                ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, AutoGenerateColumns = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, BorderStyle = System.Windows.Forms.BorderStyle.None
            };
            grid.CellClick += (s, e) =>
            {
                if (e.RowIndex < 0) return;
                EditValue = Properties.GetKeyValue(grid.Rows[e.RowIndex].Tag);
                ClosePopup();
            };
            grid.KeyDown += (s, e) =>
            {
                if (e.KeyCode != Keys.Enter || grid.CurrentRow == null) return;
                EditValue = Properties.GetKeyValue(grid.CurrentRow.Tag);
                ClosePopup();
            };
            return grid;
        }

        protected override void FillPopup(Control popup)
        {
            var grid = (DataGridView)popup;
            grid.Rows.Clear();
            grid.Columns.Clear();
            var columns = PopupColumns().ToList();
            foreach (var c in columns) grid.Columns.Add(c.Key ?? "value", c.Value);
            grid.ColumnHeadersVisible = ShowHeaders && columns.Count > 0;
            if (!(Properties.DataSource is IEnumerable rows)) return;
            foreach (var row in rows)
            {
                int i = grid.Rows.Add(columns.Select(c => (object)Convert.ToString(c.Key == null ? row : DataMembers.GetValue(row, c.Key))).ToArray());
                grid.Rows[i].Tag = row;
                if (EditorHelper.ValueEquals(Properties.GetKeyValue(row), EditValue)) grid.CurrentCell = grid.Rows[i].Cells[0];
            }
        }

        protected virtual bool ShowHeaders => true;
    }

    public class LookUpEdit : LookUpEditBase
    {
        public new RepositoryItemLookUpEdit Properties => (RepositoryItemLookUpEdit)base.Properties;
        public int ItemIndex
        {
            get { int i = 0; if (Properties.DataSource is IEnumerable rows) foreach (var r in rows) { if (EditorHelper.ValueEquals(Properties.GetKeyValue(r), EditValue)) return i; i++; } return -1; }
            set { int i = 0; if (Properties.DataSource is IEnumerable rows) foreach (var r in rows) { if (i++ == value) { EditValue = Properties.GetKeyValue(r); return; } } EditValue = null; }
        }
        protected override bool ShowHeaders => Properties.ShowHeader;
        protected override IEnumerable<KeyValuePair<string, string>> PopupColumns()
        {
            var visible = Properties.Columns.Where(c => c.Visible).ToList();
            if (visible.Count == 0) return base.PopupColumns();
            return visible.Select(c => new KeyValuePair<string, string>(c.FieldName, c.Caption));
        }
    }

    public class GridLookUpEdit : LookUpEditBase
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemGridLookUpEdit();
        public new RepositoryItemGridLookUpEdit Properties => (RepositoryItemGridLookUpEdit)base.Properties;
        protected override IEnumerable<KeyValuePair<string, string>> PopupColumns()
        {
            var visible = Properties.View.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
            if (visible.Count == 0) return base.PopupColumns();
            return visible.Select(c => new KeyValuePair<string, string>(c.FieldName, c.GetCaption()));
        }
    }

    // ---------------------------------------------------------------- radio group

    /// <summary>A group of radio buttons, one per item of Properties.Items; EditValue is the Value of the checked one.</summary>
    public class RadioGroup : Panel
    {
        private readonly List<RadioButton> buttons = new List<RadioButton>();
        private object editValue;
        private bool syncing;

        public RadioGroup()
        {
            Properties = new RepositoryItemRadioGroup();
            Properties.OwnerEdit = this;
            Properties.PropertiesChanged += (s, e) => Rebuild();
            Properties.Appearance.Changed += (s, e) => Properties.Appearance.ApplyTo(this);
        }

        public RepositoryItemRadioGroup Properties { get; }
        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;
        public event EventHandler SelectedIndexChanged;
        public UserLookAndFeel LookAndFeel => Properties.LookAndFeel;
        public bool AutoSizeInLayoutControl { get; set; }
        public IStyleController StyleController { get; set; }
        private string toolTip;
        public string ToolTip { get => toolTip; set { toolTip = value; EditorHelper.SetToolTip(this, value); } }

        /// <summary>The value; the item with this Value is checked, once there is one.</summary>
        public object EditValue
        {
            get => editValue;
            set
            {
                if (EditorHelper.ValueEquals(editValue, value)) return;
                var changing = new ChangingEventArgs(editValue, value);
                EditValueChanging?.Invoke(this, changing);
                if (changing.Cancel) { CheckButtons(); return; }
                int oldIndex = SelectedIndex;
                editValue = changing.NewValue;
                CheckButtons();
                if (SelectedIndex != oldIndex) SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                EditValueChanged?.Invoke(this, EventArgs.Empty);
                Properties.RaiseEditValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>The checked item: the one picked by index among items of the same value (such as null), else the first of the value.</summary>
        public int SelectedIndex
        {
            get
            {
                int first = Properties.Items.GetItemIndexByValue(editValue);
                return first >= 0 && pickedIndex > first && pickedIndex < Properties.Items.Count
                    && EditorHelper.ValueEquals(Properties.Items[pickedIndex].Value, editValue) ? pickedIndex : first;
            }
            set
            {
                object item = value >= 0 && value < Properties.Items.Count ? Properties.Items[value].Value : null;
                int oldIndex = SelectedIndex;
                pickedIndex = value;
                if (!EditorHelper.ValueEquals(editValue, item))
                {
                    EditValue = item;
                    return;
                }
                CheckButtons();
                if (SelectedIndex != oldIndex) SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        private int pickedIndex = -1;

        private void CheckButtons()
        {
            syncing = true;
            int selected = SelectedIndex;
            try { for (int i = 0; i < buttons.Count; i++) buttons[i].Checked = i == selected; }
            finally { syncing = false; }
        }

        private void Rebuild()
        {
            SuspendLayout();
            foreach (var b in buttons) { Controls.Remove(b); b.Dispose(); }
            buttons.Clear();
            for (int i = 0; i < Properties.Items.Count; i++)
            {
                var item = Properties.Items[i];
                int index = i;
                var b = new RadioButton { Text = item.Description, Enabled = item.Enabled, AutoSize = false, Tag = item };
                b.CheckedChanged += (s, e) => { if (!syncing && b.Checked) SelectedIndex = index; };
                buttons.Add(b);
                Controls.Add(b);
            }
            CheckButtons();
            ResumeLayout(true);
            LayoutButtons();
        }

        protected override void OnLayout(LayoutEventArgs levent) { base.OnLayout(levent); LayoutButtons(); }

        /// <summary>Lays the items out in Properties.Columns columns, or one column per item when 0.</summary>
        private void LayoutButtons()
        {
            if (buttons.Count == 0) return;
            int columns = Properties.Columns > 0 ? Properties.Columns : buttons.Count;
            int rows = (buttons.Count + columns - 1) / columns;
            var area = DisplayRectangle;
            int w = Math.Max(1, area.Width / columns), h = Math.Max(1, area.Height / rows);
            for (int i = 0; i < buttons.Count; i++)
                buttons[i].Bounds = new Rectangle(area.X + (i % columns) * w, area.Y + (i / columns) * h, w, Math.Min(h, Math.Max(h, 20)));
        }
    }

    // ---------------------------------------------------------------- track bars and progress

    public class TrackBarControl : TrackBar
    {
        private readonly RepositoryItemTrackBar properties;
        private int requested;

        public TrackBarControl()
        {
            properties = (RepositoryItemTrackBar)CreateRepositoryItem();
            properties.OwnerEdit = this;
            properties.PropertiesChanged += (s, e) => ApplyProperties();
            ApplyProperties();
            // Mono's TrackBar raises ValueChanged without calling OnValueChanged
            ValueChanged += (s, e) => OnTrackBarValueChanged();
        }

        protected virtual RepositoryItem CreateRepositoryItem() => new RepositoryItemTrackBar();
        public RepositoryItemTrackBar Properties => properties;
        public event EventHandler EditValueChanged;
        public UserLookAndFeel LookAndFeel => properties.LookAndFeel;

        public object EditValue { get => Value; set => Value = value == null ? properties.Minimum : Convert.ToInt32(value); }

        /// <summary>Set, the value is kept within Properties.Minimum and Maximum; one set while they are
        /// being initialized is shown again once they are.</summary>
        public new int Value
        {
            get => base.Value;
            set { requested = value; EnsureRange(); base.Value = Math.Max(Minimum, Math.Min(Maximum, value)); }
        }

        private void EnsureRange()
        {
            int min = properties.Minimum, max = Math.Max(properties.Minimum, properties.Maximum);
            if (Minimum != min || Maximum != max) SetRange(min, max);
        }

        private void ApplyProperties()
        {
            EnsureRange();
            base.Value = Math.Max(Minimum, Math.Min(Maximum, requested));
            TickFrequency = Math.Max(1, properties.TickFrequency);
            TickStyle = properties.TickStyle;
            SmallChange = properties.SmallChange;
            LargeChange = properties.LargeChange;
            Orientation = properties.Orientation;
            AutoSize = properties.AutoSize;
        }

        private void OnTrackBarValueChanged()
        {
            if (base.Value >= properties.Minimum && base.Value <= properties.Maximum) requested = base.Value;
            EditValueChanged?.Invoke(this, EventArgs.Empty);
            properties.RaiseEditValueChanged(this, EventArgs.Empty);
        }
    }

    public class ZoomTrackBarControl : TrackBarControl
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemZoomTrackBar();
        public new RepositoryItemZoomTrackBar Properties => (RepositoryItemZoomTrackBar)base.Properties;
    }

    /// <summary>A track bar with two ends: two Windows Forms track bars, the lower end above, the upper below, kept in order.</summary>
    public class RangeTrackBarControl : UserControl, ISupportInitialize
    {
        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout(true);
        private readonly TrackBar lower = new TrackBar { Dock = DockStyle.Top, AutoSize = false, Height = 22, TickStyle = TickStyle.None };
        private readonly TrackBar upper = new TrackBar { Dock = DockStyle.Top, AutoSize = false, Height = 30 };
        private bool syncing;
        private TrackBarRange requested;

        public RangeTrackBarControl()
        {
            Properties = new RepositoryItemRangeTrackBar();
            Properties.OwnerEdit = this;
            Properties.PropertiesChanged += (s, e) => ApplyProperties();
            Controls.Add(upper);
            Controls.Add(lower);
            lower.ValueChanged += (s, e) => OnEndMoved(true);
            upper.ValueChanged += (s, e) => OnEndMoved(false);
            requested = new TrackBarRange(Properties.Minimum, Properties.Maximum);
            ApplyProperties();
        }

        public RepositoryItemRangeTrackBar Properties { get; }
        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;
        public UserLookAndFeel LookAndFeel => Properties.LookAndFeel;

        /// <summary>The range shown, within Properties.Minimum and Maximum; a range set while they
        /// are still being initialized is shown again once they are.</summary>
        public TrackBarRange Value
        {
            get => new TrackBarRange(lower.Value, upper.Value);
            set
            {
                var v = Clamp(value);
                var old = Value;
                if (v.Minimum == old.Minimum && v.Maximum == old.Maximum) { requested = value; return; }
                var changing = new ChangingEventArgs(old, v);
                EditValueChanging?.Invoke(this, changing);
                if (changing.Cancel) return;
                requested = value;
                Show(v);
                RaiseChanged();
            }
        }

        private void Show(TrackBarRange v)
        {
            syncing = true;
            try
            {
                int min = Properties.Minimum, max = Math.Max(Properties.Minimum, Properties.Maximum);
                foreach (var t in new[] { lower, upper }) if (t.Minimum != min || t.Maximum != max) t.SetRange(min, max);
                lower.Value = v.Minimum; upper.Value = v.Maximum;
            }
            finally { syncing = false; }
        }

        public object EditValue { get => Value; set { if (value is TrackBarRange r) Value = r; } }

        private TrackBarRange Clamp(TrackBarRange r)
        {
            int min = Properties.Minimum, max = Math.Max(Properties.Minimum, Properties.Maximum);
            int a = Math.Max(min, Math.Min(max, r.Minimum)), b = Math.Max(min, Math.Min(max, r.Maximum));
            return new TrackBarRange(Math.Min(a, b), Math.Max(a, b));
        }

        private void OnEndMoved(bool lowerMoved)
        {
            if (syncing) return;
            syncing = true;
            try
            {
                if (lower.Value > upper.Value) { if (lowerMoved) upper.Value = lower.Value; else lower.Value = upper.Value; }
            }
            finally { syncing = false; }
            requested = Value;
            RaiseChanged();
        }

        private void RaiseChanged()
        {
            EditValueChanged?.Invoke(this, EventArgs.Empty);
            Properties.RaiseEditValueChanged(this, EventArgs.Empty);
        }

        private void ApplyProperties()
        {
            foreach (var t in new[] { lower, upper })
            {
                t.TickFrequency = Math.Max(1, Properties.TickFrequency);
                t.SmallChange = Properties.SmallChange; t.LargeChange = Properties.LargeChange;
            }
            Show(Clamp(requested));
        }
    }

    public class ProgressBarControl : ProgressBar
    {
        public ProgressBarControl()
        {
            Properties = new RepositoryItemProgressBar();
            Properties.OwnerEdit = this;
            Properties.PropertiesChanged += (s, e) => ApplyProperties();
            ApplyProperties();
        }

        public RepositoryItemProgressBar Properties { get; }
        public event EventHandler EditValueChanged;
        public UserLookAndFeel LookAndFeel => Properties.LookAndFeel;

        private int requested;

        /// <summary>The value, within Properties.Minimum and Maximum; one set while they are being
        /// initialized is shown again once they are.</summary>
        public int Position
        {
            get => Value;
            set
            {
                requested = value;
                EnsureRange();
                int v = Math.Max(Minimum, Math.Min(Maximum, value));
                if (v == Value) return;
                Value = v;
                EditValueChanged?.Invoke(this, EventArgs.Empty);
                Properties.RaiseEditValueChanged(this, EventArgs.Empty);
            }
        }

        public object EditValue { get => Position; set => Position = value == null ? Minimum : Convert.ToInt32(value); }

        public new void Increment(int value) => Position += value;
        public new void PerformStep() => Position += Step;

        /// <summary>Takes Properties.Minimum and Maximum, even while they are being initialized.</summary>
        private void EnsureRange()
        {
            int min = Properties.Minimum, max = Math.Max(Properties.Minimum, Properties.Maximum);
            if (Minimum == min && Maximum == max) return;
            int v = Value;
            Minimum = Math.Min(min, Minimum);
            Maximum = max;
            Minimum = min;
            Value = Math.Max(min, Math.Min(max, v));
        }

        private void ApplyProperties()
        {
            EnsureRange();
            Value = Math.Max(Minimum, Math.Min(Maximum, requested));
            Step = Properties.Step;
        }
    }

    public class MarqueeProgressBarControl : ProgressBar
    {
        private string text = "";

        public MarqueeProgressBarControl()
        {
            Style = ProgressBarStyle.Marquee;
            Properties = new RepositoryItemMarqueeProgressBar();
            Properties.OwnerEdit = this;
            Properties.PropertiesChanged += (s, e) => ApplyProperties();
            ApplyProperties();
        }

        public RepositoryItemMarqueeProgressBar Properties { get; }
        public UserLookAndFeel LookAndFeel => Properties.LookAndFeel;
        public object EditValue { get => text; set => text = Convert.ToString(value); }

        private void ApplyProperties()
        {
            MarqueeAnimationSpeed = Properties.MarqueeAnimationSpeed;
            Style = Properties.Stopped ? ProgressBarStyle.Blocks : ProgressBarStyle.Marquee;
        }
    }

    // ---------------------------------------------------------------- picture and link

    public class PictureEdit : PictureBox
    {
        private object editValue;

        public PictureEdit()
        {
            Properties = new RepositoryItemPictureEdit();
            Properties.OwnerEdit = this;
            Properties.PropertiesChanged += (s, e) => ApplyProperties();
            Properties.Appearance.Changed += (s, e) => Properties.Appearance.ApplyTo(this);
        }

        public RepositoryItemPictureEdit Properties { get; }
        public event EventHandler EditValueChanged;
        public UserLookAndFeel LookAndFeel => Properties.LookAndFeel;

        /// <summary>An Image or the bytes of one.</summary>
        public object EditValue
        {
            get => editValue ?? Image;
            set
            {
                editValue = value;
                if (value is Image img) Image = img;
                else if (value is byte[] bytes && bytes.Length > 0) Image = Image.FromStream(new System.IO.MemoryStream(bytes));
                else Image = null;
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ApplyProperties()
        {
            switch (Properties.SizeMode)
            {
                // Squeeze maps to Zoom in this stub, so a small image is enlarged to fill the
                // control, while DevExpress's Squeeze shows an image that fits at its own size and
                // shrinks only a larger one.
                case PictureSizeMode.Zoom: case PictureSizeMode.Squeeze: SizeMode = PictureBoxSizeMode.Zoom; break;
                // StretchHorizontal and StretchVertical stretch both ways in this stub, while
                // DevExpress stretches only along the named direction.
                case PictureSizeMode.Stretch: case PictureSizeMode.StretchHorizontal: case PictureSizeMode.StretchVertical: SizeMode = PictureBoxSizeMode.StretchImage; break;
                default: SizeMode = PictureBoxSizeMode.Normal; break;
            }
        }
    }

    /// <summary>A link whose click raises OpenLink; unless handled, the link (EditValue) is opened.</summary>
    public class HyperLinkEdit : LinkLabel
    {
        private object editValue;

        public HyperLinkEdit()
        {
            Properties = new RepositoryItemHyperLinkEdit();
            Properties.OwnerEdit = this;
            Properties.Appearance.Changed += (s, e) => Properties.Appearance.ApplyTo(this);
        }

        private string toolTip;
        public RepositoryItemHyperLinkEdit Properties { get; }
        public event OpenLinkEventHandler OpenLink;
        public string ToolTip { get => toolTip; set { toolTip = value; EditorHelper.SetToolTip(this, value); } }
        /// <summary>
        /// ToolTipIconType is only stored in this stub and no icon is shown, while DevExpress shows
        /// the chosen icon in the tooltip.
        /// </summary>
        public ToolTipIconType ToolTipIconType { get; set; }
        public event EventHandler EditValueChanged;
        public UserLookAndFeel LookAndFeel => Properties.LookAndFeel;

        public object EditValue
        {
            get => editValue;
            set
            {
                editValue = value;
                Text = string.IsNullOrEmpty(Properties.Caption) ? Properties.GetDisplayText(value) : Properties.Caption;
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnLinkClicked(LinkLabelLinkClickedEventArgs e)
        {
            base.OnLinkClicked(e);
            ShowBrowser(editValue ?? Text);
        }

        public void ShowBrowser(object link)
        {
            var args = new OpenLinkEventArgs(link);
            OpenLink?.Invoke(this, args);
            Properties.RaiseOpenLink(this, args);
            if (args.Handled || args.EditValue == null) return;
            try { System.Diagnostics.Process.Start(Convert.ToString(args.EditValue)); }
            catch (Exception) { }
        }
    }

    // ---------------------------------------------------------------- split container

    public class SplitGroupPanelCollapsedEventArgs : EventArgs
    {
        public SplitGroupPanelCollapsedEventArgs(bool collapsed) { Collapsed = collapsed; }
        public bool Collapsed { get; }
    }
    public delegate void SplitGroupPanelCollapsedEventHandler(object sender, SplitGroupPanelCollapsedEventArgs e);

    /// <summary>A panel of a split container: it fills the SplitContainer's own panel.</summary>
    public class SplitGroupPanel : Panel, ISupportInitialize
    {
        private string text = "";
        private int minSize = 25;

        /// <summary>The least size of the panel in the direction of the split.</summary>
        public int MinSize
        {
            get => minSize;
            set
            {
                minSize = value;
                if (!(Parent?.Parent is SplitContainer split)) return;
                try { if (Parent == split.Panel1) split.Panel1MinSize = value; else split.Panel2MinSize = value; }
                catch (Exception) { }
            }
        }
        public override string Text { get => text; set => text = value ?? ""; }
        /// <summary>
        /// ShowCaption and Text are only stored in this stub and no caption is drawn, while
        /// DevExpress shows the panel's Text as a caption when ShowCaption is true.
        /// </summary>
        public bool ShowCaption { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout(true);
    }

    /// <summary>Two panels and a splitter. Horizontal puts them side by side; SplitterPosition is
    /// the size of the fixed panel (Panel1 unless FixedPanel is Panel2), applied once the control has room.</summary>
    public class SplitContainerControl : SplitContainer
    {
        private readonly SplitGroupPanel panel1 = new SplitGroupPanel { Name = "Panel1", Dock = DockStyle.Fill };
        private readonly SplitGroupPanel panel2 = new SplitGroupPanel { Name = "Panel2", Dock = DockStyle.Fill };

        public new SplitGroupPanel Panel1 => panel1;
        public new SplitGroupPanel Panel2 => panel2;

        private int splitterPosition = 100;
        private bool horizontal = true;
        private SplitFixedPanel fixedPanel = SplitFixedPanel.Panel1;
        private SplitCollapsePanel collapsePanel;
        private SplitPanelVisibility panelVisibility;
        private bool collapsed, applying;

        public SplitContainerControl()
        {
            Orientation = Orientation.Vertical;
            base.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            SplitterMoved += OnMoved;
            base.Panel1.Controls.Add(panel1);
            base.Panel2.Controls.Add(panel2);
        }

        public event EventHandler SplitterPositionChanged;
        public event SplitGroupPanelCollapsedEventHandler SplitGroupPanelCollapsed;
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool ShowCaption { get; set; }
        /// <summary>
        /// BorderStyle is only stored in this stub and draws no border, while DevExpress draws the
        /// container's border in the chosen style.
        /// </summary>
        public new BorderStyles BorderStyle { get; set; }

        public bool Horizontal { get => horizontal; set { horizontal = value; Orientation = value ? Orientation.Vertical : Orientation.Horizontal; ApplyPosition(); } }

        public int SplitterPosition
        {
            get => splitterPosition;
            set { splitterPosition = value; ApplyPosition(); }
        }

        public new SplitFixedPanel FixedPanel
        {
            get => fixedPanel;
            set
            {
                fixedPanel = value;
                base.FixedPanel = value == SplitFixedPanel.Panel2 ? System.Windows.Forms.FixedPanel.Panel2 : value == SplitFixedPanel.Panel1 ? System.Windows.Forms.FixedPanel.Panel1 : System.Windows.Forms.FixedPanel.None;
                ApplyPosition();
            }
        }

        public SplitCollapsePanel CollapsePanel { get => collapsePanel; set { collapsePanel = value; ApplyCollapse(); } }

        public bool Collapsed
        {
            get => collapsed;
            set
            {
                if (collapsed == value) return;
                collapsed = value;
                ApplyCollapse();
                SplitGroupPanelCollapsed?.Invoke(this, new SplitGroupPanelCollapsedEventArgs(value));
            }
        }

        public SplitPanelVisibility PanelVisibility { get => panelVisibility; set { panelVisibility = value; ApplyCollapse(); } }

        private void ApplyCollapse()
        {
            bool hide1 = panelVisibility == SplitPanelVisibility.Panel2;
            bool hide2 = !hide1 && panelVisibility == SplitPanelVisibility.Panel1;
            Panel1Collapsed = hide1;
            Panel2Collapsed = hide2;
            ApplyPosition();
        }

        private int Extent => Orientation == Orientation.Vertical ? Width : Height;

        /// <summary>A collapsed panel stays shown (its controls are created) but is sized to nothing.</summary>
        private void ApplyPosition()
        {
            int extent = Extent;
            bool zero1 = collapsed && collapsePanel == SplitCollapsePanel.Panel1, zero2 = collapsed && collapsePanel == SplitCollapsePanel.Panel2;
            try { Panel1MinSize = zero1 ? 0 : panel1.MinSize; Panel2MinSize = zero2 ? 0 : panel2.MinSize; }
            catch (Exception) { }
            int distance = zero1 ? 0 : zero2 ? extent - SplitterWidth : fixedPanel == SplitFixedPanel.Panel2 ? extent - splitterPosition - SplitterWidth : splitterPosition;
            int max = extent - Panel2MinSize - SplitterWidth;
            if (max < Panel1MinSize) return;
            distance = Math.Max(Panel1MinSize, Math.Min(max, distance));
            if (distance == SplitterDistance) return;
            applying = true;
            try { SplitterDistance = distance; }
            catch (Exception) { }
            finally { applying = false; }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ApplyPosition();
        }

        private void OnMoved(object sender, SplitterEventArgs e)
        {
            if (applying) return;
            splitterPosition = fixedPanel == SplitFixedPanel.Panel2 ? Extent - SplitterDistance - SplitterWidth : SplitterDistance;
            SplitterPositionChanged?.Invoke(this, EventArgs.Empty);
        }

    }
}
