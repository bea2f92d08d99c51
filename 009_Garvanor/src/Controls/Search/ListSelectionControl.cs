/*
 * A WinForms user control that shows the labels of its selected values in a read-only text box; a
 * "..." button opens a modal list form to change the selection, and an optional Clear button
 * resets it. The current values live in SelectedValues, and every change goes through
 * SetSelectedValues, which compares, refills, falls back to DefaultValue when empty, rewrites the
 * text and raises ItemsSelected. Saved state is the selected labels joined with '|'. Restoring
 * keeps those labels in labelsToRestore until Items holds at least one item, so
 * RestoreControlState may run before or after Items is assigned.
 */
namespace Garvanor.Controls.Search
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Globalization;
  using System.Linq;
  using System.Windows.Forms;
  using Qualara;
  using Qualara.Collections.Generic;
  using Qualara.Common;
  using Qualara.GUI;
  using Qualara.Threading;

  using NorveRel.CommonModels;
  using NorveRel.Search;
  using JetBrains.Annotations;

  using Garvanor.Forms.Search;

  [Description("A textbox with a button next to it; clicking the button opens up a list selection form")]
  public class ListSelectionControl : DevExpress.XtraEditors.XtraUserControl, ISavedStateProvider
  {
    private string emptyText;
    private IList<IDropdownItem> allItems;
    private object defaultValue;
    /// <summary>
    /// False only while RestoreSelectedValues(IList) runs, so a restored selection raises no
    /// ItemsSelected.
    /// </summary>
    private bool fireSelectionEvent;
    private const string LIST_JOINER = ", ";
    /// <summary>
    /// Used both to join labels in CollectControlState and to split them in RestoreControlState.
    /// </summary>
    private static readonly char[] SAVE_SEP = {'|'};
    /// <summary>
    /// Labels still waiting to be mapped to values; non-null means a restore is pending until Items
    /// is non-empty.
    /// </summary>
    private string[] labelsToRestore;

    public ListSelectionControl()
    {
      // Created before anything else because SetSelectedValues clears and refills SelectedValues
      // in place, so it must not be null.
      allItems = new List<IDropdownItem>();
      SelectedValues = new List<object>();
      this.MultiSelect = true;
      this.InitializeComponent();
      this.fireSelectionEvent = true;
      this.Title = "Options";
      this.emptyText = string.Empty;
    }

    /// <summary>
    /// The title of the popup form
    /// </summary>
    [Description("The title of the popup form")]
    public string Title { get; set; }

    /// <summary>
    /// Returns a list with one entry for each selected value of type T
    /// </summary>
    /// <returns></returns>
    public virtual IList<T> GetSelectedValues<T>()
    {
      ICollection<object> values = this.SelectedValues;
      // OfType filters by type and drops nulls, e.g. values {1, "a", 2} with T = int give [1, 2].
      return values == null ? null : values.OfType<T>().ToList();
    }

    /// <summary>
    /// If true, show the "Clear" button next to the "..." button
    /// </summary>
    [Description("If true, show the \"Clear\" button next to the \"...\" button")]
    [DefaultValue(false)]
    public bool ShowClearButton
    {
      get
      {
        return buttonClear.Visible;
      }
      set
      {
        buttonClear.Visible = value;
      }
    }

    /// <summary>
    /// Clears the current selection, and resets it to the default value.
    /// If DefaultValue is null, clears the current selection.
    /// </summary>
    public void ClearSelection()
    {
      // Passing null still ends with the default when one exists, since SetSelectedValues adds it
      // to an empty selection.
      if (this.DefaultValue == null)
      {
        this.SelectValues<object>(null);
      }
      else
      {
        this.SelectValues(new[] {this.DefaultValue});
      }
    }

    /// <summary>
    /// The text to show when the selection is empty; default is just the empty string
    /// </summary>
    [Description("The text to show when the selection is empty; default is just the empty string")]
    [DefaultValue("")]
    public string EmptyText
    {
      get
      {
        return this.emptyText;
      }
      set
      {
        // Skips the text refresh when the value is unchanged.
        if (!Equals(this.emptyText, value))
        {
          this.emptyText = value;
          this.UpdateText();
        }
      }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool SpinnerVisible
    {
      get
      {
        return this.Spinner.Visible;
      }
      set
      {
        this.Spinner.Visible = value;
      }
    }

    /// <summary>
    /// Selects the specified values in the list.
    /// </summary>
    /// <param name="values"></param>
    public void SelectValues<T>(ICollection<T> values)
    {
      ICollection selectedValues = null;
      if (values != null)
      {
        // A collection that already implements non-generic ICollection (such as List<T>) is passed
        // as is; any other is copied into a list.
        selectedValues = values as ICollection ?? values.ToList();
      }
      this.SetSelectedValues(selectedValues, true);
    }

    /// <summary>
    /// The list of all items; will be displayed in the popup form.
    /// </summary>
    [Description("The list of all items; will be displayed in the popup form.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [NotNull]
    public virtual IList<IDropdownItem> Items
    {
      get
      {
        return this.allItems;
      }
      set
      {
        if (ReferenceEquals(this.allItems, value))
        {
          return;
        }
        List<object> selection = null;
        // Computed before allItems is replaced: only the values that match an item's Value in the
        // new list survive, e.g. selected {1, 3} with new item values {1, 2} leaves {1}. Skipped
        // while a restore is pending, because the saved labels take precedence.
        if (value != null && this.labelsToRestore == null)
        {
          selection =
            this.GetSelectedValues<object>()
              .Where(v => value.Any(item => object.Equals(item.Value, v)))
              .ToList();
        }
        this.allItems = value;

        if (this.labelsToRestore != null)
        {
          this.RestoreSelectedValues();
        }
        else if (selection != null)
        {
          // If no value survived, SetSelectedValues falls back to DefaultValue.
          this.SetSelectedValues(selection, true);
        }
        // The labels shown come from the items, so the text is written again even when the
        // selection stays as it was (a restored selection equal to the default, say).
        this.UpdateText();
      }
    }

    protected virtual ICollection<object> SelectedValues { get; set; }

    /// <summary>
    /// This value will be selected if no others are.
    /// </summary>
    [Description("This value will be selected if no others are.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object DefaultValue
    {
      get
      {
        return this.defaultValue;
      }
      set
      {
        // On object, == compares references, so a newly boxed value equal to the old one still
        // counts as a change.
        if (this.defaultValue == value)
        {
          return;
        }
        this.defaultValue = value;
        // The default is applied only to an empty selection; an existing one is kept. A null
        // default here adds nothing, since SetSelectedValues drops nulls.
        if ((this.SelectedValues == null ? 0 : this.SelectedValues.Count) == 0)
        {
          this.SelectValues(new[] {this.defaultValue});
        }
      }
    }

    /// <summary>
    /// Turns multiple selection in the popup form on or off
    /// </summary>
    [Description("Turns multiple selection in the popup form on or off")]
    [DefaultValue(true)]
    public bool MultiSelect { get; set; }

    /// <summary>
    /// Fires when new items are selected in this control, either programmatically or by the user.
    /// </summary>
    [Description("Fires when new items are selected in this control, either programmatically or by the user.")]
    public event EventHandler ItemsSelected;

    protected virtual void SetSelectedValues(ICollection newSelectedValues, bool fireEvents)
    {
      // The same collection object is treated as no change.
      if (ReferenceEquals(SelectedValues, newSelectedValues))
      {
        return;
      }
      // Only an element-wise difference refills the selection, updates the text and fires the
      // event; an equal selection raises nothing even with fireEvents set.
      if (!(SelectedValues.SafeSequenceEqual(QualaraUtil.CastEnumerable<object>(newSelectedValues))))
      {
        this.SelectedValues.Clear();
        if (newSelectedValues != null)
        {
          // OfType<object> drops null entries.
          this.SelectedValues.AddRange(newSelectedValues.OfType<object>());
        }

        // if no values are selected, just use our default
        if (this.SelectedValues.Count == 0 && this.defaultValue != null)
        {
          // Once a default exists, this method never leaves the selection empty.
          this.SelectedValues.Add(this.defaultValue);
        }
        this.UpdateText();
        if (fireEvents)
        {
          this.OnItemsSelected(new EventArgs());
        }
      }
    }

    /// <summary>
    /// Shows the popup form for this list.
    /// </summary>
    public virtual DialogResult ShowPopupForm()
    {
      // Current state is handed to an overridable factory so subclasses can supply another form.
      Form form = CreatePopupForm(this.Title, this.allItems, this.SelectedValues, this.DefaultValue, this.MultiSelect);
      if (form == null)
      {
        // No form is treated like a cancelled dialog.
        return DialogResult.Cancel;
      }
      // The form is disposed on leaving this block, so the values are read from it inside.
      using (form)
      {
        DialogResult result = form.ShowDialog();
        if (result == DialogResult.OK)
        {
          // Only OK applies the dialog's selection; any other result leaves it untouched.
          ICollection values = ExtractSelectedValues(form);
          this.SetSelectedValues(values, true);
        }
        return result;
      }
    }

    protected virtual Form CreatePopupForm(string title, IList<IDropdownItem> allItems2, ICollection<object> selectedValues2, object defaultValue2, bool multiSelect)
    {
      // Null lists are replaced with empty ones before being passed to the form.
      var form = new SearchOptionBrowseForm(title, allItems2 ?? new List<IDropdownItem>(),
                                            selectedValues2 ?? new List<object>(), defaultValue2);
      if (!multiSelect)
      {
        form.SelectionMode = SelectionMode.One;
      }
      return form;
    }

    protected virtual ICollection ExtractSelectedValues(Form form)
    {
      // The cast relies on the form coming from CreatePopupForm, so overriding one of the two
      // means overriding the other.
      return ((SearchOptionBrowseForm) form).GetSelectedValues();
    }

    private void buttonSelect_Click(object sender, EventArgs e)
    {
      this.ShowPopupForm();
    }

    private void buttonClear_Click(object sender, EventArgs e)
    {
      ClearSelection();
    }

    protected void UpdateText()
    {
      // Routes DoUpdateText through the UIThread helper.
      this.UIThread(this.DoUpdateText);
    }

    /// <summary>
    /// Updates the text - not thread safe (but you can use UpdateText instead)
    /// </summary>
    private void DoUpdateText()
    {
      // Writing the text always hides the spinner, so a visible spinner lasts until the next
      // update.
      this.Spinner.Visible = false;
      if (this.SelectedValues == null || this.SelectedValues.Count <= 0)
      {
        this.TextBox.Text = this.emptyText;
        return;
      }
      // For example, labels "Red" and "Blue" give "Red, Blue".
      this.TextBox.Text = QualaraUtil.JoinString(this.CollectSelectedLabels(), LIST_JOINER);
    }

    protected virtual IEnumerable<string> CollectSelectedLabels()
    {
      // Display labels default to the saved labels; subclasses can change either one separately.
      return this.CollectSelectedValues();
    }

    /// <summary>
    /// Fires events (i.e. ItemsSelected) when a new selection is made.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnItemsSelected(EventArgs e)
    {
      if (!this.fireSelectionEvent)
      {
        return;
      }
      if (this.ItemsSelected != null)
      {
        this.ItemsSelected(this, e);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Saves the current control settings into an object; the caller is expected to serialize
    /// this object into a suitable format that the control can later restore itself from
    /// with "RestoreControlState"
    /// </summary>
    /// <param name="state"> </param>
    public bool CollectControlState(out object state)
    {
      // An empty selection saves an empty string, which splitting with RemoveEmptyEntries turns
      // into no labels, leading to the default on restore.
      if (this.SelectedValues == null || this.SelectedValues.Count == 0)
      {
        state = string.Empty;
      }
      else
      {
        // For example, labels "Red" and "Blue" save as "Red|Blue".
        state = QualaraUtil.JoinString(this.CollectSelectedValues(), SAVE_SEP[0].ToString(CultureInfo.InvariantCulture));
      }
      // The result is always false; the state is carried in the out parameter.
      return false;
    }

    protected virtual IEnumerable<string> CollectSelectedValues()
    {
      // Labels come from the items in allItems that SearchUtils.FilterSelectedItems pairs with
      // SelectedValues.
      return SearchUtils.FilterSelectedItems(this.allItems, this.SelectedValues).Select(s => s.Label);
    }

    /// <summary>
    /// Restores the current control settings from an object saved previously,
    /// by using "CollectControlState".
    /// </summary>
    /// <param name="state"></param>
    public void RestoreControlState(object state)
    {
      var s = state as string;
      // A state that is not a string is treated as null, which drops any pending restore and
      // leaves the selection as it is.
      this.RestoreSelectedValues(s == null ? null : s.Split(SAVE_SEP, StringSplitOptions.RemoveEmptyEntries));
    }

    protected virtual void RestoreSelectedValues(IList<string> restoredSelectedValues)
    {
      if (restoredSelectedValues == null)
      {
        this.labelsToRestore = null;
        return;
      }
      // An array is reused; any other list is copied.
      this.labelsToRestore = restoredSelectedValues as string[] ?? (restoredSelectedValues == null ? null : restoredSelectedValues.ToArray());
      try
      {
        // The flag turns events off for the restore and is set back in finally even if the restore
        // throws; SetSelectedValues still asks for events, but OnItemsSelected returns early.
        this.fireSelectionEvent = false;
        this.RestoreSelectedValues();
      }
      catch
      {
        // no worries
      }
      finally
      {
        this.fireSelectionEvent = true;
      }
    }

    private void RestoreSelectedValues()
    {
      // With no items yet, labelsToRestore stays set, and the Items setter calls this again once
      // items arrive.
      if (this.allItems == null || this.allItems.Count < 1)
      {
        return;
      }
      if (this.labelsToRestore == null || this.labelsToRestore.Length < 1)
      {
        if (this.DefaultValue != null)
        {
          // Set directly rather than through SetSelectedValues, so no event fires. With no
          // DefaultValue, the current selection stays.
          this.SelectedValues.Clear();
          this.SelectedValues.Add(this.DefaultValue);
        }
        this.UpdateText();
        this.labelsToRestore = null;
        return;
      }
      // Matches by label, in allItems order. Unknown labels are ignored, and every item that
      // shares a matching label is selected, e.g. items A=1, B=2, C=3 with labels ["C", "A"] give
      // [1, 3].
      var selectedValues = this.allItems.Where(item => this.labelsToRestore.Contains(item.Label))
                                   .Select(item => item.Value)
                                   .ToList<object>();
      this.SetSelectedValues(selectedValues, true);
      // Cleared once applied, so a later Items change keeps the current selection
      // instead of restoring again.
      this.labelsToRestore = null;
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.buttonSelect = new DevExpress.XtraEditors.SimpleButton();
      this.TextBox = new TorleNex.DevEx.TextBoxEx();
      this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
      this.buttonClear = new DevExpress.XtraEditors.SimpleButton();
      this.Spinner = new Qualara.GUI.TransparentSpinnerControl();
      ((System.ComponentModel.ISupportInitialize)(this.TextBox.Properties)).BeginInit();
      this.layoutMain.SuspendLayout();
      this.SuspendLayout();
      // 
      // buttonSelect
      // 
      this.buttonSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonSelect.Location = new System.Drawing.Point(274, 3);
      this.buttonSelect.Name = "buttonSelect";
      this.buttonSelect.Size = new System.Drawing.Size(25, 20);
      this.buttonSelect.TabIndex = 1;
      this.buttonSelect.Text = "...";
      this.buttonSelect.ToolTip = "Select";
      this.buttonSelect.Click += new System.EventHandler(this.buttonSelect_Click);
      // 
      // TextBox
      // 
      this.TextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.TextBox.Location = new System.Drawing.Point(3, 3);
      this.TextBox.Name = "TextBox";
      this.TextBox.Properties.ReadOnly = true;
      this.TextBox.Size = new System.Drawing.Size(265, 20);
      this.TextBox.TabIndex = 0;
      // 
      // layoutMain
      // 
      this.layoutMain.ColumnCount = 3;
      this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.layoutMain.Controls.Add(this.TextBox, 0, 0);
      this.layoutMain.Controls.Add(this.buttonSelect, 1, 0);
      this.layoutMain.Controls.Add(this.buttonClear, 2, 0);
      this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.layoutMain.Location = new System.Drawing.Point(0, 0);
      this.layoutMain.Name = "layoutMain";
      this.layoutMain.RowCount = 1;
      this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.layoutMain.Size = new System.Drawing.Size(344, 29);
      this.layoutMain.TabIndex = 2;
      // 
      // buttonClear
      // 
      this.buttonClear.Location = new System.Drawing.Point(305, 3);
      this.buttonClear.Name = "buttonClear";
      this.buttonClear.Size = new System.Drawing.Size(36, 20);
      this.buttonClear.TabIndex = 2;
      this.buttonClear.Text = "Clear";
      this.buttonClear.ToolTip = "Clear";
      this.buttonClear.Visible = false;
      this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
      // 
      // Spinner
      // 
      this.Spinner.BackColor = System.Drawing.Color.Transparent;
      this.Spinner.BladeThickness = 1;
      this.Spinner.Dock = System.Windows.Forms.DockStyle.Fill;
      this.Spinner.FirstBladeColor = System.Drawing.Color.Black;
      this.Spinner.InnerRadius = 5;
      this.Spinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
      this.Spinner.Location = new System.Drawing.Point(0, 0);
      this.Spinner.Name = "Spinner";
      this.Spinner.OuterRadius = 11;
      this.Spinner.Size = new System.Drawing.Size(344, 29);
      this.Spinner.TabIndex = 3;
      this.Spinner.Text = "transparentSpinnerControl1";
      this.Spinner.Visible = false;
      // 
      // ListSelectionControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.Spinner);
      this.Controls.Add(this.layoutMain);
      this.Name = "ListSelectionControl";
      this.Size = new System.Drawing.Size(344, 29);
      ((System.ComponentModel.ISupportInitialize)(this.TextBox.Properties)).EndInit();
      this.layoutMain.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

    private DevExpress.XtraEditors.SimpleButton buttonSelect;
    /// <summary>
    /// Read-only at design time; its text is written only by DoUpdateText.
    /// </summary>
    protected TorleNex.DevEx.TextBoxEx TextBox;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TableLayoutPanel layoutMain;
    private DevExpress.XtraEditors.SimpleButton buttonClear;
    /// <summary>
    /// Docked to fill the control above the layout; it is hidden again by every text update.
    /// </summary>
    protected TransparentSpinnerControl Spinner;
  }
}
