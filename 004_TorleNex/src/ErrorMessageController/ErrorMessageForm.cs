/*
 * A dialog lists error messages in a grid or, when there is exactly one and
 * DisplaySingleErrorInGrid is off, as formatted text in a large text box. Properties and Init fill
 * the errorMessages list, which is handed to the grid and rendered to text, and
 * CheckSingleErrorDisplay then collapses whichever table row is unused. The Advanced checkbox
 * drives advancedMode, which switches the grid's advanced fields, adds the description to the
 * single-error text and resizes the form between full and half height. On Shown, saved GUI state
 * is restored and the layout checks are re-run; on closing, state is saved, with only the advanced
 * flag stored as a string.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using DevExpress.XtraEditors;

namespace TorleNex.ErrorMessageController
{
    [Description("Displays error messages to the user")]
    public class ErrorMessageForm : XtraForm, ISavedStateProvider
    {
        /// <summary>
        /// Used at construction and whenever FormTitle is given a null or empty value.
        /// </summary>
        private const string DEFAULT_FORM_TITLE = "Error(s) Detected";

        bool showHideAndCloseButton;

        bool displaySingleErrorInGrid;

        /// <summary>
        /// The same instance is always kept; setters and Init change its contents and pass this
        /// list to the grid control.
        /// </summary>
        readonly IList<IErrorMessage> errorMessages;

        /// <summary>
        /// Both are taken from the designer height in the constructor; for a form height of 480,
        /// shortHeight is 240 and normalHeight is 480.
        /// </summary>
        readonly int shortHeight;
        readonly int normalHeight;

        bool advancedMode;

        /// <summary>
        /// Holds whatever state was last restored, so it can be written back unchanged while the
        /// advanced checkbox is hidden.
        /// </summary>
        object previousState;

        private IContainer components;
        private TableLayoutPanel tableLayoutMain;
        private CheckEdit checkEditAdvanced;
        private SimpleButton buttonClose;
        private SimpleButton buttonHide;
        private SimpleButton buttonCopy;
        private ErrorInfoGridControl errorInfoGridControl;
        private Qualara.GUI.HugeTextBox.HugeTextBox hugeTextSingleError;

        /// <summary>
        /// The fields to show in the grid.
        /// </summary>
        [Description("The fields to show in the grid.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IList<FieldInfo> Fields
        {
            get
            {
                return errorInfoGridControl.Fields;
            }
            set
            {
                errorInfoGridControl.Fields = value;
            }
        }

        /// <summary>
        /// If true, advanced checkbox is visible, otherwise it is not visible and user can't hide the advanced fields.
        /// </summary>
        [Description("If true, advanced checkbox is visible, otherwise it is not visible and user can't hide the advanced fields.")]
        public bool ShowAdvancedCheckbox
        {
            get
            {
                return checkEditAdvanced.Visible;
            }
            set
            {
                checkEditAdvanced.Visible = value;
                // Re-applies the current advanced mode to the grid and text, and resizes the form.
                CheckShowAdvancedFields();
            }
        }

        /// <summary>
        /// Whether or not to show the Hide and close button
        /// </summary>
        [Description("Whether or not to show the Hide and close button")]
        [System.ComponentModel.DefaultValue(false)]
        public bool ShowHideAndCloseButton
        {
            get { return showHideAndCloseButton; }
            set
            {
                if (showHideAndCloseButton == value) return;
                showHideAndCloseButton = value;
                CheckShowHideAndClose();
            }
        }

        /// <summary>
        /// The caption to show in the title bar.
        /// </summary>
        [Description("The caption to show in the title bar.")]
        public string FormTitle
        {
            get
            {
                return Text;
            }
            set
            {
                Text = !string.IsNullOrEmpty(value) ? value : DEFAULT_FORM_TITLE;
            }
        }

        /// <summary>
        /// If true and there is only one error the error will be displayed in a grid, 
        /// otherwise details will be shown in a series of controls on the error form.
        /// </summary>
        [Description("If true and there is only one error the error will be displayed in a grid, otherwise details will be shown in a series of controls on the error form.")]
        public bool DisplaySingleErrorInGrid
        {
            get { return displaySingleErrorInGrid; }
            set
            {
                if (Equals(displaySingleErrorInGrid, value)) return;
                displaySingleErrorInGrid = value;
                CheckSingleErrorDisplay();
            }
        }

        /// <summary>
        /// A list of the error messages to display in the grid.
        /// </summary>
        [Description("A list of the error messages to display in the grid.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IList<IErrorMessage> ErrorMessages
        {
            get
            {
                // Returns a copy, so changing the returned list does not change what the form
                // shows.
                return errorMessages.ToList();
            }
            set
            {
                // Replaces rather than appends; a null value leaves the list empty.
                errorMessages.Clear();
                if (value != null) errorMessages.AddRange(value);
                // Refreshes the single-error text, the grid and the row layout together.
                OnErrorMessagesChanged();
            }
        }

        public bool AdvancedMode
        {
            get
            {
                return advancedMode;
            }
            set
            {
                if (advancedMode == value) return;
                advancedMode = value;
                // Changing the checkbox raises its CheckedChanged handler, which applies the grid
                // mode and resizing.
                checkEditAdvanced.Checked = value;
            }
        }


        public ErrorMessageForm()
        {
            errorMessages = new List<IErrorMessage>();
            InitializeComponent();

            // Read before anything else resizes the form, so both values reflect the designer
            // size.
            shortHeight = Height / 2;
            normalHeight = Height;

            FormTitle = DEFAULT_FORM_TITLE;
            // The field is already false, so the setter returns early and does not call
            // CheckShowHideAndClose; the Shown handler applies that layout.
            ShowHideAndCloseButton = false;
        }

        /// <summary>
        /// Messages are appended to any already held, not replaced. The single-error text is filled
        /// in later by CheckShowAdvancedFields, which the Shown handler calls.
        /// </summary>
        public void Init(bool showAdvancedCheckBox, bool advanced, bool displaySingleErrorInGrid,
            IList<IErrorMessage> errorMessage, IList<FieldInfo> fields, bool showHideAndCloseButton, string formTitle)
        {
            FormTitle = formTitle;
            Fields = fields;
            ShowHideAndCloseButton = showHideAndCloseButton;
            // Assigned to the field, bypassing the setter, because CheckSingleErrorDisplay is
            // called below once the messages are in place.
            this.displaySingleErrorInGrid = displaySingleErrorInGrid;

            errorMessages.AddRange(errorMessage);
            errorInfoGridControl.ErrorMessages = errorMessages;

            CheckSingleErrorDisplay();

            checkEditAdvanced.Visible = showAdvancedCheckBox;
            // Run after the checkbox visibility is set, so the checkbox state and the grid follow
            // the requested mode.
            AdvancedMode = advanced;
        }

        private IErrorMessage GetSingleError()
        {
            if (errorMessages.Count > 0)
            {
                return errorMessages[0];
            }
            return null;
        }

        private void OnErrorMessagesChanged()
        {
            hugeTextSingleError.Text = GetSingleErrorMessageText();
            errorInfoGridControl.ErrorMessages = errorMessages;
            CheckSingleErrorDisplay();
        }

        /// <summary>
        /// Row 0 holds the grid and row 1 the text box. The hidden control's row gets an absolute
        /// height of 0; the shown one is the only percent row, so it takes all space left above the
        /// buttons. With one error and the flag false, the text box is shown.
        /// </summary>
        private void CheckSingleErrorDisplay()
        {
            if (errorMessages.Count == 1 && !displaySingleErrorInGrid)
            {
                errorInfoGridControl.Visible = false;
                tableLayoutMain.RowStyles[0].SizeType = SizeType.Absolute;
                tableLayoutMain.RowStyles[0].Height = 0;

                hugeTextSingleError.Visible = true;
                tableLayoutMain.RowStyles[1].SizeType = SizeType.Percent;
                tableLayoutMain.RowStyles[1].Height = 50F;
            }
            else
            {
                errorInfoGridControl.Visible = true;
                tableLayoutMain.RowStyles[0].SizeType = SizeType.Percent;
                tableLayoutMain.RowStyles[0].Height = 50F;

                hugeTextSingleError.Visible = false;
                tableLayoutMain.RowStyles[1].SizeType = SizeType.Absolute;
                tableLayoutMain.RowStyles[1].Height = 0;
            }
        }

        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            // Matches the button's designer DialogResult; the button is also the CancelButton, so
            // Esc closes with Cancel.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonHide_Click(object sender, System.EventArgs e)
        {
            // Ignore lets the caller tell Hide and Close apart from a plain Close.
            DialogResult = DialogResult.Ignore;
            Close();
        }

        private void buttonCopy_Click(object sender, System.EventArgs e)
        {
            // Uses the same condition as CheckSingleErrorDisplay, so whichever control is visible
            // is what gets copied.
            if (errorMessages.Count != 1 || displaySingleErrorInGrid)
            {
                errorInfoGridControl.CopyToClipBoard();
            }
            else
            {
                GuiUtils.CopyTextToClipboard(hugeTextSingleError.Text);
            }
        }

        private void checkEditAdvanced_CheckedChanged(object sender, System.EventArgs e)
        {
            // Keeps the field in step when the user clicks the checkbox.
            advancedMode = checkEditAdvanced.Checked;
            CheckShowAdvancedFields();
        }

        private void CheckShowAdvancedFields()
        {
            if (advancedMode)
            {
                errorInfoGridControl.ShowAdvancedFields = true;
                errorInfoGridControl.ShowGridAdvancedMode = true;
            }
            else
            {
                errorInfoGridControl.ShowAdvancedFields = false;
                errorInfoGridControl.ShowGridAdvancedMode = false;
            }
            hugeTextSingleError.Text = GetSingleErrorMessageText();
            ResizeToFitContent();
        }

        private void CheckShowHideAndClose()
        {
            if (showHideAndCloseButton)
            {
                buttonHide.Visible = true;
                // Column 3 holds the Hide button; when it is hidden, a zero width keeps the empty
                // column from taking space.
                tableLayoutMain.ColumnStyles[3].SizeType = SizeType.AutoSize;
            }
            else
            {
                buttonHide.Visible = false;
                tableLayoutMain.ColumnStyles[3].SizeType = SizeType.Absolute;
                tableLayoutMain.ColumnStyles[3].Width = 0;
            }
        }

        /// <summary>
        /// Resizes only when the height is not already near the target, with a tolerance of a fifth
        /// of normalHeight. With normalHeight 480 and shortHeight 240, leaving advanced mode at 480
        /// gives 480 &lt;= 336 false, so the form drops to 240; entering advanced at 240 gives 240
        /// &gt;= 384 false, so it grows to 480. A height of 400 in advanced mode is left as it is.
        /// </summary>
        private void ResizeToFitContent()
        {
            int newHeight = Height;
            if (!advancedMode)
            {
                if (IsFormShort())
                {
                    Size = new Size(Width, newHeight);
                    return;
                }
                newHeight = shortHeight;
            }
            else
            {
                if (IsFormTall())
                {
                    Size = new Size(Width, newHeight);
                    return;
                }
                newHeight = normalHeight;
            }
            Size = new Size(Width, newHeight);
        }


        private bool IsFormShort()
        {
            // True when the height is within a fifth of normalHeight above shortHeight.
            return Height <= shortHeight + normalHeight / 5;
        }

        private bool IsFormTall()
        {
            // True when the height is no more than a fifth of normalHeight below normalHeight.
            return Height >= normalHeight - normalHeight / 5;
        }

        private void ErrorMessageForm_Shown(object sender, System.EventArgs e)
        {
            // Restoring runs first, so a saved advanced flag is in place before the checks below
            // apply it.
            GuiState.RestoreState(this);
            CheckShowAdvancedFields();
            CheckSingleErrorDisplay();
            CheckShowHideAndClose();
        }

        private string GetSingleErrorMessageText()
        {
            var singleError = GetSingleError();
            if (singleError == null) return string.Empty;

            // Produces "Severity: Message"; in advanced mode the description follows after a blank
            // line.
            var text = string.Format("{0}: {1}", singleError.Severity, singleError.Message);
            if (advancedMode)
            {
                text += System.Environment.NewLine + System.Environment.NewLine +
                        singleError.Description;
            }
            return text;
        }

        /// <summary>
        /// Always reports success. While the checkbox is hidden, the earlier restored state is
        /// passed back, so saving does not overwrite the stored value.
        /// </summary>
        public bool CollectControlState(out object state)
        {
            if (!ShowAdvancedCheckbox)
            {
                state = previousState;
                return true;
            }
            state = advancedMode.ToString();
            return true;
        }

        public void RestoreControlState(object state)
        {
            previousState = state;
            if (!ShowAdvancedCheckbox) return;
            // Non-string, empty or unparsable state is ignored and the current mode is kept.
            string stateString = state as string;
            if (string.IsNullOrEmpty(stateString)) return;
            bool st;
            if (!bool.TryParse(stateString, out st)) return;
            // A stored true turns advanced mode on, but a stored false cannot turn off a mode
            // already set through Init or AdvancedMode.
            bool val = st || advancedMode;
            checkEditAdvanced.Checked = val;
            advancedMode = val;
        }

        private void ErrorMessageForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Saves on every close, whichever button or route closed the form.
            GuiState.SaveState(this);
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
            this.components = new System.ComponentModel.Container();
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.checkEditAdvanced = new DevExpress.XtraEditors.CheckEdit();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.buttonHide = new DevExpress.XtraEditors.SimpleButton();
            this.buttonCopy = new DevExpress.XtraEditors.SimpleButton();
            this.errorInfoGridControl = new ErrorInfoGridControl();
            this.hugeTextSingleError = new Qualara.GUI.HugeTextBox.HugeTextBox();
            this.tableLayoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditAdvanced.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.ColumnCount = 5;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.Controls.Add(this.checkEditAdvanced, 0, 2);
            this.tableLayoutMain.Controls.Add(this.buttonClose, 4, 2);
            this.tableLayoutMain.Controls.Add(this.buttonHide, 3, 2);
            this.tableLayoutMain.Controls.Add(this.buttonCopy, 2, 2);
            this.tableLayoutMain.Controls.Add(this.errorInfoGridControl, 0, 0);
            this.tableLayoutMain.Controls.Add(this.hugeTextSingleError, 0, 1);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutMain.Name = "tableLayoutMain";
            this.tableLayoutMain.RowCount = 3;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.Size = new System.Drawing.Size(584, 441);
            this.tableLayoutMain.TabIndex = 0;
            // 
            // checkEditAdvanced
            // 
            this.checkEditAdvanced.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkEditAdvanced.Location = new System.Drawing.Point(3, 417);
            this.checkEditAdvanced.Name = "checkEditAdvanced";
            this.checkEditAdvanced.Properties.Caption = "Advanced";
            this.checkEditAdvanced.Size = new System.Drawing.Size(75, 19);
            this.checkEditAdvanced.TabIndex = 0;
            this.checkEditAdvanced.CheckedChanged += new System.EventHandler(this.checkEditAdvanced_CheckedChanged);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(507, 415);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(74, 23);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonHide
            // 
            this.buttonHide.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonHide.Location = new System.Drawing.Point(398, 415);
            this.buttonHide.Name = "buttonHide";
            this.buttonHide.Size = new System.Drawing.Size(103, 23);
            this.buttonHide.TabIndex = 2;
            this.buttonHide.Text = "Hide and Close";
            this.buttonHide.Click += new System.EventHandler(this.buttonHide_Click);
            // 
            // buttonCopy
            // 
            this.buttonCopy.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonCopy.Location = new System.Drawing.Point(318, 415);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Size = new System.Drawing.Size(74, 23);
            this.buttonCopy.TabIndex = 3;
            this.buttonCopy.Text = "Copy";
            this.buttonCopy.Click += new System.EventHandler(this.buttonCopy_Click);
            // 
            // errorInfoGridControl
            // 
            this.tableLayoutMain.SetColumnSpan(this.errorInfoGridControl, 5);
            this.errorInfoGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.errorInfoGridControl.Location = new System.Drawing.Point(3, 3);
            this.errorInfoGridControl.Name = "errorInfoGridControl";
            this.errorInfoGridControl.ShowGridAdvancedMode = true;
            this.errorInfoGridControl.Size = new System.Drawing.Size(578, 200);
            this.errorInfoGridControl.TabIndex = 4;
            // 
            // hugeTextSingleError
            // 
            this.tableLayoutMain.SetColumnSpan(this.hugeTextSingleError, 5);
            this.hugeTextSingleError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hugeTextSingleError.Font = new System.Drawing.Font("Courier New", 11F);
            this.hugeTextSingleError.Location = new System.Drawing.Point(3, 209);
            this.hugeTextSingleError.Name = "hugeTextSingleError";
            this.hugeTextSingleError.Size = new System.Drawing.Size(578, 200);
            this.hugeTextSingleError.TabIndex = 5;
            // 
            // ErrorMessageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(584, 441);
            this.Controls.Add(this.tableLayoutMain);
            this.Name = "ErrorMessageForm";
            this.ShowIcon = false;
            this.Text = "Error Messages";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ErrorMessageForm_FormClosing);
            this.Shown += new System.EventHandler(this.ErrorMessageForm_Shown);
            this.tableLayoutMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.checkEditAdvanced.Properties)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
