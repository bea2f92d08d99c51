namespace LandaNor.ExportEngine.UI.Forms
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using NorveRel.Export;
    using TorleNex.ErrorMessageController;
    using TorleNex.Common;

    /// <summary>
    /// Used to modify the parameters of an <see cref="IExportDataColumn"/>.
    /// </summary>
    [Description("Displays parameters of an IExportDataColumn.")]
    public partial class ExportDataColumnParametersForm : DevExpress.XtraEditors.XtraForm
    {
        private readonly IExportDataColumn column;
        private IExportColumnParameterUi uiInfo;
        private Control parameterControl;
        private readonly ErrorMessageController errorMessageController;

        /// <summary>
        /// Gets or sets the <see cref="IExportUiFactory"/> used by this element.
        /// </summary>
        /// <value>An instance of <see cref="IExportUiFactory"/>.</value>
        [Description("Provides UI functionality for columns.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IExportUiFactory ExportUiFactory { get; set; }

        /// <summary>
        /// Gets the column for which the parameters are being modified.
        /// </summary>
        /// <value>The <see cref="IExportDataColumn"/> for which the parameters are being modified.</value>
        [Description("Creates the proper control to manipulate the column's parameters.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IExportDataColumn Column { get { return column; } }

        /// <summary>
        /// Gets the caption for the <see cref="Column"/> which is being modified.
        /// </summary>
        /// <value>The caption for the <see cref="IExportDataColumn"/> being modified.</value>
        [Description("The caption to use for Column.")]
        public string Caption
        {
            get
            {
                if (this.ExportUiFactory == null)
                {
                    // Without a factory the raw column name is used, so the title shows the
                    // unformatted name.
                    return Column.Name;
                }
                // This call may cache a generated caption in the factory.
                return this.ExportUiFactory.GetCaption(Column);
            }
        }

        /// <summary>
        /// Instantiates a new <see cref="ExportDataColumnParametersForm"/>.
        /// </summary>
        /// <param name="column">The column for which to modify the parameters.</param>
        public ExportDataColumnParametersForm(IExportDataColumn column)
        {
            InitializeComponent();
            this.errorMessageController = new ErrorMessageController(new DevExpressHyperLinkLabel(this.hyperlinkLabelControlErrors), this, true)
            {
                AdvancedMode = false,
                ShowAdvancedCheckbox = false
            };
            this.column = column;
            // Runs in the constructor, before ExportUiFactory can be set by the caller, so the
            // title is built from the column name.
            this.UpdateTitle();
        }

        private void UpdateTitle()
        {
            this.Text = Caption + " Parameters";
        }

        private void ExportDataColumnParametersForm_Shown(object sender, EventArgs e)
        {
            // The caller has set the factory by now: the title gets the column's caption, and the
            // column's editor is built, given its parameters and put above the buttons.
            this.UpdateTitle();
            this.uiInfo = this.ExportUiFactory?.GetParametersUi(this.column);
            if (this.uiInfo == null)
            {
                return;
            }
            this.parameterControl = this.uiInfo.CreateControl();
            this.uiInfo.SetValue(this.parameterControl, this.column.Parameters);
            this.parameterControl.Dock = DockStyle.Fill;
            this.tableLayoutMain.Controls.Add(this.parameterControl, 0, 0);
            this.tableLayoutMain.SetColumnSpan(this.parameterControl, 2);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Set before reading the value; if GetValue throws, the result is already OK but the
            // column is left unchanged and the form stays open.
            this.DialogResult = DialogResult.OK;
            // uiInfo and parameterControl are set when the form is shown.
            column.Parameters = uiInfo.GetValue(parameterControl);
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
