using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorveRel;
using NorveRel.Annot;
using NorveRel.Blast;
using NorveRel.DataStore;
using NorveRel.Search;
using NorveRel.Session;
using TorleNex.ErrorMessageController;
using TorleNex.Common;
using Qualara.Db;
using EvvoLia;
using EvvoLia.Sequence;
using Qualara.GUI;
using Qualara.GUI.HugeTextBox;
using Qualara.GUI.QuickSearchGrid;
using Qualara.IO;
using Qualara.Threading;
using Qualara.Collections;
using Qualara.Common;
using ClosedXML.Excel;
using TorleNex;
using DevExpress.Data;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using DevExpress.Utils;
using LandaNor;
using JetBrains.Annotations;
using Garvanor.Elements;
using Garvanor.Controls;
using static Garvanor.Controls.TranscriptView;
using Garvanor.Tracks;
using Garvanor.IoC;

namespace Garvanor.Forms.Annot
{
    /// <summary>
    /// A form to display details about an annotation.
    /// </summary>
    public partial class AnnotDetailsForm : XtraForm
    {
        private readonly object seqLock = new object();

        private bool fireNameVisibility = true;

        public AnnotDetailsForm(NumId annotId, NumId mapId, [CanBeNull] NumId? mapSetId, [CanBeNull] string method, [CanBeNull] IMapStage ms, [CanBeNull]TrackModel trackModel)
        {
            IoC.Hades.AutoWire(this);

            // Initialize now so that we can use these settings to set colour dimensions
            this.trackModel = trackModel;

            // The task map runs the background loaders for each tab; it must exist before
            // InitTabHandlers registers handlers on it.
            taskMap = new TaskMapEx(this) 
            {
                DataStore = ((CacheBackedStore)PropertyStore).DataStore,
                ErrorLogger = Logger,
                PerformanceTrackerFactory = Logger
            };
              
            // Performance tracking for form start-up is begun before the designer code runs so
            // that the whole initialisation is measured.
            initTracker = SessionLogger.TrackPerformance(Logger, nameof(AnnotDetailsForm), annotId);
            
            OcdnaInfo = null;
            AnnotId = annotId;
            this.mapId = mapId;
            this.mapSetId = mapSetId;
            this.method = method;

            annotProperties = new AnnotProperties();
            showInternalIds = null;
            selectedTrackNames = new HashSet<string>();

            // InitializeComponent has the designer settings, _after_ this call the context settings will override the designer settings
            InitializeComponent(); 

            // The enum drop-down wrappers need the designer controls, so they are built only after
            // InitializeComponent.
            showGeneNameDropdown = comboBoxShowGeneName.EnumBox<NameLocation>();
            geneSortDropdown = comboBoxGeneSort.EnumBox<GeneSortStatus>();
            labelsVisibilityDropdown = comboBoxLabelsVisibility.EnumBox<LabelsVisibility>();

            errorMessageController = new ErrorMessageController(new DevExpressHyperLinkLabel(hyperlinkLabelControlErrors), this, true)
            {
                DisplaySingleErrorInGrid = true,
                Fields = new FieldList
                {
                    new FieldInfo("OrderNumberDisplay", "Order", typeof(int), true) {AutoFitColumnWidth = true},
                    new FieldInfo("ErrorLevel", "Error Level", typeof(ErrorSeverity), true) {AutoFitColumnWidth = true},
                    new FieldInfo("Message", "Message", true) {AutoFitColumnWidth = true},
                    new FieldInfo("ErrorStart", "Start", typeof(int?), true) {AutoFitColumnWidth = true},
                    new FieldInfo("ErrorEnd", "End", typeof(int?), true) {AutoFitColumnWidth = true},
                    new FieldInfo("AffectedSegment", "Segment", typeof(AnnotSegment), true) {AutoFitColumnWidth = true}
                },
                FormTitle = "Annotation Validation Errors",
                NoErrorText = NO_ERROR_VALIDATING,
                NoErrorLinkColor = Color.Blue,
                ShowAdvancedCheckbox = false,
                AdvancedMode = false,
                ShowHideAndCloseButton = false
            };
            // Extra text events are handled from here on, after the error controller is in place.
            handleExtraTextEvents = true;

            tabsTop = new DevExTabControl(tabControlTop);
            tabsBottom = new DevExTabControl(tabControlBottom);

            spinnerMarkers = GuiUtils.CreateSpinnerOverlay(quickSearchRelMarkers, this);
            spinnerExpression = GuiUtils.CreateSpinnerOverlay(atGenExpressControl, this);
            spinnerRnaSeq = GuiUtils.CreateSpinnerOverlay(dataGridViewExpression, this);

            spinnerSpliced.BackgroundControl = hugeTextSplicedSequence;
            spinnerSpliced.AutoCenter = true;

            spinnerCds.BackgroundControl = hugeTextCdsSequence;
            spinnerProtein.BackgroundControl = hugeTextProtein;
            spinnerProtein.AutoCenter = true;

            spinnerUnsplicedSequence.BackgroundControl = hugeTextUnsplicedSequence;
            spinnerUnsplicedSequence.AutoCenter = true;

            spinnerOcdna.BackgroundControl = textBoxAlignment;
            spinnerOcdna.AutoCenter = true;

            if (!IoC.Hades.IsMultiMapEnabled())
            {
                buttonMultiMap.Enabled = false;
                buttonMultiMap.Visible = false;
            }

            mapStage = ms;

            // The instance count rises before tab handlers are set up.
            instanceCount++;
            InitTabHandlers(annotId);
            SetupTranscriptViewTabPage();

            hugeTextSplicedSequence.Core.CursorBeamMode = hugeTextCdsSequence.Core.CursorBeamMode = 
                hugeTextUnsplicedSequence.Core.CursorBeamMode = hugeTextProtein.Core.CursorBeamMode = false;
            hugeTextSplicedSequence.Core.CursorShowBySelection = hugeTextCdsSequence.Core.CursorShowBySelection =
                hugeTextUnsplicedSequence.Core.CursorShowBySelection = hugeTextProtein.Core.CursorShowBySelection = true;
            hugeTextSplicedSequence.Core.WordWrap = false;
            hugeTextCdsSequence.Core.WordWrap = false;
            hugeTextUnsplicedSequence.Core.WordWrap = hugeTextProtein.Core.WordWrap = true;
            hugeTextSplicedSequence.Core.TextDrawMode = hugeTextCdsSequence.Core.TextDrawMode = 
                hugeTextUnsplicedSequence.Core.TextDrawMode = hugeTextProtein.Core.TextDrawMode = 
                HugeTextBoxCore.TextDrawModeEnum.Custom;
            hugeTextSplicedSequence.Core.LineLengthMultiple = hugeTextCdsSequence.Core.LineLengthMultiple = 
                hugeTextUnsplicedSequence.Core.LineLengthMultiple =
                hugeTextProtein.Core.LineLengthMultiple = SEQUENCE_LINE_LENGTH_MULTIPLIER;
            hugeTextSplicedSequence.Core.MaxRtfCopyLength = hugeTextCdsSequence.Core.MaxRtfCopyLength = 
                hugeTextUnsplicedSequence.Core.MaxRtfCopyLength =
                hugeTextProtein.Core.MaxRtfCopyLength = MAX_TEXT_SELECTION_LEN;
            // One unwrapped line is kept only when internal ids are shown.
            hugeTextSplicedSequence.Core.UnwrapLinesCount = hugeTextCdsSequence.Core.UnwrapLinesCount =
                hugeTextUnsplicedSequence.Core.UnwrapLinesCount =
                hugeTextProtein.Core.UnwrapLinesCount = ShowInternalIds() ? 1 : 0;
            hugeTextUnsplicedSequence.Font = hugeTextProtein.Font = hugeTextCdsSequence.Font = hugeTextSplicedSequence.Font = 
                new Font("Courier New", 9, FontStyle.Regular, GraphicsUnit.Point);
            hugeTextSplicedSequence.Core.StyleMixMode = 
                hugeTextCdsSequence.Core.StyleMixMode = TextStyle.MixModeEnum.Colour;
            hugeTextUnsplicedSequence.Core.TextStyleMixer = new AnnotDetailsFormStyleMixer();
            hugeTextProtein.Core.WrapCopiedLines = false;
            hugeTextUnsplicedSequence.Core.WrapCopiedLines = true;
            hugeTextProtein.Core.SelectionChanged += OnProteinTextSelectionChanged;
            hugeTextSplicedSequence.Core.SelectionChanged += OnSplicedTextSelectionChanged;
            hugeTextCdsSequence.Core.SelectionChanged += OnCdsTextSelectionChanged;
            hugeTextUnsplicedSequence.Core.SelectionChanged += OnUnsplicedTextSelectionChanged;
            geneCompactView.PositionChanged += OnGeneViewPositionChanged;
            geneCompactView.MouseDown += (sender, args) => FocusOnVisibleSequenceTextBoxOrGeneView();
            canShowBlastButton = IoC.Hades.IsFeatureEnabled(nameof(barButtonBlast), true);
            // Keys are the tab page objects, matched by reference against the selected page in
            // ToggleRunBlastButton.
            tabBlastOptions = new Dictionary<object, RunBlastInfo>
            {
                {xtraTabPageProtein, new RunBlastInfo(BlastProgram.Blastp, hugeTextProtein.AnyTextBox())},
                {xtraTabPageSpliced, new RunBlastInfo(BlastProgram.Blastn, hugeTextSplicedSequence.AnyTextBox())},
                {xtraTabPageCds, new RunBlastInfo(BlastProgram.Blastn, hugeTextCdsSequence.AnyTextBox())},
                {xtraTabPageUnspliced, new RunBlastInfo(BlastProgram.Blastn, hugeTextUnsplicedSequence.AnyTextBox())}
            };
            runBlastButton.TextOverrideHandler = runBlastButton_TextOverride;

            TrackRenderInfo renderInfo = TrackLoadUtils.GetTrackRenderInfo(trackModel, true);

            SetViewColors(renderInfo);
            // The metrics controller is shared by the gene view and all four text box controllers
            // so a position change in one is reflected in the others.
            _metricsPositionController = new MetricsPositionController(geneCompactView);
            _proteinTextBoxController = new ProteinTextBoxController(hugeTextProtein.Core, _metricsPositionController);
            _splicedTextBoxController = new SplicedTextBoxController(hugeTextSplicedSequence.Core, _metricsPositionController);
            _cdsTextBoxController = new SplicedTextBoxController(hugeTextCdsSequence.Core, _metricsPositionController);
            _unsplicedTextBoxController = new UnsplicedTextBoxController(hugeTextUnsplicedSequence.Core, _metricsPositionController);
            _metricsKeyListener = new MetricsKeyListener(_metricsPositionController);
            geneCompactView.SetKeyListener(_metricsKeyListener);

            transcriptView.ParentAnnotForm = this;
            transcriptView.GeneCoordsChanged += TranscriptViewOnGeneCoordsChanged;
            transcriptView.CheckBoxTrimPositionDisabled += TranscriptViewOnCheckBoxTrimPositionDisabled;
            transcriptView.ScrollVisibilityChanged += TranscriptViewOnScrollVisibilityChanged;
            transcriptView.ScrollValueChanged += TranscriptView_ScrollValueChanged;
            transcriptView.CollapseCdsButtonHidden += TranscriptViewOnCollapseCdsButtonHidden;
            transcriptView.CollapseCdsButtonChanged += TranscriptView_CollapseCdsButtonChanged;
            transcriptView.LabelsUniteChanged += TranscriptView_LabelsUnited;

            // Saved transcript view options are copied into the controls before
            // UpdateTranscriptViewOptions pushes them to the view.
            labelsVisibilityDropdown.EnumValue = savedTranscriptViewOptions.LabelVisibility;
            checkBoxExTrimPosition.Checked = savedTranscriptViewOptions.LabelsTrimmedChecked;
            checkBoxExShowResidual.Checked = savedTranscriptViewOptions.ShowResidualChecked;
            showGeneNameDropdown.EnumValue = savedTranscriptViewOptions.NameVisibility;
            geneSortDropdown.EnumValue = savedTranscriptViewOptions.GeneSortValue;
            UpdateTranscriptViewOptions();

            scrollBarTranscriptViewHorizontal.Scroll += TranscriptViewScrollBar_Scroll;
            scrollBarTranscriptViewVertical.Scroll += TranscriptViewScrollBar_Scroll;
        }

