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
using CrsEx.TaskSystem.Manager;
using CrsEx.TaskSystem;
using TorleNex;
using CrsEx.Bio.Metric;
using static EvvoLia.Annotation.GeneCoords;
using CrsEx.Bio.Annotation;
using CrsEx.Bio.Contigs;

namespace Garvanor.Forms.Annot
{
    public partial class AnnotDetailsForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Shown in the validation-errors link while validation runs, so the user does not read an
        /// empty error area as a finished check that found nothing.
        /// </summary>
        const string NO_ERROR_VALIDATING = "Validating...";
        /// <summary>
        /// Replaces the validating text only once validation has finished and reported no errors,
        /// keeping "still running" and "nothing found" apart.
        /// </summary>
        const string NO_ERROR_TEXT_AFTER_VALIDATION = "No errors detected";

        /// <summary>
        /// Map the annotation belongs to. Together with the optional map set it scopes what is
        /// loaded for this window.
        /// </summary>
        Qualara.Db.NumId mapId;
        /// <summary>
        /// Nullable because an annotation need not belong to a map set. Null means no set, not a
        /// set with an empty id.
        /// </summary>
        Qualara.Db.NumId? mapSetId;
        string method, geneName;
        /// <summary>
        /// Set once the gene coordinates list has been loaded, so later tab switches do not load it
        /// again.
        /// </summary>
        bool geneCoordsListLoaded;
        /// <summary>
        /// Gates the handlers of the extra 5' and 3' text boxes. While it is false, filling those
        /// boxes from code is not taken as a user edit.
        /// </summary>
        bool handleExtraTextEvents;
        /// <summary>
        /// Extra nucleotides shown upstream (5') and downstream (3') of the gene in the unspliced
        /// view. -1 is a sentinel for "not set yet", which stays distinct from a real value of 0.
        /// </summary>
        int extra5 = -1, extra3 = -1;

        /// <summary>
        /// Shared by all instances of the form, so it counts open detail windows across the
        /// process, not within one window.
        /// </summary>
        private static int instanceCount = 0;

        readonly IMapStage mapStage;
        readonly TaskMapEx taskMap;
        /// <summary>
        /// One overlay per slow tab: markers, expression and RNA-seq. Each tab can show its own
        /// busy state while its data loads independently of the others.
        /// </summary>
        readonly TransparentSpinnerOverlay spinnerMarkers, spinnerExpression, spinnerRnaSeq;
        /// <summary>
        /// Each sequence view has its own controller. Spliced and CDS reuse the same controller
        /// type, so they share rendering and selection behaviour.
        /// </summary>
        readonly ProteinTextBoxController _proteinTextBoxController;
        readonly SplicedTextBoxController _splicedTextBoxController;
        readonly SplicedTextBoxController _cdsTextBoxController;
        readonly UnsplicedTextBoxController _unsplicedTextBoxController;
        readonly TorleNex.ErrorMessageController.ErrorMessageController errorMessageController;
        /// <summary>
        /// Position controller and key listener report the caret and selection metrics shown next
        /// to the sequence boxes, such as selection size and absolute position.
        /// </summary>
        readonly IMetricsPositionController _metricsPositionController;
        readonly MetricsKeyListener _metricsKeyListener;

        Garvanor.Tracks.TrackModel trackModel;
        NorveRel.Annot.AnnotProperties annotProperties;

        EvvoLia.Annotation.GeneCoords geneCoords;

        /// <summary>
        /// Describes which qualifier tabs exist.
        /// </summary>
        private NorveRel.Qualifier.QualifierTabConfig qualifiersTabsInfo;
        /// <summary>
        /// Counts the tabs added beyond the designer-defined ones, so they can be found or removed
        /// without touching the fixed pages.
        /// </summary>
        private int extraQualifiersTabsNum = 0;
        /// <summary>
        /// Times the steps of form initialisation.
        /// </summary>
        PerformanceTracker initTracker;
        /// <summary>
        /// Names of the tracks chosen in the track selection combo for the unspliced view.
        /// </summary>
        HashSet<string> selectedTrackNames;
        /// <summary>
        /// Three states: null means the preference has not been read yet, and true or false is the
        /// decided visibility of internal ids.
        /// </summary>
        bool? showInternalIds;
        /// <summary>
        /// Search options are kept per tab, keyed by the tab object. Switching tabs restores the
        /// options that belong to the sequence shown there.
        /// </summary>
        readonly IDictionary<object, RunBlastInfo> tabBlastOptions;
        /// <summary>
        /// Fixed at construction. The search button's availability does not change while the window
        /// is open.
        /// </summary>
        readonly bool canShowBlastButton;
        /// <summary>
        /// Top and bottom tab strips are held through an abstraction, so tab logic does not depend
        /// on the concrete tab control.
        /// </summary>
        readonly IAnyTabControl tabsTop;
        readonly IAnyTabControl tabsBottom;

