/*
 * Shows one gene annotation in a tabbed window: basic properties, validation errors, qualifiers,
 * orthologs, related markers, expression, RNA-seq, OCDNA alignment, spliced, CDS, protein and
 * unspliced sequences, and a transcript view of related models. Each tab's data comes from a
 * background task registered in InitTabHandlers, mostly keyed by tab name plus annot id, and
 * started from the Shown handler, tab switches or buttons. Most completions fold their partial
 * AnnotProperties into one shared annotProperties through MergeAnnotProperties, which rebuilds
 * geneCoords, hands it to the sequence controllers and gene view, and starts the transcript load.
 * Static fields carry the chosen tabs, UTR extras and transcript options from a closing form to
 * the next one.
 */
using NorveRel.Orth;
using EvtaTo;
using TorleNex.ErrorMessageController;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraTab;
using LandaNor;
using JetBrains.Annotations;
using log4net;
using Garvanor.Common;
using Garvanor.Controls;
using Garvanor.Tracks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using static Garvanor.Tracks.TrackModel;
using TorleNex.Grid;
using Qualara.Threading;
using Qualara.Common;
using NorveRel.Expression;
using DevExpress.Utils;
using Qualara.GUI;
using TorleNex.DevEx;
using DevExpress.XtraBars;
using TorleNex;
using static EvvoLia.Annotation.GeneCoords;
using System.Drawing;
using System.Linq;
using NorveRel;
using NorveRel.Annot;
using NorveRel.Blast;
using NorveRel.DataStore;
using NorveRel.Search;
using NorveRel.Session;
using TorleNex.Common;
using Qualara.Db;
using EvvoLia;
using EvvoLia.Sequence;
using Qualara.GUI.HugeTextBox;
using Qualara.GUI.QuickSearchGrid;
using Qualara.IO;
using Qualara.Collections;
using ClosedXML.Excel;
using DevExpress.Data;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors;
using Garvanor.Elements;
using static Garvanor.Controls.TranscriptView;
using Garvanor.IoC;
using System.Collections.Concurrent;
using EvvoLia.Annotation;
using static NorveRel.CommonModels.Maps;
using ErrorMessageController = TorleNex.ErrorMessageController.ErrorMessageController;
using Qualara.Collections.Generic;
using NorveRel.CommonModels;
using Microsoft.Identity.Client;
using Garvanor.Tracks.Annot;
using System.Diagnostics;
using System.Globalization;
using Qualara.Blast;
using NorveRel.Bam;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using NorveRel.Qualifier;
using NorveRel.Common;
using DevExpress.XtraGrid.Views.Grid;
using Garvanor.Config;
using Garvanor.Properties;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Eventing.Reader;
using System.Drawing.Design;
using System.Resources;
using NorveRel.Plate;
using NorveRel.Utils;
using Qualara.Exceptions;
using DevExpress.XtraGrid.Views.Base;
using Garvanor.Controls.MultiMap;
using ServiceStack;
using WwwShared;
using DataTable = System.Data.DataTable;
using DevTrackType = NorveRel.CommonModels.Maps.TrackType;
using Font = System.Drawing.Font;
using Process = System.Diagnostics.Process;
using Clipboard = System.Windows.Forms.Clipboard;
using NorveRel.Export;
using NorveRel.Tracks;
using Garvanor.Export;

namespace Garvanor.Forms.Annot
{
    public partial class AnnotDetailsForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Text of the error link while validation is still running; the validation completion
        /// replaces it with NO_ERROR_TEXT_AFTER_VALIDATION, and TranscriptViewOnGeneCoordsChanged
        /// puts it back when another annot is loaded.
        /// </summary>
        const string NO_ERROR_VALIDATING = "Validating...";
        const string NO_ERROR_TEXT_AFTER_VALIDATION = "No errors detected";

        /// <summary>
        /// Map and optional map set of the annot; they are passed unchanged to every
        /// PropertyStore.LoadAnnotProperties call, and mapId also keys the highlight set on Shown
        /// and cleared on closing.
        /// </summary>
        Qualara.Db.NumId mapId;
        Qualara.Db.NumId? mapSetId;
        /// <summary>
        /// method only fills the Method box in Shown when basic properties are not yet loaded;
        /// geneName is used when MockUpParentVarietyLine builds the line feature for this annot's
        /// ortholog row.
        /// </summary>
        string method, geneName;
        /// <summary>
        /// Becomes true once the transcript view has been populated; after that the transcript
        /// task's PreRunHandler returns false and LoadTranscripts returns null, so the transcript
        /// list is built once per form.
        /// </summary>
        bool geneCoordsListLoaded;
        /// <summary>
        /// Guard read by buttonUpdateUnspliced_Click; SetExtra5Extra3 clears it while it writes the
        /// UTR boxes and sets it again in a finally block.
        /// </summary>
        bool handleExtraTextEvents;
        /// <summary>
        /// Extra nucleotides requested beyond the 5' and 3' ends of the unspliced sequence. -1
        /// means not yet set: UpdateExtraOnGeneView shows negatives as 0, and Shown replaces both
        /// with the saved values. The Sequence task reads them when it runs, not when it is
        /// registered.
        /// </summary>
        int extra5 = -1, extra3 = -1;

        /// <summary>
        /// Static count shared by all open forms: incremented in the constructor and decremented in
        /// FormClosing.
        /// </summary>
        private static int instanceCount = 0;

        /// <summary>
        /// May be null; then both DisplayMap overloads return without doing anything and the
        /// selection handlers leave the display buttons disabled.
        /// </summary>
        readonly IMapStage mapStage;
        /// <summary>
        /// Runs and tracks every background load of the form; the constructor wires its data store,
        /// error logger and performance tracker factory.
        /// </summary>
        readonly TaskMapEx taskMap;
        /// <summary>
        /// Overlay spinners for the marker grid, the expression control and the RNA-seq grid, which
        /// have no spinner control of their own.
        /// </summary>
        readonly TransparentSpinnerOverlay spinnerMarkers, spinnerExpression, spinnerRnaSeq;
        /// <summary>
        /// The four sequence controllers wrap the cores of their huge text boxes and all share
        /// _metricsPositionController, which is built on the gene compact view; the CDS tab reuses
        /// the spliced controller type and is always asked for the CDS only.
        /// </summary>
        readonly ProteinTextBoxController _proteinTextBoxController;
        readonly SplicedTextBoxController _splicedTextBoxController;
        readonly SplicedTextBoxController _cdsTextBoxController;
        readonly UnsplicedTextBoxController _unsplicedTextBoxController;
        readonly TorleNex.ErrorMessageController.ErrorMessageController errorMessageController;
        readonly IMetricsPositionController _metricsPositionController;
        readonly MetricsKeyListener _metricsKeyListener;

        /// <summary>
        /// May be null when the form opens; LoadTranscripts then builds an annotation track model
        /// from the loaded details through LoadTrackModel.
        /// </summary>
        Garvanor.Tracks.TrackModel trackModel;
        /// <summary>
        /// Accumulates the results of every task completion through MergeAnnotProperties;
        /// TranscriptViewOnGeneCoordsChanged swaps in an empty instance so values of the previous
        /// annot are not mixed in.
        /// </summary>
        NorveRel.Annot.AnnotProperties annotProperties;

        /// <summary>
        /// Rebuilt by OnUpdateExons whenever merged properties carry exons; read by the basic
        /// completion for its CDS span, by LoadTranscripts to find genes on the same strand that
        /// touch it, and by the transcript completion to select the current gene.
        /// </summary>
        EvvoLia.Annotation.GeneCoords geneCoords;

        /// <summary>
        /// Loaded inside the Qualifiers work handler and read by SetupQualifierList in its
        /// completion to split qualifiers into extra tabs.
        /// </summary>
        private NorveRel.Qualifier.QualifierTabConfig qualifiersTabsInfo;
        /// <summary>
        /// Number of qualifier tabs inserted right after the Qualifiers tab, so the next
        /// SetupQualifierList call can remove exactly those before adding new ones.
        /// </summary>
        private int extraQualifiersTabsNum = 0;
        /// <summary>
        /// Started in the constructor and ended at the end of the Shown handler, so it measures
        /// opening the form.
        /// </summary>
        PerformanceTracker initTracker;
        /// <summary>
        /// Tracks whose overlapping genes are marked in the unspliced sequence;
        /// UpdateOverlappingGenesComboBox adds the track named by the overlap result, and closing
        /// the track combo replaces the whole set with the checked entries.
        /// </summary>
        HashSet<string> selectedTrackNames;
        /// <summary>
        /// Cache for the ShowInternalIds setting; null until ShowInternalIds first reads it.
        /// </summary>
        bool? showInternalIds;
        /// <summary>
        /// Maps each sequence tab page to the BLAST program and text box the BLAST button should
        /// use; a tab missing here hides the button.
        /// </summary>
        readonly IDictionary<object, RunBlastInfo> tabBlastOptions;
        /// <summary>
        /// Fixed at construction from the BLAST feature check; when false, ToggleRunBlastButton
        /// always hides the button.
        /// </summary>
        readonly bool canShowBlastButton;
        /// <summary>
        /// Name-based wrappers over the two tab controls, used to show, hide and select tabs by
        /// page name.
        /// </summary>
        readonly IAnyTabControl tabsTop;
        readonly IAnyTabControl tabsBottom;

        /// <summary>
        /// Last positive translation code seen in merged annot details; DisplayProtein and
        /// SetSplicedSequenceText copy it into sequences whose own code is 0.
        /// </summary>
        private int TranslationCode;
        /// <summary>
        /// Set as MaxRtfCopyLength on all four sequence boxes.
        /// </summary>
        private const int MAX_TEXT_SELECTION_LEN = 2097152;

        /// <summary>
        /// These services are hidden from the designer and its serialization; the constructor reads
        /// PropertyStore and Logger right after IoC.Hades.AutoWire, so they must be set by that
        /// call.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public NorveRel.Annot.AnnotationValidator AnnotationValidator { get; set; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public Qualara.Exceptions.LineBuffer LineBuffer { get; set; }
        /// <summary>
        /// Used as the task error logger, the performance tracker factory and the target of session
        /// log entries.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public NorveRel.Session.ISessionLogger Logger { get; set; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public IItemHighlightManager ItemHighlightManager { get; set; }
        /// <summary>
        /// Source of every annot, qualifier, track and gene name load made by this form.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public NorveRel.DataStore.PropertyStore PropertyStore { get; set; }
        /// <summary>
        /// Supplies the RNA-seq expression values read by LoadRnaSeqExpression.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public NorveRel.Expression.IExpressionDao ExprDao { get; set; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public Garvanor.Config.FeatureManager FeatureManager { get; set; }
        /// <summary>
        /// Gives the name of the qualifier shown in the Quality box and the value-to-colour map
        /// used there and for transcript colours.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public Garvanor.Annot.AnnotQualityConfigLoader AnnotQualityConfigLoader { get; set; }

        /// <summary>
        /// Changes when the transcript view selects another model; every task key and load that
        /// uses the current annot reads it.
        /// </summary>
        public Qualara.Db.NumId AnnotId { get; private set; }

        /// <summary>
        /// Raised by UpdateTranscriptViewOptions with the five current transcript view settings.
        /// </summary>
        public event EventHandler<TranscriptOptionsChangedEventArgs> TranscriptViewOptionsChanged;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public NorveRel.CommonModels.OcdnaInfo OcdnaInfo { get; set; }

        /// <summary>
        /// When it holds samples, LoadRnaSeqExpression writes the loaded values into them instead
        /// of returning the raw list.
        /// </summary>
        private NorveRel.Expression.ExperimentsListModel SelectedExperiments { get; set; }

        /// <summary>
        /// Raised after OcdnaInfo is set and the alignment has been drawn.
        /// </summary>
        public event EventHandler OcdnaInfoLoaded;

        /// <summary>
        /// Enum views over the three transcript combo boxes, created right after
        /// InitializeComponent so the combos exist.
        /// </summary>
        readonly Qualara.GUI.IAnyEnumComboBox<Garvanor.Controls.TranscriptView.NameLocation> showGeneNameDropdown;
        readonly Qualara.GUI.IAnyEnumComboBox<Garvanor.Controls.TranscriptView.GeneSortStatus> geneSortDropdown;
        readonly Qualara.GUI.IAnyEnumComboBox<Garvanor.Controls.TranscriptView.LabelsVisibility> labelsVisibilityDropdown;

        /// <summary>
        /// Created lazily by CreateBoldFont and reused for every bold ortholog cell.
        /// </summary>
        System.Drawing.Font boldGridFont;

        /// <summary>
        /// Poly-N intervals of the unspliced sequence from the last sequence load; passed to the
        /// unspliced controller and kept when a result has none.
        /// </summary>
        private IList<Interval> polyN;
        /// <summary>
        /// Upper bound accepted by TryParseUtr for either UTR extra box.
        /// </summary>
        public const int MAX_UTR_NUCS = 100000;
        /// <summary>
        /// Measured with the alignment box's font to estimate how many characters fit per line; it
        /// has 22 characters.
        /// </summary>
        private const string SAMPLE_TEXT = "acgtACGTwxyz0123      ";
        /// <summary>
        /// Subtracted from the characters per alignment line in ShowOcdnaAlignment and used as a
        /// divisor for the padding in buttonMultiMap_Click.
        /// </summary>
        private const int TEXT_FUDGE_FACTOR = 10;

