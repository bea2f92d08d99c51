namespace Garvanor.Controls.NGS
{
    partial class VariantCompareControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle columnHeaderStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle defaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle rowHeaderStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.radioRefGenome = new System.Windows.Forms.RadioButton();
            this.radioGenotype = new System.Windows.Forms.RadioButton();
            this.checkVariantsOnly = new System.Windows.Forms.CheckBox();
            this.checkBoxAssociation = new System.Windows.Forms.CheckBox();
            this.checkHideReference = new System.Windows.Forms.CheckBox();
            this.splitContainerMain = new System.Windows.Forms.SplitContainer();
            this.panelTop = new System.Windows.Forms.Panel();
            this.layoutTop = new System.Windows.Forms.TableLayoutPanel();
            this.fieldSessionSaver = new Qualara.GUI.QuickSearchGrid.DataSourceSessionSaver();
            this.groupBoxDisplay = new System.Windows.Forms.GroupBox();
            this.labelNotNumeric = new System.Windows.Forms.Label();
            this.labelMoreGenotypes = new System.Windows.Forms.Label();
            this.dropdownAssociation = new Qualara.GUI.QuickSearchGrid.FieldsDropdown();
            this.checkBoxCoverage = new System.Windows.Forms.CheckBox();
            this.checkMultiColor = new System.Windows.Forms.CheckBox();
            this.checkSlidingWindow = new System.Windows.Forms.CheckBox();
            this.gridViewGenotypes = new Qualara.GUI.QuickSearchGrid.QuickSearchGridView();
            this.layoutGenotypeControls = new System.Windows.Forms.TableLayoutPanel();
            this.labelTotals = new System.Windows.Forms.Label();
            this.addRemoveItemsControl = new AddRemoveItemsControl();
            this.layoutLeftRight = new System.Windows.Forms.TableLayoutPanel();
            this.labelPromptLeft = new System.Windows.Forms.Label();
            this.labelPromptRight = new System.Windows.Forms.Label();
            this.groupBoxColorMode = new System.Windows.Forms.GroupBox();
            this.dropParent2 = new LabelDropTarget();
            this.rowColorListSessionSaver = new Qualara.GUI.QuickSearchGrid.DataSourceSessionSaver();
            this.dropParent1 = new LabelDropTarget();
            this.radio2parents = new System.Windows.Forms.RadioButton();
            this.groupBoxChroms = new System.Windows.Forms.GroupBox();
            this.mapSetContigsControl = new MapSetContigsControl();
            this.spinnerContigs = new System.Windows.Forms.PictureBox();
            this.gridRowColor = new Qualara.GUI.QuickSearchGrid.RowColorSelectorGrid();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.layoutComboBox = new System.Windows.Forms.TableLayoutPanel();
            this.comboMapSets = new System.Windows.Forms.ComboBox();
            this.buttonVcf = new TorleNex.Common.ProgressButton();
            this.restoreSessionControl = new Qualara.GUI.RestoreSessionControl();
            this.splitContainerBottom = new System.Windows.Forms.SplitContainer();
            this.splitContainerRuler = new System.Windows.Forms.SplitContainer();
            this.SnpRulerControl = new SnpRulerControl();
            this.panelGraph = new Qualara.GUI.NoScrollToControlPanel();
            this.labelError = new System.Windows.Forms.Label();
            this.graphControl = new VariantCompareGraphControl();
            this.contextMenuParents = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItemParent1 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemParent2 = new System.Windows.Forms.ToolStripMenuItem();
            this.timerProgressDelay = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).BeginInit();
            this.splitContainerMain.Panel1.SuspendLayout();
            this.splitContainerMain.Panel2.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            this.panelTop.SuspendLayout();
            this.layoutTop.SuspendLayout();
            this.groupBoxDisplay.SuspendLayout();
            this.layoutGenotypeControls.SuspendLayout();
            this.layoutLeftRight.SuspendLayout();
            this.groupBoxColorMode.SuspendLayout();
            this.groupBoxChroms.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinnerContigs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridRowColor)).BeginInit();
            this.layoutComboBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerBottom)).BeginInit();
            this.splitContainerBottom.Panel2.SuspendLayout();
            this.splitContainerBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerRuler)).BeginInit();
            this.splitContainerRuler.Panel1.SuspendLayout();
            this.splitContainerRuler.Panel2.SuspendLayout();
            this.splitContainerRuler.SuspendLayout();
            this.panelGraph.SuspendLayout();
            this.contextMenuParents.SuspendLayout();
            this.SuspendLayout();
            // 
            // radioRefGenome
            // 
            this.radioRefGenome.AutoSize = true;
            this.radioRefGenome.Location = new System.Drawing.Point(12, 19);
            this.radioRefGenome.Name = "radioRefGenome";
            this.radioRefGenome.Size = new System.Drawing.Size(116, 17);
            this.radioRefGenome.TabIndex = 0;
            this.radioRefGenome.Text = "Reference genome";
            this.toolTip.SetToolTip(this.radioRefGenome, "Same as reference genome: blue, different: red");
            this.radioRefGenome.UseVisualStyleBackColor = true;
            this.radioRefGenome.CheckedChanged += new System.EventHandler(this.radioColorMode_CheckedChanged);
            // 
            // radioGenotype
            // 
            this.radioGenotype.AutoSize = true;
            this.radioGenotype.Location = new System.Drawing.Point(12, 42);
            this.radioGenotype.Name = "radioGenotype";
            this.radioGenotype.Size = new System.Drawing.Size(122, 17);
            this.radioGenotype.TabIndex = 1;
            this.radioGenotype.Text = "Reference genotype";
            this.toolTip.SetToolTip(this.radioGenotype, "Same as selected genotype: blue, different: red");
            this.radioGenotype.UseVisualStyleBackColor = true;
            this.radioGenotype.CheckedChanged += new System.EventHandler(this.radioColorMode_CheckedChanged);
            // 
            // checkVariantsOnly
            // 
            this.checkVariantsOnly.AutoSize = true;
            this.checkVariantsOnly.Location = new System.Drawing.Point(9, 61);
            this.checkVariantsOnly.Name = "checkVariantsOnly";
            this.checkVariantsOnly.Size = new System.Drawing.Size(130, 17);
            this.checkVariantsOnly.TabIndex = 13;
            this.checkVariantsOnly.Text = "Hide identical variants";
            this.toolTip.SetToolTip(this.checkVariantsOnly, "Hide SNPs if all available SNPs at this position are identical");
            this.checkVariantsOnly.UseVisualStyleBackColor = true;
            this.checkVariantsOnly.CheckedChanged += new System.EventHandler(this.checkVariantsOnly_CheckedChanged);
            // 
            // checkBoxAssociation
            // 
            this.checkBoxAssociation.AutoSize = true;
            this.checkBoxAssociation.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxAssociation.Location = new System.Drawing.Point(9, 126);
            this.checkBoxAssociation.Name = "checkBoxAssociation";
            this.checkBoxAssociation.Size = new System.Drawing.Size(127, 17);
            this.checkBoxAssociation.TabIndex = 22;
            this.checkBoxAssociation.Text = "Calculate Association";
            this.toolTip.SetToolTip(this.checkBoxAssociation, "Displays an association heat map for the phenotype whose column is sorted.");
            this.checkBoxAssociation.UseVisualStyleBackColor = true;
            this.checkBoxAssociation.Visible = false;
            this.checkBoxAssociation.CheckedChanged += new System.EventHandler(this.checkBoxAssociation_CheckedChanged);
            // 
            // checkHideReference
            // 
            this.checkHideReference.AutoSize = true;
            this.checkHideReference.Location = new System.Drawing.Point(9, 82);
            this.checkHideReference.Name = "checkHideReference";
            this.checkHideReference.Size = new System.Drawing.Size(136, 17);
            this.checkHideReference.TabIndex = 26;
            this.checkHideReference.Text = "Hide reference variants";
            this.toolTip.SetToolTip(this.checkHideReference, "Hide SNPs that are identical to the reference");
            this.checkHideReference.UseVisualStyleBackColor = true;
            this.checkHideReference.CheckedChanged += new System.EventHandler(this.checkHideReference_CheckedChanged);
            // 
            // splitContainerMain
            // 
            this.splitContainerMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainerMain.Location = new System.Drawing.Point(0, 0);
            this.splitContainerMain.Name = "splitContainerMain";
            this.splitContainerMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerMain.Panel1
            // 
            this.splitContainerMain.Panel1.AutoScroll = true;
            this.splitContainerMain.Panel1.Controls.Add(this.panelTop);
            // 
            // splitContainerMain.Panel2
            // 
            this.splitContainerMain.Panel2.Controls.Add(this.splitContainerBottom);
            this.splitContainerMain.Size = new System.Drawing.Size(892, 606);
            this.splitContainerMain.SplitterDistance = 272;
            this.splitContainerMain.TabIndex = 12;
            // 
            // panelTop
            // 
            this.panelTop.AutoScroll = true;
            this.panelTop.Controls.Add(this.layoutTop);
            this.panelTop.Controls.Add(this.restoreSessionControl);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.MinimumSize = new System.Drawing.Size(0, 186);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(890, 270);
            this.panelTop.TabIndex = 12;
            // 
            // layoutTop
            // 
            this.layoutTop.ColumnCount = 4;
            this.layoutTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutTop.Controls.Add(this.fieldSessionSaver, 1, 4);
            this.layoutTop.Controls.Add(this.groupBoxDisplay, 3, 0);
            this.layoutTop.Controls.Add(this.gridViewGenotypes, 0, 1);
            this.layoutTop.Controls.Add(this.layoutGenotypeControls, 0, 3);
            this.layoutTop.Controls.Add(this.layoutLeftRight, 0, 4);
            this.layoutTop.Controls.Add(this.groupBoxColorMode, 2, 0);
            this.layoutTop.Controls.Add(this.groupBoxChroms, 1, 0);
            this.layoutTop.Controls.Add(this.gridRowColor, 0, 2);
            this.layoutTop.Controls.Add(this.progressBar, 2, 4);
            this.layoutTop.Controls.Add(this.layoutComboBox, 0, 0);
            this.layoutTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutTop.Location = new System.Drawing.Point(0, 0);
            this.layoutTop.Name = "layoutTop";
            this.layoutTop.RowCount = 5;
            this.layoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.layoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.layoutTop.Size = new System.Drawing.Size(890, 270);
            this.layoutTop.TabIndex = 24;
            // 
            // fieldSessionSaver
            // 
            this.fieldSessionSaver.BackColor = System.Drawing.Color.DodgerBlue;
            this.fieldSessionSaver.Item = null;
            this.fieldSessionSaver.Location = new System.Drawing.Point(475, 242);
            this.fieldSessionSaver.Margin = new System.Windows.Forms.Padding(4);
            this.fieldSessionSaver.Name = "fieldSessionSaver";
            this.fieldSessionSaver.Size = new System.Drawing.Size(37, 24);
            this.fieldSessionSaver.TabIndex = 28;
            this.fieldSessionSaver.Visible = false;
            // 
            // groupBoxDisplay
            // 
            this.groupBoxDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBoxDisplay.Controls.Add(this.checkHideReference);
            this.groupBoxDisplay.Controls.Add(this.labelNotNumeric);
            this.groupBoxDisplay.Controls.Add(this.labelMoreGenotypes);
            this.groupBoxDisplay.Controls.Add(this.dropdownAssociation);
            this.groupBoxDisplay.Controls.Add(this.checkBoxAssociation);
            this.groupBoxDisplay.Controls.Add(this.checkBoxCoverage);
            this.groupBoxDisplay.Controls.Add(this.checkVariantsOnly);
            this.groupBoxDisplay.Controls.Add(this.checkMultiColor);
            this.groupBoxDisplay.Controls.Add(this.checkSlidingWindow);
            this.groupBoxDisplay.Location = new System.Drawing.Point(746, 3);
            this.groupBoxDisplay.Name = "groupBoxDisplay";
            this.layoutTop.SetRowSpan(this.groupBoxDisplay, 4);
            this.groupBoxDisplay.Size = new System.Drawing.Size(141, 232);
            this.groupBoxDisplay.TabIndex = 25;
            this.groupBoxDisplay.TabStop = false;
            this.groupBoxDisplay.Text = "Display Options:";
            // 
            // labelNotNumeric
            // 
            this.labelNotNumeric.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNotNumeric.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelNotNumeric.ForeColor = System.Drawing.Color.DarkRed;
            this.labelNotNumeric.Location = new System.Drawing.Point(0, 208);
            this.labelNotNumeric.Name = "labelNotNumeric";
            this.labelNotNumeric.Size = new System.Drawing.Size(142, 13);
            this.labelNotNumeric.TabIndex = 25;
            this.labelNotNumeric.Text = "All values must be numeric";
            this.labelNotNumeric.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelNotNumeric.Visible = false;
            // 
            // labelMoreGenotypes
            // 
            this.labelMoreGenotypes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMoreGenotypes.Location = new System.Drawing.Point(6, 174);
            this.labelMoreGenotypes.Name = "labelMoreGenotypes";
            this.labelMoreGenotypes.Size = new System.Drawing.Size(127, 55);
            this.labelMoreGenotypes.TabIndex = 24;
            this.labelMoreGenotypes.Text = "Select at least 10 genotypes";
            this.labelMoreGenotypes.Visible = false;
            // 
            // dropdownAssociation
            // 
            this.dropdownAssociation.DisplayMember = "Caption";
            this.dropdownAssociation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dropdownAssociation.FormattingEnabled = true;
            this.dropdownAssociation.Location = new System.Drawing.Point(7, 146);
            this.dropdownAssociation.Name = "dropdownAssociation";
            this.dropdownAssociation.Size = new System.Drawing.Size(127, 21);
            this.dropdownAssociation.TabIndex = 23;
            this.dropdownAssociation.ValueMember = "PropertyName";
            this.dropdownAssociation.Visible = false;
            this.dropdownAssociation.SelectedFieldChanged += new System.EventHandler(this.dropdownAssociation_SelectedFieldChanged);
            // 
            // checkBoxCoverage
            // 
            this.checkBoxCoverage.AutoSize = true;
            this.checkBoxCoverage.Location = new System.Drawing.Point(9, 103);
            this.checkBoxCoverage.Name = "checkBoxCoverage";
            this.checkBoxCoverage.Size = new System.Drawing.Size(99, 17);
            this.checkBoxCoverage.TabIndex = 21;
            this.checkBoxCoverage.Text = "Load Coverage";
            this.checkBoxCoverage.UseVisualStyleBackColor = true;
            this.checkBoxCoverage.CheckedChanged += new System.EventHandler(this.checkCoverage_CheckedChanged);
            // 
            // checkMultiColor
            // 
            this.checkMultiColor.AutoSize = true;
            this.checkMultiColor.Checked = true;
            this.checkMultiColor.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkMultiColor.Location = new System.Drawing.Point(9, 19);
            this.checkMultiColor.Name = "checkMultiColor";
            this.checkMultiColor.Size = new System.Drawing.Size(72, 17);
            this.checkMultiColor.TabIndex = 20;
            this.checkMultiColor.Text = "MultiColor";
            this.checkMultiColor.UseVisualStyleBackColor = true;
            this.checkMultiColor.CheckedChanged += new System.EventHandler(this.chkMultiColor_CheckedChanged);
            // 
            // checkSlidingWindow
            // 
            this.checkSlidingWindow.AutoSize = true;
            this.checkSlidingWindow.Location = new System.Drawing.Point(9, 40);
            this.checkSlidingWindow.Name = "checkSlidingWindow";
            this.checkSlidingWindow.Size = new System.Drawing.Size(96, 17);
            this.checkSlidingWindow.TabIndex = 17;
            this.checkSlidingWindow.Text = "Sliding window";
            this.checkSlidingWindow.UseVisualStyleBackColor = true;
            this.checkSlidingWindow.CheckedChanged += new System.EventHandler(this.checkSlidingWindow_CheckedChanged);
            // 
            // gridViewGenotypes
            // 
            this.gridViewGenotypes.AdvancedMode = false;
            this.gridViewGenotypes.AllowRowDrag = true;
            this.gridViewGenotypes.ColumnsButtonVisible = false;
            this.gridViewGenotypes.DataMember = "";
            this.gridViewGenotypes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridViewGenotypes.LinkColor = System.Drawing.Color.Transparent;
            this.gridViewGenotypes.Location = new System.Drawing.Point(0, 32);
            this.gridViewGenotypes.Margin = new System.Windows.Forms.Padding(0);
            this.gridViewGenotypes.MaskedFields = null;
            this.gridViewGenotypes.Name = "gridViewGenotypes";
            this.gridViewGenotypes.ReFilterDelay = 500;
            this.gridViewGenotypes.RowHeight = 15;
            this.gridViewGenotypes.SearchEnabled = false;
            this.gridViewGenotypes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridViewGenotypes.ShowModeSwitch = true;
            this.gridViewGenotypes.Size = new System.Drawing.Size(471, 142);
            this.gridViewGenotypes.TabIndex = 26;
            this.gridViewGenotypes.VisitedLinkColor = System.Drawing.Color.Transparent;
            this.gridViewGenotypes.SelectionChanged += new System.EventHandler(this.gridViewGenotypes_SelectionChanged);
            this.gridViewGenotypes.RowColorChanged += new Qualara.GUI.QuickSearchGrid.QuickSearchDataSource.RowColorChangedHandler(this.gridViewGenotypes_RowColorChanged);
            this.gridViewGenotypes.GridSorted += new System.EventHandler(this.gridViewGenotypes_GridSorted);
            this.gridViewGenotypes.DelKeyPressed += new System.EventHandler(this.gridViewGenotypes_DelKeyPressed);
            this.gridViewGenotypes.RowDragged += new System.EventHandler<Qualara.GUI.QuickSearchGrid.RowDraggedEventArgs>(this.gridViewGenotypes_RowDragged);
            this.gridViewGenotypes.RowDragEnded += new System.EventHandler<Qualara.GUI.QuickSearchGrid.RowDragEndedEventArgs>(this.gridViewGenotypes_RowDragEnded);
            // 
            // layoutGenotypeControls
            // 
            this.layoutGenotypeControls.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.layoutGenotypeControls.ColumnCount = 2;
            this.layoutGenotypeControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutGenotypeControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutGenotypeControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutGenotypeControls.Controls.Add(this.labelTotals, 0, 0);
            this.layoutGenotypeControls.Controls.Add(this.addRemoveItemsControl, 1, 0);
            this.layoutGenotypeControls.Location = new System.Drawing.Point(3, 205);
            this.layoutGenotypeControls.Name = "layoutGenotypeControls";
            this.layoutGenotypeControls.RowCount = 1;
            this.layoutGenotypeControls.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutGenotypeControls.Size = new System.Drawing.Size(465, 30);
            this.layoutGenotypeControls.TabIndex = 27;
            // 
            // labelTotals
            // 
            this.labelTotals.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTotals.AutoSize = true;
            this.labelTotals.Location = new System.Drawing.Point(0, 0);
            this.labelTotals.Margin = new System.Windows.Forms.Padding(0);
            this.labelTotals.Name = "labelTotals";
            this.labelTotals.Size = new System.Drawing.Size(252, 30);
            this.labelTotals.TabIndex = 22;
            this.labelTotals.Text = "(none)";
            this.labelTotals.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // addRemoveItemsControl
            // 
            this.addRemoveItemsControl.AddButtonNotDependOnSelectedItems = true;
            this.addRemoveItemsControl.AvailableItems = null;
            this.addRemoveItemsControl.ButtonHeight = 24;
            this.addRemoveItemsControl.ButtonWidth = 100;
            this.addRemoveItemsControl.Enabled = false;
            this.addRemoveItemsControl.Grid = null;
            this.addRemoveItemsControl.Location = new System.Drawing.Point(252, 0);
            this.addRemoveItemsControl.Margin = new System.Windows.Forms.Padding(0);
            this.addRemoveItemsControl.Name = "addRemoveItemsControl";
            this.addRemoveItemsControl.PickedItems = null;
            this.addRemoveItemsControl.Size = new System.Drawing.Size(213, 30);
            this.addRemoveItemsControl.TabIndex = 23;
            this.addRemoveItemsControl.AddButtonClicked += new System.EventHandler(this.addRemoveItemsControl_AddButtonClicked);
            this.addRemoveItemsControl.RemoveButtonClicked += new System.EventHandler(this.addRemoveItemsControl_RemoveButtonClicked);
            // 
            // layoutLeftRight
            // 
            this.layoutLeftRight.BackColor = System.Drawing.SystemColors.Control;
            this.layoutLeftRight.ColumnCount = 2;
            this.layoutLeftRight.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 46.23376F));
            this.layoutLeftRight.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 53.76624F));
            this.layoutLeftRight.Controls.Add(this.labelPromptLeft, 0, 0);
            this.layoutLeftRight.Controls.Add(this.labelPromptRight, 1, 0);
            this.layoutLeftRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutLeftRight.Location = new System.Drawing.Point(3, 241);
            this.layoutLeftRight.Name = "layoutLeftRight";
            this.layoutLeftRight.RowCount = 1;
            this.layoutLeftRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutLeftRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.layoutLeftRight.Size = new System.Drawing.Size(465, 26);
            this.layoutLeftRight.TabIndex = 24;
            // 
            // labelPromptLeft
            // 
            this.labelPromptLeft.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.labelPromptLeft.AutoSize = true;
            this.labelPromptLeft.ForeColor = System.Drawing.Color.Blue;
            this.labelPromptLeft.Location = new System.Drawing.Point(3, 0);
            this.labelPromptLeft.Name = "labelPromptLeft";
            this.labelPromptLeft.Size = new System.Drawing.Size(27, 26);
            this.labelPromptLeft.TabIndex = 12;
            this.labelPromptLeft.Text = "(left)";
            this.labelPromptLeft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelPromptRight
            // 
            this.labelPromptRight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPromptRight.AutoSize = true;
            this.labelPromptRight.ForeColor = System.Drawing.Color.Red;
            this.labelPromptRight.Location = new System.Drawing.Point(429, 0);
            this.labelPromptRight.Name = "labelPromptRight";
            this.labelPromptRight.Size = new System.Drawing.Size(33, 26);
            this.labelPromptRight.TabIndex = 13;
            this.labelPromptRight.Text = "(right)";
            this.labelPromptRight.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBoxColorMode
            // 
            this.groupBoxColorMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBoxColorMode.Controls.Add(this.dropParent2);
            this.groupBoxColorMode.Controls.Add(this.rowColorListSessionSaver);
            this.groupBoxColorMode.Controls.Add(this.dropParent1);
            this.groupBoxColorMode.Controls.Add(this.radio2parents);
            this.groupBoxColorMode.Controls.Add(this.radioGenotype);
            this.groupBoxColorMode.Controls.Add(this.radioRefGenome);
            this.groupBoxColorMode.Location = new System.Drawing.Point(606, 3);
            this.groupBoxColorMode.Name = "groupBoxColorMode";
            this.layoutTop.SetRowSpan(this.groupBoxColorMode, 4);
            this.groupBoxColorMode.Size = new System.Drawing.Size(134, 232);
            this.groupBoxColorMode.TabIndex = 14;
            this.groupBoxColorMode.TabStop = false;
            this.groupBoxColorMode.Text = "Coloring Schema:";
            this.groupBoxColorMode.Paint += new System.Windows.Forms.PaintEventHandler(this.groupBoxColorMode_Paint);
            // 
            // dropParent2
            // 
            this.dropParent2.AllowDrop = true;
            this.dropParent2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dropParent2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.dropParent2.ItemColor = System.Drawing.Color.Red;
            this.dropParent2.Location = new System.Drawing.Point(12, 133);
            this.dropParent2.Margin = new System.Windows.Forms.Padding(4);
            this.dropParent2.Name = "dropParent2";
            this.dropParent2.PromptColor = System.Drawing.Color.DarkRed;
            this.dropParent2.PromptText = "(Drop parent 2 here)";
            this.dropParent2.Size = new System.Drawing.Size(119, 22);
            this.dropParent2.TabIndex = 4;
            this.dropParent2.ItemChanged += new System.EventHandler<DroppableItemEventArgs>(this.dropParent_ItemChanged);
            // 
            // rowColorListSessionSaver
            // 
            this.rowColorListSessionSaver.BackColor = System.Drawing.Color.DarkRed;
            this.rowColorListSessionSaver.Item = null;
            this.rowColorListSessionSaver.Location = new System.Drawing.Point(75, 177);
            this.rowColorListSessionSaver.Margin = new System.Windows.Forms.Padding(4);
            this.rowColorListSessionSaver.Name = "rowColorListSessionSaver";
            this.rowColorListSessionSaver.Size = new System.Drawing.Size(34, 26);
            this.rowColorListSessionSaver.TabIndex = 30;
            this.rowColorListSessionSaver.Visible = false;
            // 
            // dropParent1
            // 
            this.dropParent1.AllowDrop = true;
            this.dropParent1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dropParent1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.dropParent1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.dropParent1.ItemColor = System.Drawing.Color.Blue;
            this.dropParent1.Location = new System.Drawing.Point(12, 102);
            this.dropParent1.Margin = new System.Windows.Forms.Padding(4);
            this.dropParent1.Name = "dropParent1";
            this.dropParent1.PromptColor = System.Drawing.Color.DarkBlue;
            this.dropParent1.PromptText = "(Drop parent 1 here)";
            this.dropParent1.Size = new System.Drawing.Size(119, 22);
            this.dropParent1.TabIndex = 3;
            this.dropParent1.ItemChanged += new System.EventHandler<DroppableItemEventArgs>(this.dropParent_ItemChanged);
            // 
            // radio2parents
            // 
            this.radio2parents.AutoSize = true;
            this.radio2parents.Location = new System.Drawing.Point(12, 65);
            this.radio2parents.Name = "radio2parents";
            this.radio2parents.Size = new System.Drawing.Size(84, 17);
            this.radio2parents.TabIndex = 2;
            this.radio2parents.Text = "Two parents";
            this.radio2parents.UseVisualStyleBackColor = true;
            this.radio2parents.CheckedChanged += new System.EventHandler(this.radioColorMode_CheckedChanged);
            // 
            // groupBoxChroms
            // 
            this.groupBoxChroms.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxChroms.Controls.Add(this.mapSetContigsControl);
            this.groupBoxChroms.Controls.Add(this.spinnerContigs);
            this.groupBoxChroms.Location = new System.Drawing.Point(474, 3);
            this.groupBoxChroms.Name = "groupBoxChroms";
            this.layoutTop.SetRowSpan(this.groupBoxChroms, 4);
            this.groupBoxChroms.Size = new System.Drawing.Size(126, 232);
            this.groupBoxChroms.TabIndex = 26;
            this.groupBoxChroms.TabStop = false;
            this.groupBoxChroms.Text = "Ref. sequences:";
            // 
            // mapSetContigsControl
            // 
            this.mapSetContigsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mapSetContigsControl.Location = new System.Drawing.Point(3, 16);
            this.mapSetContigsControl.LookAndFeel.UseDefaultLookAndFeel = false;
            this.mapSetContigsControl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.mapSetContigsControl.Name = "mapSetContigsControl";
            this.mapSetContigsControl.Size = new System.Drawing.Size(120, 213);
            this.mapSetContigsControl.TabIndex = 22;
            this.mapSetContigsControl.ContigsSelected += new System.EventHandler<ContigsSelectedEventArgs>(this.mapSetContigsControl_ContigsSelected);
            // 
            // spinnerContigs
            // 
            this.spinnerContigs.Image = global::Garvanor.Properties.Resources.spinner_small;
            this.spinnerContigs.Location = new System.Drawing.Point(104, -1);
            this.spinnerContigs.Name = "spinnerContigs";
            this.spinnerContigs.Size = new System.Drawing.Size(16, 16);
            this.spinnerContigs.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.spinnerContigs.TabIndex = 23;
            this.spinnerContigs.TabStop = false;
            this.spinnerContigs.Visible = false;
            // 
            // gridRowColor
            // 
            this.gridRowColor.AllowUserToAddRows = false;
            this.gridRowColor.AllowUserToDeleteRows = false;
            this.gridRowColor.AllowUserToResizeColumns = false;
            this.gridRowColor.AllowUserToResizeRows = false;
            columnHeaderStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            columnHeaderStyle.BackColor = System.Drawing.SystemColors.Control;
            columnHeaderStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            columnHeaderStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            columnHeaderStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            columnHeaderStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            columnHeaderStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridRowColor.ColumnHeadersDefaultCellStyle = columnHeaderStyle;
            this.gridRowColor.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridRowColor.ColumnHeadersVisible = false;
            defaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = System.Drawing.SystemColors.Window;
            defaultCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            defaultCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
            defaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            defaultCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            defaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gridRowColor.DefaultCellStyle = defaultCellStyle;
            this.gridRowColor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridRowColor.Location = new System.Drawing.Point(3, 175);
            this.gridRowColor.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
            this.gridRowColor.Name = "gridRowColor";
            this.gridRowColor.ReadOnly = true;
            rowHeaderStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            rowHeaderStyle.BackColor = System.Drawing.SystemColors.Control;
            rowHeaderStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            rowHeaderStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            rowHeaderStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            rowHeaderStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            rowHeaderStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridRowColor.RowHeadersDefaultCellStyle = rowHeaderStyle;
            this.gridRowColor.RowHeadersVisible = false;
            this.gridRowColor.RowTemplate.DefaultCellStyle.ForeColor = System.Drawing.SystemColors.Window;
            this.gridRowColor.RowTemplate.DefaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            this.gridRowColor.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.gridRowColor.SelectedColumnName = null;
            this.gridRowColor.Size = new System.Drawing.Size(465, 24);
            this.gridRowColor.TabIndex = 29;
            this.gridRowColor.ToggleOnClick = true;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.layoutTop.SetColumnSpan(this.progressBar, 2);
            this.progressBar.Location = new System.Drawing.Point(606, 246);
            this.progressBar.Margin = new System.Windows.Forms.Padding(3, 3, 3, 8);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(281, 16);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar.TabIndex = 31;
            this.progressBar.Visible = false;
            // 
            // layoutComboBox
            // 
            this.layoutComboBox.ColumnCount = 2;
            this.layoutComboBox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutComboBox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutComboBox.Controls.Add(this.comboMapSets, 0, 0);
            this.layoutComboBox.Controls.Add(this.buttonVcf, 1, 0);
            this.layoutComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutComboBox.Location = new System.Drawing.Point(3, 3);
            this.layoutComboBox.Name = "layoutComboBox";
            this.layoutComboBox.RowCount = 1;
            this.layoutComboBox.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutComboBox.Size = new System.Drawing.Size(465, 26);
            this.layoutComboBox.TabIndex = 32;
            // 
            // comboMapSets
            // 
            this.comboMapSets.DisplayMember = "Name";
            this.comboMapSets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboMapSets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMapSets.FormattingEnabled = true;
            this.comboMapSets.Location = new System.Drawing.Point(3, 3);
            this.comboMapSets.Name = "comboMapSets";
            this.comboMapSets.Size = new System.Drawing.Size(347, 21);
            this.comboMapSets.TabIndex = 16;
            this.comboMapSets.ValueMember = "Id";
            this.comboMapSets.SelectedIndexChanged += new System.EventHandler(this.comboMapSets_SelectedIndexChanged);
            // 
            // buttonVcf
            // 
            this.buttonVcf.ButtonText = "External Files...";
            this.buttonVcf.Location = new System.Drawing.Point(356, 4);
            this.buttonVcf.LookAndFeel.UseDefaultLookAndFeel = false;
            this.buttonVcf.LookAndFeel.UseWindowsXPTheme = true;
            this.buttonVcf.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.buttonVcf.Name = "buttonVcf";
            this.buttonVcf.Size = new System.Drawing.Size(106, 21);
            this.buttonVcf.TabIndex = 17;
            this.buttonVcf.ButtonClick += new System.EventHandler(this.buttonVcf_Click);
            // 
            // restoreSessionControl
            // 
            this.restoreSessionControl.BackColor = System.Drawing.Color.Lime;
            this.restoreSessionControl.IsHidden = true;
            this.restoreSessionControl.Location = new System.Drawing.Point(3, 120);
            this.restoreSessionControl.Margin = new System.Windows.Forms.Padding(4);
            this.restoreSessionControl.Name = "restoreSessionControl";
            this.restoreSessionControl.SaveFromRoot = false;
            this.restoreSessionControl.Size = new System.Drawing.Size(46, 35);
            this.restoreSessionControl.TabIndex = 5;
            this.restoreSessionControl.Visible = false;
            // 
            // splitContainerBottom
            // 
            this.splitContainerBottom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainerBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerBottom.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainerBottom.Location = new System.Drawing.Point(0, 0);
            this.splitContainerBottom.Name = "splitContainerBottom";
            this.splitContainerBottom.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerBottom.Panel1
            // 
            this.splitContainerBottom.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainerBottom.Panel1.SizeChanged += new System.EventHandler(this.splitContainer2_Panel1_SizeChanged);
            this.splitContainerBottom.Panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.splitContainerBottom_Panel1_Paint);
            // 
            // splitContainerBottom.Panel2
            // 
            this.splitContainerBottom.Panel2.Controls.Add(this.splitContainerRuler);
            this.splitContainerBottom.Size = new System.Drawing.Size(890, 328);
            this.splitContainerBottom.SplitterDistance = 70;
            this.splitContainerBottom.SplitterWidth = 3;
            this.splitContainerBottom.TabIndex = 8;
            // 
            // splitContainerRuler
            // 
            this.splitContainerRuler.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerRuler.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainerRuler.IsSplitterFixed = true;
            this.splitContainerRuler.Location = new System.Drawing.Point(0, 0);
            this.splitContainerRuler.Name = "splitContainerRuler";
            // 
            // splitContainerRuler.Panel1
            // 
            this.splitContainerRuler.Panel1.Controls.Add(this.SnpRulerControl);
            // 
            // splitContainerRuler.Panel2
            // 
            this.splitContainerRuler.Panel2.Controls.Add(this.panelGraph);
            this.splitContainerRuler.Size = new System.Drawing.Size(886, 251);
            this.splitContainerRuler.SplitterDistance = 100;
            this.splitContainerRuler.SplitterWidth = 1;
            this.splitContainerRuler.TabIndex = 8;
            // 
            // SnpRulerControl
            // 
            this.SnpRulerControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SnpRulerControl.Location = new System.Drawing.Point(0, 0);
            this.SnpRulerControl.Margin = new System.Windows.Forms.Padding(4);
            this.SnpRulerControl.Name = "SnpRulerControl";
            this.SnpRulerControl.Size = new System.Drawing.Size(100, 251);
            this.SnpRulerControl.TabIndex = 0;
            this.SnpRulerControl.UnderlayEnabled = false;
            // 
            // panelGraph
            // 
            this.panelGraph.AutoScroll = true;
            this.panelGraph.AutoSize = true;
            this.panelGraph.BackColor = System.Drawing.Color.LightGray;
            this.panelGraph.Controls.Add(this.labelError);
            this.panelGraph.Controls.Add(this.graphControl);
            this.panelGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGraph.Location = new System.Drawing.Point(0, 0);
            this.panelGraph.Name = "panelGraph";
            this.panelGraph.Size = new System.Drawing.Size(785, 251);
            this.panelGraph.TabIndex = 7;
            this.panelGraph.Scroll += new System.Windows.Forms.ScrollEventHandler(this.panelGraph_Scroll);
            this.panelGraph.SizeChanged += new System.EventHandler(this.panelGraph_SizeChanged);
            // 
            // labelError
            // 
            this.labelError.AutoSize = true;
            this.labelError.BackColor = System.Drawing.Color.White;
            this.labelError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelError.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelError.ForeColor = System.Drawing.Color.DarkRed;
            this.labelError.Location = new System.Drawing.Point(99, 105);
            this.labelError.Name = "labelError";
            this.labelError.Padding = new System.Windows.Forms.Padding(5);
            this.labelError.Size = new System.Drawing.Size(135, 30);
            this.labelError.TabIndex = 0;
            this.labelError.Text = "Error Message";
            this.labelError.Visible = false;
            this.labelError.TextChanged += new System.EventHandler(this.labelError_TextChanged);
            this.labelError.VisibleChanged += new System.EventHandler(this.labelError_VisibleChanged);
            // 
            // graphControl
            // 
            this.graphControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.graphControl.BackColor = System.Drawing.Color.Transparent;
            this.graphControl.Location = new System.Drawing.Point(0, 0);
            this.graphControl.Name = "graphControl";
            this.graphControl.Size = new System.Drawing.Size(788, 234);
            this.graphControl.TabIndex = 4;
            // 
            // contextMenuParents
            // 
            this.contextMenuParents.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemParent1,
            this.menuItemParent2});
            this.contextMenuParents.Name = "contextMenuParents";
            this.contextMenuParents.Size = new System.Drawing.Size(151, 48);
            // 
            // menuItemParent1
            // 
            this.menuItemParent1.Name = "menuItemParent1";
            this.menuItemParent1.Size = new System.Drawing.Size(150, 22);
            this.menuItemParent1.Text = "Set as Parent &1";
            this.menuItemParent1.Click += new System.EventHandler(this.menuItemParent1_Click);
            // 
            // menuItemParent2
            // 
            this.menuItemParent2.Name = "menuItemParent2";
            this.menuItemParent2.Size = new System.Drawing.Size(150, 22);
            this.menuItemParent2.Text = "Set as Parent &2";
            this.menuItemParent2.Click += new System.EventHandler(this.menuItemParent2_Click);
            // 
            // timerProgressDelay
            // 
            this.timerProgressDelay.Interval = 200;
            this.timerProgressDelay.Tick += new System.EventHandler(this.timerProgressDelay_Tick);
            // 
            // VariantCompareControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerMain);
            this.DoubleBuffered = true;
            this.MinimumSize = new System.Drawing.Size(800, 0);
            this.Name = "VariantCompareControl";
            this.Size = new System.Drawing.Size(892, 606);
            this.toolTip.SetToolTip(this, "Same as parent1: blue, same as parent2: red");
            this.Load += new System.EventHandler(this.VariantCompareControl_Load);
            this.Enter += new System.EventHandler(this.VariantCompareControl_Enter);
            this.splitContainerMain.Panel1.ResumeLayout(false);
            this.splitContainerMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).EndInit();
            this.splitContainerMain.ResumeLayout(false);
            this.panelTop.ResumeLayout(false);
            this.layoutTop.ResumeLayout(false);
            this.groupBoxDisplay.ResumeLayout(false);
            this.groupBoxDisplay.PerformLayout();
            this.layoutGenotypeControls.ResumeLayout(false);
            this.layoutGenotypeControls.PerformLayout();
            this.layoutLeftRight.ResumeLayout(false);
            this.layoutLeftRight.PerformLayout();
            this.groupBoxColorMode.ResumeLayout(false);
            this.groupBoxColorMode.PerformLayout();
            this.groupBoxChroms.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spinnerContigs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridRowColor)).EndInit();
            this.layoutComboBox.ResumeLayout(false);
            this.splitContainerBottom.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerBottom)).EndInit();
            this.splitContainerBottom.ResumeLayout(false);
            this.splitContainerRuler.Panel1.ResumeLayout(false);
            this.splitContainerRuler.Panel2.ResumeLayout(false);
            this.splitContainerRuler.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerRuler)).EndInit();
            this.splitContainerRuler.ResumeLayout(false);
            this.panelGraph.ResumeLayout(false);
            this.panelGraph.PerformLayout();
            this.contextMenuParents.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private VariantCompareGraphControl graphControl;
        private Qualara.GUI.RestoreSessionControl restoreSessionControl;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.SplitContainer splitContainerMain;
        private System.Windows.Forms.SplitContainer splitContainerBottom;
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.ComboBox comboMapSets;
        private System.Windows.Forms.CheckBox checkVariantsOnly;
        private System.Windows.Forms.GroupBox groupBoxColorMode;
        private System.Windows.Forms.Label labelPromptRight;
        private System.Windows.Forms.Label labelPromptLeft;
        private System.Windows.Forms.RadioButton radio2parents;
        private System.Windows.Forms.RadioButton radioGenotype;
        private System.Windows.Forms.RadioButton radioRefGenome;
        private System.Windows.Forms.CheckBox checkSlidingWindow;
        private System.Windows.Forms.CheckBox checkMultiColor;
        private System.Windows.Forms.Label labelTotals;
        private System.Windows.Forms.TableLayoutPanel layoutTop;
        private System.Windows.Forms.TableLayoutPanel layoutLeftRight;
        private System.Windows.Forms.GroupBox groupBoxDisplay;
        private Qualara.GUI.QuickSearchGrid.QuickSearchGridView gridViewGenotypes;
        private System.Windows.Forms.TableLayoutPanel layoutGenotypeControls;
        private System.Windows.Forms.GroupBox groupBoxChroms;
        private Qualara.GUI.QuickSearchGrid.DataSourceSessionSaver fieldSessionSaver;
        private Qualara.GUI.QuickSearchGrid.RowColorSelectorGrid gridRowColor;
        private Qualara.GUI.QuickSearchGrid.DataSourceSessionSaver rowColorListSessionSaver;
        private System.Windows.Forms.SplitContainer splitContainerRuler;
        public SnpRulerControl SnpRulerControl;
        private Qualara.GUI.NoScrollToControlPanel panelGraph;
        private AddRemoveItemsControl addRemoveItemsControl;
        private System.Windows.Forms.CheckBox checkBoxAssociation;
        private System.Windows.Forms.CheckBox checkBoxCoverage;
        private System.Windows.Forms.Label labelError;
        private LabelDropTarget dropParent2;
        private LabelDropTarget dropParent1;
        private System.Windows.Forms.ContextMenuStrip contextMenuParents;
        private System.Windows.Forms.ToolStripMenuItem menuItemParent1;
        private System.Windows.Forms.ToolStripMenuItem menuItemParent2;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Timer timerProgressDelay;
        private Qualara.GUI.QuickSearchGrid.FieldsDropdown dropdownAssociation;
        private System.Windows.Forms.Label labelMoreGenotypes;
        private System.Windows.Forms.Label labelNotNumeric;
        private MapSetContigsControl mapSetContigsControl;
        private System.Windows.Forms.PictureBox spinnerContigs;
        private System.Windows.Forms.TableLayoutPanel layoutComboBox;
        private TorleNex.Common.ProgressButton buttonVcf;
        private System.Windows.Forms.CheckBox checkHideReference;
    }
}