        private void TranscriptView_CollapseCdsButtonChanged(object sender,
            CollapseCdsButtonTextChangedEventArgs e)
        {
            simpleButtonCollapseCds.Text = e.IsCollapsed ? "Expand All" : "Collapse All";
            simpleButtonCollapseCds.ToolTip =
                (e.IsCollapsed ? "Expand" : "Collapse") + " transcript models with common CDS";
        }

        private void TranscriptViewOnCollapseCdsButtonHidden(object sender, EventArgs e)
        {
            simpleButtonCollapseCds.Visible = false;
        }

        private void TranscriptViewOnScrollVisibilityChanged(object sender, ScrollVisibilityChangedEventArgs e)
        {
            if (e.IsHorizontal)
            {
                scrollBarTranscriptViewHorizontal.Visible = e.Visible;
            }
            else
            {
                scrollBarTranscriptViewVertical.Visible = e.Visible;
            }
        }

        private void TranscriptView_ScrollValueChanged(object sender, ScrollValueChangedEventArgs e)
        {
            var scrollBar = e.IsHorizontal ? scrollBarTranscriptViewHorizontal : scrollBarTranscriptViewVertical;
            scrollBar.SmallChange = 1;
            scrollBar.Maximum = e.Max;
            // The value is clamped after Maximum is set, because a scroll bar rejects a value
            // above its maximum.
            scrollBar.Value = Math.Min(e.Value, scrollBar.Maximum);
            scrollBar.LargeChange = e.LargeChange;
        }