        /// <summary>
        /// Container disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.SimpleButton buttonClose;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.HelpProvider helpProvider;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        private DevExpress.XtraTab.XtraTabControl tabControlBottom;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageQual;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageRelMark;
        private DevExpress.XtraEditors.SimpleButton buttonDisplayMarker;
        private TorleNex.Grid.QuickSearchGridEx quickSearchRelMarkers;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelQualifiers;
        private DevExpress.XtraEditors.XtraScrollableControl xtraScrollableControl1;
        private LandaNor.QualifierDispTable tableAnnotQualifier;
        private DevExpress.XtraEditors.SimpleButton buttonHelp;
        private DevExpress.XtraEditors.SplitContainerControl splitterPropertiesQualifiers;
        private Garvanor.Common.IsInternalIdExtender isInternalIdExtender;
        private System.Windows.Forms.TableLayoutPanel tableLayoutTop;
        private Qualara.GUI.TransparentSpinnerControl spinnerValidation;
        private Garvanor.Controls.Blast.RunBlastButton runBlastButton;
        private DevExpress.XtraTab.XtraTabControl tabControlTop;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageBasic;
        private System.Windows.Forms.TableLayoutPanel tableLayoutBasicProperties;
        private DevExpress.XtraEditors.LabelControl labelAnnotId;
        private DevExpress.XtraEditors.LabelControl labelMap;
        private DevExpress.XtraEditors.LabelControl labelMapSet;
        private DevExpress.XtraEditors.TextEdit textBoxOrganism;
        private DevExpress.XtraEditors.LabelControl labelOrganism;
        private DevExpress.XtraEditors.TextEdit textBoxMap;
        private DevExpress.XtraEditors.TextEdit textBoxMapSet;
        private DevExpress.XtraEditors.TextEdit textBoxAnnotId;
        private DevExpress.XtraEditors.LabelControl labelGroupId;
        private DevExpress.XtraEditors.TextEdit textBoxGroupId;
        private DevExpress.XtraEditors.TextEdit textEditCDSEnd;
        private DevExpress.XtraEditors.TextEdit textEditCDSStart;
        private DevExpress.XtraEditors.TextEdit textBoxEnd;
        private DevExpress.XtraEditors.TextEdit textBoxStart;
        private DevExpress.XtraEditors.TextEdit textBoxStrand;
        private DevExpress.XtraEditors.TextEdit textBoxMethod;
        private DevExpress.XtraEditors.LabelControl labelCDSEnd;
        private DevExpress.XtraEditors.LabelControl labelCDSStart;
        private DevExpress.XtraEditors.LabelControl labelEnd;
        private DevExpress.XtraEditors.LabelControl labelStart;
        private DevExpress.XtraEditors.LabelControl labelStrand;
        private DevExpress.XtraEditors.LabelControl labelMethod;
        private DevExpress.XtraEditors.LabelControl labelGeneName;
        private DevExpress.XtraEditors.TextEdit textBoxGeneName;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageExpression;
        private Garvanor.Controls.AtGenExpressControl atGenExpressControl;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageProtein;
        private Qualara.GUI.TransparentSpinnerControl spinnerProtein;
        private System.Windows.Forms.TableLayoutPanel tableLayoutProtein;
        private TorleNex.HugeTextBoxEx.HugeTextBoxEx hugeTextProtein;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageSpliced;
        private System.Windows.Forms.TableLayoutPanel tableLayoutSplicedSequence;
        private TorleNex.DevEx.CheckBoxEx checkBoxExTranslationLine;
        private Qualara.GUI.TransparentSpinnerControl spinnerSpliced;
        private TorleNex.HugeTextBoxEx.HugeTextBoxEx hugeTextSplicedSequence;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageUnspliced;
        private Qualara.GUI.TransparentSpinnerControl spinnerUnsplicedSequence;
        private System.Windows.Forms.TableLayoutPanel tableLayoutUnsplicedSequenceTab;
        private DevExpress.XtraEditors.LabelControl labelExtra3;
        private DevExpress.XtraEditors.LabelControl labelOverlappingGenes;
        private System.Windows.Forms.TableLayoutPanel tableLayoutUnsplicedSequence;
        private TorleNex.HugeTextBoxEx.HugeTextBoxEx hugeTextUnsplicedSequence;
        private TorleNex.DevEx.CheckedComboBoxEditEx checkedComboBoxTrackSelection;
        private DevExpress.XtraEditors.TextEdit textBoxExtra5;
        private DevExpress.XtraEditors.GroupControl groupControlLegend;
        private DevExpress.XtraEditors.PanelControl panelControlLegend;
        private DevExpress.XtraEditors.LabelControl legendPolyN;
        private DevExpress.XtraEditors.LabelControl labelExtra;
        private DevExpress.XtraEditors.LabelControl labelAnotherGene;
        private DevExpress.XtraEditors.LabelControl labelIntron;
        private DevExpress.XtraEditors.LabelControl labelCDS;
        private DevExpress.XtraEditors.LabelControl labelExon;
        private DevExpress.XtraEditors.LabelControl labelExtra5;
        private DevExpress.XtraEditors.TextEdit textBoxExtra3;
        private DevExpress.XtraEditors.SimpleButton buttonUpdateUnspliced;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageOcdna;
        private System.Windows.Forms.TableLayoutPanel layoutOcdna;
        private DevExpress.XtraEditors.LabelControl label12;
        private DevExpress.XtraEditors.TextEdit textBoxComplement;
        private DevExpress.XtraEditors.TextEdit textBoxIdentity;
        private DevExpress.XtraEditors.LabelControl label15;
        private DevExpress.XtraEditors.LabelControl label13;
        private DevExpress.XtraEditors.TextEdit textBoxTranscriptId;
        private DevExpress.XtraEditors.TextEdit textBoxTranscriptType;
        private DevExpress.XtraEditors.LabelControl label14;
        private DevExpress.XtraEditors.PanelControl panelOcdna;
        private Qualara.GUI.TransparentSpinnerControl spinnerOcdna;
        private DevExpress.XtraEditors.MemoEdit textBoxAlignment;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageOrth;
        private System.Windows.Forms.TableLayoutPanel tableLayoutOrth;
        private DevExpress.XtraEditors.SimpleButton buttonMultiMap;
        private TorleNex.Grid.QuickSearchGridEx quickSearchOrthologs;
        private DevExpress.XtraEditors.SimpleButton buttonDisplayAnnot;
        private DevExpress.XtraEditors.SimpleButton buttonOrthologsColumns;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageRnaSeq;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.DataGridView dataGridViewExpression;
        private DevExpress.XtraEditors.SimpleButton buttonAnalysis;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlErrors;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageGeneCompactView;
        private Garvanor.Controls.GeneCompactView geneCompactView;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelGeneView;
        private DevExpress.XtraEditors.LabelControl labelSplicedSelectionSize;
        private TorleNex.DevEx.TextBoxEx textBoxSplicedSelectionSize;
        private TorleNex.DevEx.TextBoxEx textBoxUnsplicedSelectionSize;
        private DevExpress.XtraEditors.LabelControl labelUnsplicedSelectionSize;
        private DevExpress.XtraEditors.LabelControl labelProteinSelectionSize;
        private TorleNex.DevEx.TextBoxEx textBoxProteinSelectionSize;
        private DevExpress.XtraEditors.LabelControl labelProteinSelectionSizeUnit;
        private DevExpress.XtraEditors.LabelControl labelSplicedSelectionSizeUnit;
        private DevExpress.XtraEditors.LabelControl labelUnsplicedSelectionSizeUnit;
        private Qualara.GUI.TransparentSpinnerControl spinnerProperties;
        private DevExpress.XtraEditors.TextEdit textBoxQuality;
        private DevExpress.XtraEditors.LabelControl labelQuality;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageTranscriptView;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private DevExpress.XtraEditors.LabelControl labelExonLength;
        private TorleNex.DevEx.TextBoxEx textBoxExonLength;
        private DevExpress.XtraEditors.LabelControl labelExonLengthMod;
        private TorleNex.DevEx.TextBoxEx textBoxExonLengthMod;
        private DevExpress.XtraEditors.LabelControl labelPositionAbsolute;
        private TorleNex.DevEx.TextBoxEx textBoxPositionAbsolute;
        private DevExpress.XtraEditors.LabelControl labelExonLengthUnit;
        private DevExpress.XtraEditors.LabelControl labelPositionAbsoluteUnit;
        private System.Windows.Forms.TableLayoutPanel tableLayoutTranscriptView;
        private TorleNex.DevEx.ComboBoxEditEx comboBoxLabelsVisibility;
        private Garvanor.Controls.TranscriptView transcriptView;
        private DevExpress.XtraEditors.HScrollBar scrollBarTranscriptViewHorizontal;
        private DevExpress.XtraEditors.VScrollBar scrollBarTranscriptViewVertical;
        private DevExpress.XtraEditors.SimpleButton simpleButtonCollapseCds;
        private DevExpress.XtraEditors.LabelControl labelTranscriptName;
        private DevExpress.XtraEditors.LabelControl labelGeneSort;
        private DevExpress.XtraEditors.LabelControl labelPositionVisibilityText;
        private TorleNex.DevEx.CheckBoxEx checkBoxExTrimPosition;
        private TorleNex.DevEx.CheckBoxEx checkBoxExShowResidual;
        private TorleNex.DevEx.ComboBoxEditEx comboBoxShowGeneName;
        private TorleNex.DevEx.ComboBoxEditEx comboBoxGeneSort;
        private DevExpress.XtraEditors.PanelControl panelTranscriptViewTab;
        private DevExpress.XtraEditors.LabelControl labelCoordinatesUnited;
        private DevExpress.XtraEditors.LabelControl labelSplicedLength;
        private DevExpress.XtraEditors.LabelControl labelSplicedLengthUnit;
        private TorleNex.DevEx.TextBoxEx textBoxSplicedLength;
        private DevExpress.XtraEditors.LabelControl labelUnsplicedLength;
        private TorleNex.DevEx.TextBoxEx textBoxUnsplicedLength;
        private DevExpress.XtraEditors.LabelControl labelUnsplicedLengthUnit;
        private DevExpress.XtraEditors.LabelControl labelProteinLengthUnit;
        private TorleNex.DevEx.TextBoxEx textBoxProteinLength;
        private DevExpress.XtraEditors.LabelControl labelProteinLength;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageCds;
        private System.Windows.Forms.TableLayoutPanel tableLayoutCdsSequence;
        private DevExpress.XtraEditors.LabelControl labelCdsSelectionSize;
        private TorleNex.DevEx.CheckBoxEx checkBoxExCdsTranslationLine;
        private TorleNex.DevEx.TextBoxEx textBoxCdsSelectionSize;
        private DevExpress.XtraEditors.LabelControl labelCdsSelectionSizeUnit;
        private DevExpress.XtraEditors.LabelControl labelCdsLengthUnit;
        private TorleNex.DevEx.TextBoxEx textBoxCdsLength;
        private DevExpress.XtraEditors.LabelControl labelCdsLength;
        private Qualara.GUI.TransparentSpinnerControl spinnerCds;
        private TorleNex.HugeTextBoxEx.HugeTextBoxEx hugeTextCdsSequence;
        private TorleNex.DevEx.CheckBoxEx checkBoxExCdsRegion;
    }

    /// <summary>
    /// A form to display details about an annotation.
    /// </summary>
    public partial class AnnotDetailsForm : XtraForm
    {
        /// <summary>
        /// Makes the validation load and the sequence load of RetrieveSequence run one at a time
        /// for this form.
        /// </summary>
        private readonly object seqLock = new object();

        /// <summary>
        /// Cleared by comboBoxGeneSort_SelectedValueChanged while it changes the name location, so
        /// the name combo's handler does not raise a second options event.
        /// </summary>
        private bool fireNameVisibility = true;

        /// <summary>
        /// Order matters: AutoWire comes first because taskMap reads PropertyStore and Logger;
        /// InitializeComponent must run before any control is touched; InitTabHandlers needs
        /// taskMap and the tab pages. No data is loaded here, since loads start from the Shown
        /// handler.
        /// </summary>
        public AnnotDetailsForm(NumId annotId, NumId mapId, [CanBeNull] NumId? mapSetId, [CanBeNull] string method, [CanBeNull] IMapStage ms, [CanBeNull]TrackModel trackModel)
        {
            IoC.Hades.AutoWire(this);

            // Initialize now so that we can use these settings to set colour dimensions
            this.trackModel = trackModel;

            // The form itself is passed to the task map, and its DataStore comes from the wired
            // PropertyStore.
            taskMap = new TaskMapEx(this) 
            {
                DataStore = PropertyStore.DataStore,
                ErrorLogger = Logger,
                PerformanceTrackerFactory = Logger
            };
              
            // Timing of form opening, keyed by the annot id and ended in the Shown handler.
            initTracker = SessionLogger.TrackPerformance(Logger, nameof(AnnotDetailsForm), annotId);
            
            OcdnaInfo = null;
            AnnotId = annotId;
            this.mapId = mapId;
            this.mapSetId = mapSetId;
            this.method = method;

            // An empty instance so that reads such as the Shown handler's AnnotDetails check find
            // no data instead of a null object.
            annotProperties = new AnnotProperties();
            showInternalIds = null;
            selectedTrackNames = new HashSet<string>();

            // InitializeComponent has the designer settings, _after_ this call the context settings will override the designer settings
            InitializeComponent(); 

            // Wraps each combo box so its value is read and set as the enum type and single
            // entries can be removed.
            showGeneNameDropdown = comboBoxShowGeneName.EnumBox<NameLocation>();
            geneSortDropdown = comboBoxGeneSort.EnumBox<GeneSortStatus>();
            labelsVisibilityDropdown = comboBoxLabelsVisibility.EnumBox<LabelsVisibility>();

            // Shows at most one error in the grid, lists order, level, message, start, end and
            // segment columns, and starts with the validating text in blue; validation completion
            // later turns it green.
            errorMessageController = new ErrorMessageController(new DevExpressHyperLinkLabel(hyperlinkLabelControlErrors), this, true)
            {
                DisplaySingleErrorInGrid = true,
                Fields = new FieldList
                {
                    new FieldInfo("OrderNumberDisplay", "Order", typeof(int), true) {AutoFitColumnWidth = true},
                    new FieldInfo("Severity", "Error Level", typeof(ErrorSeverity), true) {AutoFitColumnWidth = true},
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
            // Allows buttonUpdateUnspliced_Click to act from the start.
            handleExtraTextEvents = true;

            // Name-based wrappers over both tab controls, used by every task to show or hide its
            // tab.
            tabsTop = new DevExTabControl(tabControlTop);
            tabsBottom = new DevExTabControl(tabControlBottom);

            // Overlay spinners are created over the marker grid, expression control and RNA-seq
            // grid, tied to this form.
            spinnerMarkers = GuiUtils.CreateSpinnerOverlay(quickSearchRelMarkers, this);
            spinnerExpression = GuiUtils.CreateSpinnerOverlay(atGenExpressControl, this);
            spinnerRnaSeq = GuiUtils.CreateSpinnerOverlay(dataGridViewExpression, this);

            // The spinner controls of the sequence and alignment tabs are placed over their text
            // boxes, most of them centred automatically.
            spinnerSpliced.BackgroundControl = hugeTextSplicedSequence;
            spinnerSpliced.AutoCenter = true;

            spinnerCds.BackgroundControl = hugeTextCdsSequence;
            spinnerProtein.BackgroundControl = hugeTextProtein;
            spinnerProtein.AutoCenter = true;

            spinnerUnsplicedSequence.BackgroundControl = hugeTextUnsplicedSequence;
            spinnerUnsplicedSequence.AutoCenter = true;

            spinnerOcdna.BackgroundControl = textBoxAlignment;
            spinnerOcdna.AutoCenter = true;

            // With multi-map off, the multi-map button is both disabled and hidden, and
            // GetOrthologOptions skips multi-map orthologs.
            if (!IoC.Hades.IsMultiMapEnabled())
            {
                buttonMultiMap.Enabled = false;
                buttonMultiMap.Visible = false;
            }

            mapStage = ms;

            // Decremented again in FormClosing.
            instanceCount++;
            // Registers the tasks for the first annot, then collapses the lower area when no track
            // model was given.
            InitTabHandlers(annotId);
            SetupTranscriptViewTabPage();

            // All four sequence boxes share cursor, draw mode, line multiple, copy limit and
            // unwrap settings, so the tabs behave alike.
            hugeTextSplicedSequence.Core.CursorBeamMode = hugeTextCdsSequence.Core.CursorBeamMode = 
                hugeTextUnsplicedSequence.Core.CursorBeamMode = hugeTextProtein.Core.CursorBeamMode = false;
            hugeTextSplicedSequence.Core.CursorShowBySelection = hugeTextCdsSequence.Core.CursorShowBySelection =
                hugeTextUnsplicedSequence.Core.CursorShowBySelection = hugeTextProtein.Core.CursorShowBySelection = true;
            hugeTextSplicedSequence.Core.WordWrap = false;
            hugeTextCdsSequence.Core.WordWrap = false;
            // Unspliced and protein text wrap; spliced and CDS text does not.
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
            // One unwrapped line when internal ids are shown, none otherwise.
            hugeTextSplicedSequence.Core.UnwrapLinesCount = hugeTextCdsSequence.Core.UnwrapLinesCount =
                hugeTextUnsplicedSequence.Core.UnwrapLinesCount =
                hugeTextProtein.Core.UnwrapLinesCount = ShowInternalIds() ? 1 : 0;
            // A monospaced font gives each residue the same width in every sequence box.
            hugeTextUnsplicedSequence.Font = hugeTextProtein.Font = hugeTextCdsSequence.Font = hugeTextSplicedSequence.Font = 
                new Font("Courier New", 9, FontStyle.Regular, GraphicsUnit.Point);
            // Spliced and CDS boxes overwrite styles, while the unspliced box combines them with
            // AnnotDetailsFormStyleMixer.
            hugeTextSplicedSequence.Core.StyleMixMode = 
                hugeTextCdsSequence.Core.StyleMixMode = TextStyle.MixModeEnum.OVERWRITE;
            hugeTextUnsplicedSequence.Core.TextStyleMixer = new AnnotDetailsFormStyleMixer();
            hugeTextProtein.Core.WrapCopiedLines = false;
            hugeTextUnsplicedSequence.Core.WrapCopiedLines = true;
            // Each selection handler shows the size of the selection in its tab's size box.
            hugeTextProtein.Core.SelectionChanged += OnProteinTextSelectionChanged;
            hugeTextSplicedSequence.Core.SelectionChanged += OnSplicedTextSelectionChanged;
            hugeTextCdsSequence.Core.SelectionChanged += OnCdsTextSelectionChanged;
            hugeTextUnsplicedSequence.Core.SelectionChanged += OnUnsplicedTextSelectionChanged;
            geneCompactView.PositionChanged += OnGeneViewPositionChanged;
            // Clicking the gene view gives focus to the visible sequence box or the view itself.
            geneCompactView.MouseDown += (sender, args) => FocusOnVisibleSequenceTextBoxOrGeneView();
            canShowBlastButton = IoC.Hades.IsFeatureEnabled(FeatureManager.BLAST, true);
            // Keys are tab pages so ToggleRunBlastButton can look up the selected page directly;
            // protein uses BlastP, the three nucleotide tabs BlastN.
            tabBlastOptions = new Dictionary<object, RunBlastInfo>
            {
                {xtraTabPageProtein, new RunBlastInfo(BlastProgram.BlastP, hugeTextProtein.AnyTextBox())},
                {xtraTabPageSpliced, new RunBlastInfo(BlastProgram.BlastN, hugeTextSplicedSequence.AnyTextBox())},
                {xtraTabPageCds, new RunBlastInfo(BlastProgram.BlastN, hugeTextCdsSequence.AnyTextBox())},
                {xtraTabPageUnspliced, new RunBlastInfo(BlastProgram.BlastN, hugeTextUnsplicedSequence.AnyTextBox())}
            };
            // Lets the button ask runBlastButton_TextOverride for the text to send.
            runBlastButton.TextOverrideHandler = runBlastButton_TextOverride;

            // Colours from the track the annot belongs to; LoadTranscripts applies them again
            // after it may have built a track model.
            TrackRenderInfo renderInfo = TrackLoadUtils.GetTrackRenderInfo(trackModel, true);

            SetViewColors(renderInfo);
            // The controllers built next all report positions through this one controller, and the
            // key listener on the gene view uses it too.
            _metricsPositionController = new MetricsPositionController(geneCompactView);
            _proteinTextBoxController = new ProteinTextBoxController(hugeTextProtein.Core, _metricsPositionController);
            _splicedTextBoxController = new SplicedTextBoxController(hugeTextSplicedSequence.Core, _metricsPositionController);
            _cdsTextBoxController = new SplicedTextBoxController(hugeTextCdsSequence.Core, _metricsPositionController);
            _unsplicedTextBoxController = new UnsplicedTextBoxController(hugeTextUnsplicedSequence.Core, _metricsPositionController);
            _metricsKeyListener = new MetricsKeyListener(_metricsPositionController);
            geneCompactView.SetKeyListener(_metricsKeyListener);

            // Events of the transcript view drive the scroll bars, the collapse button, the trim
            // checkbox, the united label and a switch to another annot.
            transcriptView.ParentAnnotForm = this;
            transcriptView.GeneCoordsChanged += TranscriptViewOnGeneCoordsChanged;
            transcriptView.CheckBoxTrimPositionDisabled += TranscriptViewOnCheckBoxTrimPositionDisabled;
            transcriptView.ScrollVisibilityChanged += TranscriptViewOnScrollVisibilityChanged;
            transcriptView.ScrollValueChanged += TranscriptView_ScrollValueChanged;
            transcriptView.CollapseCdsButtonHidden += TranscriptViewOnCollapseCdsButtonHidden;
            transcriptView.CollapseCdsButtonChanged += TranscriptView_CollapseCdsButtonChanged;
            transcriptView.LabelsUniteChanged += TranscriptView_LabelsUnited;

            // Options saved by the last closed form are restored, then broadcast once through
            // UpdateTranscriptViewOptions.
            labelsVisibilityDropdown.EnumValue = savedTranscriptViewOptions.LabelVisibility;
            checkBoxExTrimPosition.Checked = savedTranscriptViewOptions.LabelsTrimmedChecked;
            checkBoxExShowResidual.Checked = savedTranscriptViewOptions.ShowResidualChecked;
            showGeneNameDropdown.EnumValue = savedTranscriptViewOptions.NameVisibility;
            geneSortDropdown.EnumValue = savedTranscriptViewOptions.GeneSortValue;
            UpdateTranscriptViewOptions();

            // Both scroll bars move the transcript view through its paddings.
            scrollBarTranscriptViewHorizontal.Scroll += TranscriptViewScrollBar_Scroll;
            scrollBarTranscriptViewVertical.Scroll += TranscriptViewScrollBar_Scroll;
        }

        private void TranscriptView_CollapseCdsButtonChanged(object sender,
            CollapseCdsButtonTextChangedEventArgs e)
        {
            // The text names the next action: when models are collapsed the button offers Expand
            // All.
            simpleButtonCollapseCds.Text = e.IsCollapsed ? "Expand All" : "Collapse All";
            simpleButtonCollapseCds.ToolTip =
                (e.IsCollapsed ? "Expand" : "Collapse") + " transcript models with common CDS";
        }

        /// <summary>
        /// Hidden for good; only the transcript completion and the gene sort combo make it visible
        /// again.
        /// </summary>
        private void TranscriptViewOnCollapseCdsButtonHidden(object sender, EventArgs e)
        {
            simpleButtonCollapseCds.Visible = false;
        }

        /// <summary>
        /// Each event sets the visibility of just one of the two scroll bars.
        /// </summary>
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
            // Maximum is set before Value, and Math.Min keeps Value within it, so a smaller new
            // maximum does not leave Value out of range.
            var scrollBar = e.IsHorizontal ? (ScrollBarBase)scrollBarTranscriptViewHorizontal : scrollBarTranscriptViewVertical;
            scrollBar.SmallChange = 1;
            scrollBar.Maximum = e.Max;
            scrollBar.Value = Math.Min(e.Value, scrollBar.Maximum);
            scrollBar.LargeChange = e.LargeChange;
        }

        private void TranscriptViewOnCheckBoxTrimPositionDisabled(object sender, EventArgs e)
        {
            checkBoxExTrimPosition.Enabled = false;
        }

        /// <summary>
        /// The padding moves against the scroll: from value 10 to 30 the left padding drops by 20,
        /// shifting the content left.
        /// </summary>
        private void TranscriptViewScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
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

        /// <summary>
        /// Shows the BLAST button only on tabs listed in tabBlastOptions and collapses its layout
        /// column to zero width otherwise; GetColumn gives -1 when the button is not in the layout,
        /// and the column is then left alone.
        /// </summary>
        private void ToggleRunBlastButton()
        {
            if (!canShowBlastButton)
            {
                runBlastButton.Visible = false;
                return;
            }
            var selectedTabPage = tabControlTop.SelectedTabPage;
            int column = tableLayoutTop.GetColumn(runBlastButton);
            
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
                    tableLayoutTop.ColumnStyles[column].SizeType = SizeType.Absolute;
                    tableLayoutTop.ColumnStyles[column].Width = 0;
                }
            }
        }

        /// <summary>
        /// Returns null on any other tab, or when the translation line of the spliced or CDS tab is
        /// off.
        /// </summary>
        private string runBlastButton_TextOverride()
        {
            if (ReferenceEquals(tabControlTop.SelectedTabPage, xtraTabPageSpliced) && checkBoxExTranslationLine.Checked)
            {
                var interval = _splicedTextBoxController.GetSelectedNucsInterval();
                // The translation line is on, so the selection is mapped back to nucleotide
                // positions and those bases are sent instead of the displayed text. One character
                // is dropped from the interval length, so a selection interval of Left 10 and
                // Length 31 yields 30 bases starting at index 10. With nothing selected the whole
                // shown sequence goes (the CDS only where the CDS region is ticked), under its header.
                if (interval.Length > 1) return annotProperties.SplicedSeq.SeqBuf.Substring(interval.Left, interval.Length - 1);
                return ShownSplicedSequence(_splicedTextBoxController);
            }

            if (ReferenceEquals(tabControlTop.SelectedTabPage, xtraTabPageCds) && checkBoxExCdsTranslationLine.Checked)
            {
                var interval = _cdsTextBoxController.GetSelectedNucsInterval();
                // Same rule as the spliced tab, but with the CDS controller's selection and shown
                // text; the bases still come from the spliced sequence.
                if (interval.Length > 1) return annotProperties.SplicedSeq.SeqBuf.Substring(interval.Left, interval.Length - 1);
                return ShownSplicedSequence(_cdsTextBoxController);
            }
            return null;
        }

        /// <summary>The spliced sequence (or its CDS) as the tab's box shows it, without translation lines.</summary>
        private string ShownSplicedSequence(SplicedTextBoxController shown) =>
            ">" + FormatGeneName(annotProperties.GetName()) + "\n" + shown.ShownNucs(annotProperties.SplicedSeq);
        
        /// <summary>
        /// The four sequence tabs share one Sequence task, so selecting any of them starts the same
        /// load; the BLAST button is updated for the new page.
        /// </summary>
        private void tabControlTop_SelectedPageChanged(object sender, TabPageChangedEventArgs e)
        {
            if (e.Page != null)
            {
                if (ReferenceEquals(e.Page, xtraTabPageSpliced) || ReferenceEquals(e.Page, xtraTabPageCds)
                    || ReferenceEquals(e.Page, xtraTabPageProtein) ||
                    ReferenceEquals(e.Page, xtraTabPageUnspliced))
                {
                    taskMap.ExecuteAsync("Sequence_" + AnnotId);
                }
            }

            FocusOnVisibleSequenceTextBoxOrGeneView();

            ToggleRunBlastButton();
        }

        /// <summary>
        /// Each bottom tab runs the task named after its page and the current annot.
        /// </summary>
        private void tabControlBottom_SelectedPageChanged(object sender, TabPageChangedEventArgs e)
        {
            if (e.Page != null)
            {
                taskMap.ExecuteAsync(e.Page.Name + "_" + AnnotId);
            }

            // Index 0 is stored as an empty name, so the next form opens on its first lower tab.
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

        /// <summary>
        /// Replaces the form's annot with the one picked in the transcript view: it reregisters and
        /// clears the tasks for the new id, then reruns validation, basic properties, qualifiers
        /// and sequence; the other tabs load when selected.
        /// </summary>
        private void TranscriptViewOnGeneCoordsChanged(object sender, SelectedTranscriptChangedEventArgs e)
        {
            var newAnnotId = e.AnnotId;

            // Ignore the layout change if it results in the same geneCoords
            if (AnnotId == newAnnotId) return;

            // In case a new AnnotId is set again before others get loaded
            AnnotId = newAnnotId;
            // Starts from an empty property set so nothing of the previous annot leaks into the
            // new one.
            annotProperties = new AnnotProperties();
            InitTabHandlers(newAnnotId);
            ClearTasks(newAnnotId);
            errorMessageController.NoErrorText = NO_ERROR_VALIDATING;
            taskMap.ExecuteAsync(hyperlinkLabelControlErrors.Name + "_" + newAnnotId);
            taskMap.ExecuteAsync(xtraTabPageBasic.Name + "_" + newAnnotId);
            taskMap.ExecuteAsync(xtraTabPageQual.Name + "_" + newAnnotId);
            taskMap.ExecuteAsync("Sequence_" + newAnnotId);
        }

        /// <summary>
        /// Top sequence tabs take precedence; the gene view gets focus only when no sequence tab is
        /// selected on top and it is selected below.
        /// </summary>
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
            // With a registered launcher the form is shown through it; otherwise a new modal form
            // is created and disposed when closed.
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
                        // true is passed as the init flag in this path.
                        customInitForm(form, true);
                    }

                    // Places the form at the custom location, if any, before it opens.
                    SingletonFormController<AnnotDetailsForm>.MoveForm(form, customLocation);
                    form.ShowDialog(parent);
                }
            }
        }

        /// <summary>
        /// Keeps the help button at the top right of the upper tab strip, 2 pixels in from the edge
        /// and 1 above it.
        /// </summary>
        private void PlaceTabControlButtons()
        {
            buttonHelp.Left = tabControlTop.Width - buttonHelp.Width - 2;
            buttonHelp.Top = tabControlTop.Top - 1;
        }

        /// <summary>
        /// With no lower tabs the bottom panel is hidden and the form shrinks by its height; with a
        /// splitter 600 high and positioned at 400, the form loses 200.
        /// </summary>
        private void AdjustSplitterDistance()
        {
            if (tabControlBottom.TabPages.Count == 0)
            {
                var height = splitterPropertiesQualifiers.Height - splitterPropertiesQualifiers.SplitterPosition;
                Height -= height;
                splitterPropertiesQualifiers.Panel2.Hide();
            }
        }

        /// <summary>
        /// Fills the Basic tab from annotProperties.AnnotDetails, which must already be set;
        /// positions are shown 1-based, so a start of 0 reads 1 and 1233 reads 1,234.
        /// </summary>
        private void DisplayAnnotDetails()
        {
            var d = annotProperties.AnnotDetails;

            // The CDS start and end rows are shown only when the details carry a value.
            if (d.CdsStart != null)
            {
                labelCDSStart.Visible = true;
                textEditCDSStart.Visible = true;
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
            // An annot without a group shows an empty box.
            textBoxGroupId.Text = d.GroupId?.ToString() ?? string.Empty;
            textBoxMethod.Text = d.Method;
            textBoxStrand.Text = d.Strand;
            textBoxStart.Text = string.Format("{0:N0}", d.StartPos + 1);
            textBoxEnd.Text = string.Format("{0:N0}", d.EndPos + 1);
            // The cultivar is appended in parentheses only when present, as in "Organism
            // (Cultivar)".
            textBoxOrganism.Text = d.Organism + (string.IsNullOrEmpty(d.Cultivar) ? "" : " (" + d.Cultivar + ")");
            textBoxMapSet.Text = d.MapSetName;
            textBoxMap.Text = d.MapName;

            DisplayQualityQualifierFields();
        }

        /// <summary>
        /// Shows the quality qualifier only when qualifiers are loaded, a qualifier name is
        /// configured and the annot has that qualifier.
        /// </summary>
        private void DisplayQualityQualifierFields()
        {
            if (annotProperties.AnnotQualifiers == null || string.IsNullOrEmpty(AnnotQualityConfigLoader?.QualifierName))
            {
                return;
            }

            var qualifierValue = annotProperties.AnnotQualifiers.Qualifiers.FirstOrDefault(
                q => q.Name == AnnotQualityConfigLoader.QualifierName)?.Value;
            labelQuality.Visible = textBoxQuality.Visible = qualifierValue != null;
            if (qualifierValue != null)
            {
                textBoxQuality.Text = qualifierValue;
                var color = Color.White;
                // TryGetValue overwrites color with its default on a miss, so it is reset to
                // white; when the map itself is null the comparison is false and the white set
                // before stays.
                if (AnnotQualityConfigLoader.ValuesToColors?.TryGetValue(qualifierValue, out color) == false)
                {
                    color = Color.White;
                }

                textBoxQuality.BackColor = color;
                // The text colour is picked to contrast with the background.
                textBoxQuality.ForeColor = color.ContrastingColor();
            }
        }
    }

    public partial class AnnotDetailsForm : XtraForm
    {
        /// <summary>
        /// Registers the form's tasks for one annot; each pre-run handler shows a spinner, the work
        /// handler loads data, and the completion merges it and updates the tab before hiding the
        /// spinner. Errors from any task go to HandleTaskError.
        /// </summary>
        private void InitTabHandlers(NumId annotId)
        {
            taskMap.TaskErrorHandler = HandleTaskError;
            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", xtraTabPageBasic.Name, annotId),
                new StoredTaskEx<NumId, AnnotProperties>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    AlwaysRunCompletionHandler = false,
                    PerformanceOperation = $"{nameof(AnnotDetailsForm)}.LoadBasicProperties",
                    PreRunHandler = n =>
                    {
                        // Shows the spinner; returning true lets the task run.
                        spinnerProperties.Visible = true;
                        return true;
                    },
                    WorkHandler = aId =>
                    {
                        // An invalid id yields a null result.
                        if (!aId.IsValid)
                        {
                            return null;
                        }

                        // The first mask names what to load, the second what to leave out, here
                        // qualifiers, orthologs and expression, which have tasks of their own.
                        return PropertyStore.LoadAnnotProperties(
                            // what to load
                            LoadAnnotOptions.AnnotDetails | LoadAnnotOptions.AnnotDetails | LoadAnnotOptions.Protein,
                            // what not to load
                            LoadAnnotOptions.QualifierDetails | GetOrthologOptions() |
                            LoadAnnotOptions.ExpressionData,
                            // basic args
                            aId, mapId, mapSetId);
                    },
                    CompletionHandler = (aId, r) =>
                    {
                        // Merging first makes the new details visible to DisplayAnnotDetails and
                        // the checks below.
                        MergeAnnotProperties(r);

                        var annotDetails = annotProperties.AnnotDetails;
                        DisplayAnnotDetails();

                        // Without a valid CDS span the CDS tab is hidden and the CDS region
                        // checkbox removed.
                        if (null == geneCoords.CdsSpan || !geneCoords.CdsSpan.IsValid)
                        {
                            DisableCdsView();
                        }

                        // a cDNA without a complete CDS has no protein
                        if (annotDetails.CdnaFlag && (!annotDetails.CdsStart.HasValue || !annotDetails.CdsEnd.HasValue))
                        {
                            // Force hides the Protein tab for a cDNA lacking CDS start or end;
                            // otherwise the spliced translation line is enabled.
                            tabsTop.SetTabVisible(xtraTabPageProtein.Name, false, force: true);
                        }
                        else
                        {
                            checkBoxExTranslationLine.Enabled = true;
                        }
                       
                        // Runs here as well as in SetupOrthologsForMultiMap, so the row is fixed
                        // whichever of the basic and ortholog tasks finishes last.
                        MockUpParentVarietyLine();

                        // Once basic properties are loaded, start loading the expression tab with a parallel task
                        taskMap.ExecuteAsync($"{xtraTabPageExpression.Name}_{annotId}");

                        spinnerProperties.Visible = false;
                    }
                });

            // validation errors
            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", hyperlinkLabelControlErrors.Name, annotId),
                new StoredTaskEx<NumId, SequenceResult>()
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    AlwaysRunCompletionHandler = false,
                    PerformanceOperation = $"{nameof(AnnotDetailsForm)}.CheckAnnotErrors",
                    PreRunHandler = n =>
                    {
                        // The validation spinner is anchored to the left of the error row.
                        spinnerValidation.Visible = true;
                        spinnerValidation.Anchor = AnchorStyles.Left;
                        return true;
                    },
                    WorkHandler = aId =>
                    {
                        if (!aId.IsValid)
                        {
                            // A default result has null properties and errors, which the
                            // completion treats as nothing to show.
                            return default(SequenceResult);
                        }

                        AnnotProperties validatedProperties;
                        // Shares seqLock with RetrieveSequence.
                        lock (seqLock)
                        {
                            validatedProperties = PropertyStore.LoadAnnotProperties(
                                // what to load
                                LoadAnnotOptions.AnnotDetails | LoadAnnotOptions.AnnotDetails |
                                LoadAnnotOptions.Exons | LoadAnnotOptions.Protein |
                                LoadAnnotOptions.Protein | LoadAnnotOptions.UnsplicedSequence,
                                // what not to load
                                default(LoadAnnotOptions),
                                // basic args
                                aId, mapId, mapSetId);
                        }

                        // The validator reports its errors through the out list, which the result
                        // carries to the completion.
                        AnnotationValidator.Validate(validatedProperties, out var annotErrors);
                        return new SequenceResult(validatedProperties, annotErrors, null);
                    },
                    CompletionHandler = (aId, r) =>
                    {
                        // Only the default result from an invalid id has both fields null, since
                        // the result constructor replaces a null error list with an empty one.
                        if (r.AnnotProperties == null && r.AnnotErrors == null)
                        {
                            return;
                        }

                        MergeAnnotProperties(r.AnnotProperties);
                        // Errors are added first, then the link turns green with the no-error text
                        // that shows when the list is empty.
                        errorMessageController.AddErrors(r.AnnotErrors);
                        errorMessageController.NoErrorLinkColor = Color.Green;
                        errorMessageController.NoErrorText = NO_ERROR_TEXT_AFTER_VALIDATION;
                        spinnerValidation.Visible = false;
                    }
                });

            // tab: Qualifiers
            taskMap.RegisterTaskIfNotExist($"{xtraTabPageQual.Name}_{annotId}", new StoredTaskEx<NumId, AnnotProperties>()
            {
                CanCacheReuslt = false,
                AlwaysRunCompletionHandler = false,
                Argument = annotId,
                PerformanceOperation = $"{nameof(AnnotDetailsForm)}.Qualifiers",
                PreRunHandler = (aId) =>
                {
                    // The qualifier table shows its own spinner.
                    tableAnnotQualifier.SpinnerVisible = true;
                    return true;
                },

                WorkHandler = (aId) =>
                {
                    // Tab definitions are loaded even for an invalid id, before the id check.
                    qualifiersTabsInfo = PropertyStore.LoadQualifierTabsInfo();
                    if (!annotId.IsValid)
                    {
                        return null;
                    }

                    return PropertyStore.LoadAnnotProperties(
                        // what to load
                        LoadAnnotOptions.QualifierDetails,
                        // what not to load
                        LoadAnnotOptions.None,
                        // basic args
                        aId, mapId, mapSetId);
                },

                CompletionHandler = (aId, r) =>
                {
                    if (r != null)
                    {
                        // Qualifiers are merged before DisplayQualityQualifierFields so it can
                        // find the quality qualifier.
                        MergeAnnotProperties(r);
                        SetupQualifierList(r.AnnotQualifiers);
                        DisplayQualityQualifierFields();
                    }

                    tableAnnotQualifier.SpinnerVisible = false;
                }
            });


            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", xtraTabPageOrth.Name, annotId),
                new StoredTaskEx<NumId, OrthologResults>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    AlwaysRunCompletionHandler = false,
                    PerformanceOperation = $"{nameof(AnnotDetailsForm)}.Orthologs",
                    PreRunHandler = n =>
                    {
                        // Setting the grid's spinner returns true, which lets the task run.
                        return quickSearchOrthologs.SpinnerVisible = true;
                    },
                    WorkHandler = n =>
                    {
                        try
                        {
                            if (!annotId.IsValid)
                            {
                                return default(OrthologResults);
                            }

                            var annotProperties = PropertyStore.LoadAnnotProperties(
                                // what to load
                                GetOrthologOptions(),
                                // what not to load
                                LoadAnnotOptions.None,
                                // basic args
                                annotId, mapId, mapSetId);

                            // Plain and multi-map orthologs are merged into one list, which may be
                            // null.
                            var sortedOrth = PropertyStore.MergeMultiMapOrthologs(annotProperties.Orthologs,
                                annotProperties.MultiMapOrthologs);
                            // Puts this annot's own row first; the rest keep the order of
                            // Ortholog.Compare, so for rows A, this annot and B the result is this
                            // annot, then A and B in compared order.
                            sortedOrth?.Sort((o1, o2) =>
                            {
                                if (o1.AnnotId == annotId)
                                {
                                    return o2.AnnotId == annotId ? 0 : -1;
                                } else 
                                    return (o2.AnnotId == annotId) ? 1 : Ortholog.Compare(o1, o2);
                            });

                            return new OrthologResults(sortedOrth, annotProperties);
                        }
                        catch (Exception e)
                        {
                            throw;
                        }

                    },
                    CompletionHandler = (n, r) =>
                    {
                        // Runs when either part is present; SetupOrthologsTabPage hides the tab
                        // when the list is empty or null.
                        if (null != r.Orthologs || null != r.Properties)
                        {
                            MergeAnnotProperties(r.Properties);
                            SetupOrthologsTabPage(r.Orthologs);
                        }

                        quickSearchOrthologs.SpinnerVisible = false;
                    }
                });

            // tab: Related Markers

            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", xtraTabPageRelMark.Name, annotId),
                new StoredTaskEx<NumId, AnnotProperties>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    AlwaysRunCompletionHandler = false,
                    PerformanceOperation = $"{nameof(AnnotDetailsForm)}.RelatedMarkers",
                    PreRunHandler = n => { return spinnerMarkers.Visible = true; },
                    WorkHandler = n =>
                    {
                        // An invalid id yields null, and the completion then only hides the
                        // spinner.
                        if (!annotId.IsValid)
                        {
                            return null;
                        }

                        // Only related markers are loaded here.
                        return PropertyStore.LoadAnnotProperties(
                            // what to load
                            LoadAnnotOptions.RelatedMarkers,
                            // what not to load
                            LoadAnnotOptions.None,
                            // basic args
                            annotId, mapId, mapSetId);
                    },
                    CompletionHandler = (n, r) =>
                    {
                        if (r != null)
                        {
                            // SetupRelatedMarkersTabPage hides the tab when the list is empty.
                            MergeAnnotProperties(r);
                            SetupRelatedMarkersTabPage(r.RelatedMarkers);
                        }

                        spinnerMarkers.Visible = false;
                    }
                });

            // tab: Expression
            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", xtraTabPageExpression.Name, annotId),
                new StoredTaskEx<NumId, AnnotProperties>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    PerformanceOperation = $"{nameof(AnnotDetailsForm)}.Expression",
                    AlwaysRunCompletionHandler = false,
                    PreRunHandler = n => { return spinnerExpression.Visible = true; },
                    WorkHandler = n =>
                    {
                        // Started by the basic completion rather than from the Shown handler.
                        if (!annotId.IsValid)
                        {
                            return null;
                        }

                        return PropertyStore.LoadAnnotProperties(
                            // what to load
                            LoadAnnotOptions.ExpressionData,
                            // what not to load
                            LoadAnnotOptions.None,
                            // basic args
                            annotId, mapId, mapSetId);
                    },
                    CompletionHandler = (n, r) =>
                    {
                        if (r != null)
                        {
                            MergeAnnotProperties(r);
                            // The expression tab is shown only when the linked data has at least
                            // one entry; otherwise it is hidden without forcing.
                            var expData = r.ExpressionData?.LinkedDictionary;
                            if (expData != null && expData.Count > 0)
                            {
                                atGenExpressControl.ExpressionData = expData;
                                atGenExpressControl.Refresh();
                                tabsTop.SetTabVisible(xtraTabPageExpression.Name, true);
                            }
                            else
                            {
                                tabsTop.SetTabVisible(xtraTabPageExpression.Name,
                                    false, force: false);
                            }
                        }

                        spinnerExpression.Visible = false;
                    }
                });

            // tab: Sequence
            taskMap.RegisterTaskIfNotExist(String.Format("Sequence_{0}", annotId),
                new StoredTaskEx<LoadSequenceArgs, SequenceResult>()
                {
                    ArgumentHandler = () => new LoadSequenceArgs(annotId, extra5, extra3),
                    CanCacheReuslt = false,
                    PerformanceOperation = Name + ".Sequence",
                    AlwaysRunCompletionHandler = false,
                    PreRunHandler = n =>
                    {
                        // The four sequence tabs share this task, so all four spinners go up
                        // together.
                        spinnerSpliced.Visible = true;
                        spinnerCds.Visible = true;
                        spinnerProtein.Visible = true;
                        spinnerUnsplicedSequence.Visible = true;
                        return true;
                    },
                    WorkHandler = a =>
                    {
                        // Uses the overlaps computed from the loaded track models when possible;
                        // null means they must come from the store.
                        var overlappingGenes = GetOverlappingGenesFromMapModel(a.AnnotId, a.Extra5, a.Extra3, trackModel?.MapModel);
                        var what =
                            // what to load
                              LoadAnnotOptions.OverlappingGenes |
                              LoadAnnotOptions.Protein |
                              LoadAnnotOptions.Exons |
                              LoadAnnotOptions.Protein |
                              LoadAnnotOptions.UnsplicedSequence;
                        
                         
                        // When the map model gave overlaps, they are cached in the store for this
                        // annot and these extras before the load.
                        if (overlappingGenes == null)
                            // load overlapping genes like normal
                           what |=LoadAnnotOptions.OverlappingGenes;
                        else
                            PropertyStore.CacheOverlappingGenes(a.AnnotId, overlappingGenes, a.Extra5, a.Extra3);

                        // The poly-N intervals are computed in the same call, so they travel with
                        // the result.
                        var result = RetrieveSequence(what, a, true);
                        // The overlaps from the map model replace whatever the load returned.
                        if (overlappingGenes != null)
                            result.AnnotProperties.OverlappingGenes = overlappingGenes;

                        return result;
                    },
                    CompletionHandler = (a, r) =>
                    {
                        // Merging brings in exons and spliced data, which also rebuilds
                        // geneCoords.
                        MergeAnnotProperties(r.AnnotProperties);

                        // A null result keeps the intervals of the previous load.
                        if (r.PolyN != null)
                        {
                            polyN = r.PolyN;
                        }

                        // Spliced, CDS, protein and track selection are refreshed on every load.
                        DisplaySplicedSequence();
                        DisplayProtein();
                        UpdateOverlappingGenesComboBox();

                        // We don't want the unspliced to flicker if there's a load already in progress
                        if (a.Extra5 == extra5 && a.Extra3 == extra3)
                        {
                            // For example, a load started with extras 0 and 0 whose extra5 has
                            // since been changed to 500 does not redraw the unspliced box; the
                            // load for 500 will.
                            DisplayUnsplicedSeq();
                        }

                        spinnerSpliced.Visible = false;
                        spinnerCds.Visible = false;
                        spinnerProtein.Visible = false;
                        spinnerUnsplicedSequence.Visible = false;
                    }
                });

            // tab: Ocdna
            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", xtraTabPageOcdna.Name, annotId),
                new StoredTaskEx<NumId, AnnotProperties>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    AlwaysRunCompletionHandler = false,
                    PerformanceOperation = $"{Name}.{xtraTabPageOcdna.Name}",
                    PreRunHandler = n => { return spinnerOcdna.Visible = true; },
                    WorkHandler = n =>
                    {
                        // An invalid id yields null, which hides the OCDNA tab.
                        if (!annotId.IsValid)
                        {
                            return null;
                        }

                        return PropertyStore.LoadAnnotProperties(
                            // what to load
                            LoadAnnotOptions.OcdnaInfo,
                            // what not to load
                            LoadAnnotOptions.None,
                            // basic args
                            annotId, mapId, mapSetId);
                    },

                    CompletionHandler = (n, r) =>
                    {
                        // The tab is shown only when a SAM record binary came back; without one it
                        // stays hidden and the event is not raised.
                        if (r?.OcdnaInfo?.SamRecordBinary != null)
                        {
                            MergeAnnotProperties(r);
                            var ocdna = r.OcdnaInfo;
                            OcdnaInfo = ocdna;
                            // The alignment is drawn before OcdnaInfoLoaded so listeners find it
                            // ready.
                            ShowOcdnaAlignment();
                            OnOcdnaInfoLoaded(EventArgs.Empty);
                            tabsTop.SetTabVisible(xtraTabPageOcdna.Name, true, false);
                        }
                        else
                        {
                            tabsTop.SetTabVisible(xtraTabPageOcdna.Name, false, false);
                        }

                        spinnerOcdna.Visible = false;
                    }
                });

            // tab: RnaSeq
            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", xtraTabPageRnaSeq.Name, annotId),
                new StoredTaskEx<NumId, IList<SampleItem>>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    PerformanceOperation = $"{Name}.{xtraTabPageRnaSeq.Name}",
                    AlwaysRunCompletionHandler = false,
                    PreRunHandler = n => { return spinnerRnaSeq.Visible = true; },
                    WorkHandler = n =>
                    {
                        // An empty list, not null, because ShowRnaSeqSamples reads its count.
                        if (!annotId.IsValid)
                        {
                            var noRes = new List<SampleItem>();
                            return noRes; 
                        }

                        // The selected experiments, if any, receive the loaded values.
                        return LoadRnaSeqExpression(annotId, SelectedExperiments);

                    },

                    CompletionHandler = (n, r) =>
                    {
                        // Shows or hides the RNA-seq tab by the sample count.
                        ShowRnaSeqSamples(r);
                        spinnerRnaSeq.Visible = false;
                    }
                });
            
            // tab: Transcripts
            taskMap.RegisterTaskIfNotExist(String.Format("{0}", xtraTabPageTranscriptView.Name ?? ""),
                new StoredTaskEx<NumId, TranscriptData>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    AlwaysRunCompletionHandler = false,
                    PerformanceOperation = $"{nameof(AnnotDetailsForm)}.{nameof(LoadTranscripts)}",
                    PreRunHandler = aId =>
                    {
                        // Load before the spinner goes up so that the position doesn't change
                        transcriptView.SpinnerVisible = !geneCoordsListLoaded;
                        return !geneCoordsListLoaded;
                    },
                    WorkHandler = aId => TranscriptView.FormatTranscriptData(LoadTranscripts()),
                    CompletionHandler = (aId, r) =>
                    {
                        // Counts transcripts in the tab title, 0 when the list is null.
                        xtraTabPageTranscriptView.Text = string.Format("Transcripts ({0:N0} total)", r.Transcripts?.Count ?? 0);

                        // Removes choices that do nothing: CDS length sorting without any CDS,
                        // hiding identical labels with a single transcript.
                        if (!r.AnyCds) geneSortDropdown.RemoveItem(GeneSortStatus.ByCdsLength);
                        if (r.Transcripts.Count == 1) labelsVisibilityDropdown.RemoveItem(LabelsVisibility.HideIdentical);

                        (
                            labelPositionVisibilityText.Visible, 
                            comboBoxLabelsVisibility.Visible, 
                            checkBoxExTrimPosition.Visible, 
                            checkBoxExShowResidual.Visible, 
                            labelTranscriptName.Visible, 
                            comboBoxShowGeneName.Visible,
                            labelGeneSort.Visible, 
                            comboBoxGeneSort.Visible
                            ) =

                            (
                            true, 
                            true,
                             true,
                              true,
                               true,
                                true,
                               true,
                                true
                        );

                        // Without internal ids and without any transcript name, names are hidden
                        // and name sorting is removed.
                        if (!ShowInternalIds() && !r.AnyName)
                        {
                            showGeneNameDropdown.EnumValue = NameLocation.Hide;
                            labelTranscriptName.Visible= false;
                            comboBoxShowGeneName.Visible = false;
                            geneSortDropdown.RemoveItem(GeneSortStatus.ByName);
                        }

                        // A single transcript needs no sorting, so the sort controls are hidden.
                        if (r.Transcripts.Count == 1)
                        {
                            (
                                labelGeneSort.Visible,
                                comboBoxGeneSort.Visible
                                ) = (false, false);
                        }

                        // The collapse button only applies to sorting by CDS length.
                        simpleButtonCollapseCds.Visible = geneSortDropdown.EnumValue == GeneSortStatus.ByCdsLength;

                        transcriptView.Populate(r);
                        // Selects the transcript of the current annot after populating.
                        transcriptView.SelectGene(geneCoords.GeneNo);

                        UpdateTranscriptViewOptions();

                        transcriptView.SpinnerVisible = false;
                        // Set last; from here on the task and LoadTranscripts skip further loads.
                        geneCoordsListLoaded = true;
                    }
                });
        }
        
        /// <summary>
        /// Merges non-null subordinate properties from the newPropeties into the global annotProperties list
        /// </summary>
        private void MergeAnnotProperties(AnnotProperties newProperies)
        {
            // Non-null parts of the new result override the shared properties.
            AnnotProperties.MergeProperties(annotProperties, newProperies);

            // Only a positive code replaces the kept translation code.
            if (null != annotProperties.AnnotDetails && annotProperties.AnnotDetails.MapTranslationCode > 0)
                TranslationCode = annotProperties.AnnotDetails.MapTranslationCode;
            
            // Any merge that now has exons rebuilds geneCoords and starts the transcript task.
            OnUpdateExons();
        }

        /// <summary>
        /// Clears all tasks for a given annotation ID
        /// </summary>
        private void ClearTasks(NumId annotId)
        {
            // Clears the nine tasks keyed by this id, as done before rerunning a key, and empties
            // the error list; the transcript task has no id in its key and is left alone.
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageBasic.Name, annotId));
            taskMap.Clear(String.Format("{0}_{1}", hyperlinkLabelControlErrors.Name, annotId));
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageQual.Name, annotId));
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageOrth.Name, annotId));
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageRelMark.Name, annotId));
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageExpression.Name, annotId));
            taskMap.Clear(String.Format("Sequence_{0}", annotId));
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageOcdna.Name, annotId));
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageRnaSeq.Name, annotId));

            errorMessageController.ClearErrors();
        }
        

        private void DisableCdsView()
        {
            // Force hides the CDS tab, and the CDS region checkbox of the spliced tab goes with
            // it.
            tabsTop.SetTabVisible(xtraTabPageCds.Name, false, force: true);
            checkBoxExCdsRegion.Visible = false;
        }
        
        private void HandleTaskError(object key, object argument, Exception ex)
        {
            // The error is logged asynchronously and also listed on the form with its full message
            // and filtered stack trace, covering all segments.
            SessionLogger.LogExceptionAsync(Logger, ex, nameof(AnnotDetailsForm));
            errorMessageController.AddErrors(new AnnotError(AnnotSegment.ALL, $"Error: {ex.FullMessage()}\n{ex.FullStackTrace().FilterStackTrace()}",
                ErrorSeverity.Error));
        }

        /// <summary>
        /// Builds the overlaps from the annotation tracks already loaded in the map model; it
        /// returns null when there is no map model, when any annotation track is not loaded or not
        /// an AnnotTrackModel, or when no track indexes this annot.
        /// </summary>
        private static AnnotOverlapDto GetOverlappingGenesFromMapModel(NumId annotId, int extra5, int extra3, MapModel mapModel)
        {
            if (mapModel == null)
                return null;

            var annotTrackModels = new List<AnnotTrackModel>();
            Interval span = null;
            foreach (var track in mapModel.GetTrackModels())
            {
                if (track.TrackType != TrackType.ANNOT_TRACK)
                    continue;

                if (!track.IsLoaded)
                    return null;

                var annotTrack = track as AnnotTrackModel;
                if (annotTrack == null)
                    return null;

                annotTrackModels.Add(annotTrack);

                // The span of the first indexed entry of the first track that has the annot is
                // used for every track.
                if (span == null)
                {
                    var stackedGeneCoords = annotTrack.StackedAnnotIndex[annotId];
                    if (stackedGeneCoords != null && stackedGeneCoords.Count > 0)
                        span = stackedGeneCoords[0].Span;
                }
            }

            if (span == null)
                return null;

            // Every annotation track adds all its genes with their spans, under the track's name.
            var builder = new AnnotOverlapBuilder(annotId, span, extra5, extra3);
            foreach (var annotTrack in annotTrackModels)
            {
                builder.AddGeneIntervals(annotTrack.Name, annotTrack.Genes.Select(g =>
                    new GeneIntervalInfo(g.GeneNo, g.Span, annotTrack.Name)));
            }

            return builder.BuildOverlappingGenes();
        }

        /// <summary>
        /// Loads details and the unspliced sequence with the given extras, validates the result,
        /// and optionally finds poly-N stretches.
        /// </summary>
        private SequenceResult RetrieveSequence(LoadAnnotOptions what, LoadSequenceArgs args, bool calcPolyN = false)
        {
            var loadAnnotOptions = what |
                // basic options
                LoadAnnotOptions.AnnotDetails |
                // load protein sequence as well
                LoadAnnotOptions.Protein |
                // look up parent variety line
                LoadAnnotOptions.AnnotDetails |
                // the  unspliced sequence
                LoadAnnotOptions.UnsplicedSequence;

            AnnotProperties annotProperties;
            // Shares seqLock with the validation task.
            lock (seqLock)
            {
                annotProperties = PropertyStore.LoadAnnotProperties(loadAnnotOptions,
                        // don't load exons (superfluous, since this is done already)
                        LoadAnnotOptions.Exons |
                        // don't do protein (done already for the Protein tab)
                        LoadAnnotOptions.Protein,
                    // basic annot args
                    AnnotId, mapId, mapSetId,
                    // needed to create spliced sequences
                    true, args.Extra5, args.Extra3);
            }

            // Validation errors travel with the result.
            AnnotationValidator.Validate(annotProperties, out var annotErrors);

            // Allow to display intron PolyN variation count in the tooltip after hovering over PolyN stretch.
            // Calculate positions of polyN stretches here, so the results are stored together on SequenceResult and cached along other results
            IList<Interval> polyN = null;
            // Poly-N is computed only when asked for and when the unspliced DNA is present.
            if (calcPolyN && annotProperties.UnsplicedSequence.UnsplicedDna?.SeqBuf != null)
            {
                var calculatedPolyN = Seq.GetPolyN(annotProperties.UnsplicedSequence.UnsplicedDna.SeqBuf, 11);
                // A missing result becomes the shared empty list, so a computed result is never
                // null and the completion replaces the previous intervals.
                polyN = calculatedPolyN ?? EMPTY_POLY_N;
            }

            return new SequenceResult(annotProperties, annotErrors, polyN);
        }
    }

	public partial class AnnotDetailsForm : XtraForm
	{
		/// <summary>
		/// Fills the track combo with every annot track, naturally sorted so "track2" comes before
		/// "track10", each starting with an empty list; the overlap result then replaces the lists
		/// of tracks that have overlaps. Nothing happens while the unspliced sequence is missing.
		/// </summary>
		private void UpdateOverlappingGenesComboBox()
		{
			if (annotProperties.UnsplicedSequence == null)
			{
				return;
			}
			ArrayListDictionary<string, IList<Interval>> allTracks = new ArrayListDictionary<string, IList<Interval>>();
			if (annotProperties.AnnotTrackNames != null)
			{
				var sortedTrackNames = annotProperties.AnnotTrackNames.ToList();
				sortedTrackNames.Sort(QualaraUtil.NATURAL_STRING_COMPARER);
				foreach (string trackName in sortedTrackNames)
				{
					allTracks.Add(trackName, new List<Interval>());
				}
			}
			IDictionary<string, IList<Interval>> overlaps = annotProperties.OverlappingGenes?.AnnotOverlaps;
			if (overlaps != null)
			{
				foreach (var kvp in overlaps)
				{
					allTracks[kvp.Key] = kvp.Value;
				}
			}

			checkedComboBoxTrackSelection.DataSource = allTracks;
			// The track named in the overlap result is always added to the selection.
			if (!string.IsNullOrEmpty(annotProperties.OverlappingGenes?.TrackName))
			{
				selectedTrackNames.Add(annotProperties.OverlappingGenes?.TrackName);
			}

			var selected = selectedTrackNames;
			// Checks exactly the entries whose names are in the selection.
			checkedComboBoxTrackSelection.SetCheckedItems((ICollection)allTracks.Where(kvp => selected.Contains(kvp.Key)).ToList());
		}

		/// <summary>
		/// Multi-map orthologs are added only when the feature is on and the annot id is valid.
		/// </summary>
		private LoadAnnotOptions GetOrthologOptions()
		{
			LoadAnnotOptions options = LoadAnnotOptions.Orthologs;
			// Only look for multi-maps if the feature is on.
			if (Hades.IsMultiMapEnabled())
			{
				if (AnnotId.IsValid)
				{
					options |= LoadAnnotOptions.MultiMapOrthologs;
				}
			}
			return options;
		}

		/// <summary>
		/// Shows the protein under the formatted gene name, filling a zero translation code first.
		/// </summary>
		private void DisplayProtein()
		{
			if (annotProperties.Protein == null)
			{
				hugeTextProtein.SetText("Could not load protein.");
				return;
			}
			if (annotProperties.Protein.TranslationTableCode == 0)
			{
				annotProperties.Protein.TranslationTableCode = TranslationCode;
			}
			_proteinTextBoxController.SetText(annotProperties.Protein.SeqBuf ?? string.Empty, FormatGeneName(annotProperties.GetName()));
			int length = annotProperties.Protein.Length;
			// A zero length leaves the box empty.
			textBoxProteinLength.Text = length > 0 ? $"{length}" : string.Empty;
		}

		/// <summary>
		/// Loads all values for the annot; when samples are given, values are assigned into them
		/// and the samples are returned instead.
		/// </summary>
		private IList<SampleItem> LoadRnaSeqExpression(NumId annotId, IList<SampleItem> samples)
		{
			IList<SampleItem> expExprDao = ExprDao.GetExpressionValues(annotId);
			if (samples != null && samples.Count > 0)
			{
				ExprDb.AssignExpressionValues(samples, expExprDao);
				return samples;
			}
			return expExprDao;
		}

		private void ShowRnaSeqSamples(IList<SampleItem> items)
		{
			// With samples the tab title shows their count, for example "RNA-seq values (12)";
			// without any the tab is hidden. The grid is bound in both cases.
			if (items.Count > 0)
			{
				xtraTabPageRnaSeq.Text = string.Format("RNA-seq values ({0})", items.Count);
				tabsTop.SetTabVisible(xtraTabPageRnaSeq.Name, true);
			}
			else
			{
				tabsTop.SetTabVisible(xtraTabPageRnaSeq.Name, false);
			}
			dataGridViewExpression.DataSource = new SortableBindingList<SampleItem>(items);
		}

		private void SetupRelatedMarkersTabPage(IEnumerable<RelatedMarker> relatedMarkers)
		{
			// An empty or null list hides the tab and may collapse the lower area.
			List<RelatedMarker> qpResultsList = relatedMarkers?.ToList();
			if (qpResultsList == null || qpResultsList.Count == 0)
			{
				tabsBottom.SetTabVisible(xtraTabPageRelMark.Name, false);
				AdjustSplitterDistance();
				return;
			}

			FieldList fieldList = FieldList.AddOrderedProperties(typeof (RelatedMarker));
			if (instanceCount < TEXT_FUDGE_FACTOR)
				fieldList["DisplayName"].Widget = FieldInfo.WidgetType.Link;
			quickSearchRelMarkers.Fields = fieldList;
			quickSearchRelMarkers.Items = qpResultsList;
			// The display button starts enabled only when a row is already selected.
			buttonDisplayMarker.Enabled = quickSearchRelMarkers.SelectedItemCount > 0;
		}

		private void SetupTranscriptViewTabPage()
		{
			// Without a track model the next form opens on its first lower tab, and the splitter
			// is adjusted.
			if (trackModel == null)
			{
				activeLowerTabName = string.Empty;
				AdjustSplitterDistance();
			}
		}

		/// <summary>
		/// Shows the orthologs grid, adding P-value and rank columns only when any row has them; an
		/// empty list hides the tab, and a multi-map row makes the current annot bold.
		/// </summary>
		private void SetupOrthologsTabPage(IList<IOrtholog> orthologs)
		{
			if (orthologs == null || orthologs.Count == 0)
			{
				tabsTop.SetTabVisible(xtraTabPageOrth.Name, false);
				AdjustSplitterDistance();
				buttonMultiMap.Image = null;
				return;
			}

			bool showRank = false;
			bool showScore = false;
			bool showMultiMap = false;
			// A column is shown when at least one row has a value for it.
			foreach (IOrtholog entry in orthologs)
			{
				if (entry.Rank.HasValue)
					showRank = true;
				if (entry.PValue.HasValue)
					showScore = true;
				if (entry.CanShowMultiMap)
					showMultiMap = true;
			}
			FieldList fields = new FieldList
			                      {
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.Organism), "Organism", typeof (string), true),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.MapSetName), "Map Set", typeof (string), true),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.MapName), "Map", typeof (string), true),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.AnnotId), "Annot Id", typeof (NumId), true),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.GeneName), "Name", typeof (string), true),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.Analysis), "Analysis", typeof (string), true),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.PValue), "P-value", typeof (double?), showScore) { ValueFormat = "G5" },
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.Rank), "Rank", typeof (int?), showRank),
			                          new FieldInfo(TypeProperty<IOrtholog>.Name(x => x.ReverseRank), "Rev Rank", typeof (int?), showRank),
			                      };
			// The feature manager may adjust id fields; the id and name columns then become links.
			FeatureManager?.CheckIdFields(fields, TypeProperty<IOrtholog>.Name(x => x.AnnotId));
			fields[TypeProperty<IOrtholog>.Name(x => x.AnnotId)].Widget = FieldInfo.WidgetType.Link;
			fields[TypeProperty<IOrtholog>.Name(x => x.GeneName)].Widget = FieldInfo.WidgetType.Link;
			quickSearchOrthologs.Fields = fields;
			Hades.ConfigureFeatures(quickSearchOrthologs);
			quickSearchOrthologs.Items = orthologs;
			// Enabled only when a row is already selected.
			buttonDisplayAnnot.Enabled = (quickSearchOrthologs.SelectedItemCount > 0);
			if (showMultiMap)
			{
				ToggleMultiMapButton();

				// If there are any multi-maps for this gene, then we need to
				// customize how the quicksearch displays the grid.
				SetupOrthologsForMultiMap(orthologs);
			}
			else
			{
				// Without multi-map rows the multi-map button stays disabled.
				buttonMultiMap.Enabled = false;
				buttonMultiMap.Image = null;
			}
			if (orthologs.Count < 100)
			{
				// Only do the adjustment for sane numbers of rows.
				// This could take awhile if there were... 1,000 rows...
				quickSearchOrthologs.AutoFitColumns();
			}
		}

		/// <summary>
		/// Modify the grid displayed by the quicksearch so that it looks more
		/// like what the multi primary-primary map views use.
		/// 1) Mock up an ortholog for the line represented by this annot
		///		(i.e. ParentVariety1Line rather than the gene's name)
		///	2) Display this annot in bold font
		/// </summary>
		/// <param name="orthologs"></param>
		private void SetupOrthologsForMultiMap(IList<IOrtholog> orthologs)
		{
			// Fixes this annot's own row before the grid restyles.
			MockUpParentVarietyLine();

			// Every cell of the row with the current annot id gets the bold font; other rows keep
			// the default style.
			quickSearchOrthologs.CellStyleHandler = (args) =>
			                                        {
			                                        	if (args.Item is IOrtholog ortholog)
			                                        	{
			                                        		if (ortholog.AnnotId == AnnotId)
			                                        		{
			                                        			// This is the current gene!  Display all fields in bold font.
			                                        			args.Font = CreateBoldFont();
			                                        		}
			                                        	}
			                                        };

			buttonMultiMap.Image = null;
		}

		/// <summary>
		/// Turns this annot's own row into a labelled line feature spanning the annot, when that
		/// row is a VarietyLineOrtholog and details are loaded, then refreshes the grid.
		/// </summary>
		private void MockUpParentVarietyLine()
		{
			AnnotDetails details = annotProperties.AnnotDetails;
			if (details == null)
				return;

			if (quickSearchOrthologs.Items is IList<IOrtholog> items)
			{
				IOrtholog ortholog = items.FirstOrDefault(o => o.AnnotId == AnnotId);
				if (ortholog is VarietyLineOrtholog varietyLineOrtholog)
				{
					varietyLineOrtholog.Analysis = "(this annot)";
					varietyLineOrtholog.Annot = new AnnotLineFeature(NumId.INVALID_ID, AnnotId, geneName, details.StartPos, details.EndPos);

					quickSearchOrthologs.RefreshDataSource();
				}
			}
		}

		/// <summary>
		/// Creates the bold font from the grid's font once and returns the same instance
		/// afterwards.
		/// </summary>
		private Font CreateBoldFont()
		{
			return boldGridFont ?? (boldGridFont = new Font(quickSearchOrthologs.Font, FontStyle.Bold));
		}

		/// <summary>
		/// Fills the main qualifier table, then rebuilds the extra qualifier tabs from the loaded
		/// tab definitions; with no qualifiers the tab is hidden.
		/// </summary>
		private void SetupQualifierList(QualifierFormattingModel qualifierModel)
		{
			if (qualifierModel?.Qualifiers == null || qualifierModel.Qualifiers.Count == 0)
			{
				tabsBottom.SetTabVisible(xtraTabPageQual.Name, false);
				AdjustSplitterDistance();
				return;
			}
			tableAnnotQualifier.UpdateData(qualifierModel.GetSortedQualifiersListForTab(null, qualifiersTabsInfo, QualifierTables.GENBANK_ANNOT_QUALIFIER, mapSetId),
			                               qualifierModel.QualifierLinks);
			// Each RemoveAt(1) drops the first remaining extra tab, so the loop removes all
			// earlier ones.
			for (int i = 0; i < extraQualifiersTabsNum; i++)
			{
				tabControlBottom.TabPages.RemoveAt(1); // remove the extra tabs, but not the Qualifiers tab at [0]
			}
			// Reset before new tabs are counted again.
			extraQualifiersTabsNum = 0;
			if (qualifiersTabsInfo?.Tabs != null)
			{
				foreach (var kvp in qualifiersTabsInfo.Tabs)
				{
					IList<QualifierContent> qualifierTabList = qualifierModel.GetSortedQualifiersListForTab(kvp.Value.TabId, qualifiersTabsInfo, QualifierTables.GENBANK_ANNOT_QUALIFIER, mapSetId);
					// A tab definition without qualifiers adds no tab.
					if (qualifierTabList.Count > 0)
					{
						CreateQualifierTab(kvp.Value.Label, qualifierTabList,
						                   qualifierModel.QualifierLinks);
					}
				}
			}
		}

		/// <summary>
		/// Builds a tab holding a scrollable qualifier table, inserts it after the earlier extra
		/// tabs, and counts it.
		/// </summary>
		private void CreateQualifierTab(string tabName, IList<QualifierContent> qualifiers,
		                                IList<OrganismConfigRow> qualifierLinks)
		{
			var qualTable = new QualifierDispTable { Dock = DockStyle.Fill };
			var newTab = new XtraTabPage
			             {
			             	Controls =
			             	{
			             		new XtraScrollableControl
			             		{
			             			Controls =
			             			{
			             				qualTable
			             			},
			             			AlwaysScrollActiveControlIntoView = false,
			             			Dock = DockStyle.Fill,
			             			FireScrollEventOnMouseWheel = true
			             		}
			             	},
			             	Text = tabName
			             };
			// With two extra tabs the first goes to index 1 and the second to index 2, keeping the
			// definition order after the Qualifiers tab.
			tabControlBottom.TabPages.Insert(1 + extraQualifiersTabsNum, newTab);
			extraQualifiersTabsNum++;
			qualTable.UpdateData(qualifiers, qualifierLinks);
		}

		private void buttonHelp_Click(object sender, EventArgs e)
		{
			// Opens the help topic for this form.
			Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.Topic, helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Shows both the spliced and CDS tabs from the spliced sequence, or a failure message in
		/// each when it is missing.
		/// </summary>
		private void DisplaySplicedSequence()
		{
			if (annotProperties.SplicedSeq != null)
			{
				// The translation line is offered only when the spliced CDS is valid.
				checkBoxExTranslationLine.Enabled = annotProperties.SplicedSeq.IsSplicedCdsValid;
				SetSplicedSequenceText();
				checkBoxExCdsTranslationLine.Enabled = true;
				SetCdsSequenceText();
			}
			else
			{
				hugeTextSplicedSequence.SetText("Could not load spliced sequence.");
				hugeTextCdsSequence.SetText("Could not load spliced CDS sequence.");
				textBoxSplicedLength.Text = string.Empty;
				textBoxCdsLength.Text = string.Empty;
			}
		}

		/// <summary>
		/// Redraws the spliced tab with the current translation line and CDS region choices; for a
		/// CDS method the region box is locked on, otherwise it is offered only for a valid spliced
		/// CDS.
		/// </summary>
		private void SetSplicedSequenceText()
		{
			if (annotProperties.IsCdsMethod == true)
			{
				checkBoxExCdsRegion.Enabled = false;
				checkBoxExCdsRegion.Checked = true;
			}
			else
			{
				checkBoxExCdsRegion.Enabled = annotProperties.SplicedSeq.IsSplicedCdsValid;
			}
			if (annotProperties.SplicedSeq.TranslationTableCode == 0)
			{
				annotProperties.SplicedSeq.TranslationTableCode = TranslationCode;
			}
			int residueCount;
			// The CDS-only view applies only when the checkbox is both enabled and checked.
			bool cdsOnly = checkBoxExCdsRegion.Enabled && checkBoxExCdsRegion.Checked;
			_splicedTextBoxController.SetText(annotProperties.SplicedSeq, FormatGeneName(annotProperties.GetName()), 
				checkBoxExTranslationLine.Checked,	cdsOnly);
			if (cdsOnly)
				residueCount = GetCdsSplicedLength();
			else
				residueCount = annotProperties.SplicedSeq.Length;
			// Length with its remainder modulo 3, so 1,000 residues read "1000 (1)".
			textBoxSplicedLength.Text = $"{residueCount} ({residueCount%3})";
		}

		private void SetCdsSequenceText()
		{
			// Returns when no spliced CDS end is known.
			if (annotProperties.SplicedSeq?.SplicedCdsEnd == null)
				return;
			_cdsTextBoxController.SetText(annotProperties.SplicedSeq, FormatGeneName(annotProperties.GetName()), checkBoxExCdsTranslationLine.Checked, true);
			int residueCount = GetCdsSplicedLength();
			textBoxCdsLength.Text = $"{residueCount} ({residueCount%3})";
		}

		/// <summary>
		/// Both ends are inclusive: a CDS from 0 to 299 has 300 bases.
		/// </summary>
		private int GetCdsSplicedLength()
		{
			return annotProperties.SplicedSeq.SplicedCdsEnd.Value - annotProperties.SplicedSeq.SplicedCdsStart.Value + 1;
		}

		/// <summary>
		/// Redraws the unspliced box and writes the extras of the loaded sequence back into the
		/// form and its boxes, so they match what is shown.
		/// </summary>
		private void DisplayUnsplicedSeq()
		{
			UnsplicedSeqDetails ausd = annotProperties.UnsplicedSequence;
			if (ausd == null || ausd.UnsplicedDna == null)
			{
				hugeTextUnsplicedSequence.SetText("Could not load unspliced sequence.");
				return;
			}
			SetExtra5Extra3(ausd.Extra5, ausd.Extra3);
			_unsplicedTextBoxController.SetText(annotProperties, FormatGeneName(annotProperties.GetName()), extra5, extra3, selectedTrackNames, polyN);
			int residueCount = ausd.UnsplicedDna.Length;
			textBoxUnsplicedLength.Text = residueCount > 0 ? $"{residueCount} ({residueCount%3})" : string.Empty;
		}

		/// <summary>
		/// The setting is read once and cached.
		/// </summary>
		private bool ShowInternalIds()
		{
			if (showInternalIds == null)
			{
				showInternalIds = Settings.Default.ShowInternalIds;
			}
			return showInternalIds.Value;
		}

		/// <summary>
		/// With internal ids shown, the name is combined with the annot id by
		/// GeneCoords.FormatGeneName; otherwise a null name becomes empty.
		/// </summary>
		private string FormatGeneName(string loadedGeneName)
		{
			if (ShowInternalIds())
				return GeneCoords.FormatGeneName(AnnotId, loadedGeneName);
			return loadedGeneName ?? string.Empty;
		}

		/// <summary>
		/// The 3' box is parsed only when the 5' box is valid.
		/// </summary>
		private bool ParseExtra(bool showErrorOnFailure)
		{
			return TryParseUtr(textBoxExtra5, "5'", ref extra5, showErrorOnFailure) &&
			       TryParseUtr(textBoxExtra3, "3'", ref extra3, showErrorOnFailure);
		}

		/// <summary>
		/// An empty box is filled with "0" and sets utr to 0; "-5", "abc" or "100001" fail and
		/// leave utr unchanged, with a message only when asked; "250" sets utr to 250.
		/// </summary>
		private bool TryParseUtr(Control utrBox, string what, ref int utr, bool showErrorOnFailure)
		{
			string text = utrBox.Text;
			int val = 0;
			if (string.IsNullOrEmpty(text))
			{
				utrBox.Text = "0";
			}
			else if (!int.TryParse(text, out val) || val < 0 || val > MAX_UTR_NUCS)
			{
				if (showErrorOnFailure)
				{
					XtraMessageBox.Show($"{what} extra should be a number between 0 and {MAX_UTR_NUCS:N0}");
				}
				return false;
			}
			utr = val;
			return true;
		}

		/// <summary>
		/// Saves the selected tabs, transcript options and UTR extras into the static fields read
		/// by the next form's constructor and Shown handler, then unregisters and clears the
		/// highlight.
		/// </summary>
		private void AnnotDetailsForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			activeTabName = tabsTop.SelectedTabName;
			activeLowerTabName = tabsBottom.SelectedTabName;
			savedTranscriptViewOptions = CollectTranscriptViewOptions();

			// Invalid box text is ignored silently, and the saved extras keep their last valid
			// values.
			ParseExtra(false);
			savedExtra5 = extra5;
			savedExtra3 = extra3;

			instanceCount--;
			tableAnnotQualifier.DisposeTable();
			ItemHighlightManager?.SetHighlighted(new AnnotInfo(AnnotId, mapId), false);
		}

		/// <summary>
		/// Reloads the sequences with the extras from the boxes; the gene view is updated even when
		/// parsing fails, because a valid 5' value may already be stored.
		/// </summary>
		private void buttonUpdateUnspliced_Click(object sender, EventArgs e)
		{
			if (!handleExtraTextEvents)
				return;
			bool valid = ParseExtra(true);
			UpdateExtraOnGeneView();
			if (valid)
			{
				// Clearing before execution makes the task run again for the same key.
				taskMap.Clear($"Sequence_{AnnotId}");
				taskMap.ExecuteAsync($"Sequence_{AnnotId}");
			}
		}

		/// <summary>
		/// Stores new extras and writes them into the boxes without triggering an update, then
		/// shows them on the gene view.
		/// </summary>
		private void SetExtra5Extra3(int newExtra5, int newExtra3)
		{
			extra5 = newExtra5;
			extra3 = newExtra3;
			handleExtraTextEvents = false;
			try
			{
				textBoxExtra5.Text = newExtra5.ToString(CultureInfo.CurrentCulture);
				textBoxExtra3.Text = newExtra3.ToString(CultureInfo.CurrentCulture);
			}
			finally
			{
				handleExtraTextEvents = true;
			}
			UpdateExtraOnGeneView();
		}

		/// <summary>
		/// Shows the map of the first selected ortholog.
		/// </summary>
		private void buttonDisplayAnnot_Click(object sender, EventArgs e)
		{
			if (quickSearchOrthologs.SelectedItemCount == 0)
			{
				return;
			}
			IOrtholog ortholog = quickSearchOrthologs.SelectedItems[0] as IOrtholog;
			if (ortholog == null)
			{
				return;
			}
			DisplayMap(ortholog);
		}

		/// <summary>
		/// Asks the map stage to show the map, selecting the related marker when given; a marker
		/// without an end uses its start, giving a zero-length interval.
		/// </summary>
		private void DisplayMap(IMapItem mapItem, RelatedMarker rm)
		{
			if (mapStage == null)
			{
				return;
			}
			ShowMapInfo showMapInfo = new ShowMapInfo(mapItem);
			if (rm != null)
			{
				showMapInfo.SelectedItems = new List<IItemHighlight>
				                            {
				                            	new MarkerInfo(rm.MarkerId)
				                            	{
				                            		MappingId = rm.MappingId,
				                            		Location = new IntervalD(rm.StartPos, rm.EndPos ?? (float)rm.StartPos),
				                            		TrackId = rm.TrackId
				                            	}
				                            };
			}
			mapStage.ShowMap(showMapInfo);
		}

		/// <summary>
		/// Shows the ortholog's map zoomed to its span and selects its annot when the id is valid.
		/// </summary>
		private void DisplayMap(IOrtholog ortholog)
		{
			if (mapStage == null)
			{
				return;
			}
			ShowMapInfo showMapInfo = new ShowMapInfo(new MapItem(ortholog.MapId, ortholog.MapName)
				{
					MapSet = new MapSetItem
					   {
						   MapSetId = ortholog.MapSetId
					   }
				}) { ZoomRegion = new IntervalD(ortholog.StartPos, ortholog.EndPos) };
			if (ortholog.AnnotId.IsValid)
			{
				showMapInfo.SelectedItems = new List<IItemHighlight>
				                            {
				                            	new AnnotInfo(ortholog.AnnotId, ortholog.MapId, ortholog.Method)
				                            };
			}
			mapStage.ShowMap(showMapInfo);
		}

		/// <summary>
		/// Opens the map of the first selected marker with its map set name and distance unit.
		/// </summary>
		private void buttonDisplayMarker_Click(object sender, EventArgs e)
		{
			if (quickSearchRelMarkers.SelectedItems == null || quickSearchRelMarkers.SelectedItems.Count == 0)
			{
				return;
			}
			RelatedMarker marker = quickSearchRelMarkers.SelectedItems[0] as RelatedMarker;
			if (marker == null)
			{
				return;
			}
			DisplayMap(new MapItem(marker.MapId, marker.MapName)
				{
					// Set values so that this will display the map category
					MapSet = new MapSetItem
					         {
					         	MapSetId = marker.MapSetId,
					         	DisplayName = marker.MapSetName,
					         	DistanceUnit = marker.DistanceUnit
					         }
				}, marker);
		}

		/// <summary>
		/// The display button is enabled only when the map stage can show the selected ortholog's
		/// map; the multi-map button follows that row's flag.
		/// </summary>
		private void dataGridViewOrtholog_SelectionChanged(object sender, EventArgs e)
		{
			buttonDisplayAnnot.Enabled = false;
			if (mapStage == null)
			{
				return;
			}
			if (quickSearchOrthologs.SelectedItemCount == 0)
			{
				return;
			}
			IOrtholog ortholog = quickSearchOrthologs.SelectedItems[0] as IOrtholog;
			if (ortholog == null)
			{
				return;
			}
			buttonDisplayAnnot.Enabled = mapStage.CanShowMaps(new[] {ortholog.MapId});
			buttonMultiMap.Enabled = ortholog.CanShowMultiMap;
		}

		/// <summary>
		/// Fills the OCDNA tab, using the OCDNA record when present and the older identity,
		/// transcript and alignment fields otherwise; the alignment is wrapped to the box width.
		/// </summary>
		protected void ShowOcdnaAlignment()
		{
			AnnotDetails details = annotProperties.AnnotDetails;
			if (details == null || OcdnaInfo == null)
				return;

			string alignmentText = null;
			int charWidth = TextRenderer.MeasureText(SAMPLE_TEXT, textBoxAlignment.Font).Width;
			// For example, a box 660 wide where the sample measures 154 gives 660 × 22 / 154 = 94
			// characters; with an end of 12,346 the coordinates take 5 digits, leaving 94 − 10 −
			// 10 = 74, never less than 50.
			int updatedCharsPerLine = textBoxAlignment.Width * SAMPLE_TEXT.Length / charWidth;
			int maxCoordWidth = Math.Max(details.StartPos - 1, details.EndPos - 1).ToString().Length;
			// Adjust such that width of start and end coordinates are accounted for (may be different on different rows because the width of the coordinates is variable).
			int charsPerTranscriptLine = Math.Max(50, updatedCharsPerLine - maxCoordWidth * 2 - TEXT_FUDGE_FACTOR);
			if (OcdnaInfo.OCDNARecord != null)
			{
				SamRecord record = OcdnaInfo.OCDNARecord.SamRecord;
				textBoxIdentity.Text = record.GetIdentity().ToString("N3");
				textBoxTranscriptId.Text = record.TranscriptID;
				// An OCDNA record reports reverse orientation, while the older info reports a
				// complement flag. Either one reads Opposite.
				textBoxComplement.Text = record.IsReverse ? "Opposite" : "Direct";
				// The record renders its own text at the computed line width.
				alignmentText = OcdnaInfo.OCDNARecord.ToOCDNAText(charsPerTranscriptLine);
			}
			else
			{
				textBoxIdentity.Text = OcdnaInfo.Identity.ToString("N3");
				textBoxTranscriptId.Text = OcdnaInfo.TranscriptId.ToString();
				textBoxTranscriptType.Text = OcdnaInfo.TranscriptType;
				textBoxComplement.Text = OcdnaInfo.IsTranscriptComplement ? "Opposite" : "Direct";
				OcdnaAlignment ocdnaAlignment = OcdnaInfo.OcdnaAlignment;
				if (ocdnaAlignment != null)
				{
					// A rendering error is only traced, and the alignment box is then cleared.
					try
					{
						alignmentText = new AdjustableOcdnaAlignment(ocdnaAlignment).Render(charsPerTranscriptLine);
					}
					catch (Exception ex)
					{
						Trace.TraceWarning("Error resizing alignment: " + ex);
					}
				}
			}
			textBoxAlignment.Text = alignmentText;
		}

		/// <summary>
		/// Redrawn on resize because the line width depends on the box width.
		/// </summary>
		private void textBoxAlignment_Resize(object sender, EventArgs e)
		{
			ShowOcdnaAlignment();
		}

		private void textBoxAlignment_KeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+A selects the whole alignment.
			if (e.Control)
			{
				if (e.KeyCode.ToString() == "A")
				{
					textBoxAlignment.SelectAll();
				}
			}
		}

		private void buttonAnalysis_Click(object sender, EventArgs e)
		{
			// Logs the count and opens a modal analysis of the grid's samples; nothing happens
			// when the grid is not bound to a sample list.
			var records = dataGridViewExpression.DataSource as SortableBindingList<SampleItem>;
			var sampleItems = records?.ListItems;
			if (sampleItems == null)
				return;

			SessionLogger.LogUserEventAsync(Logger, UserEventType.EXPRESSION_ANALYSIS, $"{sampleItems.Count.ToString(CultureInfo.InvariantCulture)} values");
			using (var analysisForm = new Garvanor.Forms.Expression.ExpressionAnalysisForm(sampleItems, null))
			{
				analysisForm.ShowDialog(this);
			}
		}

		/// <summary>
		/// Raises OcdnaInfoLoaded for subscribers.
		/// </summary>
		protected virtual void OnOcdnaInfoLoaded(EventArgs e)
		{
			OcdnaInfoLoaded?.Invoke(this, e);
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Each checkbox redraws the tab it controls.
		/// </summary>
		private void checkBoxExTranslationLine_CheckedChanged(object sender, EventArgs e)
		{
			SetSplicedSequenceText();
		}

		private void checkBoxExCdsTranslationLine_CheckedChanged(object sender, EventArgs e)
		{
			SetCdsSequenceText();
		}

		private void checkBoxExCdsRegion_CheckedChanged(object sender, EventArgs e)
		{
			SetSplicedSequenceText();
		}
	}

    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ArrangeThisQualifier")]
    public partial class AnnotDetailsForm : XtraForm
    {
        #region Events

        /// <summary>
        /// Opens the clicked ortholog in another details form, 20 pixels right and down from this
        /// one, with the map stage as parent.
        /// </summary>
        private void quickSearchGridOrthologs_CellLinkClicked(object sender, CellLinkClickedEventArgs e)
        {
            if (!(e.RowItem is IOrtholog ortholog))
            {
                return;
            }

            ShowForm(ortholog.AnnotId, ortholog.MapId, ortholog.MapSetId, ortholog.Method, this.mapStage,
                this.mapStage as Control, null,
                new Point(this.Location.X + AUTO_OFFSET.X, this.Location.Y + AUTO_OFFSET.Y)
            );
        }

        /// <summary>
        /// Opens the marker details form for the clicked related marker, with its position, score
        /// and map.
        /// </summary>
        private void quickSearchRelMarkers_CellLinkClicked(object sender, CellLinkClickedEventArgs e)
        {
            if (!(e.RowItem is NorveRel.CommonModels.RelatedMarker rm))
            {
                throw new NullReferenceException("rm");
            }

            var md = new MarkerDetails
            {
                MarkerId = rm.MarkerId,
                MappingId = rm.MappingId,
                StartPos = rm.StartPos,
                EndPos = rm.EndPos,
                Score = rm.Score,
                PrimaryName = rm.DisplayName,
                MapId = rm.MapId
            };

            var mapItem = new MapItem
            {
                MapId = rm.MapId, MapName = rm.MapName, MapSet = new MapSetItem { MapSetId = rm.MapSetId, DistanceUnit = rm.DistanceUnit }
            };

            MarkerDetailsForm.ShowForm(md, mapItem, this.mapStage, this.mapStage as Control);
        }

        /// <summary>
        /// The display button is enabled only when the map stage can show the selected marker's
        /// map.
        /// </summary>
        private void quickSearchRelMarkers_SelectionChanged(object sender, EventArgs e)
        {
            this.buttonDisplayMarker.Enabled = false;
            if (this.mapStage != null && this.quickSearchRelMarkers.SelectedItems.Count > 0 &&
                this.quickSearchRelMarkers.SelectedItems[0] is NorveRel.CommonModels.RelatedMarker rm)
            {
                this.buttonDisplayMarker.Enabled =
                    this.mapStage.CanShowMaps(new[] { rm.MapId });
            }
        }

        /// <summary>
        /// Replaces the track selection with the checked entries when the combo closes and redraws
        /// the unspliced sequence.
        /// </summary>
        private void checkedComboBoxTrackSelection_Closed(object sender, ClosedEventArgs e)
        {
            ICollection<KeyValuePair<string, IList<Interval>>> checkedItems =
                this.checkedComboBoxTrackSelection.GetCheckedItems<KeyValuePair<string, IList<Interval>>>();

            this.selectedTrackNames = checkedItems.Select(s => s.Key).ToHashSet();
            DisplayUnsplicedSeq();
        }

        /// <summary>
        /// Enter in either UTR box works like the update button.
        /// </summary>
        private void textBoxExtra5_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
            {
                buttonUpdateUnspliced_Click(sender, e);
            }
        }

        private void textBoxExtra3_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
            {
                buttonUpdateUnspliced_Click(sender, e);
            }
        }

        private void buttonOrthologsColumns_Click(object sender, EventArgs e)
        {
            this.quickSearchOrthologs.ShowColumnChooserPopup();
        }

        private void AnnotDetailsForm_SizeChanged(object sender, EventArgs e)
        {
            this.PlaceTabControlButtons();
        }

        /// <summary>
        /// Shows or hides internal ids, fills the Basic tab, starts the loads, restores the saved
        /// extras and tabs, hides the tabs that their tasks reveal later, highlights the annot and
        /// ends the opening timer.
        /// </summary>
        private void AnnotDetailsForm_Shown(object sender, EventArgs e)
        {
            if (ShowInternalIds())
            {
                Text = $"{this.AnnotId} - Annotation Details";
                this.textBoxAnnotId.Visible = true;
                this.labelAnnotId.Visible = true;
                this.textBoxGroupId.Visible = true;
                this.labelGroupId.Visible = true;
            }
            else
            {
                Text = "Annotation Details";
                this.textBoxAnnotId.Visible = false;
                this.labelAnnotId.Visible = false;
                this.textBoxGroupId.Visible = false;
                this.labelGroupId.Visible = false;
            }

            if (this.annotProperties.AnnotDetails != null)
            {
                this.DisplayAnnotDetails();
            }
            else
            {
                this.textBoxAnnotId.Text = this.AnnotId.ToString();
                this.textBoxMethod.Text = this.method ?? "";
            }

            // Both translation lines stay disabled until sequence data arrives.
            this.checkBoxExTranslationLine.Enabled = false;
            this.checkBoxExCdsTranslationLine.Enabled = false;
            this.tableAnnotQualifier.SpinnerVisible = true;

            //reset tabs on garvanor start-up
            this.taskMap.ExecuteAsync($"{this.hyperlinkLabelControlErrors.Name}_{AnnotId}");
            this.taskMap.ExecuteAsync($"{this.xtraTabPageBasic.Name}_{AnnotId}");
            this.taskMap.ExecuteAsync($"{this.xtraTabPageQual.Name}_{AnnotId}");
            this.taskMap.ExecuteAsync($"{this.xtraTabPageRelMark.Name}_{AnnotId}");
            this.taskMap.ExecuteAsync($"{this.xtraTabPageOrth.Name}_{AnnotId}");

            if (Hades.IsFeatureEnabled(this, xtraTabPageRnaSeq))
            {
                this.taskMap.ExecuteAsync($"{this.xtraTabPageRnaSeq.Name}_{AnnotId}");
            }

            // The CDS region checkbox is offered only when the separate CDS tab is not.
            bool showCdsTab = Hades.IsFeatureEnabled(this, xtraTabPageCds);
            tabsTop.SetTabVisible(xtraTabPageCds.Name, showCdsTab);
            this.checkBoxExCdsRegion.Visible = !showCdsTab;

            // The OCDNA tab stays hidden until its task finds an alignment.
            tabsTop.SetTabVisible(xtraTabPageOcdna.Name, false);
            this.taskMap.ExecuteAsync($"{this.xtraTabPageOcdna.Name}_{AnnotId}");

            this.spinnerOcdna.AutoCenter = true;

            // Applies the extras saved by the last closed form; the first form uses 0 and 0.
            this.SetExtra5Extra3(savedExtra5, savedExtra3);

            // Restores the tabs selected when the last form closed.
            this.tabsTop.SelectedTabName = activeTabName;
            this.tabsBottom.SelectedTabName = activeLowerTabName;

            // Expression and RNA-seq tabs are hidden until their tasks find data.
            this.tabsTop.SetTabVisible(this.xtraTabPageExpression.Name, false);
            this.tabsTop.SetTabVisible(this.xtraTabPageRnaSeq.Name, false);

            AdjustSplitterDistance();

            ItemHighlightManager?.SetHighlighted(new AnnotInfo(AnnotId, mapId), true);
            PlaceTabControlButtons();

            ToggleRunBlastButton();

            SessionLogger.EndTrackPerformance(Logger, initTracker);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Enabled only for a valid annot with a first selected row that can be shown in multi-map.
        /// </summary>
        private void ToggleMultiMapButton()
        {
            if (!this.AnnotId.IsValid) { this.buttonMultiMap.Enabled = false; return; }

            var items = this.quickSearchOrthologs.GetSelectedItems<IOrtholog>();
            if (items == null || items.Count == 0 || !items[0].CanShowMultiMap)
            {
                this.buttonMultiMap.Enabled = false;
                return;
            }

            this.buttonMultiMap.Enabled = true;
        }

        /// <summary>
        /// Opens the multi-map view of the selected ortholog together with every other ortholog
        /// that has a line, zoomed to the selected one with a margin.
        /// </summary>
        private void buttonMultiMap_Click(object sender, EventArgs e)
        {
            var rows = this.quickSearchOrthologs.GetSelectedItems<IOrtholog>();
            if (!(rows?.FirstOrDefault() is IOrtholog row) || !row.CanShowMultiMap) return;

            IVarietyLine focusedLine = row.ToVarietyLine();
            if (focusedLine == null) return;

            if (!(this.quickSearchOrthologs.Items is IList<IOrtholog> ortholDataSource)) return;

            // Select line of each ortholog
            List<IVarietyLine> allOrthologLines =
                ortholDataSource.Where(item => item.CanShowMultiMap).Select(item => new { item, line = item.ToVarietyLine() })
                    .Where(a => a.line != null).Select(a => a.line).ToList();

            // The margin is the smaller of 1% of the map length and the span divided by 10: a map
            // of 1,000,000 and a span of 5,000 give 500.
            int extra = Math.Min(row.MapLength / 100, Math.Abs(row.EndPos - row.StartPos) / TEXT_FUDGE_FACTOR);

            // The interval is widened by the margin on both sides and clamped to 0 and the map
            // length, whichever way round the start and end are.
            var visibleInterval = new IntervalD(Math.Max(Math.Min(row.StartPos, row.EndPos) - extra, 0),
                Math.Min(Math.Max(row.EndPos, row.StartPos) + extra, row.MapLength));

            string name = string.IsNullOrEmpty(row.GeneName) ? row.AnnotId.ToString() : row.GeneName;

            MainForm.ActivateMultiMapTab();

            // An invalid map id is passed as null.
            Hades.Get<SelectLinesFormLauncher>().ShowReplacementLines(focusedLine, allOrthologLines,
                $"Maps related to annotation \"{name}\" on \"{row.MapName}\" of \"{row.MapSetName}\"",
                new AnnotInfo(this.AnnotId, this.mapId.IsValid ? this.mapId : null), visibleInterval);
        }

        /// <summary>
        /// Builds the transcripts for the view: models of the annot's group when it has one,
        /// otherwise genes of the annotation track on the same strand that touch the current gene;
        /// then applies colours, quality colours and name rules.
        /// </summary>
        private List<Transcript> LoadTranscripts()
        {
            if (geneCoordsListLoaded)
            {
                return null;
            }

            var transcriptDict = new Dictionary<NumId, Transcript>();

            var groupId = annotProperties?.AnnotDetails?.GroupId;
            bool isCdsMethod = false;
            // Without a track model one is built from the details; only then is the CDS method
            // flag read from it.
            if (trackModel == null)
            {
                LoadTrackModel();

                if (trackModel is AnnotTrackModel { IsCdsMethod: { } } annotTrackModel)
                {
                    isCdsMethod = annotTrackModel.IsCdsMethod.Value;
                }
            }

            if (groupId != null)
            {
                // multi transcripts
                var missingGeneListAnnotIds = new HashSet<NumId>();
                // Every annot of the group becomes a transcript; an entry without details is
                // skipped.
                var annotList = PropertyStore.LoadAnnotBasicInfoList(this.mapId, groupId.Value);
                foreach (var annot in annotList)
                {
                    if (annot?.AnnotDetails == null)
                    {
                        continue;
                    }

                    int? cdsStart = annot.AnnotDetails.CdsStart;
                    int? cdsEnd = annot.AnnotDetails.CdsEnd;
                    var cdsCoords = cdsStart != null && cdsEnd != null
                        ? new Interval(cdsStart.Value, cdsEnd.Value)
                        : null;

                    string geneName = annot.GetName();
                    // A nameless transcript first takes its id as its name, and valid ids are
                    // collected to look up gene names.
                    if (string.IsNullOrEmpty(geneName))
                    {
                        if (annot.AnnotDetails.AnnotId.IsValid)
                        {
                            missingGeneListAnnotIds.Add(annot.AnnotDetails.AnnotId);
                        }

                        geneName = annot.AnnotDetails.AnnotId.ToString();
                    }

                    transcriptDict.Add(annot.AnnotDetails.AnnotId,
                        new Transcript(
                            annot.Exons,
                            annot.AnnotDetails.AnnotId,
                            geneName,
                            isCdsMethod,
                            cdsCoords));
                }

                // Found names replace the placeholder ids; empty names leave the id in place.
                if (missingGeneListAnnotIds.Count > 0)
                {
                    IDictionary<NumId, string> geneDict =
                        PropertyStore.LoadGeneNames(missingGeneListAnnotIds);
                    if (geneDict != null)
                    {
                        foreach (var gene in geneDict)
                        {
                            if (!string.IsNullOrEmpty(gene.Value))
                            {
                                transcriptDict[gene.Key].GeneName = gene.Value;
                            }
                        }
                    }
                }
            }
            else
            {
                if (trackModel is AnnotTrackModel annotTrackModel)
                {
                    List<GeneCoords> geneCoordList = new List<GeneCoords>();
                    // An empty gene list is filled from the store's track data first.
                    if (!annotTrackModel.Genes.Any())
                    {
                        var data =
                            PropertyStore.GetAnnotTrackData(this.mapId, this.trackModel.TrackId ?? NumId.INVALID_ID);
                        if (data != null)
                        {
                            trackModel.MergeTrackData(data);
                        }
                    }

                    foreach (var gene in annotTrackModel.Genes.Where(gene =>
                                 geneCoords.Span.Ori == gene.Span.Ori && geneCoords.Span.Touches(gene.Span)))
                    {
                        geneCoordList.Add(gene);
                    }

                    var geneCoordIds = geneCoordList.Select(g => g.GeneNo).ToList();

                    var geodict = PropertyStore.LoadGeneNames(geneCoordIds);
                    // Names that repeat get the id added: for names A, B, A the map ends with A
                    // true and B false, so both A entries are formatted and B stays as it is.
                    var nameExists = new Dictionary<string, bool>();
                    bool repeatedNames = false;
                    foreach (var id in geneCoordIds)
                    {
                        var name = geodict[id];
                        var hasName = nameExists.ContainsKey(name);
                        if (hasName)
                        {
                            repeatedNames = true;
                        }

                        nameExists[name] = hasName;
                    }

                    if (repeatedNames)
                    {
                        // Add annotId if gene names repeat
                        foreach (var id in geneCoordIds)
                        {
                            var name = geodict[id];
                            if (nameExists[name])
                            {
                                geodict[id] = GeneCoords.FormatGeneName(id, name);
                            }
                        }
                    }

                    foreach (var gene in geneCoordList)
                    {
                        transcriptDict.Add(gene.GeneNo,
                            new Transcript(gene, geodict[gene.GeneNo], isCdsMethod));
                    }
                }
                else
                {
                    // The gene list path needs an AnnotTrackModel.
                    throw new QualaraProgrammerException("Cannot cast trackModel to AnnotTrackModel");
                }
            }

            // The colours may have changed if a track model was just built.
            var colors = TrackLoadUtils.GetTrackRenderInfo(this.trackModel, true);
            if (colors != null)
            {
                SetViewColors(colors);
            }

            // A transcript gets a quality colour only when its quality qualifier value is mapped
            // to a colour.
            var annotQualityDict = PropertyStore.GetAnnotQualifierDetails(transcriptDict.Keys.ToList());
            if (annotQualityDict.Any())
            {
                // Qualifier colors
                foreach (var item in annotQualityDict)
                {
                    var qualifier = item.Value?.Qualifiers?.FirstOrDefault(q => q.Name == AnnotQualityConfigLoader.QualifierName)?.Value;
                    Color qualityColor = Color.White;
                    if (qualifier != null && (AnnotQualityConfigLoader.ValuesToColors?.TryGetValue(qualifier, out qualityColor) ?? false))
                    {
                        transcriptDict[item.Key].QualityColor = qualityColor;
                    }
                }
            }

            var list = transcriptDict.Values.ToList();
            // With internal ids, a nameless transcript shows its id; without them, a name equal to
            // the id is cleared.
            if (ShowInternalIds())
            {
                foreach (var transcript in list)
                {
                    if (String.IsNullOrEmpty(transcript.GeneName))
                    {
                        transcript.GeneName = transcript.GeneNo.ToString();
                    }
                }
            }
            else
            {
                foreach (var transcript in list)
                {
                    if (String.Equals(transcript.GeneName, transcript.GeneNo.ToString()))
                    {
                        transcript.GeneName = string.Empty;
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// loads track data and track display info, these are needed for LoadTranscripts()
        /// </summary>
        private void LoadTrackModel()
        {
            NumId trackId = annotProperties?.AnnotDetails?.TrackId ?? NumId.INVALID_ID;
            var trackInfo = new TrackInfo
            {
                MapId = this.mapId,
                TrackId = trackId,
                TrackType = DevTrackType.ANNOT_TRACK.ToString()
            };

            trackModel = new AnnotTrackModel(trackInfo)
            {
                TrackInfo = PropertyStore.LoadTrackInfo(trackId)
            };
        }

        /// <summary>
        /// The transcript and gene views take the background, outline and fill colours of the
        /// track; the united label follows the view's background.
        /// </summary>
        private void SetViewColors(TrackRenderInfo colors)
        {
            // Use colors from Genome Browser track
            this.transcriptView.BackColor = colors.BackColor;
            this.transcriptView.PenColor = colors.OutlineColor;
            this.transcriptView.ExonBrushColor = colors.FillColor;

            this.geneCompactView.BackColor = colors.BackColor;
            this.geneCompactView.PenColor = colors.OutlineColor;
            this.geneCompactView.ExonBrushColor = colors.FillColor;

            this.labelCoordinatesUnited.BackColor = this.transcriptView.BackColor;
            this.labelCoordinatesUnited.ForeColor = TranscriptView.UNITED_LABELS_TEXT_COLOR;
        }

        /// <summary>
        /// Rebuilds geneCoords from the merged exons, sets its CDS span, passes it to the four
        /// controllers and the gene view, and starts the transcript task.
        /// </summary>
        private void OnUpdateExons()
        {
            if (annotProperties?.Exons == null)
            {
                return;
            }

            this.geneCoords = new GeneCoords(annotProperties.Exons, annotProperties.AnnotDetails.AnnotId, NumId.INVALID_ID, annotProperties.GetName());
            // For a CDS method the whole span is the CDS, so a spliced sequence of 900 bases gets
            // a CDS from 0 to 899.
            if (annotProperties.IsCdsMethod == true)
            {
                this.geneCoords.CdsSpan = (Interval)geneCoords.Span.Clone();
                //SplicedInfo ak je nastaveny cely sa pouzije
                if (annotProperties.SplicedSeq != null)
                {
                    annotProperties.SplicedSeq.SplicedCdsStart = 0;
                    annotProperties.SplicedSeq.SplicedCdsEnd = annotProperties.SplicedSeq.Length - 1;
                }
            }
            else if (annotProperties.AnnotDetails is { } det)
            {
                if (det.CdsStart.HasValue)
                {
                    if (det.CdsEnd.HasValue)
                    {
                        geneCoords.CdsSpan = new Interval(det.CdsStart.Value, det.CdsEnd.Value);
                    }
                }
            }

            _proteinTextBoxController.GeneCoords = this.geneCoords;
            _splicedTextBoxController.GeneCoords = this.geneCoords;
            _cdsTextBoxController.GeneCoords = this.geneCoords;
            _unsplicedTextBoxController.GeneCoords = this.geneCoords;
            this.geneCompactView.GeneCoords = this.geneCoords;

            // Starts the transcript task; once the list has loaded this does nothing more.
            taskMap.ExecuteAsync($"{this.xtraTabPageTranscriptView.Name ?? ""}");
        }

        private void UpdateExtraOnGeneView()
        {
            // Negative extras, such as the initial -1, are shown as 0.
            this.geneCompactView.Extra5 = extra5 >= 0 ? (uint)extra5 : 0;
            this.geneCompactView.Extra3 = extra3 >= 0 ? (uint)extra3 : 0;
        }

        private void OnProteinTextSelectionChanged(object sender, EventArgs args)
        {
            // The controller counts nucleotides; dividing by 3 gives residues, so 30 or 31
            // nucleotides read 10.
            int numNucs = this._proteinTextBoxController.GetSelectedNucsNumber() / 3;
            this.textBoxProteinSelectionSize.Text = numNucs > 0 ? numNucs.ToString() : string.Empty;
        }

        private void OnSplicedTextSelectionChanged(object sender, EventArgs args)
        {
            int numNucs = this._splicedTextBoxController.GetSelectedNucsNumber();
            // Shows the count and its remainder modulo 3, like the length boxes; an empty
            // selection clears the box.
            this.textBoxSplicedSelectionSize.Text = numNucs > 0 ? $"{numNucs} ({numNucs % 3})" : string.Empty;
        }

        private void OnCdsTextSelectionChanged(object sender, EventArgs args)
        {
            int numNucs = this._cdsTextBoxController.GetSelectedNucsNumber();
            this.textBoxCdsSelectionSize.Text = numNucs > 0 ? $"{numNucs} ({numNucs % 3})" : string.Empty;
        }

        private void OnUnsplicedTextSelectionChanged(object sender, EventArgs args)
        {
            int numNucs = this._unsplicedTextBoxController.GetSelectedNucsNumber();
            this.textBoxUnsplicedSelectionSize.Text = numNucs > 0 ? $"{numNucs} ({numNucs % 3})" : string.Empty;
        }

        private void OnGeneViewPositionChanged(object sender, EventArgs args)
        {
            this.FocusOnVisibleSequenceTextBoxOrGeneView();
            // The position is shown 1-based only while it lies in the visible range.
            this.textBoxPositionAbsolute.Text = this.geneCompactView.IsSelectionRightPositionWithinVisibleRange()
                ? string.Format("{0:N0}", this.geneCompactView.SelectionRight + 1)
                : string.Empty;

            IntLightInterval exon = this.geneCompactView.GetSelectedExonInterval();
            // Length of the selected exon and its remainder modulo 3; both boxes are cleared when
            // no exon is selected.
            this.textBoxExonLength.Text = !exon.IsEmpty
                ? string.Format("{0:N0}", exon.Length)
                : string.Empty;
            this.textBoxExonLengthMod.Text = !exon.IsEmpty
                ? (exon.Length % 3).ToString()
                : string.Empty;
        }

        private void tableLayoutBasicProperties_Resize(object sender, EventArgs e)
        {
            // Keeps the properties spinner at the top right of the table.
            this.spinnerProperties.Location = new Point(this.tableLayoutBasicProperties.Size.Width - this.spinnerProperties.Width, 0);
        }

        /// <summary>
        /// Trim and residual options are disabled when all labels are hidden.
        /// </summary>
        private void comboBoxLabelsVisibility_SelectedValueChanged(object sender, EventArgs e)
        {
            LabelsVisibility viewType = this.labelsVisibilityDropdown.EnumValue;
            // False unless In Combination labels are at least partially visible
            this.checkBoxExTrimPosition.Enabled = this.checkBoxExShowResidual.Enabled = !(viewType == LabelsVisibility.HideAll);
            this.UpdateTranscriptViewOptions();
        }

        private void comboBoxShowGeneName_SelectedValueChanged(object sender, EventArgs e)
        {
            // Prevent refresh when the value does not have to change. (UpdateTranscriptViewOptions instead of ShowGeneNamesChangedEvent)
            if (this.fireNameVisibility)
            {
                this.UpdateTranscriptViewOptions();
            }
        }

        private void checkBoxExTrimPosition_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateTranscriptViewOptions();
        }

        private void checkBoxExShowResidual_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateTranscriptViewOptions();
        }

        /// <summary>
        /// Collects the five current options, also saved by FormClosing.
        /// </summary>
        private TranscriptOptionsChangedEventArgs CollectTranscriptViewOptions()
        {
            return new TranscriptOptionsChangedEventArgs(
                this.labelsVisibilityDropdown.EnumValue,
                this.checkBoxExTrimPosition.Checked, this.checkBoxExShowResidual.Checked,
                this.showGeneNameDropdown.EnumValue,
                this.geneSortDropdown.EnumValue);
        }

        private void UpdateTranscriptViewOptions()
        {
            this.TranscriptViewOptionsChanged?.Invoke(this, this.CollectTranscriptViewOptions());
        }

        #endregion
    }

    public partial class AnnotDetailsForm : XtraForm
    {
        /// <summary>
        /// Sorting by name brings hidden names back on the left without firing the name combo's own
        /// update; the options are then broadcast once.
        /// </summary>
        private void comboBoxGeneSort_SelectedValueChanged(object sender, EventArgs e)
        {
            var sortStatus = geneSortDropdown.EnumValue;
            simpleButtonCollapseCds.Visible = sortStatus == TranscriptView.GeneSortStatus.ByCdsLength;
            // Sorting by name shows hidden gene names on the Left; any other location is kept
            // as the user chose it.
            if (sortStatus == TranscriptView.GeneSortStatus.ByName)
            {
                if (showGeneNameDropdown.EnumValue == TranscriptView.NameLocation.Hide)
                {
                    fireNameVisibility = false;
                    showGeneNameDropdown.EnumValue = TranscriptView.NameLocation.Left;
                    fireNameVisibility = true;
                }
            }
            UpdateTranscriptViewOptions();
        }

        private void simpleButtonCollapseCds_Click(object sender, EventArgs e)
        {
            transcriptView.CollapseCdsRegion();
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container before the base form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

	public partial class AnnotDetailsForm : XtraForm
	{
		#region Constants

		// This constant indicates how many lines should be used to display each silence of the UTR sequence.
		// That is, the sequence "AAA CCC TTT GGG" (12 nucleotides) with SEQUENCE_LINE_LENGTH_MULTIPLIER=3 will be displayed as
		//		AAA
		// 		CCC
		//		TTT
		//		GGG
		private static readonly int SEQUENCE_LINE_LENGTH_MULTIPLIER = 3;

		/// <summary>
		/// Shared empty list marking that poly-N was computed and none was found.
		/// </summary>
		private static readonly IList<Interval> EMPTY_POLY_N = new Interval[0];

		private static readonly string CDS_LENGTH_WARNING_TITLE = "Warning: CDS length is not divisible by 3";

		private static readonly string CDS_LENGTH_WARNING_MESSAGE_FORMAT = "This gene model is predicted by method TIGR that finds the coding segment of a gene (CDS) " +
		                                                               "and supposed to consist of full 3-nucleotide codons. However, the this CDS length is {0}, " +
		                                                               "which is not divisible by 3. Therefore, the final amino acid in the protein sequence is only an estimate";

		private static readonly string CDNA_LENGTH_WARNING_MESSAGE_FORMAT = "The annotated CDS for this transcript has length of {0}, " +
		                                                                "which is not divisible by 3. Therefore, the final amino acid " +
		                                                                "in the protein sequence is only an estimate.";

		private static readonly string STOP_CODON_WARNING_TITLE = "Warning: premature stop codons detected inside the protein sequence";

		private static readonly string START_SYMBOL_WARNING_TITLE = "Warning: Protein sequence does not start with 'M'.";

		private static readonly string CDS_START_SYMBOL_WARNING_MESSAGE = "This gene model is predicted by method TIGR that finds the coding segment of a gene (CDS). " +
		                                                              "Normally, the CDS should start with ‘ATG’ which translates to ‘M’.";

		private static readonly string CDNA_START_SYMBOL_WARNING_MESSAGE = "Normally, the CDS should start with ‘ATG’ which translates to ‘M’. " +
		                                                               "The annotated CDS for this transcript lacks the normal start codon.";

		private static readonly Color EXON_COUNT_TEXT_COLOR = Color.Red;
		private static readonly Color CDS_BACKGROUND_COLOR = Color.FromArgb(255, 255, 224, 192);

		/// <summary>
		/// Two line breaks of the running platform.
		/// </summary>
		private static readonly string DOUBLE_NEWLINE = Environment.NewLine + Environment.NewLine;

		/// <summary>
		/// Offset of a form opened from an ortholog link relative to this one.
		/// </summary>
		private static readonly Point AUTO_OFFSET = new Point(20, 20);

		#endregion

		/// <summary>
		/// Selected upper and lower tabs shared by all forms: saved on closing and restored in
		/// Shown.
		/// </summary>
		private static string activeTabName = null;
		private static string activeLowerTabName = null;


		/// <summary> If UTR sequence is selected with shift key, then the first few nts right 
		/// after the end of UTR (or right before the beginning of UTR) are also displayed in white color. 
		/// These are remembered in 'savedExtra5' and 'savedExtra3' </summary>
		private static int savedExtra5 = 0;
		/// <summary>
		/// Written in FormClosing and applied by the next form's Shown handler.
		/// </summary>
		private static int savedExtra3 = 0;


		/// <summary>
		/// Options saved by the last closed form and restored in the constructor; the first form
		/// uses these defaults.
		/// </summary>
		private static TranscriptOptionsChangedEventArgs savedTranscriptViewOptions = 
             new TranscriptOptionsChangedEventArgs(
				Garvanor.Controls.TranscriptView.LabelsVisibility.ShowAll,
                false,
                false,
                Garvanor.Controls.TranscriptView.NameLocation.Left,
                Garvanor.Controls.TranscriptView.GeneSortStatus.ByName
         );




		private bool IsOnSameStrandAndTouching(GeneCoords gene)
		{
			return geneCoords.Span.Ori == gene.Span.Ori && geneCoords.Span.Touches(gene.Span);
		}


		private bool IsQualityQualifier(QualifierContent q)
		{
			return q.Name == AnnotQualityConfigLoader.QualifierName;
		}


		#region Nested classes

		/// <summary>
		/// Result of a sequence or validation load: properties, the validation errors and optional
		/// poly-N intervals.
		/// </summary>
		private struct SequenceResult
		{
			public readonly IList<AnnotError> AnnotErrors;
			public readonly AnnotProperties AnnotProperties;
			public readonly IList<Interval> PolyN;


			public SequenceResult(AnnotProperties annotProperties, IList<AnnotError> annotErrors = null, IList<Interval> polyN = null)
			{
				AnnotProperties = annotProperties;
				// A null error list becomes empty, so only a default result has null errors.
				AnnotErrors = annotErrors ?? new List<AnnotError>();
				PolyN = polyN;
			}
		}


		/// <summary>
		/// Combines styles in the unspliced box: a non-empty text or background colour replaces the
		/// current one, and font styles add up, so bold over italic gives bold italic.
		/// </summary>
		private class AnnotDetailsFormStyleMixer : ITextStyleMixer
		{
			public void Mix(TextStyle to, TextStyle style)
			{
				to.TextColor = !style.TextColor.IsEmpty ? style.TextColor : to.TextColor;
				to.BgColor = !style.BgColor.IsEmpty ? style.BgColor : to.BgColor;
				to.FontStyle |= style.FontStyle;
			}
		}


		/// <summary>
		/// BLAST program and text box used by the BLAST button on one tab.
		/// </summary>
		private struct RunBlastInfo
		{
			public readonly BlastProgram BlastProgram;
			public readonly IAnyTextBox TextBox;


			public RunBlastInfo(BlastProgram blastProgram, IAnyTextBox textBox)
			{
				this.BlastProgram = blastProgram;
				this.TextBox = textBox;
			}
		}
		

		/// <summary>
		/// Sorted orthologs together with the properties they were loaded with.
		/// </summary>
		private struct OrthologResults
		{
			public readonly IList<IOrtholog> Orthologs;
			public readonly AnnotProperties Properties;


			public OrthologResults(IList<IOrtholog> orthologs, AnnotProperties properties)
			{
				this.Orthologs = orthologs;
				this.Properties = properties;
			}
		}


		/// <summary>
		/// Argument of the Sequence task: annot id and both UTR extras, compared by value in all
		/// three fields.
		/// </summary>
		private struct LoadSequenceArgs : IEquatable<LoadSequenceArgs>
		{
			public readonly NumId AnnotId;
			public readonly int Extra5;
			public readonly int Extra3;


			public LoadSequenceArgs(NumId annotId, int extra5 = 0, int extra3 = 0)
			{

				this.AnnotId = annotId;
				this.Extra5 = extra5;
				this.Extra3 = extra3;
			}


			public bool Equals(LoadSequenceArgs other)
			{
				return this.AnnotId.Equals(other.AnnotId) && this.Extra5 == other.Extra5 && this.Extra3 == other.Extra3;
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
				{
					return false;
				}
				return obj is LoadSequenceArgs && this.Equals((LoadSequenceArgs) obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					// The usual 397 mix of the three fields; unchecked lets the multiply wrap on
					// overflow instead of throwing.
					var hashCode = this.AnnotId.GetHashCode();
					hashCode = (hashCode*397) ^ this.Extra5;
					hashCode = (hashCode*397) ^ this.Extra3;
					return hashCode;
				}
			}

			public override string ToString()
			{
				return string.Format("ANNOT_ID {0}: Extra5 {1}, Extra3 {2}", AnnotId, Extra5, Extra3);
			}
		}

		#endregion
	}


	/// <summary>
	/// Keeps one details form per annot id through the singleton form controller.
	/// </summary>
	public class AnnotDetailsFormLauncher : SingletonFormController<AnnotDetailsForm>
	{
		public AnnotDetailsFormLauncher()
			: base(null)
		{
		}


		public void Show(
			NumId annotId,
			NumId mapId, 
			[CanBeNull] NumId? mapSetId, 
			[CanBeNull] string method, 
			[CanBeNull] IMapStage ms,
			Control formParent = null,
			FormInitHandler customInitForm = null,
			Point? customLocation = null,
            TrackModel trackModel = null
		)
		{
			if (parent == null)
			{
				parent = ms as Control;
			}
			// The annot id is the key; the factory creates the form only when the controller needs
			// a new one.
			base.Show(
				annotId,
				() => new AnnotDetailsForm(annotId, mapId, mapSetId, method, ms, trackModel),
				customInitForm,
				formParent,
				customLocation
			);

		}
	}


	/// <summary>
	/// The five transcript view settings passed with TranscriptViewOptionsChanged and kept between
	/// forms.
	/// </summary>
	public class TranscriptOptionsChangedEventArgs : EventArgs
	{
		public Controls.TranscriptView.LabelsVisibility LabelVisibility;
        public bool LabelsTrimmedChecked;
        public bool ShowResidualChecked;
        public Controls.TranscriptView.NameLocation NameVisibility;
        public Controls.TranscriptView.GeneSortStatus GeneSortValue;

		public TranscriptOptionsChangedEventArgs(
			Controls.TranscriptView.LabelsVisibility labelVisibility,
            bool labelsTrimmedChecked,
            bool showResidualChecked,
            Controls.TranscriptView.NameLocation nameVisibility,
            Controls.TranscriptView.GeneSortStatus geneSortValue)
		{
			LabelVisibility = labelVisibility;
			LabelsTrimmedChecked = labelsTrimmedChecked;
			ShowResidualChecked = showResidualChecked;
			NameVisibility = nameVisibility;
			GeneSortValue = geneSortValue;
		}
	}
}
