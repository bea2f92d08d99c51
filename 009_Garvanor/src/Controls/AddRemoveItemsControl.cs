/*
 * Pairs an Add and a Remove button in a two-column table and keeps their enabled state, caption
 * and width in step with a grid's selection and two item collections. Every setter that changes
 * state, the grid's SelectionChanged event and the control's own EnabledChanged event all lead to
 * ConfigureButtons, which recomputes everything from scratch. Clicks are only passed on as the
 * AddButtonClicked and RemoveButtonClicked events, and the control itself never changes the
 * collections.
 */
using Qualara.GUI.QuickSearchGrid;
using DevExpress.XtraEditors;
using Garvanor.Properties;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Garvanor.Controls
{
	public class AddRemoveItemsControl : XtraUserControl
	{
		private QuickSearchGridView grid;

		private ICollection pickedItems;

		private ICollection availableItems;

		/// <summary>
		/// Minimum width for both buttons. The ButtonWidth setter applies it forcibly, while
		/// ConfigureButtons only ever widens the buttons.
		/// </summary>
		private int desiredButtonWidth;

		private bool showRemoveButton = true;

		private IContainer components;

		private global::DevExpress.XtraEditors.SimpleButton buttonRemove;

		private global::DevExpress.XtraEditors.SimpleButton buttonAdd;

		private TableLayoutPanel tableLayoutMain;

		[Description("If true, shows the Remove button, and tracks the number of selected items in its text. If false, hides the Remove button, and tracks the number of selected items (if needed) in the Add button's text.")]
		[DefaultValue(true)]
		public bool ShowRemoveButton
		{
			get
			{
				return showRemoveButton;
			}
			set
			{
				// Hiding Remove moves the selected-row count onto the Add caption, so the buttons
				// must be reconfigured.
				if (showRemoveButton != value)
				{
					showRemoveButton = value;
					buttonRemove.Visible = value;
					ConfigureButtons();
				}
			}
		}

		[Description("The grid whose selection events we are managing.")]
		public QuickSearchGridView Grid
		{
			get
			{
				return grid;
			}
			set
			{
				if (grid != value)
				{
					// Detaching from the old grid stops its selection changes from reconfiguring
					// this control after it is replaced.
					if (grid != null)
					{
						grid.SelectionChanged -= grid_SelectionChanged;
					}
					grid = value;
					if (grid != null)
					{
						grid.SelectionChanged += grid_SelectionChanged;
					}
					ConfigureButtons();
				}
			}
		}

		[Description("The list of items that have been picked by the user.")]
		public ICollection PickedItems
		{
			get
			{
				return pickedItems;
			}
			set
			{
				if (pickedItems != value)
				{
					pickedItems = value;
					ConfigureButtons();
				}
			}
		}

		[Description("The list of items that have been picked by the user.")]
		public ICollection AvailableItems
		{
			get
			{
				return availableItems;
			}
			set
			{
				if (availableItems != value)
				{
					availableItems = value;
					ConfigureButtons();
				}
			}
		}

		[Description("If true, Add button text property will always be \"Add...\".")]
		[DefaultValue(false)]
		public bool AddButtonNotDependOnSelectedItems { get; set; }

		[Description("Desired width of the buttons. The \"Add\" button will always be the same size, or bigger, than the \"Remove\" button.")]
		public int ButtonWidth
		{
			get
			{
				return desiredButtonWidth;
			}
			set
			{
				if (desiredButtonWidth != value)
				{
					desiredButtonWidth = value;
					SetButtonWidth(desiredButtonWidth, true);
				}
			}
		}

		[Description("Sets the height of both buttons at the same time.")]
		public int ButtonHeight
		{
			get
			{
				return buttonAdd.Height;
			}
			set
			{
				if (buttonAdd.Height != value)
				{
					buttonAdd.Height = value;
				}
				if (buttonRemove.Height != value)
				{
					buttonRemove.Height = value;
				}
			}
		}

		public event EventHandler AddButtonClicked;

		public event EventHandler RemoveButtonClicked;

		public AddRemoveItemsControl()
		{
			InitializeComponent();
			ConfigureButtons();
		}

		private void grid_SelectionChanged(object sender, EventArgs e)
		{
			ConfigureButtons();
		}

		private void ConfigureButtons()
		{
			// Both buttons start from the control's own Enabled flag, and each check below can
			// only clear it, never set it.
			bool addEnabled = base.Enabled;
			bool removeEnabled = base.Enabled;
			// The available-items count only gates Add when Remove is hidden, and a null
			// collection imposes no restriction.
			if (!ShowRemoveButton && availableItems != null)
			{
				addEnabled &= availableItems.Count > 0;
			}
			if (pickedItems != null)
			{
				removeEnabled &= pickedItems.Count > 0;
			}
			// Without a grid, captions are left as they are and only the collection checks apply.
			// Example: with Remove shown, the control enabled, 3 selected rows and a non-empty
			// picked list, Remove is enabled and reads "Remove (3)"; with 0 selected rows it is
			// disabled and the caption drops back to "Remove".
			if (grid != null)
			{
				int selectedRowCount = grid.SelectedRowCount;
				if (ShowRemoveButton)
				{
					removeEnabled &= selectedRowCount > 0;
					SetButtonText(buttonRemove, "Remove", selectedRowCount, false);
				}
				else
				{
					addEnabled &= (AddButtonNotDependOnSelectedItems || selectedRowCount > 0);
					SetButtonText(buttonAdd, "Add", selectedRowCount, true);
				}
			}
			buttonAdd.Enabled = addEnabled;
			if (ShowRemoveButton)
			{
				buttonRemove.Enabled = removeEnabled;
			}
			// Widths only grow here. The largest of the desired width and both current widths is
			// passed on, and SetButtonWidth raises the narrower button to it, so both end up
			// equal.
			SetButtonWidth(Math.Max(desiredButtonWidth, Math.Max(buttonAdd.Width, buttonRemove.Width)));
		}

		private void SetButtonText(global::DevExpress.XtraEditors.SimpleButton button, string caption, int count, bool ellipsis)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(caption);
			// When AddButtonNotDependOnSelectedItems fixes the Add caption, it is always "Add..."
			// with no count. Otherwise the count is shown only while the control is enabled and
			// the count is above zero, e.g. "Add (2)".
			if (caption != "Add" || !AddButtonNotDependOnSelectedItems)
			{
				if (base.Enabled && count > 0)
				{
					stringBuilder.Append(string.Format(" ({0})", count));
				}
				if (ellipsis && ShowRemoveButton)
				{
					stringBuilder.Append("...");
				}
			}
			else
			{
				stringBuilder.Append("...");
			}
			string text = stringBuilder.ToString();
			if (!text.Equals(button.Text))
			{
				button.Text = text;
			}
		}

		private void SetButtonWidth(int width, bool force = false)
		{
			// Force, used by the ButtonWidth setter, lets the width shrink; without it a button is
			// only widened to reach the given width.
			if (force || buttonAdd.Width < width)
			{
				buttonAdd.Width = width;
			}
			if (force || buttonRemove.Width < width)
			{
				buttonRemove.Width = width;
			}
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			OnAddButtonClicked(e);
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			OnRemoveButtonClicked(e);
		}

		protected virtual void OnAddButtonClicked(EventArgs e)
		{
			// Copying the delegate first means a handler removed between the null check and the
			// call cannot cause a null invocation.
			EventHandler addButtonClicked = AddButtonClicked;
			if (addButtonClicked != null)
			{
				addButtonClicked(this, e);
			}
		}

		protected virtual void OnRemoveButtonClicked(EventArgs e)
		{
			EventHandler removeButtonClicked = RemoveButtonClicked;
			if (removeButtonClicked != null)
			{
				removeButtonClicked(this, e);
			}
		}

		private void AddRemoveItemsControl_EnabledChanged(object sender, EventArgs e)
		{
			ConfigureButtons();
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
			buttonRemove = new global::DevExpress.XtraEditors.SimpleButton();
			buttonAdd = new global::DevExpress.XtraEditors.SimpleButton();
			tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonRemove
			// 
			this.buttonRemove.Dock = System.Windows.Forms.DockStyle.Fill;
			this.buttonRemove.Image = global::Garvanor.Properties.Resources.Remove;
			this.buttonRemove.Location = new System.Drawing.Point(86, 3);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(72, 26);
			this.buttonRemove.TabIndex = 22;
			this.buttonRemove.Text = "Remove";
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// buttonAdd
			// 
			this.buttonAdd.Dock = System.Windows.Forms.DockStyle.Fill;
			this.buttonAdd.Enabled = false;
			this.buttonAdd.Image = global::Garvanor.Properties.Resources.AddIn;
			this.buttonAdd.Location = new System.Drawing.Point(3, 3);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(77, 26);
			this.buttonAdd.TabIndex = 21;
			this.buttonAdd.Text = "Add";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// tableLayoutMain
			// 
			this.tableLayoutMain.ColumnCount = 2;
			this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutMain.Controls.Add(this.buttonRemove, 1, 0);
			this.tableLayoutMain.Controls.Add(this.buttonAdd, 0, 0);
			this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutMain.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutMain.Name = "tableLayoutMain";
			this.tableLayoutMain.RowCount = 1;
			this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutMain.Size = new System.Drawing.Size(161, 32);
			this.tableLayoutMain.TabIndex = 1;
			// 
			// AddRemoveItemsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutMain);
			this.Name = "AddRemoveItemsControl";
			this.Size = new System.Drawing.Size(161, 32);
			this.EnabledChanged += new System.EventHandler(this.AddRemoveItemsControl_EnabledChanged);
			this.tableLayoutMain.ResumeLayout(false);
			this.tableLayoutMain.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
