namespace Garvanor.Forms.Annot
{
    partial class AnnotDetailsForm
    {
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.helpProvider = new System.Windows.Forms.HelpProvider();
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.tabControlBottom = new DevExpress.XtraTab.XtraTabControl();
            this.xtraTabPageQual = new DevExpress.XtraTab.XtraTabPage();
            this.xtraTabPageRelMark = new DevExpress.XtraTab.XtraTabPage();
            this.buttonDisplayMarker = new DevExpress.XtraEditors.SimpleButton();
            this.quickSearchRelMarkers = new TorleNex.Grid.QuickSearchGridEx();
            this.tableLayoutPanelQualifiers = new System.Windows.Forms.TableLayoutPanel();
            this.xtraScrollableControl1 = new DevExpress.XtraEditors.XtraScrollableControl();
            this.tableAnnotQualifier = new LandaNor.QualifierDispTable();
            this.buttonHelp = new DevExpress.XtraEditors.SimpleButton();
            this.splitterPropertiesQualifiers = new DevExpress.XtraEditors.SplitContainerControl();
            this.isInternalIdExtender = new Garvanor.Common.IsInternalIdExtender();
            this.tableLayoutTop = new System.Windows.Forms.TableLayoutPanel();
            this.spinnerValidation = new Qualara.GUI.TransparentSpinnerControl();
            this.runBlastButton = new Garvanor.Controls.Blast.RunBlastButton();
            this.tabControlTop = new DevExpress.XtraTab.XtraTabControl();
            this.xtraTabPageBasic = new DevExpress.XtraTab.XtraTabPage();
            this.tableLayoutBasicProperties = new System.Windows.Forms.TableLayoutPanel();
            this.labelAnnotId = new DevExpress.XtraEditors.LabelControl();
            this.labelMap = new DevExpress.XtraEditors.LabelControl();
            this.labelMapSet = new DevExpress.XtraEditors.LabelControl();
            this.textBoxOrganism = new DevExpress.XtraEditors.TextEdit();
            this.labelOrganism = new DevExpress.XtraEditors.LabelControl();
            this.textBoxMap = new DevExpress.XtraEditors.TextEdit();
            this.textBoxMapSet = new DevExpress.XtraEditors.TextEdit();
            this.textBoxAnnotId = new DevExpress.XtraEditors.TextEdit();
            this.labelGroupId = new DevExpress.XtraEditors.LabelControl();
            this.textBoxGroupId = new DevExpress.XtraEditors.TextEdit();
            this.textEditCDSEnd = new DevExpress.XtraEditors.TextEdit();
            this.textEditCDSStart = new DevExpress.XtraEditors.TextEdit();
            this.textBoxEnd = new DevExpress.XtraEditors.TextEdit();
            this.textBoxStart = new DevExpress.XtraEditors.TextEdit();
            this.textBoxStrand = new DevExpress.XtraEditors.TextEdit();
            this.textBoxMethod = new DevExpress.XtraEditors.TextEdit();
            this.labelCDSEnd = new DevExpress.XtraEditors.LabelControl();
            this.labelCDSStart = new DevExpress.XtraEditors.LabelControl();
            this.labelEnd = new DevExpress.XtraEditors.LabelControl();
            this.labelStart = new DevExpress.XtraEditors.LabelControl();
            this.labelStrand = new DevExpress.XtraEditors.LabelControl();
            this.labelMethod = new DevExpress.XtraEditors.LabelControl();
            this.labelGeneName = new DevExpress.XtraEditors.LabelControl();
            this.textBoxGeneName = new DevExpress.XtraEditors.TextEdit();
            this.xtraTabPageExpression = new DevExpress.XtraTab.XtraTabPage();
            this.atGenExpressControl = new Garvanor.Controls.AtGenExpressControl();
            this.xtraTabPageProtein = new DevExpress.XtraTab.XtraTabPage();
            this.spinnerProtein = new Qualara.GUI.TransparentSpinnerControl();
            this.tableLayoutProtein = new System.Windows.Forms.TableLayoutPanel();
            this.hugeTextProtein = new TorleNex.HugeTextBoxEx.HugeTextBoxEx();
            this.xtraTabPageSpliced = new DevExpress.XtraTab.XtraTabPage();
            this.tableLayoutSplicedSequence = new System.Windows.Forms.TableLayoutPanel();
            this.checkBoxExTranslationLine = new TorleNex.DevEx.CheckBoxEx();
            this.spinnerSpliced = new Qualara.GUI.TransparentSpinnerControl();
            this.hugeTextSplicedSequence = new TorleNex.HugeTextBoxEx.HugeTextBoxEx();
            this.xtraTabPageUnspliced = new DevExpress.XtraTab.XtraTabPage();
            this.spinnerUnsplicedSequence = new Qualara.GUI.TransparentSpinnerControl();
            this.tableLayoutUnsplicedSequenceTab = new System.Windows.Forms.TableLayoutPanel();
            this.labelExtra3 = new DevExpress.XtraEditors.LabelControl();
            this.labelOverlappingGenes = new DevExpress.XtraEditors.LabelControl();
            this.tableLayoutUnsplicedSequence = new System.Windows.Forms.TableLayoutPanel();
            this.hugeTextUnsplicedSequence = new TorleNex.HugeTextBoxEx.HugeTextBoxEx();
            this.checkedComboBoxTrackSelection = new TorleNex.DevEx.CheckedComboBoxEditEx();
            this.textBoxExtra5 = new DevExpress.XtraEditors.TextEdit();
            this.groupControlLegend = new DevExpress.XtraEditors.GroupControl();
            this.panelControlLegend = new DevExpress.XtraEditors.PanelControl();
            this.legendPolyN = new DevExpress.XtraEditors.LabelControl();
            this.labelExtra = new DevExpress.XtraEditors.LabelControl();
            this.labelAnotherGene = new DevExpress.XtraEditors.LabelControl();
            this.labelIntron = new DevExpress.XtraEditors.LabelControl();
            this.labelCDS = new DevExpress.XtraEditors.LabelControl();
            this.labelExon = new DevExpress.XtraEditors.LabelControl();
            this.labelExtra5 = new DevExpress.XtraEditors.LabelControl();
            this.textBoxExtra3 = new DevExpress.XtraEditors.TextEdit();
            this.buttonUpdateUnspliced = new DevExpress.XtraEditors.SimpleButton();
            this.xtraTabPageOcdna = new DevExpress.XtraTab.XtraTabPage();
            this.layoutOcdna = new System.Windows.Forms.TableLayoutPanel();
            this.label12 = new DevExpress.XtraEditors.LabelControl();
            this.textBoxComplement = new DevExpress.XtraEditors.TextEdit();
            this.textBoxIdentity = new DevExpress.XtraEditors.TextEdit();
            this.label15 = new DevExpress.XtraEditors.LabelControl();
            this.label13 = new DevExpress.XtraEditors.LabelControl();
            this.textBoxTranscriptId = new DevExpress.XtraEditors.TextEdit();
            this.textBoxTranscriptType = new DevExpress.XtraEditors.TextEdit();
            this.label14 = new DevExpress.XtraEditors.LabelControl();
            this.panelOcdna = new DevExpress.XtraEditors.PanelControl();
            this.spinnerOcdna = new Qualara.GUI.TransparentSpinnerControl();
            this.textBoxAlignment = new DevExpress.XtraEditors.MemoEdit();
            this.xtraTabPageOrth = new DevExpress.XtraTab.XtraTabPage();
            this.tableLayoutOrth = new System.Windows.Forms.TableLayoutPanel();
            this.buttonMultiMap = new DevExpress.XtraEditors.SimpleButton();
            this.quickSearchOrthologs = new TorleNex.Grid.QuickSearchGridEx();
            this.buttonDisplayAnnot = new DevExpress.XtraEditors.SimpleButton();
            this.buttonOrthologsColumns = new DevExpress.XtraEditors.SimpleButton();
            this.xtraTabPageRnaSeq = new DevExpress.XtraTab.XtraTabPage();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.dataGridViewExpression = new System.Windows.Forms.DataGridView();
            this.buttonAnalysis = new DevExpress.XtraEditors.SimpleButton();
            this.hyperlinkLabelControlErrors = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.xtraTabPageGeneCompactView = new DevExpress.XtraTab.XtraTabPage();
            this.geneCompactView = new Garvanor.Controls.GeneCompactView();
            this.tableLayoutPanelGeneView = new System.Windows.Forms.TableLayoutPanel();
            this.labelSplicedSelectionSize = new DevExpress.XtraEditors.LabelControl();
            this.textBoxSplicedSelectionSize = new TorleNex.DevEx.TextBoxEx();
            this.textBoxUnsplicedSelectionSize = new TorleNex.DevEx.TextBoxEx();
            this.labelUnsplicedSelectionSize = new DevExpress.XtraEditors.LabelControl();
            this.labelProteinSelectionSize = new DevExpress.XtraEditors.LabelControl();
            this.textBoxProteinSelectionSize = new TorleNex.DevEx.TextBoxEx();
            this.labelProteinSelectionSizeUnit = new DevExpress.XtraEditors.LabelControl();
            this.labelSplicedSelectionSizeUnit = new DevExpress.XtraEditors.LabelControl();
            this.labelUnsplicedSelectionSizeUnit = new DevExpress.XtraEditors.LabelControl();
            this.spinnerProperties = new Qualara.GUI.TransparentSpinnerControl();
            this.textBoxQuality = new DevExpress.XtraEditors.TextEdit();
            this.labelQuality = new DevExpress.XtraEditors.LabelControl();
            this.xtraTabPageTranscriptView = new DevExpress.XtraTab.XtraTabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelExonLength = new DevExpress.XtraEditors.LabelControl();
            this.textBoxExonLength = new TorleNex.DevEx.TextBoxEx();
            this.labelExonLengthMod = new DevExpress.XtraEditors.LabelControl();
            this.textBoxExonLengthMod = new TorleNex.DevEx.TextBoxEx();
            this.labelPositionAbsolute = new DevExpress.XtraEditors.LabelControl();
            this.textBoxPositionAbsolute = new TorleNex.DevEx.TextBoxEx();
            this.labelExonLengthUnit = new DevExpress.XtraEditors.LabelControl();
            this.labelPositionAbsoluteUnit = new DevExpress.XtraEditors.LabelControl();
            this.tableLayoutTranscriptView = new System.Windows.Forms.TableLayoutPanel();
            this.comboBoxLabelsVisibility = new TorleNex.DevEx.ComboBoxEditEx();
            this.transcriptView = new Garvanor.Controls.TranscriptView();
            this.scrollBarTranscriptViewHorizontal = new DevExpress.XtraEditors.HScrollBar();
            this.scrollBarTranscriptViewVertical = new DevExpress.XtraEditors.VScrollBar();
            this.simpleButtonCollapseCds = new DevExpress.XtraEditors.SimpleButton();
            this.labelTranscriptName = new DevExpress.XtraEditors.LabelControl();
            this.labelGeneSort = new DevExpress.XtraEditors.LabelControl();
            this.labelPositionVisibilityText = new DevExpress.XtraEditors.LabelControl();
            this.checkBoxExTrimPosition = new TorleNex.DevEx.CheckBoxEx();
            this.checkBoxExShowResidual = new TorleNex.DevEx.CheckBoxEx();
            this.comboBoxShowGeneName = new TorleNex.DevEx.ComboBoxEditEx();
            this.comboBoxGeneSort = new TorleNex.DevEx.ComboBoxEditEx();
            this.panelTranscriptViewTab = new DevExpress.XtraEditors.PanelControl();
            this.labelCoordinatesUnited = new DevExpress.XtraEditors.LabelControl();
            this.labelSplicedLength = new DevExpress.XtraEditors.LabelControl();
            this.labelSplicedLengthUnit = new DevExpress.XtraEditors.LabelControl();
            this.textBoxSplicedLength = new TorleNex.DevEx.TextBoxEx();
            this.labelUnsplicedLength = new DevExpress.XtraEditors.LabelControl();
            this.textBoxUnsplicedLength = new TorleNex.DevEx.TextBoxEx();
            this.labelUnsplicedLengthUnit = new DevExpress.XtraEditors.LabelControl();
            this.labelProteinLengthUnit = new DevExpress.XtraEditors.LabelControl();
            this.textBoxProteinLength = new TorleNex.DevEx.TextBoxEx();
            this.labelProteinLength = new DevExpress.XtraEditors.LabelControl();
            this.xtraTabPageCds = new DevExpress.XtraTab.XtraTabPage();
            this.tableLayoutCdsSequence = new System.Windows.Forms.TableLayoutPanel();
            this.labelCdsSelectionSize = new DevExpress.XtraEditors.LabelControl();
            this.checkBoxExCdsTranslationLine = new TorleNex.DevEx.CheckBoxEx();
            this.textBoxCdsSelectionSize = new TorleNex.DevEx.TextBoxEx();
            this.labelCdsSelectionSizeUnit = new DevExpress.XtraEditors.LabelControl();
            this.labelCdsLengthUnit = new DevExpress.XtraEditors.LabelControl();
            this.textBoxCdsLength = new TorleNex.DevEx.TextBoxEx();
            this.labelCdsLength = new DevExpress.XtraEditors.LabelControl();
            this.spinnerCds = new Qualara.GUI.TransparentSpinnerControl();
            this.hugeTextCdsSequence = new TorleNex.HugeTextBoxEx.HugeTextBoxEx();
            this.checkBoxExCdsRegion = new TorleNex.DevEx.CheckBoxEx();
            this.tableLayoutPanelMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlBottom)).BeginInit();
            this.tabControlBottom.SuspendLayout();
            this.xtraTabPageQual.SuspendLayout();
            this.xtraTabPageRelMark.SuspendLayout();
            this.tableLayoutPanelQualifiers.SuspendLayout();
            this.xtraScrollableControl1.SuspendLayout();
            this.splitterPropertiesQualifiers.SuspendLayout();
            this.tableLayoutTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlTop)).BeginInit();
            this.tabControlTop.SuspendLayout();
            this.xtraTabPageBasic.SuspendLayout();
            this.tableLayoutBasicProperties.SuspendLayout();
            this.xtraTabPageExpression.SuspendLayout();
            this.xtraTabPageProtein.SuspendLayout();
            this.tableLayoutProtein.SuspendLayout();
            this.xtraTabPageSpliced.SuspendLayout();
            this.tableLayoutSplicedSequence.SuspendLayout();
            this.xtraTabPageUnspliced.SuspendLayout();
            this.tableLayoutUnsplicedSequenceTab.SuspendLayout();
            this.tableLayoutUnsplicedSequence.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlLegend)).BeginInit();
            this.groupControlLegend.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControlLegend)).BeginInit();
            this.panelControlLegend.SuspendLayout();
            this.xtraTabPageOcdna.SuspendLayout();
            this.layoutOcdna.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelOcdna)).BeginInit();
            this.panelOcdna.SuspendLayout();
            this.xtraTabPageOrth.SuspendLayout();
            this.tableLayoutOrth.SuspendLayout();
            this.xtraTabPageRnaSeq.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.xtraTabPageGeneCompactView.SuspendLayout();
            this.tableLayoutPanelGeneView.SuspendLayout();
            this.xtraTabPageTranscriptView.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutTranscriptView.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelTranscriptViewTab)).BeginInit();
            this.panelTranscriptViewTab.SuspendLayout();
            this.xtraTabPageCds.SuspendLayout();
            this.tableLayoutCdsSequence.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxOrganism.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMap.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSet.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAnnotId.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxGroupId.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditCDSEnd.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditCDSStart.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxEnd.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxStart.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxStrand.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMethod.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxGeneName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExTranslationLine.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkedComboBoxTrackSelection.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExtra5.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExtra3.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxComplement.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxIdentity.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxTranscriptId.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxTranscriptType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAlignment.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSplicedSelectionSize.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxUnsplicedSelectionSize.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxProteinSelectionSize.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxQuality.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExonLength.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExonLengthMod.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxPositionAbsolute.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxLabelsVisibility.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExTrimPosition.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExShowResidual.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxShowGeneName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxGeneSort.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSplicedLength.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxUnsplicedLength.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxProteinLength.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExCdsTranslationLine.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxCdsSelectionSize.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxCdsLength.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExCdsRegion.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewExpression)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.isInternalIdExtender)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Text = "Close";
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Controls.Add(this.splitterPropertiesQualifiers, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.buttonClose, 0, 1);
            this.tableLayoutPanelMain.RowCount = 2;
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            // 
            // tabControlBottom
            // 
            this.tabControlBottom.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {this.xtraTabPageQual, this.xtraTabPageRelMark});
            this.tabControlBottom.SelectedTabPage = this.xtraTabPageQual;
            this.tabControlBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlBottom.Name = "tabControlBottom";
            this.tabControlBottom.TabIndex = 3;
            this.tabControlBottom.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.tabControlBottom_SelectedPageChanged);
            // 
            // xtraTabPageQual
            // 
            this.xtraTabPageQual.Controls.Add(this.tableLayoutPanelQualifiers);
            this.xtraTabPageQual.Name = "xtraTabPageQual";
            this.xtraTabPageQual.Text = "Qualifiers";
            // 
            // xtraTabPageRelMark
            // 
            this.xtraTabPageRelMark.Controls.Add(this.quickSearchRelMarkers);
            this.xtraTabPageRelMark.Controls.Add(this.buttonDisplayMarker);
            this.xtraTabPageRelMark.Name = "xtraTabPageRelMark";
            this.xtraTabPageRelMark.Text = "Related Markers";
            // 
            // buttonDisplayMarker
            // 
            this.buttonDisplayMarker.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonDisplayMarker.Name = "buttonDisplayMarker";
            this.buttonDisplayMarker.Text = "Display Marker";
            this.buttonDisplayMarker.TabIndex = 4;
            this.buttonDisplayMarker.Click += new System.EventHandler(this.buttonDisplayMarker_Click);
            // 
            // quickSearchRelMarkers
            // 
            this.quickSearchRelMarkers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.quickSearchRelMarkers.Name = "quickSearchRelMarkers";
            this.quickSearchRelMarkers.TabIndex = 5;
            this.quickSearchRelMarkers.CellLinkClicked += this.quickSearchRelMarkers_CellLinkClicked;
            this.quickSearchRelMarkers.SelectionChanged += new System.EventHandler(this.quickSearchRelMarkers_SelectionChanged);
            // 
            // tableLayoutPanelQualifiers
            // 
            this.tableLayoutPanelQualifiers.ColumnCount = 1;
            this.tableLayoutPanelQualifiers.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelQualifiers.Controls.Add(this.xtraScrollableControl1, 0, 0);
            this.tableLayoutPanelQualifiers.RowCount = 1;
            this.tableLayoutPanelQualifiers.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelQualifiers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelQualifiers.Name = "tableLayoutPanelQualifiers";
            // 
            // xtraScrollableControl1
            // 
            this.xtraScrollableControl1.Controls.Add(this.tableAnnotQualifier);
            this.xtraScrollableControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xtraScrollableControl1.Name = "xtraScrollableControl1";
            this.xtraScrollableControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // tableAnnotQualifier
            // 
            this.tableAnnotQualifier.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableAnnotQualifier.Name = "tableAnnotQualifier";
            this.tableAnnotQualifier.TabIndex = 8;
            // 
            // buttonHelp
            // 
            this.buttonHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonHelp.Location = new System.Drawing.Point(752, 0);
            this.buttonHelp.Size = new System.Drawing.Size(22, 20);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Text = "?";
            this.buttonHelp.TabIndex = 9;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // splitterPropertiesQualifiers
            // 
            this.splitterPropertiesQualifiers.Panel1.Controls.Add(this.buttonHelp);
            this.splitterPropertiesQualifiers.Panel1.Controls.Add(this.tableLayoutTop);
            this.splitterPropertiesQualifiers.Panel2.Controls.Add(this.tabControlBottom);
            this.splitterPropertiesQualifiers.Horizontal = false;
            this.splitterPropertiesQualifiers.SplitterPosition = 330;
            this.splitterPropertiesQualifiers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitterPropertiesQualifiers.Name = "splitterPropertiesQualifiers";
            this.splitterPropertiesQualifiers.TabIndex = 10;
            // 
            // tableLayoutTop
            // 
            this.tableLayoutTop.ColumnCount = 3;
            this.tableLayoutTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutTop.Controls.Add(this.tabControlTop, 0, 0);
            this.tableLayoutTop.Controls.Add(this.hyperlinkLabelControlErrors, 0, 1);
            this.tableLayoutTop.Controls.Add(this.spinnerValidation, 1, 1);
            this.tableLayoutTop.Controls.Add(this.runBlastButton, 2, 1);
            this.tableLayoutTop.SetColumnSpan(this.tabControlTop, 3);
            this.tableLayoutTop.RowCount = 2;
            this.tableLayoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutTop.Name = "tableLayoutTop";
            // 
            // spinnerValidation
            // 
            this.spinnerValidation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spinnerValidation.Visible = false;
            this.spinnerValidation.Name = "spinnerValidation";
            // 
            // runBlastButton
            // 
            this.runBlastButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.runBlastButton.Name = "runBlastButton";
            this.runBlastButton.Text = "BLAST";
            this.runBlastButton.TabIndex = 13;
            // 
            // tabControlTop
            // 
            this.tabControlTop.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {this.xtraTabPageBasic, this.xtraTabPageGeneCompactView, this.xtraTabPageTranscriptView, this.xtraTabPageSpliced, this.xtraTabPageCds, this.xtraTabPageUnspliced, this.xtraTabPageProtein, this.xtraTabPageOcdna, this.xtraTabPageOrth, this.xtraTabPageExpression, this.xtraTabPageRnaSeq});
            this.tabControlTop.SelectedTabPage = this.xtraTabPageBasic;
            this.tabControlTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlTop.Name = "tabControlTop";
            this.tabControlTop.TabIndex = 14;
            this.tabControlTop.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.tabControlTop_SelectedPageChanged);
            // 
            // xtraTabPageBasic
            // 
            this.xtraTabPageBasic.Controls.Add(this.spinnerProperties);
            this.xtraTabPageBasic.Controls.Add(this.tableLayoutBasicProperties);
            this.xtraTabPageBasic.Name = "xtraTabPageBasic";
            this.xtraTabPageBasic.Text = "Basic Properties";
            // 
            // tableLayoutBasicProperties
            // 
            this.tableLayoutBasicProperties.ColumnCount = 4;
            this.tableLayoutBasicProperties.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutBasicProperties.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutBasicProperties.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutBasicProperties.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutBasicProperties.Controls.Add(this.labelAnnotId, 0, 0);
            this.tableLayoutBasicProperties.Controls.Add(this.textBoxAnnotId, 1, 0);
            this.tableLayoutBasicProperties.Controls.Add(this.labelGroupId, 2, 0);
            this.tableLayoutBasicProperties.Controls.Add(this.textBoxGroupId, 3, 0);
            this.tableLayoutBasicProperties.Controls.Add(this.labelGeneName, 0, 1);
            this.tableLayoutBasicProperties.Controls.Add(this.textBoxGeneName, 1, 1);
            this.tableLayoutBasicProperties.Controls.Add(this.labelMethod, 2, 1);
            this.tableLayoutBasicProperties.Controls.Add(this.textBoxMethod, 3, 1);
            this.tableLayoutBasicProperties.Controls.Add(this.labelOrganism, 0, 2);
            this.tableLayoutBasicProperties.Controls.Add(this.textBoxOrganism, 1, 2);
            this.tableLayoutBasicProperties.Controls.Add(this.labelQuality, 2, 2);
            this.tableLayoutBasicProperties.Controls.Add(this.textBoxQuality, 3, 2);
            this.tableLayoutBasicProperties.Controls.Add(this.labelMap, 0, 3);
            this.tableLayoutBasicProperties.Controls.Add(this.textBoxMap, 1, 3);
            this.tableLayoutBasicProperties.Controls.Add(this.labelMapSet, 2, 3);
            this.tableLayoutBasicProperties.Controls.Add(this.textBoxMapSet, 3, 3);
            this.tableLayoutBasicProperties.Controls.Add(this.labelStart, 0, 4);
            this.tableLayoutBasicProperties.Controls.Add(this.textBoxStart, 1, 4);
            this.tableLayoutBasicProperties.Controls.Add(this.labelEnd, 2, 4);
            this.tableLayoutBasicProperties.Controls.Add(this.textBoxEnd, 3, 4);
            this.tableLayoutBasicProperties.Controls.Add(this.labelCDSStart, 0, 5);
            this.tableLayoutBasicProperties.Controls.Add(this.textEditCDSStart, 1, 5);
            this.tableLayoutBasicProperties.Controls.Add(this.labelCDSEnd, 2, 5);
            this.tableLayoutBasicProperties.Controls.Add(this.textEditCDSEnd, 3, 5);
            this.tableLayoutBasicProperties.Controls.Add(this.labelStrand, 0, 6);
            this.tableLayoutBasicProperties.Controls.Add(this.textBoxStrand, 1, 6);
            this.tableLayoutBasicProperties.RowCount = 7;
            this.tableLayoutBasicProperties.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutBasicProperties.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutBasicProperties.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutBasicProperties.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutBasicProperties.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutBasicProperties.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutBasicProperties.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutBasicProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutBasicProperties.Name = "tableLayoutBasicProperties";
            this.tableLayoutBasicProperties.Resize += new System.EventHandler(this.tableLayoutBasicProperties_Resize);
            // 
            // labelAnnotId
            // 
            this.labelAnnotId.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelAnnotId.Name = "labelAnnotId";
            this.labelAnnotId.Text = "Annotation ID:";
            // 
            // labelMap
            // 
            this.labelMap.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelMap.Name = "labelMap";
            this.labelMap.Text = "Map:";
            // 
            // labelMapSet
            // 
            this.labelMapSet.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelMapSet.Name = "labelMapSet";
            this.labelMapSet.Text = "Map Set:";
            // 
            // textBoxOrganism
            // 
            this.textBoxOrganism.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxOrganism.Properties.ReadOnly = true;
            this.textBoxOrganism.Name = "textBoxOrganism";
            this.textBoxOrganism.TabIndex = 19;
            // 
            // labelOrganism
            // 
            this.labelOrganism.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelOrganism.Name = "labelOrganism";
            this.labelOrganism.Text = "Organism:";
            // 
            // textBoxMap
            // 
            this.textBoxMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxMap.Properties.ReadOnly = true;
            this.textBoxMap.Name = "textBoxMap";
            this.textBoxMap.TabIndex = 21;
            // 
            // textBoxMapSet
            // 
            this.textBoxMapSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxMapSet.Properties.ReadOnly = true;
            this.textBoxMapSet.Name = "textBoxMapSet";
            this.textBoxMapSet.TabIndex = 22;
            // 
            // textBoxAnnotId
            // 
            this.textBoxAnnotId.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxAnnotId.Properties.ReadOnly = true;
            this.textBoxAnnotId.Name = "textBoxAnnotId";
            this.textBoxAnnotId.TabIndex = 23;
            // 
            // labelGroupId
            // 
            this.labelGroupId.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelGroupId.Name = "labelGroupId";
            this.labelGroupId.Text = "Group ID:";
            // 
            // textBoxGroupId
            // 
            this.textBoxGroupId.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxGroupId.Properties.ReadOnly = true;
            this.textBoxGroupId.Name = "textBoxGroupId";
            this.textBoxGroupId.TabIndex = 25;
            // 
            // textEditCDSEnd
            // 
            this.textEditCDSEnd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textEditCDSEnd.Properties.ReadOnly = true;
            this.textEditCDSEnd.Name = "textEditCDSEnd";
            this.textEditCDSEnd.TabIndex = 26;
            // 
            // textEditCDSStart
            // 
            this.textEditCDSStart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textEditCDSStart.Properties.ReadOnly = true;
            this.textEditCDSStart.Name = "textEditCDSStart";
            this.textEditCDSStart.TabIndex = 27;
            // 
            // textBoxEnd
            // 
            this.textBoxEnd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxEnd.Properties.ReadOnly = true;
            this.textBoxEnd.Name = "textBoxEnd";
            this.textBoxEnd.TabIndex = 28;
            // 
            // textBoxStart
            // 
            this.textBoxStart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxStart.Properties.ReadOnly = true;
            this.textBoxStart.Name = "textBoxStart";
            this.textBoxStart.TabIndex = 29;
            // 
            // textBoxStrand
            // 
            this.textBoxStrand.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxStrand.Properties.ReadOnly = true;
            this.textBoxStrand.Name = "textBoxStrand";
            this.textBoxStrand.TabIndex = 30;
            // 
            // textBoxMethod
            // 
            this.textBoxMethod.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxMethod.Properties.ReadOnly = true;
            this.textBoxMethod.Name = "textBoxMethod";
            this.textBoxMethod.TabIndex = 31;
            // 
            // labelCDSEnd
            // 
            this.labelCDSEnd.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelCDSEnd.Name = "labelCDSEnd";
            this.labelCDSEnd.Text = "CDS End:";
            // 
            // labelCDSStart
            // 
            this.labelCDSStart.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelCDSStart.Name = "labelCDSStart";
            this.labelCDSStart.Text = "CDS Start:";
            // 
            // labelEnd
            // 
            this.labelEnd.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelEnd.Name = "labelEnd";
            this.labelEnd.Text = "End:";
            // 
            // labelStart
            // 
            this.labelStart.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelStart.Name = "labelStart";
            this.labelStart.Text = "Start:";
            // 
            // labelStrand
            // 
            this.labelStrand.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelStrand.Name = "labelStrand";
            this.labelStrand.Text = "Strand:";
            // 
            // labelMethod
            // 
            this.labelMethod.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelMethod.Name = "labelMethod";
            this.labelMethod.Text = "Method:";
            // 
            // labelGeneName
            // 
            this.labelGeneName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelGeneName.Name = "labelGeneName";
            this.labelGeneName.Text = "Name:";
            // 
            // textBoxGeneName
            // 
            this.textBoxGeneName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxGeneName.Properties.ReadOnly = true;
            this.textBoxGeneName.Name = "textBoxGeneName";
            this.textBoxGeneName.TabIndex = 39;
            // 
            // xtraTabPageExpression
            // 
            this.xtraTabPageExpression.Controls.Add(this.atGenExpressControl);
            this.xtraTabPageExpression.Name = "xtraTabPageExpression";
            this.xtraTabPageExpression.Text = "Expression";
            // 
            // atGenExpressControl
            // 
            this.atGenExpressControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.atGenExpressControl.Name = "atGenExpressControl";
            this.atGenExpressControl.TabIndex = 40;
            // 
            // xtraTabPageProtein
            // 
            this.xtraTabPageProtein.Controls.Add(this.spinnerProtein);
            this.xtraTabPageProtein.Controls.Add(this.tableLayoutProtein);
            this.xtraTabPageProtein.Name = "xtraTabPageProtein";
            this.xtraTabPageProtein.Text = "Protein Sequence";
            // 
            // spinnerProtein
            // 
            this.spinnerProtein.Visible = false;
            this.spinnerProtein.Name = "spinnerProtein";
            // 
            // tableLayoutProtein
            // 
            this.tableLayoutProtein.ColumnCount = 7;
            this.tableLayoutProtein.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutProtein.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutProtein.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutProtein.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutProtein.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutProtein.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutProtein.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutProtein.Controls.Add(this.hugeTextProtein, 0, 0);
            this.tableLayoutProtein.Controls.Add(this.labelProteinSelectionSize, 0, 1);
            this.tableLayoutProtein.Controls.Add(this.textBoxProteinSelectionSize, 1, 1);
            this.tableLayoutProtein.Controls.Add(this.labelProteinSelectionSizeUnit, 2, 1);
            this.tableLayoutProtein.Controls.Add(this.labelProteinLength, 3, 1);
            this.tableLayoutProtein.Controls.Add(this.textBoxProteinLength, 4, 1);
            this.tableLayoutProtein.Controls.Add(this.labelProteinLengthUnit, 5, 1);
            this.tableLayoutProtein.SetColumnSpan(this.hugeTextProtein, 7);
            this.tableLayoutProtein.RowCount = 2;
            this.tableLayoutProtein.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutProtein.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutProtein.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutProtein.Name = "tableLayoutProtein";
            // 
            // hugeTextProtein
            // 
            this.hugeTextProtein.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hugeTextProtein.Name = "hugeTextProtein";
            this.hugeTextProtein.TabIndex = 43;
            // 
            // xtraTabPageSpliced
            // 
            this.xtraTabPageSpliced.Controls.Add(this.spinnerSpliced);
            this.xtraTabPageSpliced.Controls.Add(this.tableLayoutSplicedSequence);
            this.xtraTabPageSpliced.Name = "xtraTabPageSpliced";
            this.xtraTabPageSpliced.Text = "Spliced Sequence";
            // 
            // tableLayoutSplicedSequence
            // 
            this.tableLayoutSplicedSequence.ColumnCount = 8;
            this.tableLayoutSplicedSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutSplicedSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutSplicedSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutSplicedSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutSplicedSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutSplicedSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutSplicedSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutSplicedSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutSplicedSequence.Controls.Add(this.hugeTextSplicedSequence, 0, 0);
            this.tableLayoutSplicedSequence.Controls.Add(this.checkBoxExTranslationLine, 0, 1);
            this.tableLayoutSplicedSequence.Controls.Add(this.labelSplicedSelectionSize, 1, 1);
            this.tableLayoutSplicedSequence.Controls.Add(this.textBoxSplicedSelectionSize, 2, 1);
            this.tableLayoutSplicedSequence.Controls.Add(this.labelSplicedSelectionSizeUnit, 3, 1);
            this.tableLayoutSplicedSequence.Controls.Add(this.labelSplicedLength, 4, 1);
            this.tableLayoutSplicedSequence.Controls.Add(this.textBoxSplicedLength, 5, 1);
            this.tableLayoutSplicedSequence.Controls.Add(this.labelSplicedLengthUnit, 6, 1);
            this.tableLayoutSplicedSequence.SetColumnSpan(this.hugeTextSplicedSequence, 8);
            this.tableLayoutSplicedSequence.RowCount = 2;
            this.tableLayoutSplicedSequence.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutSplicedSequence.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutSplicedSequence.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutSplicedSequence.Name = "tableLayoutSplicedSequence";
            // 
            // checkBoxExTranslationLine
            // 
            this.checkBoxExTranslationLine.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxExTranslationLine.Name = "checkBoxExTranslationLine";
            this.checkBoxExTranslationLine.Text = "Translation line";
            this.checkBoxExTranslationLine.TabIndex = 45;
            this.checkBoxExTranslationLine.CheckedChanged += new System.EventHandler(this.checkBoxExTranslationLine_CheckedChanged);
            // 
            // spinnerSpliced
            // 
            this.spinnerSpliced.Visible = false;
            this.spinnerSpliced.Name = "spinnerSpliced";
            // 
            // hugeTextSplicedSequence
            // 
            this.hugeTextSplicedSequence.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hugeTextSplicedSequence.Name = "hugeTextSplicedSequence";
            this.hugeTextSplicedSequence.TabIndex = 47;
            // 
            // xtraTabPageUnspliced
            // 
            this.xtraTabPageUnspliced.Controls.Add(this.spinnerUnsplicedSequence);
            this.xtraTabPageUnspliced.Controls.Add(this.tableLayoutUnsplicedSequenceTab);
            this.xtraTabPageUnspliced.Name = "xtraTabPageUnspliced";
            this.xtraTabPageUnspliced.Text = "Unspliced Sequence";
            // 
            // spinnerUnsplicedSequence
            // 
            this.spinnerUnsplicedSequence.Visible = false;
            this.spinnerUnsplicedSequence.Name = "spinnerUnsplicedSequence";
            // 
            // tableLayoutUnsplicedSequenceTab
            // 
            this.tableLayoutUnsplicedSequenceTab.ColumnCount = 7;
            this.tableLayoutUnsplicedSequenceTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutUnsplicedSequenceTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutUnsplicedSequenceTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutUnsplicedSequenceTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutUnsplicedSequenceTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutUnsplicedSequenceTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutUnsplicedSequenceTab.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.labelExtra5, 0, 0);
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.textBoxExtra5, 1, 0);
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.labelExtra3, 2, 0);
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.textBoxExtra3, 3, 0);
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.buttonUpdateUnspliced, 4, 0);
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.checkedComboBoxTrackSelection, 5, 0);
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.labelOverlappingGenes, 6, 0);
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.tableLayoutUnsplicedSequence, 0, 1);
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.labelUnsplicedSelectionSize, 0, 2);
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.textBoxUnsplicedSelectionSize, 1, 2);
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.labelUnsplicedSelectionSizeUnit, 2, 2);
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.labelUnsplicedLength, 3, 2);
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.textBoxUnsplicedLength, 4, 2);
            this.tableLayoutUnsplicedSequenceTab.Controls.Add(this.labelUnsplicedLengthUnit, 5, 2);
            this.tableLayoutUnsplicedSequenceTab.SetColumnSpan(this.tableLayoutUnsplicedSequence, 7);
            this.tableLayoutUnsplicedSequenceTab.RowCount = 3;
            this.tableLayoutUnsplicedSequenceTab.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutUnsplicedSequenceTab.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutUnsplicedSequenceTab.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutUnsplicedSequenceTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutUnsplicedSequenceTab.Name = "tableLayoutUnsplicedSequenceTab";
            // 
            // labelExtra3
            // 
            this.labelExtra3.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelExtra3.Name = "labelExtra3";
            this.labelExtra3.Text = "Extra 3':";
            // 
            // labelOverlappingGenes
            // 
            this.labelOverlappingGenes.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelOverlappingGenes.Name = "labelOverlappingGenes";
            this.labelOverlappingGenes.Text = "Overlapping genes from tracks:";
            // 
            // tableLayoutUnsplicedSequence
            // 
            this.tableLayoutUnsplicedSequence.ColumnCount = 2;
            this.tableLayoutUnsplicedSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutUnsplicedSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutUnsplicedSequence.Controls.Add(this.hugeTextUnsplicedSequence, 0, 0);
            this.tableLayoutUnsplicedSequence.Controls.Add(this.groupControlLegend, 1, 0);
            this.tableLayoutUnsplicedSequence.RowCount = 1;
            this.tableLayoutUnsplicedSequence.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutUnsplicedSequence.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutUnsplicedSequence.Name = "tableLayoutUnsplicedSequence";
            // 
            // hugeTextUnsplicedSequence
            // 
            this.hugeTextUnsplicedSequence.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hugeTextUnsplicedSequence.Name = "hugeTextUnsplicedSequence";
            this.hugeTextUnsplicedSequence.TabIndex = 53;
            // 
            // checkedComboBoxTrackSelection
            // 
            this.checkedComboBoxTrackSelection.Size = new System.Drawing.Size(200, 20);
            this.checkedComboBoxTrackSelection.DisplayMember = "Key";
            this.checkedComboBoxTrackSelection.Name = "checkedComboBoxTrackSelection";
            this.checkedComboBoxTrackSelection.TabIndex = 54;
            this.checkedComboBoxTrackSelection.Closed += new DevExpress.XtraEditors.Controls.ClosedEventHandler(this.checkedComboBoxTrackSelection_Closed);
            // 
            // textBoxExtra5
            // 
            this.textBoxExtra5.Size = new System.Drawing.Size(60, 20);
            this.textBoxExtra5.Name = "textBoxExtra5";
            this.textBoxExtra5.TabIndex = 55;
            this.textBoxExtra5.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxExtra5_KeyDown);
            // 
            // groupControlLegend
            // 
            this.groupControlLegend.Controls.Add(this.panelControlLegend);
            this.groupControlLegend.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlLegend.Name = "groupControlLegend";
            this.groupControlLegend.Text = "Legend";
            // 
            // panelControlLegend
            // 
            this.panelControlLegend.Controls.Add(this.legendPolyN);
            this.panelControlLegend.Controls.Add(this.labelAnotherGene);
            this.panelControlLegend.Controls.Add(this.labelIntron);
            this.panelControlLegend.Controls.Add(this.labelCDS);
            this.panelControlLegend.Controls.Add(this.labelExon);
            this.panelControlLegend.Controls.Add(this.labelExtra);
            this.panelControlLegend.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControlLegend.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControlLegend.Name = "panelControlLegend";
            // 
            // legendPolyN
            // 
            this.legendPolyN.Appearance.BackColor = System.Drawing.Color.Cyan;
            this.legendPolyN.Appearance.ForeColor = System.Drawing.Color.Black;
            this.legendPolyN.Dock = System.Windows.Forms.DockStyle.Top;
            this.legendPolyN.Appearance.Options.UseBackColor = true;
            this.legendPolyN.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.legendPolyN.Size = new System.Drawing.Size(90, 16);
            this.legendPolyN.Name = "legendPolyN";
            this.legendPolyN.Text = "Poly-N";
            // 
            // labelExtra
            // 
            this.labelExtra.Appearance.ForeColor = System.Drawing.Color.Green;
            this.labelExtra.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelExtra.Appearance.Options.UseBackColor = true;
            this.labelExtra.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelExtra.Size = new System.Drawing.Size(90, 16);
            this.labelExtra.Name = "labelExtra";
            this.labelExtra.Text = "Extra 5'/3'";
            // 
            // labelAnotherGene
            // 
            this.labelAnotherGene.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Underline);
            this.labelAnotherGene.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelAnotherGene.Appearance.Options.UseBackColor = true;
            this.labelAnotherGene.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelAnotherGene.Size = new System.Drawing.Size(90, 16);
            this.labelAnotherGene.Name = "labelAnotherGene";
            this.labelAnotherGene.Text = "Another gene";
            // 
            // labelIntron
            // 
            this.labelIntron.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelIntron.Appearance.Options.UseBackColor = true;
            this.labelIntron.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelIntron.Size = new System.Drawing.Size(90, 16);
            this.labelIntron.Name = "labelIntron";
            this.labelIntron.Text = "Intron";
            // 
            // labelCDS
            // 
            this.labelCDS.Appearance.BackColor = System.Drawing.Color.FromArgb(255, 224, 192);
            this.labelCDS.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelCDS.Appearance.Options.UseBackColor = true;
            this.labelCDS.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelCDS.Size = new System.Drawing.Size(90, 16);
            this.labelCDS.Name = "labelCDS";
            this.labelCDS.Text = "CDS";
            // 
            // labelExon
            // 
            this.labelExon.Appearance.ForeColor = System.Drawing.Color.Red;
            this.labelExon.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelExon.Appearance.Options.UseBackColor = true;
            this.labelExon.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelExon.Size = new System.Drawing.Size(90, 16);
            this.labelExon.Name = "labelExon";
            this.labelExon.Text = "Exon";
            // 
            // labelExtra5
            // 
            this.labelExtra5.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelExtra5.Name = "labelExtra5";
            this.labelExtra5.Text = "Extra 5':";
            // 
            // textBoxExtra3
            // 
            this.textBoxExtra3.Size = new System.Drawing.Size(60, 20);
            this.textBoxExtra3.Name = "textBoxExtra3";
            this.textBoxExtra3.TabIndex = 65;
            this.textBoxExtra3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxExtra3_KeyDown);
            // 
            // buttonUpdateUnspliced
            // 
            this.buttonUpdateUnspliced.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonUpdateUnspliced.Name = "buttonUpdateUnspliced";
            this.buttonUpdateUnspliced.Text = "Update";
            this.buttonUpdateUnspliced.TabIndex = 66;
            this.buttonUpdateUnspliced.Click += new System.EventHandler(this.buttonUpdateUnspliced_Click);
            // 
            // xtraTabPageOcdna
            // 
            this.xtraTabPageOcdna.Controls.Add(this.spinnerOcdna);
            this.xtraTabPageOcdna.Controls.Add(this.layoutOcdna);
            this.xtraTabPageOcdna.Name = "xtraTabPageOcdna";
            this.xtraTabPageOcdna.Text = "cDNA Alignment";
            // 
            // layoutOcdna
            // 
            this.layoutOcdna.ColumnCount = 4;
            this.layoutOcdna.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutOcdna.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutOcdna.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutOcdna.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutOcdna.Controls.Add(this.label12, 0, 0);
            this.layoutOcdna.Controls.Add(this.textBoxTranscriptId, 1, 0);
            this.layoutOcdna.Controls.Add(this.label13, 2, 0);
            this.layoutOcdna.Controls.Add(this.textBoxTranscriptType, 3, 0);
            this.layoutOcdna.Controls.Add(this.label14, 0, 1);
            this.layoutOcdna.Controls.Add(this.textBoxIdentity, 1, 1);
            this.layoutOcdna.Controls.Add(this.label15, 2, 1);
            this.layoutOcdna.Controls.Add(this.textBoxComplement, 3, 1);
            this.layoutOcdna.Controls.Add(this.panelOcdna, 0, 2);
            this.layoutOcdna.SetColumnSpan(this.panelOcdna, 4);
            this.layoutOcdna.RowCount = 3;
            this.layoutOcdna.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutOcdna.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutOcdna.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutOcdna.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutOcdna.Name = "layoutOcdna";
            // 
            // label12
            // 
            this.label12.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label12.Name = "label12";
            this.label12.Text = "Transcript ID:";
            // 
            // textBoxComplement
            // 
            this.textBoxComplement.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxComplement.Properties.ReadOnly = true;
            this.textBoxComplement.Name = "textBoxComplement";
            this.textBoxComplement.TabIndex = 69;
            // 
            // textBoxIdentity
            // 
            this.textBoxIdentity.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxIdentity.Properties.ReadOnly = true;
            this.textBoxIdentity.Name = "textBoxIdentity";
            this.textBoxIdentity.TabIndex = 70;
            // 
            // label15
            // 
            this.label15.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label15.Name = "label15";
            this.label15.Text = "Complement:";
            // 
            // label13
            // 
            this.label13.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label13.Name = "label13";
            this.label13.Text = "Transcript Type:";
            // 
            // textBoxTranscriptId
            // 
            this.textBoxTranscriptId.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxTranscriptId.Properties.ReadOnly = true;
            this.textBoxTranscriptId.Name = "textBoxTranscriptId";
            this.textBoxTranscriptId.TabIndex = 73;
            // 
            // textBoxTranscriptType
            // 
            this.textBoxTranscriptType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxTranscriptType.Properties.ReadOnly = true;
            this.textBoxTranscriptType.Name = "textBoxTranscriptType";
            this.textBoxTranscriptType.TabIndex = 74;
            // 
            // label14
            // 
            this.label14.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label14.Name = "label14";
            this.label14.Text = "Identity:";
            // 
            // panelOcdna
            // 
            this.panelOcdna.Controls.Add(this.textBoxAlignment);
            this.panelOcdna.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelOcdna.Name = "panelOcdna";
            // 
            // spinnerOcdna
            // 
            this.spinnerOcdna.Visible = false;
            this.spinnerOcdna.Name = "spinnerOcdna";
            // 
            // textBoxAlignment
            // 
            this.textBoxAlignment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxAlignment.Font = new System.Drawing.Font("Courier New", 9F);
            this.textBoxAlignment.Properties.ReadOnly = true;
            this.textBoxAlignment.Properties.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxAlignment.Properties.WordWrap = false;
            this.textBoxAlignment.Name = "textBoxAlignment";
            this.textBoxAlignment.TabIndex = 78;
            this.textBoxAlignment.Resize += new System.EventHandler(this.textBoxAlignment_Resize);
            this.textBoxAlignment.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxAlignment_KeyDown);
            // 
            // xtraTabPageOrth
            // 
            this.xtraTabPageOrth.Controls.Add(this.tableLayoutOrth);
            this.xtraTabPageOrth.Name = "xtraTabPageOrth";
            this.xtraTabPageOrth.Text = "Orthologs";
            // 
            // tableLayoutOrth
            // 
            this.tableLayoutOrth.ColumnCount = 4;
            this.tableLayoutOrth.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutOrth.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutOrth.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutOrth.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutOrth.Controls.Add(this.quickSearchOrthologs, 0, 0);
            this.tableLayoutOrth.Controls.Add(this.buttonDisplayAnnot, 0, 1);
            this.tableLayoutOrth.Controls.Add(this.buttonMultiMap, 1, 1);
            this.tableLayoutOrth.Controls.Add(this.buttonOrthologsColumns, 2, 1);
            this.tableLayoutOrth.SetColumnSpan(this.quickSearchOrthologs, 4);
            this.tableLayoutOrth.RowCount = 2;
            this.tableLayoutOrth.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutOrth.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutOrth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutOrth.Name = "tableLayoutOrth";
            // 
            // buttonMultiMap
            // 
            this.buttonMultiMap.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonMultiMap.Name = "buttonMultiMap";
            this.buttonMultiMap.Text = "Multi Map";
            this.buttonMultiMap.TabIndex = 80;
            this.buttonMultiMap.Click += new System.EventHandler(this.buttonMultiMap_Click);
            // 
            // quickSearchOrthologs
            // 
            this.quickSearchOrthologs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.quickSearchOrthologs.Name = "quickSearchOrthologs";
            this.quickSearchOrthologs.TabIndex = 81;
            this.quickSearchOrthologs.CellLinkClicked += this.quickSearchGridOrthologs_CellLinkClicked;
            this.quickSearchOrthologs.SelectionChanged += new System.EventHandler(this.dataGridViewOrtholog_SelectionChanged);
            // 
            // buttonDisplayAnnot
            // 
            this.buttonDisplayAnnot.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonDisplayAnnot.Name = "buttonDisplayAnnot";
            this.buttonDisplayAnnot.Text = "Display Annotation";
            this.buttonDisplayAnnot.TabIndex = 82;
            this.buttonDisplayAnnot.Click += new System.EventHandler(this.buttonDisplayAnnot_Click);
            // 
            // buttonOrthologsColumns
            // 
            this.buttonOrthologsColumns.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonOrthologsColumns.Name = "buttonOrthologsColumns";
            this.buttonOrthologsColumns.Text = "Columns...";
            this.buttonOrthologsColumns.TabIndex = 83;
            this.buttonOrthologsColumns.Click += new System.EventHandler(this.buttonOrthologsColumns_Click);
            // 
            // xtraTabPageRnaSeq
            // 
            this.xtraTabPageRnaSeq.Controls.Add(this.tableLayoutPanel4);
            this.xtraTabPageRnaSeq.Name = "xtraTabPageRnaSeq";
            this.xtraTabPageRnaSeq.Text = "RNA-Seq";
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Controls.Add(this.dataGridViewExpression, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.buttonAnalysis, 0, 1);
            this.tableLayoutPanel4.SetColumnSpan(this.dataGridViewExpression, 2);
            this.tableLayoutPanel4.RowCount = 2;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // dataGridViewExpression
            // 
            this.dataGridViewExpression.AllowUserToAddRows = false;
            this.dataGridViewExpression.AllowUserToDeleteRows = false;
            this.dataGridViewExpression.ReadOnly = true;
            this.dataGridViewExpression.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewExpression.Name = "dataGridViewExpression";
            this.dataGridViewExpression.TabIndex = 85;
            // 
            // buttonAnalysis
            // 
            this.buttonAnalysis.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonAnalysis.Name = "buttonAnalysis";
            this.buttonAnalysis.Text = "Analysis...";
            this.buttonAnalysis.TabIndex = 86;
            this.buttonAnalysis.Click += new System.EventHandler(this.buttonAnalysis_Click);
            // 
            // hyperlinkLabelControlErrors
            // 
            this.hyperlinkLabelControlErrors.Cursor = System.Windows.Forms.Cursors.Hand;
            this.hyperlinkLabelControlErrors.Name = "hyperlinkLabelControlErrors";
            this.hyperlinkLabelControlErrors.Text = "Validating...";
            this.hyperlinkLabelControlErrors.TabIndex = 87;
            // 
            // xtraTabPageGeneCompactView
            // 
            this.xtraTabPageGeneCompactView.Controls.Add(this.tableLayoutPanelGeneView);
            this.xtraTabPageGeneCompactView.Name = "xtraTabPageGeneCompactView";
            this.xtraTabPageGeneCompactView.Text = "Gene View";
            // 
            // geneCompactView
            // 
            this.geneCompactView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.geneCompactView.Name = "geneCompactView";
            this.geneCompactView.TabIndex = 88;
            // 
            // tableLayoutPanelGeneView
            // 
            this.tableLayoutPanelGeneView.ColumnCount = 1;
            this.tableLayoutPanelGeneView.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelGeneView.Controls.Add(this.geneCompactView, 0, 0);
            this.tableLayoutPanelGeneView.Controls.Add(this.tableLayoutPanel1, 0, 1);
            this.tableLayoutPanelGeneView.RowCount = 2;
            this.tableLayoutPanelGeneView.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelGeneView.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelGeneView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelGeneView.Name = "tableLayoutPanelGeneView";
            // 
            // labelSplicedSelectionSize
            // 
            this.labelSplicedSelectionSize.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelSplicedSelectionSize.Name = "labelSplicedSelectionSize";
            this.labelSplicedSelectionSize.Text = "Selection:";
            // 
            // textBoxSplicedSelectionSize
            // 
            this.textBoxSplicedSelectionSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxSplicedSelectionSize.Properties.ReadOnly = true;
            this.textBoxSplicedSelectionSize.Name = "textBoxSplicedSelectionSize";
            this.textBoxSplicedSelectionSize.TabIndex = 91;
            // 
            // textBoxUnsplicedSelectionSize
            // 
            this.textBoxUnsplicedSelectionSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxUnsplicedSelectionSize.Properties.ReadOnly = true;
            this.textBoxUnsplicedSelectionSize.Name = "textBoxUnsplicedSelectionSize";
            this.textBoxUnsplicedSelectionSize.TabIndex = 92;
            // 
            // labelUnsplicedSelectionSize
            // 
            this.labelUnsplicedSelectionSize.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelUnsplicedSelectionSize.Name = "labelUnsplicedSelectionSize";
            this.labelUnsplicedSelectionSize.Text = "Selection:";
            // 
            // labelProteinSelectionSize
            // 
            this.labelProteinSelectionSize.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelProteinSelectionSize.Name = "labelProteinSelectionSize";
            this.labelProteinSelectionSize.Text = "Selection:";
            // 
            // textBoxProteinSelectionSize
            // 
            this.textBoxProteinSelectionSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxProteinSelectionSize.Properties.ReadOnly = true;
            this.textBoxProteinSelectionSize.Name = "textBoxProteinSelectionSize";
            this.textBoxProteinSelectionSize.TabIndex = 95;
            // 
            // labelProteinSelectionSizeUnit
            // 
            this.labelProteinSelectionSizeUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelProteinSelectionSizeUnit.Name = "labelProteinSelectionSizeUnit";
            this.labelProteinSelectionSizeUnit.Text = "aa";
            // 
            // labelSplicedSelectionSizeUnit
            // 
            this.labelSplicedSelectionSizeUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelSplicedSelectionSizeUnit.Name = "labelSplicedSelectionSizeUnit";
            this.labelSplicedSelectionSizeUnit.Text = "nt";
            // 
            // labelUnsplicedSelectionSizeUnit
            // 
            this.labelUnsplicedSelectionSizeUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelUnsplicedSelectionSizeUnit.Name = "labelUnsplicedSelectionSizeUnit";
            this.labelUnsplicedSelectionSizeUnit.Text = "nt";
            // 
            // spinnerProperties
            // 
            this.spinnerProperties.Visible = false;
            this.spinnerProperties.Name = "spinnerProperties";
            // 
            // textBoxQuality
            // 
            this.textBoxQuality.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxQuality.Properties.ReadOnly = true;
            this.textBoxQuality.Name = "textBoxQuality";
            this.textBoxQuality.TabIndex = 100;
            // 
            // labelQuality
            // 
            this.labelQuality.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelQuality.Name = "labelQuality";
            this.labelQuality.Text = "Quality:";
            // 
            // xtraTabPageTranscriptView
            // 
            this.xtraTabPageTranscriptView.Controls.Add(this.panelTranscriptViewTab);
            this.xtraTabPageTranscriptView.Name = "xtraTabPageTranscriptView";
            this.xtraTabPageTranscriptView.Text = "Transcript View";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 9;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.labelExonLength, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBoxExonLength, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelExonLengthUnit, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelExonLengthMod, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBoxExonLengthMod, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelPositionAbsolute, 5, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBoxPositionAbsolute, 6, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelPositionAbsoluteUnit, 7, 0);
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // labelExonLength
            // 
            this.labelExonLength.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelExonLength.Name = "labelExonLength";
            this.labelExonLength.Text = "Exon length:";
            // 
            // textBoxExonLength
            // 
            this.textBoxExonLength.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxExonLength.Properties.ReadOnly = true;
            this.textBoxExonLength.Name = "textBoxExonLength";
            this.textBoxExonLength.TabIndex = 104;
            // 
            // labelExonLengthMod
            // 
            this.labelExonLengthMod.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelExonLengthMod.Name = "labelExonLengthMod";
            this.labelExonLengthMod.Text = "Length mod 3:";
            // 
            // textBoxExonLengthMod
            // 
            this.textBoxExonLengthMod.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxExonLengthMod.Properties.ReadOnly = true;
            this.textBoxExonLengthMod.Name = "textBoxExonLengthMod";
            this.textBoxExonLengthMod.TabIndex = 106;
            // 
            // labelPositionAbsolute
            // 
            this.labelPositionAbsolute.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelPositionAbsolute.Name = "labelPositionAbsolute";
            this.labelPositionAbsolute.Text = "Position:";
            // 
            // textBoxPositionAbsolute
            // 
            this.textBoxPositionAbsolute.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxPositionAbsolute.Properties.ReadOnly = true;
            this.textBoxPositionAbsolute.Name = "textBoxPositionAbsolute";
            this.textBoxPositionAbsolute.TabIndex = 108;
            // 
            // labelExonLengthUnit
            // 
            this.labelExonLengthUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelExonLengthUnit.Name = "labelExonLengthUnit";
            this.labelExonLengthUnit.Text = "nt";
            // 
            // labelPositionAbsoluteUnit
            // 
            this.labelPositionAbsoluteUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelPositionAbsoluteUnit.Name = "labelPositionAbsoluteUnit";
            this.labelPositionAbsoluteUnit.Text = "nt";
            // 
            // tableLayoutTranscriptView
            // 
            this.tableLayoutTranscriptView.ColumnCount = 10;
            this.tableLayoutTranscriptView.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutTranscriptView.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutTranscriptView.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutTranscriptView.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutTranscriptView.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutTranscriptView.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutTranscriptView.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutTranscriptView.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutTranscriptView.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutTranscriptView.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutTranscriptView.Controls.Add(this.labelGeneSort, 0, 0);
            this.tableLayoutTranscriptView.Controls.Add(this.comboBoxGeneSort, 1, 0);
            this.tableLayoutTranscriptView.Controls.Add(this.labelPositionVisibilityText, 2, 0);
            this.tableLayoutTranscriptView.Controls.Add(this.comboBoxLabelsVisibility, 3, 0);
            this.tableLayoutTranscriptView.Controls.Add(this.comboBoxShowGeneName, 4, 0);
            this.tableLayoutTranscriptView.Controls.Add(this.checkBoxExTrimPosition, 5, 0);
            this.tableLayoutTranscriptView.Controls.Add(this.checkBoxExShowResidual, 6, 0);
            this.tableLayoutTranscriptView.Controls.Add(this.simpleButtonCollapseCds, 7, 0);
            this.tableLayoutTranscriptView.Controls.Add(this.labelCoordinatesUnited, 8, 0);
            this.tableLayoutTranscriptView.Controls.Add(this.labelTranscriptName, 0, 1);
            this.tableLayoutTranscriptView.Controls.Add(this.transcriptView, 0, 2);
            this.tableLayoutTranscriptView.Controls.Add(this.scrollBarTranscriptViewVertical, 9, 2);
            this.tableLayoutTranscriptView.Controls.Add(this.scrollBarTranscriptViewHorizontal, 0, 3);
            this.tableLayoutTranscriptView.SetColumnSpan(this.labelCoordinatesUnited, 2);
            this.tableLayoutTranscriptView.SetColumnSpan(this.labelTranscriptName, 10);
            this.tableLayoutTranscriptView.SetColumnSpan(this.transcriptView, 9);
            this.tableLayoutTranscriptView.SetColumnSpan(this.scrollBarTranscriptViewHorizontal, 9);
            this.tableLayoutTranscriptView.RowCount = 4;
            this.tableLayoutTranscriptView.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutTranscriptView.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutTranscriptView.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutTranscriptView.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutTranscriptView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutTranscriptView.Name = "tableLayoutTranscriptView";
            // 
            // comboBoxLabelsVisibility
            // 
            this.comboBoxLabelsVisibility.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.comboBoxLabelsVisibility.Name = "comboBoxLabelsVisibility";
            this.comboBoxLabelsVisibility.TabIndex = 112;
            this.comboBoxLabelsVisibility.SelectedValueChanged += new System.EventHandler(this.comboBoxLabelsVisibility_SelectedValueChanged);
            // 
            // transcriptView
            // 
            this.transcriptView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.transcriptView.Name = "transcriptView";
            this.transcriptView.TabIndex = 113;
            // 
            // scrollBarTranscriptViewHorizontal
            // 
            this.scrollBarTranscriptViewHorizontal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scrollBarTranscriptViewHorizontal.Name = "scrollBarTranscriptViewHorizontal";
            this.scrollBarTranscriptViewHorizontal.TabIndex = 114;
            // 
            // scrollBarTranscriptViewVertical
            // 
            this.scrollBarTranscriptViewVertical.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scrollBarTranscriptViewVertical.Name = "scrollBarTranscriptViewVertical";
            this.scrollBarTranscriptViewVertical.TabIndex = 115;
            // 
            // simpleButtonCollapseCds
            // 
            this.simpleButtonCollapseCds.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.simpleButtonCollapseCds.Name = "simpleButtonCollapseCds";
            this.simpleButtonCollapseCds.Text = "Collapse All";
            this.simpleButtonCollapseCds.TabIndex = 116;
            this.simpleButtonCollapseCds.Click += new System.EventHandler(this.simpleButtonCollapseCds_Click);
            // 
            // labelTranscriptName
            // 
            this.labelTranscriptName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelTranscriptName.Name = "labelTranscriptName";
            this.labelTranscriptName.Text = "";
            // 
            // labelGeneSort
            // 
            this.labelGeneSort.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelGeneSort.Name = "labelGeneSort";
            this.labelGeneSort.Text = "Sort genes:";
            // 
            // labelPositionVisibilityText
            // 
            this.labelPositionVisibilityText.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelPositionVisibilityText.Name = "labelPositionVisibilityText";
            this.labelPositionVisibilityText.Text = "Labels:";
            // 
            // checkBoxExTrimPosition
            // 
            this.checkBoxExTrimPosition.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxExTrimPosition.Name = "checkBoxExTrimPosition";
            this.checkBoxExTrimPosition.Text = "Trim positions";
            this.checkBoxExTrimPosition.TabIndex = 120;
            this.checkBoxExTrimPosition.CheckedChanged += new System.EventHandler(this.checkBoxExTrimPosition_CheckedChanged);
            // 
            // checkBoxExShowResidual
            // 
            this.checkBoxExShowResidual.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxExShowResidual.Name = "checkBoxExShowResidual";
            this.checkBoxExShowResidual.Text = "Show residual";
            this.checkBoxExShowResidual.TabIndex = 121;
            this.checkBoxExShowResidual.CheckedChanged += new System.EventHandler(this.checkBoxExShowResidual_CheckedChanged);
            // 
            // comboBoxShowGeneName
            // 
            this.comboBoxShowGeneName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.comboBoxShowGeneName.Name = "comboBoxShowGeneName";
            this.comboBoxShowGeneName.TabIndex = 122;
            this.comboBoxShowGeneName.SelectedValueChanged += new System.EventHandler(this.comboBoxShowGeneName_SelectedValueChanged);
            // 
            // comboBoxGeneSort
            // 
            this.comboBoxGeneSort.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.comboBoxGeneSort.Name = "comboBoxGeneSort";
            this.comboBoxGeneSort.TabIndex = 123;
            this.comboBoxGeneSort.SelectedValueChanged += new System.EventHandler(this.comboBoxGeneSort_SelectedValueChanged);
            // 
            // panelTranscriptViewTab
            // 
            this.panelTranscriptViewTab.Controls.Add(this.tableLayoutTranscriptView);
            this.panelTranscriptViewTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTranscriptViewTab.Name = "panelTranscriptViewTab";
            // 
            // labelCoordinatesUnited
            // 
            this.labelCoordinatesUnited.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelCoordinatesUnited.Name = "labelCoordinatesUnited";
            this.labelCoordinatesUnited.Text = "";
            // 
            // labelSplicedLength
            // 
            this.labelSplicedLength.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelSplicedLength.Name = "labelSplicedLength";
            this.labelSplicedLength.Text = "Length:";
            // 
            // labelSplicedLengthUnit
            // 
            this.labelSplicedLengthUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelSplicedLengthUnit.Name = "labelSplicedLengthUnit";
            this.labelSplicedLengthUnit.Text = "nt";
            // 
            // textBoxSplicedLength
            // 
            this.textBoxSplicedLength.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxSplicedLength.Properties.ReadOnly = true;
            this.textBoxSplicedLength.Name = "textBoxSplicedLength";
            this.textBoxSplicedLength.TabIndex = 128;
            // 
            // labelUnsplicedLength
            // 
            this.labelUnsplicedLength.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelUnsplicedLength.Name = "labelUnsplicedLength";
            this.labelUnsplicedLength.Text = "Length:";
            // 
            // textBoxUnsplicedLength
            // 
            this.textBoxUnsplicedLength.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxUnsplicedLength.Properties.ReadOnly = true;
            this.textBoxUnsplicedLength.Name = "textBoxUnsplicedLength";
            this.textBoxUnsplicedLength.TabIndex = 130;
            // 
            // labelUnsplicedLengthUnit
            // 
            this.labelUnsplicedLengthUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelUnsplicedLengthUnit.Name = "labelUnsplicedLengthUnit";
            this.labelUnsplicedLengthUnit.Text = "nt";
            // 
            // labelProteinLengthUnit
            // 
            this.labelProteinLengthUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelProteinLengthUnit.Name = "labelProteinLengthUnit";
            this.labelProteinLengthUnit.Text = "aa";
            // 
            // textBoxProteinLength
            // 
            this.textBoxProteinLength.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxProteinLength.Properties.ReadOnly = true;
            this.textBoxProteinLength.Name = "textBoxProteinLength";
            this.textBoxProteinLength.TabIndex = 133;
            // 
            // labelProteinLength
            // 
            this.labelProteinLength.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelProteinLength.Name = "labelProteinLength";
            this.labelProteinLength.Text = "Length:";
            // 
            // xtraTabPageCds
            // 
            this.xtraTabPageCds.Controls.Add(this.spinnerCds);
            this.xtraTabPageCds.Controls.Add(this.tableLayoutCdsSequence);
            this.xtraTabPageCds.Name = "xtraTabPageCds";
            this.xtraTabPageCds.Text = "CDS Sequence";
            // 
            // tableLayoutCdsSequence
            // 
            this.tableLayoutCdsSequence.ColumnCount = 9;
            this.tableLayoutCdsSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutCdsSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutCdsSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutCdsSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutCdsSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutCdsSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutCdsSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutCdsSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutCdsSequence.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutCdsSequence.Controls.Add(this.hugeTextCdsSequence, 0, 0);
            this.tableLayoutCdsSequence.Controls.Add(this.checkBoxExCdsTranslationLine, 0, 1);
            this.tableLayoutCdsSequence.Controls.Add(this.checkBoxExCdsRegion, 1, 1);
            this.tableLayoutCdsSequence.Controls.Add(this.labelCdsSelectionSize, 2, 1);
            this.tableLayoutCdsSequence.Controls.Add(this.textBoxCdsSelectionSize, 3, 1);
            this.tableLayoutCdsSequence.Controls.Add(this.labelCdsSelectionSizeUnit, 4, 1);
            this.tableLayoutCdsSequence.Controls.Add(this.labelCdsLength, 5, 1);
            this.tableLayoutCdsSequence.Controls.Add(this.textBoxCdsLength, 6, 1);
            this.tableLayoutCdsSequence.Controls.Add(this.labelCdsLengthUnit, 7, 1);
            this.tableLayoutCdsSequence.SetColumnSpan(this.hugeTextCdsSequence, 9);
            this.tableLayoutCdsSequence.RowCount = 2;
            this.tableLayoutCdsSequence.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutCdsSequence.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutCdsSequence.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutCdsSequence.Name = "tableLayoutCdsSequence";
            // 
            // labelCdsSelectionSize
            // 
            this.labelCdsSelectionSize.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelCdsSelectionSize.Name = "labelCdsSelectionSize";
            this.labelCdsSelectionSize.Text = "Selection:";
            // 
            // checkBoxExCdsTranslationLine
            // 
            this.checkBoxExCdsTranslationLine.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxExCdsTranslationLine.Name = "checkBoxExCdsTranslationLine";
            this.checkBoxExCdsTranslationLine.Text = "Translation line";
            this.checkBoxExCdsTranslationLine.TabIndex = 137;
            this.checkBoxExCdsTranslationLine.CheckedChanged += new System.EventHandler(this.checkBoxExCdsTranslationLine_CheckedChanged);
            // 
            // textBoxCdsSelectionSize
            // 
            this.textBoxCdsSelectionSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxCdsSelectionSize.Properties.ReadOnly = true;
            this.textBoxCdsSelectionSize.Name = "textBoxCdsSelectionSize";
            this.textBoxCdsSelectionSize.TabIndex = 138;
            // 
            // labelCdsSelectionSizeUnit
            // 
            this.labelCdsSelectionSizeUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelCdsSelectionSizeUnit.Name = "labelCdsSelectionSizeUnit";
            this.labelCdsSelectionSizeUnit.Text = "nt";
            // 
            // labelCdsLengthUnit
            // 
            this.labelCdsLengthUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelCdsLengthUnit.Name = "labelCdsLengthUnit";
            this.labelCdsLengthUnit.Text = "nt";
            // 
            // textBoxCdsLength
            // 
            this.textBoxCdsLength.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxCdsLength.Properties.ReadOnly = true;
            this.textBoxCdsLength.Name = "textBoxCdsLength";
            this.textBoxCdsLength.TabIndex = 141;
            // 
            // labelCdsLength
            // 
            this.labelCdsLength.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelCdsLength.Name = "labelCdsLength";
            this.labelCdsLength.Text = "Length:";
            // 
            // spinnerCds
            // 
            this.spinnerCds.Visible = false;
            this.spinnerCds.Name = "spinnerCds";
            // 
            // hugeTextCdsSequence
            // 
            this.hugeTextCdsSequence.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hugeTextCdsSequence.Name = "hugeTextCdsSequence";
            this.hugeTextCdsSequence.TabIndex = 144;
            // 
            // checkBoxExCdsRegion
            // 
            this.checkBoxExCdsRegion.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxExCdsRegion.Name = "checkBoxExCdsRegion";
            this.checkBoxExCdsRegion.Text = "CDS region only";
            this.checkBoxExCdsRegion.TabIndex = 145;
            this.checkBoxExCdsRegion.CheckedChanged += new System.EventHandler(this.checkBoxExCdsRegion_CheckedChanged);
            // 
            // toolTip
            // 
            this.toolTip.ShowAlways = true;
            // 
            // isInternalIdExtender
            // 
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxAnnotId, true);
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelAnnotId, true);
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxGroupId, true);
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelGroupId, true);
            // 
            // AnnotDetailsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(800, 640);
            this.Controls.Add(this.tableLayoutPanelMain);
            this.helpProvider.SetHelpKeyword(this, "AnnotationDetails.html");
            this.helpProvider.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
            this.helpProvider.SetShowHelp(this, true);
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "AnnotDetailsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Annotation Details";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AnnotDetailsForm_FormClosing);
            this.Shown += new System.EventHandler(this.AnnotDetailsForm_Shown);
            this.SizeChanged += new System.EventHandler(this.AnnotDetailsForm_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.isInternalIdExtender)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewExpression)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExCdsRegion.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxCdsLength.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxCdsSelectionSize.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExCdsTranslationLine.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxProteinLength.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxUnsplicedLength.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSplicedLength.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxGeneSort.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxShowGeneName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExShowResidual.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExTrimPosition.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxLabelsVisibility.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxPositionAbsolute.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExonLengthMod.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExonLength.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxQuality.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxProteinSelectionSize.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxUnsplicedSelectionSize.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSplicedSelectionSize.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAlignment.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxTranscriptType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxTranscriptId.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxIdentity.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxComplement.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExtra3.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExtra5.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkedComboBoxTrackSelection.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxExTranslationLine.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxGeneName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMethod.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxStrand.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxStart.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxEnd.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditCDSStart.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditCDSEnd.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxGroupId.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAnnotId.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSet.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMap.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxOrganism.Properties)).EndInit();
            this.tableLayoutCdsSequence.ResumeLayout(false);
            this.tableLayoutCdsSequence.PerformLayout();
            this.xtraTabPageCds.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelTranscriptViewTab)).EndInit();
            this.panelTranscriptViewTab.ResumeLayout(false);
            this.tableLayoutTranscriptView.ResumeLayout(false);
            this.tableLayoutTranscriptView.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.xtraTabPageTranscriptView.ResumeLayout(false);
            this.tableLayoutPanelGeneView.ResumeLayout(false);
            this.tableLayoutPanelGeneView.PerformLayout();
            this.xtraTabPageGeneCompactView.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.xtraTabPageRnaSeq.ResumeLayout(false);
            this.tableLayoutOrth.ResumeLayout(false);
            this.tableLayoutOrth.PerformLayout();
            this.xtraTabPageOrth.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelOcdna)).EndInit();
            this.panelOcdna.ResumeLayout(false);
            this.layoutOcdna.ResumeLayout(false);
            this.layoutOcdna.PerformLayout();
            this.xtraTabPageOcdna.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControlLegend)).EndInit();
            this.panelControlLegend.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupControlLegend)).EndInit();
            this.groupControlLegend.ResumeLayout(false);
            this.tableLayoutUnsplicedSequence.ResumeLayout(false);
            this.tableLayoutUnsplicedSequence.PerformLayout();
            this.tableLayoutUnsplicedSequenceTab.ResumeLayout(false);
            this.tableLayoutUnsplicedSequenceTab.PerformLayout();
            this.xtraTabPageUnspliced.ResumeLayout(false);
            this.tableLayoutSplicedSequence.ResumeLayout(false);
            this.tableLayoutSplicedSequence.PerformLayout();
            this.xtraTabPageSpliced.ResumeLayout(false);
            this.tableLayoutProtein.ResumeLayout(false);
            this.tableLayoutProtein.PerformLayout();
            this.xtraTabPageProtein.ResumeLayout(false);
            this.xtraTabPageExpression.ResumeLayout(false);
            this.tableLayoutBasicProperties.ResumeLayout(false);
            this.tableLayoutBasicProperties.PerformLayout();
            this.xtraTabPageBasic.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControlTop)).EndInit();
            this.tabControlTop.ResumeLayout(false);
            this.tableLayoutTop.ResumeLayout(false);
            this.tableLayoutTop.PerformLayout();
            this.splitterPropertiesQualifiers.ResumeLayout(false);
            this.xtraScrollableControl1.ResumeLayout(false);
            this.tableLayoutPanelQualifiers.ResumeLayout(false);
            this.tableLayoutPanelQualifiers.PerformLayout();
            this.xtraTabPageRelMark.ResumeLayout(false);
            this.xtraTabPageQual.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControlBottom)).EndInit();
            this.tabControlBottom.ResumeLayout(false);
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