        private void TranscriptViewOnCheckBoxTrimPositionDisabled(object sender, EventArgs e)
        {
            checkBoxExTrimPosition.Enabled = false;
        }

        private void TranscriptViewScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                // Padding moves opposite to the scroll, so scrolling right by 5 lowers LeftPadding
                // by 5 and shifts the content left.
                transcriptView.LeftPadding += e.OldValue - e.NewValue;
            }
            else
            {
                transcriptView.TopPadding += e.OldValue - e.NewValue;
            }

            transcriptView.RefreshIfNeeded();
        }

        private void TranscriptView_LabelsUnited(object sender, LabelUnitedEventArgs e)
        {
            labelCoordinatesUnited.Visible = e.IsUnited;
        }

        private void ToggleRunBlastButton()
        {
            // When the feature is disabled the button stays hidden whatever tab is selected.
            if (!canShowBlastButton)
            {
                runBlastButton.Visible = false;
                return;
            }
            var selectedTabPage = tabControlTop.SelectedTabPage;
            // GetColumn returns a negative value when the button has no assigned column, so column
            // styles are touched only for a non-negative index.
            int column = tableLayoutTop.GetColumn(runBlastButton);
            
            // Only the four sequence pages have BLAST options: blastp for protein, blastn for the
            // nucleotide pages.
            if (tabBlastOptions.TryGetValue(selectedTabPage, out RunBlastInfo blastOptions))
            {
                runBlastButton.BlastProgram = blastOptions.BlastProgram;
                runBlastButton.AnyTextBox = blastOptions.TextBox;
                runBlastButton.Visible = true;
                if (column >= 0) tableLayoutTop.ColumnStyles[column].SizeType = SizeType.AutoSize;
            }
            else
            {
                runBlastButton.Visible = false;
                if (column >= 0)
                {
                    // The hidden button's column is collapsed to zero width so it leaves no gap in
                    // the top layout.
                    tableLayoutTop.ColumnStyles[column].SizeType = SizeType.Absolute;
                    tableLayoutTop.ColumnStyles[column].Width = 0;
                }
            }
        }

        private string runBlastButton_TextOverride()
        {
            // Returning null leaves the button's text source as the tab's text box set in
            // ToggleRunBlastButton; an override is produced only when a translation line is shown
            // and nucleotides must be picked out of the mixed display.
            if (ReferenceEquals(tabControlTop.SelectedTabPage, xtraTabPageSpliced) && checkBoxExTranslationLine.Checked)
            {
                var interval = _splicedTextBoxController.GetSelectedNucsInterval();
                // The translation line is on, so the selection is mapped back to nucleotide
                // positions and those bases are sent instead of the displayed text. One character
                // is dropped from the interval length, so a selection interval of Left 10 and
                // Length 31 yields 30 bases starting at index 10. An interval of length 0 or 1
                // falls through to return null.
                if (interval.Length > 1) return ((Seq)annotProperties.SplicedSeq).SeqBuf.Substring(interval.Left, interval.Length - 1);
            }

            if (ReferenceEquals(tabControlTop.SelectedTabPage, xtraTabPageCds) && checkBoxExCdsTranslationLine.Checked)
            {
                var interval = _cdsTextBoxController.GetSelectedNucsInterval();
                // The CDS tab maps its selection onto the spliced sequence buffer, so interval
                // positions here are indexes into the spliced sequence, not into a CDS-only
                // string.
                if (interval.Length > 1) return ((Seq)annotProperties.SplicedSeq).SeqBuf.Substring(interval.Left, interval.Length - 1);
            }
            return null;
        }
        
        private void tabControlTop_SelectedPageChanged(object sender, TabPageChangedEventArgs e)
        {
            if (e.Page != null)
            {
                if (ReferenceEquals(e.Page, xtraTabPageSpliced) || ReferenceEquals(e.Page, xtraTabPageCds)
                    || ReferenceEquals(e.Page, xtraTabPageProtein) ||
                    ReferenceEquals(e.Page, xtraTabPageUnspliced))
                {
                    // All four sequence tabs share one task key per annotation, so opening any of
                    // them loads every sequence once; later selections reuse the same key.
                    taskMap.ExecuteAsync("Sequence_" + AnnotId);
                }
            }

            FocusOnVisibleSequenceTextBoxOrGeneView();

            ToggleRunBlastButton();
        }

        private void tabControlBottom_SelectedPageChanged(object sender, TabPageChangedEventArgs e)
        {
            if (e.Page != null)
            {
                // Bottom-tab tasks are keyed by page name plus annotation id, matching the keys
                // registered in InitTabHandlers.
                taskMap.ExecuteAsync(e.Page.Name + "_" + AnnotId);
            }

            // The first bottom tab is stored as an empty name rather than its own name.
            if (tabControlBottom.SelectedTabPageIndex == 0)
            {
                activeLowerTabName = string.Empty;
            }
            else if (tabControlBottom.SelectedTabPage != null)
            {
                activeLowerTabName = tabControlBottom.SelectedTabPage.Name;
            }

            FocusOnVisibleSequenceTextBoxOrGeneView();
        }

        private void TranscriptViewOnGeneCoordsChanged(object sender, SelectedTranscriptChangedEventArgs e)
        {
            var newAnnotId = e.AnnotId;

            // Ignore the layout change if it results in the same geneCoords
            if (AnnotId == newAnnotId) return;

            // In case a new AnnotId is set again before others get loaded
            AnnotId = newAnnotId;
            // AnnotId is switched before anything reloads, so task keys built below and any
            // late-finishing task for the previous id can be told apart. The property bag is
            // replaced rather than cleared so results tied to the old annotation are not mixed in.
            annotProperties = new AnnotProperties();
            InitTabHandlers(newAnnotId);
            // Handlers are registered for the new id before its old tasks are cleared and the new
            // ones started; starting a key with no handler registered would have nothing to run.
            ClearTasks(newAnnotId);
            errorMessageController.NoErrorText = NO_ERROR_VALIDATING;
            // Only the error label, the basic and qualifier pages and the sequences are reloaded
            // eagerly; other bottom tabs load when selected, through
            // tabControlBottom_SelectedPageChanged.
            taskMap.ExecuteAsync(hyperlinkLabelControlErrors.Name + "_" + newAnnotId);
            taskMap.ExecuteAsync(xtraTabPageBasic.Name + "_" + newAnnotId);
            taskMap.ExecuteAsync(xtraTabPageQual.Name + "_" + newAnnotId);
            taskMap.ExecuteAsync("Sequence_" + newAnnotId);
        }

        private void FocusOnVisibleSequenceTextBoxOrGeneView()
        {
            if (ReferenceEquals(tabControlTop.SelectedTabPage, xtraTabPageProtein))
            {
                hugeTextProtein.Focus();
            }
            else if (ReferenceEquals(tabControlTop.SelectedTabPage, xtraTabPageSpliced))
            {
                hugeTextSplicedSequence.Focus();
            }
            else if (ReferenceEquals(tabControlTop.SelectedTabPage, xtraTabPageCds))
            {
                hugeTextCdsSequence.Focus();
            }
            else if (ReferenceEquals(tabControlTop.SelectedTabPage, xtraTabPageUnspliced))
            {
                hugeTextUnsplicedSequence.Focus();
            }
            else if (ReferenceEquals(tabControlBottom.SelectedTabPage, xtraTabPageGeneCompactView))
            {
                geneCompactView.Focus();
            }
        }

        /// <summary>
        /// Display the form.
        /// </summary>
        /// <param name="annotId">annotId which has been clicked in Jbrowser</param>
        /// <param name="mapId">mapId which is for trackPointer</param>
        /// <param name="mapSetId">mapSetID</param>
        /// <param name="method">from track sessionData</param>
        /// <param name="ms">IsMapTable or MapView?</param>
        /// <param name="parent">Parent form</param>
        /// <param name="customInitForm">Custom initialize logic</param>
        /// <param name="customLocation">Custom location</param>
        /// <param name="trackModel">the track data which this annot belongs to</param>
        public static void ShowForm(NumId annotId, NumId mapId, [CanBeNull]NumId? mapSetId, [CanBeNull] string method, [CanBeNull] IMapStage ms, 
            Control parent = null, SingletonFormController<AnnotDetailsForm>.FormInitHandler customInitForm = null, 
            Point? customLocation = null, TrackModel trackModel = null)
        {
            // A registered launcher takes over showing the form; without one the form is shown
            // modally and disposed when closed.
            var formLauncher = Hades.Get<AnnotDetailsFormLauncher>();
            if (formLauncher != null)
            {
                formLauncher.Show(annotId, mapId, mapSetId, method, ms, parent, customInitForm, customLocation, trackModel);
            }
            else
            {
                using (var form = new AnnotDetailsForm(annotId, mapId, mapSetId, method, ms, trackModel))
                {
                    if (customInitForm != null)
                    {
                        // The second argument is passed as true here, on the modal path where the
                        // form was just created.
                        customInitForm(form, true);
                    }

                    SingletonFormController<AnnotDetailsForm>.MoveForm(form, customLocation);
                    form.ShowDialog(parent);
                }
            }
        }

        private void PlaceTabControlButtons()
        {
            // The help button sits 2 pixels inside the right edge of the top tab control.
            buttonHelp.Left = tabControlTop.Width - buttonHelp.Width - 2;
            buttonHelp.Top = tabControlTop.Top - 1;
        }

        private void AdjustSplitterDistance()
        {
            // With no bottom tabs the lower panel is hidden and the form shrinks by that panel's
            // height, so no empty space remains.
            if (tabControlBottom.TabPages.Count == 0)
            {
                var height = splitterPropertiesQualifiers.Height - splitterPropertiesQualifiers.SplitterPosition;
                Height -= height;
                splitterPropertiesQualifiers.Panel2.Hide();
            }
        }

        private void DisplayAnnotDetails()
        {
            var d = annotProperties.AnnotDetails;

            if (d.CdsStart != null)
            {
                labelCDSStart.Visible = true;
                textEditCDSStart.Visible = true;
                // Stored positions are zero-based and shown one-based with thousands separators; a
                // stored 1233 displays as 1,234.
                textEditCDSStart.Text = string.Format("{0:N0}", d.CdsStart.Value + 1);
            }
            else
            {
                labelCDSStart.Visible = false;
                textEditCDSStart.Visible = false;
            }
            if (d.CdsEnd != null)
            {
                labelCDSEnd.Visible = true;
                textEditCDSEnd.Visible = true;
                textEditCDSEnd.Text = string.Format("{0:N0}", d.CdsEnd.Value + 1);
            }
            else
            {
                labelCDSEnd.Visible = false;
                textEditCDSEnd.Visible = false;
            }

            textBoxGeneName.Text = annotProperties.GetName();
            textBoxAnnotId.Text = d.AnnotId.ToString();
            // A missing group id shows as an empty box rather than failing.
            textBoxGroupId.Text = d.GroupId?.ToString() ?? string.Empty;
            textBoxMethod.Text = d.Method;
            textBoxStrand.Text = d.Strand;
            textBoxStart.Text = string.Format("{0:N0}", d.StartPos + 1);
            textBoxEnd.Text = string.Format("{0:N0}", d.EndPos + 1);
            // The cultivar is appended in parentheses only when present.
            textBoxOrganism.Text = d.Organism + (string.IsNullOrEmpty(d.Cultivar) ? "" : " (" + d.Cultivar + ")");
            textBoxMapSet.Text = d.MapSetName;
            textBoxMap.Text = d.MapName;

            DisplayQualityQualifierFields();
        }

        private void DisplayQualityQualifierFields()
        {
            // Nothing changes when qualifiers have not loaded or no quality qualifier is
            // configured.
            if (annotProperties.AnnotQualifiers == null || string.IsNullOrEmpty(AnnotQualityConfigLoader?.QualifierName))
            {
                return;
            }

            var qualifierValue = annotProperties.AnnotQualifiers.Qualifiers.FirstOrDefault(
                q => q.Name == AnnotQualityConfigLoader.QualifierName)?.Value;
            // The quality label and box are shown only when this annotation has the configured
            // qualifier.
            labelQuality.Visible = textBoxQuality.Visible = qualifierValue != null;
            if (qualifierValue != null)
            {
                textBoxQuality.Text = qualifierValue;
                var color = Color.White;
                // A missing colour map or an unmapped value both leave a white background;
                // TryGetValue can write its default colour on a miss, so white is restored
                // explicitly.
                if (AnnotQualityConfigLoader.ValuesToColors?.TryGetValue(qualifierValue, out color) == false)
                {
                    color = Color.White;
                }

                textBoxQuality.BackColor = color;
                // The text colour is picked by relative luminance so it stays readable on the
                // chosen background.
                textBoxQuality.ForeColor = color.ContrastingColorUsingRelativeLuminance();
            }
        }
    }
}