        /// <summary>
        /// Genetic code used to translate nucleotide sequence into protein for the protein tab and
        /// the translation lines.
        /// </summary>
        private int TranslationCode;
        /// <summary>
        /// Upper bound on selected text length: 2097152 = 2 × 1024 × 1024 characters. It caps how
        /// much sequence a selection can pull into memory or the clipboard.
        /// </summary>
        private const int MAX_TEXT_SELECTION_LEN = 2097152;

        /// <summary>
        /// The injected properties below are hidden from the designer and not serialized. They are
        /// set from outside after construction, so they must not be used before they are assigned.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public NorveRel.Annot.AnnotationValidator AnnotationValidator { get; set; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public Qualara.Exceptions.LineBuffer LineBuffer { get; set; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public NorveRel.Session.ISessionLogger Logger { get; set; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public IItemHighlightManager ItemHighlightManager { get; set; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public NorveRel.DataStore.PropertyStore PropertyStore { get; set; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public NorveRel.Expression.IExpressionDao ExprDao { get; set; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public Garvanor.Config.FeatureManager FeatureManager { get; set; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [JetBrains.Annotations.UsedImplicitly]
        public Garvanor.Annot.AnnotQualityConfigLoader AnnotQualityConfigLoader { get; set; }

        /// <summary>
        /// Settable only inside the form. It identifies which annotation the window shows.
        /// </summary>
        public Qualara.Db.NumId AnnotId { get; private set; }

        /// <summary>
        /// Raised when the user changes transcript view options, so other views can follow the same
        /// display settings.
        /// </summary>
        public event EventHandler<TranscriptOptionsChangedEventArgs> TranscriptViewOptionsChanged;

        /// <summary>
        /// Hidden from the designer because it is filled at runtime. OcdnaInfoLoaded announces when
        /// it becomes available.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public NorveRel.CommonModels.OcdnaInfo OcdnaInfo { get; set; }

        /// <summary>
        /// Experiments chosen for the expression tab.
        /// </summary>
        private NorveRel.Expression.ExperimentsListModel SelectedExperiments { get; set; }

        public event EventHandler OcdnaInfoLoaded;

        /// <summary>
        /// These enum dropdowns drive the transcript view's gene-name placement, gene sort order
        /// and label visibility.
        /// </summary>
        readonly Qualara.GUI.IAnyEnumComboBox<Garvanor.Controls.TranscriptView.NameLocation> showGeneNameDropdown;
        readonly Qualara.GUI.IAnyEnumComboBox<Garvanor.Controls.TranscriptView.GeneSortStatus> geneSortDropdown;
        readonly Qualara.GUI.IAnyEnumComboBox<Garvanor.Controls.TranscriptView.LabelsVisibility> labelsVisibilityDropdown;

        /// <summary>
        /// Bold variant of the grid font. A Font holds a GDI handle, so this field owns it and has
        /// to dispose of it.
        /// </summary>
        System.Drawing.Font boldGridFont;

        /// <summary>
        /// Runs of N (unknown bases) in the sequence. They are highlighted with the poly-N legend
        /// colour in the unspliced view.
        /// </summary>
        private IList<Interval> polyN;
        /// <summary>
        /// Largest extra 5' or 3' flank accepted, at 100000 nucleotides on each side. It bounds how
        /// much extra sequence one request can fetch.
        /// </summary>
        public const int MAX_UTR_NUCS = 100000;
        /// <summary>
        /// Covers lower- and upper-case bases, other letters, digits and spaces, so measuring it
        /// gives a representative width for a monospaced sequence line.
        /// </summary>
        private const string SAMPLE_TEXT = "acgtACGTwxyz0123      ";
        /// <summary>
        /// Extra margin added to measured text sizes so that lines computed from the sample do not
        /// wrap or clip at the edge.
        /// </summary>
        private const int TEXT_FUDGE_FACTOR = 10;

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
}
