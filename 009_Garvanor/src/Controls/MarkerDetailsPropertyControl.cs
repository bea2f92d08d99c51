/*
 * Fills a panel of read-only text fields from one marker details object, shows marker and mapping
 * qualifier tables with extra tabs built from a tab configuration, and lets the user pick a marker
 * color that is reported through MarkerColorChanged. Two vertical splitters lay out the panel:
 * splitterMain puts the fields above the qualifier area, and splitterQualifiers puts marker
 * qualifiers above mapping qualifiers. Each splitter position is stored as a ratio of its
 * container height and reapplied on resize. Once both qualifier tables have reported their content
 * height, the inner split follows their content sizes instead. Hide calls collapse one or both
 * qualifier panels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;
using DevExpress.XtraEditors;

namespace Garvanor.Controls
{
    public partial class MarkerDetailsPropertyControl : UserControl
    {
        #region Constructor

        public MarkerDetailsPropertyControl()
        {
            InitializeComponent();
            
            // The flag is cleared so that setting the initial position skips
            // splitterQualifiers_SplitterPositionChanged; the ratio is computed explicitly just
            // below.
            handleSplitterPositionChanged = false;

            // With the designer height of 258, this gives (int)(258 * 0.6666667) = 172, giving the
            // marker qualifiers about two thirds of the area.
            splitterQualifiers.SplitterPosition = (int)(splitterQualifiers.Height * INITIAL_QUALIFIER_SPLITTER_RATIO);

            handleSplitterPositionChanged = true;

            // -1 marks a table that has not reported its content height yet;
            // AdjustQualifiersSplitter does nothing until neither value is -1.
            markerContentSize = -1;
            mappingConentSize = -1;

            tableMarkerQualifier.SpinnerVisible = true;
            tableMappingQualifier.SpinnerVisible = true;

            UpdateMainSplitRatio();
            UpdateQualifiersSplitRatio();

            // Recording on every resize keeps the saved heights in step with the layout whenever
            // the description is showing.
            tableLayoutTop.Resize += (s, e) =>
            {
                SaveDescriptionHeight();
            };
            SaveDescriptionHeight();
        }
        
        /// <summary>
        /// Records values only while the description is visible, so ShowDescriptionField and
        /// GetTopPanelMaxPosition always get measurements taken from a layout that includes it.
        /// </summary>
        private void SaveDescriptionHeight()
        {
            if (textBoxDescription.Visible)
            {
                tableLayoutTopLastHeightWithDescription = tableLayoutTop.Height;
                preferredDescHeight = textBoxDescription.Height;
            }
        }

        #endregion Constructor

        #region Class Data

        /// <summary>
        /// Starting share of splitterQualifiers height given to the marker qualifier panel.
        /// </summary>
        private static readonly float INITIAL_QUALIFIER_SPLITTER_RATIO = 0.6666667F;

        /// <summary>
        /// Splitter position divided by container height; resize handlers multiply the new height
        /// by these ratios to keep the same proportion.
        /// </summary>
        private double mainSplitRatio = 0.5;
        private double qualifiersSplitRatio = 0.5;

        /// <summary>
        /// Null when the details carry no color; buttonColor_Click then opens the dialog without a
        /// preset.
        /// </summary>
        private Nullable<Color> markerColor;

        public delegate void ColorChangeHandler(MarkerDetailsPropertyControl sender, Color newColor);
        public event ColorChangeHandler MarkerColorChanged;

        
        /// <summary>
        /// Content heights reported by the two qualifier tables, or -1 before the first report.
        /// </summary>
        private int markerContentSize;
        private int mappingConentSize;
        private int tableLayoutTopLastHeightWithDescription;
        
        /// <summary>
        /// Set by the Hide methods and never cleared here; CheckQualifiersDisplay reads both to
        /// choose what to collapse.
        /// </summary>
        private bool markerQualifiersHidden;
        private bool mappingQualifiersHidden;

        /// <summary>
        /// Height of the description box when last seen visible; GetTopPanelMaxPosition uses it
        /// even while the box is hidden.
        /// </summary>
        private int preferredDescHeight;

        /// <summary>
        /// Share of a hidden qualifier panel's height that CheckQualifiersDisplay adds to the main
        /// splitter position.
        /// </summary>
        private const float COLLAPSED_HEIGHT_FACTOR = 0.6666667F;
        /// <summary>
        /// Pixels added below the lowest visible top control when AdjustMainSplitter places the
        /// splitter.
        /// </summary>
        private const int MAX_POSITION_PADDING = 5;

        /// <summary>
        /// When false, splitterQualifiers_SplitterPositionChanged leaves qualifiersSplitRatio
        /// unchanged.
        /// </summary>
        private bool handleSplitterPositionChanged = true;
        #endregion Class Data

        // -------------------------------------------------------------
        #region Public Properties
        [Description("Toggles the spinner for the marker qualifiers page"), DefaultValue(false)]
        public bool MarkerQualifiersSpinnerVisible { 
            get { return tableMarkerQualifier.SpinnerVisible; }
            set { tableMarkerQualifier.SpinnerVisible = value; }
        }

        [Description("Toggles the spinner for the mapping qualifiers page"), DefaultValue(false)]
        public bool MappingQualifiersSpinnerVisible
        {
            get { return tableMappingQualifier.SpinnerVisible; }
            set { tableMappingQualifier.SpinnerVisible = value; }
        }

        #endregion Public Properties


        // -------------------------------------------------------------
        #region Public Methods

        public void ShowMarkerDetails(NorveRel.CommonModels.MarkerDetails details, NorveRel.CommonModels.IMapItem mapItem)
        {
            if (details == null) {
                throw new ArgumentNullException("details");
            }
           
            // An invalid marker id is passed as null, like other missing values.
            GuiUtils.SetTextOrDisable(textBoxMarkerId,details.MarkerId.IsValid ? details.MarkerId.ToString() : null);
            GuiUtils.SetTextOrDisable(textBoxMarkerType, details.MarkerType);
            GuiUtils.SetTextOrDisable(textBoxSourceOrganism, details.SourceOrganism);
            GuiUtils.SetTextOrDisable(textBoxSource, details.Source);
            // Start and end are formatted with the map item's distance unit, or with a null unit
            // when no map item is given.
            GuiUtils.SetTextOrDisable(textBoxLocation,
                NorveRel.CommonModels.ModelUtils.GetLocationText(details.StartPos, details.EndPos,
                    mapItem?.DistanceUnit));
            GuiUtils.SetTextOrDisable(textBoxDescription, details.Description);
            GuiUtils.SetTextOrDisable(textBoxNames, details.Names);
            GuiUtils.SetTextOrDisable(textBoxAssay, details.AssayType);
            GuiUtils.SetTextOrDisable(textBoxMapOrganism, details.MapOrganism);
            // Map set and map names come from the details first and fall back to the map item only
            // when the details value is null.
            GuiUtils.SetTextOrDisable(textBoxMapSet, details.MapSetName ?? mapItem?.MapSetName);
            GuiUtils.SetTextOrDisable(textBoxMap, details.MapName ?? mapItem?.MapName);
            if (details.Score != null)
            {
                GuiUtils.SetTextOrDisable(textBoxScore, details.Score.Value.ToString(System.Globalization.CultureInfo.CurrentCulture));
            }
            else
            {
                GuiUtils.SetTextOrDisable(textBoxScore, null);
            }

            // The color button is shown only for a marker with a non-empty primary name whose
            // color is marked editable.
            buttonColor.Visible = !String.IsNullOrEmpty(details.PrimaryName) && details.ColorIsEditable;
            markerColor = details.Color;
            // Runs last so that the splitter is sized after every field has its new text.
            ShowDescriptionField(!String.IsNullOrEmpty(details.Description));
        }

        /// <summary>
        /// Switches the description row between a percent-sized row and an auto-sized row. It moves
        /// splitterMain only when needed: it grows the top panel to fit the description, or shrinks
        /// it when the description is hidden.
        /// </summary>
        private void ShowDescriptionField(bool show)
        {
            labelDescription.Visible = textBoxDescription.Visible = show;
            int rowIndex = tableLayoutTop.GetRow(labelDescription);
            if (show) {
                //show description field
                tableLayoutTop.RowStyles[rowIndex].SizeType = SizeType.Percent;
                // Measures with the height last saved while the description showed, so the
                // preferred size includes a full description row.
                int desiredHeight = tableLayoutTop.GetPreferredSize(
                    new Size(tableLayoutTop.Size.Width, tableLayoutTopLastHeightWithDescription)).Height;
                if (splitterMain.SplitterPosition < desiredHeight) {
                    splitterMain.SplitterPosition = desiredHeight;
                }
            } else {
                //hide description field
                tableLayoutTop.RowStyles[rowIndex].SizeType = SizeType.AutoSize;
                // Once the row is auto-sized, the preferred height is that of the remaining fields
                // alone.
                int desiredHeight = tableLayoutTop.GetPreferredSize(tableLayoutTop.Size).Height;
                if (splitterMain.SplitterPosition > desiredHeight) {
                    splitterMain.SplitterPosition = desiredHeight;
                }
            }
        }

        /// <summary>
        /// A null model leaves both the table and the extra tabs as they were. Passing a null tab
        /// id fills the always-present first tab.
        /// </summary>
        public void ShowMarkerQualifiers(NorveRel.Qualifier.QualifierFormattingModel qualifierModel, NorveRel.Qualifier.QualifierTabConfig qualifiersTabsInfo, Qualara.Db.NumId? mapSetId)
        {
            if (qualifierModel == null) {
                return;
            }
            tableMarkerQualifier.UpdateData(
                qualifierModel.GetSortedQualifiersListForTab(null, qualifiersTabsInfo,
                    NorveRel.Common.QualifierTables.MARKER_QUALIFIER, mapSetId), qualifierModel.QualifierLinks);

            UpdateQualifierTabs(tabControlQualifiers, qualifierModel, qualifiersTabsInfo, NorveRel.Common.QualifierTables.MARKER_QUALIFIER, mapSetId);

        }

        public void ShowMappingQualifiers(NorveRel.Qualifier.QualifierFormattingModel qualifierModel, NorveRel.Qualifier.QualifierTabConfig qualifiersTabsInfo, Qualara.Db.NumId? mapSetId)
        {
            if (qualifierModel == null)
            {
                return;
            }
            tableMappingQualifier.UpdateData(
                qualifierModel.GetSortedQualifiersListForTab(null, qualifiersTabsInfo,
                    NorveRel.Common.QualifierTables.MAPPING_QUALIFIER, mapSetId), qualifierModel.QualifierLinks);

            UpdateQualifierTabs(tabControlMappingQualifiers, qualifierModel, qualifiersTabsInfo, NorveRel.Common.QualifierTables.MAPPING_QUALIFIER, mapSetId);
        }
 
        /// <summary>
        /// Collapses the marker qualifier panel. If mapping qualifiers are hidden too, the whole
        /// qualifier area is collapsed.
        /// </summary>
        public void HideMarkerQualifiers()
        {
            markerQualifiersHidden = true;
            CheckQualifiersDisplay();
            
        }

        public void HideMappingQualifiers()
        {
            mappingQualifiersHidden = true;
            CheckQualifiersDisplay();
        }

        /// <summary>
        /// Recomputes the collapse state of both splitters from the two hidden flags.
        /// </summary>
        private void CheckQualifiersDisplay()
        {
            SplitCollapsePanel collapsePanel = SplitCollapsePanel.None;
            bool qualifierPanelIsCollapsed = false;
            bool wholeSplitterCollapsed = false;

            int hiddenHeight = 0;

            // When both panels are hidden, only the marker branch runs. hiddenHeight is used only
            // when the area is not fully collapsed.
            if (markerQualifiersHidden)
            {
                hiddenHeight = tabControlQualifiers.Height;
                collapsePanel = SplitCollapsePanel.Panel1;
                qualifierPanelIsCollapsed = true;

                if (mappingQualifiersHidden)
                {
                    wholeSplitterCollapsed = true;
                }
                
            }
            else if (mappingQualifiersHidden)
            {
                hiddenHeight = tabControlMappingQualifiers.Height;
                collapsePanel = SplitCollapsePanel.Panel2;
                qualifierPanelIsCollapsed = true;
            }

            // Collapsing splitterMain's second panel hides the whole qualifier area and leaves the
            // top fields on their own.
            if (wholeSplitterCollapsed)
            {
                splitterMain.CollapsePanel = SplitCollapsePanel.Panel2;
                splitterMain.Collapsed = true;
            }
            else
            {
                splitterMain.CollapsePanel = SplitCollapsePanel.None;
                splitterMain.Collapsed = false;

                // Gives part of the freed height to the top panel; for example, a hidden 172-pixel
                // panel moves the splitter down by (int)(172 * 0.6666667) = 114.
                splitterMain.SplitterPosition = splitterMain.SplitterPosition +
                                                (int)(hiddenHeight * COLLAPSED_HEIGHT_FACTOR);    
            }
              
            // With neither panel hidden, this resets to CollapsePanel.None and Collapsed false.
            splitterQualifiers.CollapsePanel = collapsePanel;
            splitterQualifiers.Collapsed = qualifierPanelIsCollapsed;  
            
        }

        public void AdjustMainSplitter()
        {
            splitterMain.SplitterPosition = GetTopPanelMaxPosition();
        }

        /// <summary>
        /// Finds the bottom of the lowest visible control in the top panel. The checks run in this
        /// order: color button, then description top plus its saved height, then the names box. For
        /// example, a button ending at 253 gives 253 + 5 = 258.
        /// </summary>
        private int GetTopPanelMaxPosition()
        {
            int y = 0;
            
            if (buttonColor.Visible) {
                y = buttonColor.Bottom;
            } else if (textBoxDescription.Visible) {
                y = textBoxDescription.Top + preferredDescHeight;
            } else {
                y = textBoxNames.Bottom;
            }
            return y + MAX_POSITION_PADDING;
        }
       
        /// <summary>
        /// Rebuilds the extra tabs of one tab control, keeping the first tab, which holds the
        /// designer-created table. Only configured tabs with at least one qualifier get a page.
        /// </summary>
        private void UpdateQualifierTabs(DevExpress.XtraTab.XtraTabControl tabControl, NorveRel.Qualifier.QualifierFormattingModel qualifierModel, NorveRel.Qualifier.QualifierTabConfig qualifiersTabsInfo, NorveRel.Common.QualifierTables qualifierTable, Qualara.Db.NumId? mapSetId)
        {                       
            // Removes index 1 once for each page after the first; with 4 pages, the loop runs for
            // i = 4, 3 and 2, which leaves one page.
            for (int i = tabControl.TabPages.Count; i > 1; i--)
            {
                tabControl.TabPages.RemoveAt(1);
            }
            // A null configuration or tab map leaves only the first tab.
            if (qualifiersTabsInfo?.Tabs != null) {
                foreach (var tab in qualifiersTabsInfo.Tabs)
                {
                    var qualifiers = qualifierModel.GetSortedQualifiersListForTab(tab.Value.TabId, qualifiersTabsInfo, qualifierTable, mapSetId);
                    if (qualifiers.Count > 0)
                    {
                        var table = CreateTabWithQualifierTable(tab.Value.Label, tabControl);
                        table.UpdateData(qualifiers, qualifierModel.QualifierLinks);
                    }
                }
            }           
        }

        /// <summary>
        /// Builds a docked qualifier table inside a scrollable container on a new page appended to
        /// tabControl, and returns the table so the caller can fill it.
        /// </summary>
        private LandaNor.QualifierDispTable CreateTabWithQualifierTable(string tabName, DevExpress.XtraTab.XtraTabControl tabControl)
        {
            LandaNor.QualifierDispTable table = new LandaNor.QualifierDispTable();
            table.Dock = System.Windows.Forms.DockStyle.Fill;

            // The scroll container lets a long table scroll inside its tab;
            // FireScrollEventOnMouseWheel makes wheel scrolling raise scroll events as well.
            tabControl.TabPages.Add(new DevExpress.XtraTab.XtraTabPage()
            {
                Controls = {
                    new DevExpress.XtraEditors.XtraScrollableControl()
                    {
                        Controls = { table },
                        AlwaysScrollActiveControlIntoView = false,
                        Dock = System.Windows.Forms.DockStyle.Fill,
                        FireScrollEventOnMouseWheel = true
                    }
                },
                Text = tabName
            });

            return table;
        }

        /// <summary>
        /// Calls DisposeTable on the two designer-created qualifier tables.
        /// </summary>
        public void Closing()
        {
            tableMarkerQualifier.DisposeTable();
            tableMappingQualifier.DisposeTable();
        }
        #endregion Public Methods

        // -------------------------------------------------------------
        #region Private Methods

        private void UpdateMainSplitRatio() {
            // For example, a position of 256 in a 519-pixel control gives a ratio of about 0.493.
            mainSplitRatio = (double)splitterMain.SplitterPosition / this.Height;
        }

        private void UpdateQualifiersSplitRatio() {
            qualifiersSplitRatio = (double)splitterQualifiers.SplitterPosition / splitterQualifiers.Height;
        }

        #endregion Private Methods

        // -------------------------------------------------------------
        #region Event Handlers
        
        // -------------------------------------------------------------
        private void MarkerDetailsPropertyControl_Resize(object sender, EventArgs e) {
            // Reapplies the stored ratio so the top panel keeps its share when the control is
            // resized.
            splitterMain.SplitterPosition = (int)(this.Height * mainSplitRatio);
        }

        // -------------------------------------------------------------
        private void splitterMain_SplitterPositionChanged(object sender, EventArgs e)
        {
            UpdateMainSplitRatio();
        }

        // -------------------------------------------------------------
        private void splitterQualifiers_Resize(object sender, EventArgs e) {
            // When content sizes are not known yet, or the marker content fills the panel, the
            // last saved ratio is used instead.
            if (!AdjustQualifiersSplitter()) {
                splitterQualifiers.SplitterPosition = (int)(splitterQualifiers.Height * qualifiersSplitRatio);
            }
        }
        
        //---------------------------------------------------------------------------
        private void splitterQualifiers_SplitterPositionChanged(object sender, EventArgs e)
        {
            // Skips the ratio update while the constructor sets the starting position.
            if (!handleSplitterPositionChanged) {
                return;
            }            
            UpdateQualifiersSplitRatio();
        }

        //---------------------------------------------------------------------------
        private void tableMarkerQualifier_ContentSizeChanged(object sender, EventArgs e)
        {
            // Only a change to the marker table triggers a readjustment; a mapping change only
            // updates the stored size.
            markerContentSize = tableMarkerQualifier.GetContentSize().Height;
            AdjustQualifiersSplitter();      
        }

        //---------------------------------------------------------------------------
        private void tableMappingQualifier_ContentSizeChanged(object sender, EventArgs e)
        {
            mappingConentSize = tableMappingQualifier.GetContentSize().Height;
        }

        //---------------------------------------------------------------------------
        private bool AdjustQualifiersSplitter()
        {
            //both tables must update content size at least once
            if (markerContentSize == -1 || mappingConentSize == -1)
            {
                return false;
            }


            //if marker qualifier table does not fill the whole panel, set panel position so that
            //the height is proportional to content size 
            if (markerContentSize < splitterQualifiers.Height)
            {
                // Integer arithmetic; a height of 258 with content sizes of 100 and 49 gives 258 *
                // 100 / 150 = 172. The +1 keeps the divisor above zero when both sizes are 0.
                splitterQualifiers.SplitterPosition = splitterQualifiers.Height * markerContentSize
                                                  / (markerContentSize + mappingConentSize + 1);
            }
           
            return true;
        }

        //---------------------------------------------------------------------------
        private void buttonColor_Click(object sender, EventArgs e)
        {
            // When a color is set, it is preselected and also placed in the custom color slots,
            // which take OLE color values.
            var colorChooser = new ColorDialog();
            if (markerColor.HasValue)
            {
                colorChooser.CustomColors = new[]{ColorTranslator.ToOle(markerColor.Value)};
                colorChooser.Color = markerColor.Value;
            }

            if (colorChooser.ShowDialog() == DialogResult.OK)
            {
                //only notify user if the color changed
                if (!markerColor.HasValue || !colorChooser.Color.Equals(markerColor.Value))
                {
                    // The event is raised only when the OK result gives a color that differs from
                    // the stored one, or when there was none before.
                    markerColor = colorChooser.Color;
                    MarkerColorChanged?.Invoke(this, markerColor.Value);
                }
            }
       }

        #endregion Event Handlers
    }
}
