/*
 * Shows a window for one translation region: an annotation strip, the SNPs for each lane, a ramp
 * control that links the two, and a per-lane protein translation with the lane names drawn beside
 * it. The constructor builds a SnpTranslationModel from the track's tile provider and region,
 * restores the saved display options, initialises the child controls, and starts background loads
 * for the region sequence and, when needed, the translation code. Their completion handlers write
 * into the model and raise TranslationChanged, which redraws every part. The form registers with
 * the SnpController as a view and acts as its own SNP lane manager, so lanes added or removed
 * there appear in both the SNP and translation controls. Clicking a SNP runs a BackgroundWorker
 * that scrolls the translation in steps until the clicked transcript coordinate is centred.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.DataStore;
using NorveRel.Plate;
using NorveRel.Sequence;
using DevExpress.XtraEditors;
using Garvanor.Controls;
using Garvanor.Controls.NGS;
using Garvanor.Elements.Balloon.BalloonContainer;
using Garvanor.Elements.Bitmaps;
using Garvanor.Elements.SnpTranslation;
using Garvanor.IoC;
using Garvanor.Tiles;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Annot;
using Garvanor.Tracks.Snp;
using LandaNor.Balloon;

namespace Garvanor.Forms {
	/// <summary>
	/// Serves as the controller's ISnpChromView and as its own ILaneManager for SNP lanes; the
	/// coverage and association lane managers are null.
	/// </summary>
	public class SnpTranslationForm : XtraForm, ISnpChromView, ILaneManager {
		private const int MAX_ANNOT_BOX_H = 100;
		private static Control panelOptions;
		private static Control showOptionsButton;
		private const int PREFERRED_SNP_BOX_H = 300;
		/// <summary>
		/// RemoveLane ignores this id, so the base lane cannot be removed through the lane manager.
		/// </summary>
		internal static readonly NumId BASE_LANE_ID = new NumId(-2);
		/// <summary>
		/// Sets the number of animation steps for a SNP scroll, and DoWork also sleeps this many
		/// milliseconds per step, so a scroll takes roughly 20 × 20 = 400 ms.
		/// </summary>
		private const int N_BLOWS = 20;
		public readonly SnpTranslationModel Model;
		public Control balloonControl;
		public readonly CollapseBalloonContainer CollapseBalloonContainer;
		private readonly SingleTaskExecutor<LoadSeqArgs, SequenceFragment> loadSeqExecutor;
		private readonly SingleTaskExecutor<TranslationCodeArgs, int> loadTranslationCodeExecutor;
		private readonly TransparentSpinnerOverlay loadSpinner;
		private readonly ITileViewPort tileViewPort;
		/// <summary>
		/// The clicked position and lane are stored so loadSeq_complete can select that SNP once
		/// the sequence has arrived.
		/// </summary>
		private readonly int initialClickedPos;
		private readonly NumId initialClickedLaneId;

		public SnpTranslationForm(Interval translationRegion, IList<GeneCoordsInfo> annots, SnpTrackModel trackModel, NumId clickedLaneId, int clickedPos, string directSeq = null) {
			InitializeComponent();
			SequenceStore = Hades.Get<SequenceStore>(this);
			PlateStore = Hades.Get<PlateStore>(this);
			PropertyStore = Hades.Get<PropertyStore>(this);

			ChromModel = trackModel.SnpChromModel;
			Key = trackModel.Key;
			loadSpinner = GuiUtils.CreateSpinnerOverlay(snpTranSnpControl);
			loadSpinner.DoubleBuffered = false;
			balloonControl = new DoubleBufferedPanel() { Visible = false };
			balloonControl.Paint += BalloonControl_Paint;
			CollapseBalloonContainer = new CollapseBalloonContainer {
				Parent = balloonControl
			};
			Controls.Add(balloonControl);
			splitContainer1.SendToBack();

			// annots.First() throws on an empty list, so callers must pass at least one
			// annotation.
			Model = new SnpTranslationModel(trackModel.TileProvider, translationRegion) {
				SelectedAnnot = annots.First().Annot
			};

			// Options are restored before the child controls are initialised, so those controls
			// start with the saved settings.
			UpdateModelWithOptions();
			var annotTrackModels = trackModel.MapModel
				.GetTrackModels()
				.Where(tm => tm.TrackType == TrackType.ANNOT_TRACK)
				.Cast<AnnotTrackModel>()
				.ToList();
			snpAnnotPanel.Init(annots, this);
			snpTranSnpControl.Init(Model, this, annotTrackModels);
			snpRampControl.Init(this);
			snpTranTranslationControl.Init(Model);
			splitContainer3.Height = snpTranTranslationControl.Height;


			// The handler is subscribed before the first OnTranslationChanged call, so that call
			// already triggers a full redraw.
			Model.TranslationChanged += model_TranslationChanged;
			Model.OnTranslationChanged();
			Model.OffsetChanged += model_OffsetChanged;

			// If the map already has its translation table, the code is copied at once; otherwise
			// it is loaded in the background, and the completion handler sets it and raises the
			// event again.
			if (trackModel.MapModel.IsTranslationTableLoaded()) {
				Model.TranslationCode = trackModel.MapModel.TranslationCode;
			} else {
				loadTranslationCodeExecutor = new SingleTaskExecutor<TranslationCodeArgs, int>(
					loadTranslationCode_execute, loadTranslationCode_complete, loadSpinner, this, null);
				loadTranslationCodeExecutor.Execute(new TranslationCodeArgs(trackModel.MapModel.MapId));
			}

			snpTranSnpControl.SnpClicked += snpTranSnpControl_SnpClicked;

			initialClickedPos = clickedPos;
			initialClickedLaneId = clickedLaneId;

			// This view port is disposed in FormClosing.
			tileViewPort = Model.TileProvider.CreateViewPort(Model.TranslationRegion);

			Controller = trackModel.Controller;
			// Paired with DetachView in FormClosing; while attached, the controller can call
			// AddLane, RemoveLane and RefreshView.
			Controller.AttachView(this);

			// Add Options controls
			panelOptions = new DoubleBufferedPanel()
			{
				Parent = panelLaneList,
				Visible = true,
				AutoSize = true,
				Height = 40,
				Location = new Point(0, 80),
			};

			panelLaneList.Controls.Add(panelOptions);

			showOptionsButton = new SimpleButton()
			{
				Parent = panelOptions,
				Text = "Options...",
				Location = new Point(0, 0),
			};

			showOptionsButton.Click += ShowOptionsButton_Click;

			// The sequence load starts last because its completion handler uses snpTranSnpControl
			// and the stored initial click.
			loadSeqExecutor = new SingleTaskExecutor<LoadSeqArgs, SequenceFragment>(
				loadSeq_execute, loadSeq_complete, loadSpinner, this, null);
			loadSeqExecutor.Execute(new LoadSeqArgs(ChromModel.MapId, translationRegion, Model.SelectedAnnot, directSeq));
		}

		private void ShowOptionsButton_Click(object sender, EventArgs e) {
			// The options dialog receives the current flags and this form, so it can start from
			// the model's present state.
			using (var frm = new SnpTranslationOptionsForm(this, Model.HideUselessSwitcher, Model.HideUselessSnps, Model.ShowFullSampleNames, Model.HighlightPhaseSet)) {
				frm.ShowDialog();
			}
		}

		public object Key { get; private set; }

		public SnpController Controller { private get; set; }

		public SnpChromModel ChromModel { get; private set; }

		public SnpRenderOptions SnpRenderOptions { private get; set; }

		public void ArrangeLanes(IList<NumId> orderedLaneIds) {
			snpTranSnpControl.ArrangeLanes(orderedLaneIds);
			snpTranTranslationControl.ArrangeLanes(orderedLaneIds);
		}

		public SequenceStore SequenceStore { get; set; }

		public ILaneManager SnpLaneManager => this;

		public ILaneManager CoverageLaneManager => null;

		public ILaneManager AssociationLaneManager => null;

		public bool AlwaysActive => true;
		public PlateStore PlateStore { get; set; }
		public PropertyStore PropertyStore { get; set; }

		private void SnpTranslationForm_FormClosing(object sender, FormClosingEventArgs e) {
			loadSeqExecutor.Cancel();
			tileViewPort.Dispose();
			Controller.DetachView(this);
		}

		public void RefreshView() {
			snpTranSnpControl.Refresh();
			snpTranTranslationControl.Refresh();
		}

		public void AddLane(SnpChromLaneModel laneModel) {
			// The lane is added to the model first, and the lane model it returns is passed to
			// both controls, so all three hold the same lanes.
			var snpLaneModel = this.Model.AddLane(laneModel.Name, laneModel.DnaLibId, laneModel.FullName);
			this.snpTranSnpControl.AddLane(snpLaneModel);
			this.snpTranTranslationControl.AddLane(snpLaneModel);
		}

		public void RemoveLane(NumId laneId) {
			if (laneId == BASE_LANE_ID) {
				return;
			}
			Model.RemoveLane(laneId);
			this.snpTranSnpControl.RemoveLane(laneId);
			this.snpTranTranslationControl.RemoveLane(laneId);
		}

		public IEnumerable<NumId> LaneIds() {
			return Model.TranLanes.Keys;
		}

		/// <summary>
		/// These ILaneManager members do nothing, and GetLaneBitmapStack returns null, because the
		/// lanes are drawn by the child controls.
		/// </summary>
		public void InvalidateLaneBitmap(NumId laneId) { }

		public BitmapStack GetLaneBitmapStack(NumId laneId) {
			return null;
		}

		/// <summary>
		/// Redraws the whole view whatever the lane id.
		/// </summary>
		public void RefreshLane(NumId laneId) {
			RefreshView();
		}

		public void Clear() { }

		/// <summary>
		/// Also loads the cDNA methods into the model; when DirectSeq is given, it becomes the
		/// fragment and the store is not asked for the region's DNA.
		/// </summary>
		private SequenceFragment loadSeq_execute(LoadSeqArgs a) {
			Model.CdnaMethods = PlateStore.LoadCdnaMethods();
			if (a.DirectSeq == null) {
				return SequenceStore.GetDnaFragment(a.MapId, a.TranslationRegion);
			} else {
				return new SequenceFragment(a.DirectSeq);
			}
		}

		/// <summary>
		/// The sequence must be in the model before UpdateSnps, and the redraw follows both;
		/// SelectSnp then selects the clicked SNP if one lies within SNP_POS_TOLERANCE of the
		/// clicked position.
		/// </summary>
		private void loadSeq_complete(LoadSeqArgs a, SequenceFragment seq) {
			Model.RegionSequence = seq.Sequence;
			Model.UpdateSnps();
			Model.OnTranslationChanged(false);

			snpTranSnpControl.SelectSnp(initialClickedPos, initialClickedLaneId, SNP_POS_TOLERANCE);
		}

		private int loadTranslationCode_execute(TranslationCodeArgs a) {
			return PropertyStore.GetMapTranslationCode(a.MapId);
		}

		private void loadTranslationCode_complete(TranslationCodeArgs a, int translationCode) {
			Model.TranslationCode = translationCode;
			Model.OnTranslationChanged();
		}


		/// <summary>
		/// Each label is drawn at the Y position reported by the translation control, using the
		/// full or short name depending on the ShowFullSampleNames option.
		/// </summary>
		private void panelLaneList_Paint(object sender, PaintEventArgs e) {
			var g = e.Graphics;

			var namesToShow = snpTranTranslationControl.GetNamesToShow();
			foreach (var genoLabel in namesToShow) {
				g.DrawString(Model.ShowFullSampleNames ? genoLabel.FullName : genoLabel.Name, Globals.FontLabelBold,
					Brushes.Black, 2, genoLabel.Y);
			}
		}

		private readonly int RIGHT_PADDING = 25;
		private BackgroundWorker snpScrollWorker;
		/// <summary>
		/// A scroll that is still running is cancelled and dropped, so only one worker moves
		/// OffsetX at a time.
		/// </summary>
		private void snpTranSnpControl_SnpClicked(object sender, SnpClickedEventArgs e) {
			if (snpScrollWorker != null && snpScrollWorker.IsBusy == true) {
				snpScrollWorker.CancelAsync();
				snpScrollWorker = null;
			}

			snpScrollWorker = new BackgroundWorker {
				WorkerReportsProgress = true,
				WorkerSupportsCancellation = true
			};
			snpScrollWorker.DoWork += snpScrollWorker_DoWork;
			snpScrollWorker.ProgressChanged += snpScrollWorker_ProgressChanged;
			snpScrollWorker.RunWorkerCompleted += snpScrollWorker_RunWorkerCompleted;

			snpScrollWorker.RunWorkerAsync(e);
		}

		/// <summary>
		/// Reports steps 0 to N_BLOWS − 1, each carrying the click arguments; if cancelled, it
		/// returns before setting Result, so the completed handler gets null and skips the final
		/// snap.
		/// </summary>
		private void snpScrollWorker_DoWork(object sender, DoWorkEventArgs e) {
			var worker = sender as BackgroundWorker;
			if (worker != null) {
				for (var i = 0; i < N_BLOWS; i++) {
					if (worker.CancellationPending) {
						return;
					}

					worker.ReportProgress(i, e.Argument);
					Thread.Sleep(N_BLOWS);
				}
			}
			e.Result = e.Argument;
		}

		private const int SNP_POS_TOLERANCE = 100;
		/// <summary>
		/// Step 0 works out the target: the transcript coordinate of the clicked SNP in the
		/// selected lane, the offset that centres it, and the per-step increment; for example,
		/// going from 0 to −400 gives −20 per step over 20 steps.
		/// </summary>
		private void snpScrollWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			var eventArgs = (SnpClickedEventArgs)e.UserState;
			if (e.ProgressPercentage == 0) {
				var translatedSnpLaneModel = snpTranTranslationControl.GetPanelById(eventArgs.LaneId);
				if (translatedSnpLaneModel != null) {
					//calculate offsets
					var transcriptCoord = Model.SelectedLane.GetSnpByPos(eventArgs.NucPos).TranscriptCoord;
					Model.ElementWithHighlightedSnp = translatedSnpLaneModel;
					SnpTranslationElement.HighligtedClickedPosition = transcriptCoord;
					eventArgs.OffsetX = translatedSnpLaneModel.CalculateOffsetToShowTranscriptCoordInTheMiddle(transcriptCoord);
					eventArgs.OffsetIncrement = (eventArgs.OffsetX - Model.OffsetX) / N_BLOWS;
				}
			}
			Model.OffsetX += eventArgs.OffsetIncrement;
			Invalidate();
		}

		/// <summary>
		/// Sets the exact target offset, so any remainder left by the step division is absorbed.
		/// </summary>
		private void snpScrollWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			var snpClickedEventArgs = e.Result as SnpClickedEventArgs;
			if (snpClickedEventArgs != null) {
				Model.OffsetX = snpClickedEventArgs.OffsetX;
				snpTranTranslationControl.Invalidate();
			}
		}

		/// <summary>
		/// Only a full change hides the allele switchers; ramps are recalculated before the
		/// refreshes so they draw against current positions.
		/// </summary>
		private void model_TranslationChanged(object sender, TranslationEventArgs e) {
			if (e.FullChanged) {
				HideAllelesSwitchers();
			}
			RecalculateRamps();
			snpTranSnpControl.Refresh();
			snpRampControl.Refresh();
			snpTranTranslationControl.Refresh();
			Refresh();
		}

		public void HideAllelesSwitchers() {
			snpTranTranslationControl.HideAllelesPanels();
		}

		/// <summary>
		/// Uses the annotation panel width minus RIGHT_PADDING and 150 px; for example, a width of
		/// 1175 and a region length of 1000 gives 1.0 pixel per nucleotide.
		/// </summary>
		public void RecalculateScale() {
			if (snpAnnotPanel != null && Model != null && Model.TranslationRegion != null)
				Model.PixPerNuc = (double)(snpAnnotPanel.Width - RIGHT_PADDING - 150) / Model.TranslationRegion.Length;
		}

		public SnpTranAnnotControl GetAnnotPanel => snpAnnotPanel;

		private void UpdateModelWithOptions() {
			using (var frm = new SnpTranslationOptionsForm()) {
				frm.RestoreData();
				Model.HideUselessSwitcher = frm.HideSwitcher;
				Model.HideUselessSnps = frm.HideHomeSnps;
				Model.ShowFullSampleNames = frm.ShowFullName;
				Model.HighlightPhaseSet = frm.HighlightPhaseSet;
			}
		}

		/// <summary>
		/// The SNP box is capped at PREFERRED_SNP_BOX_H with a 5 px gap before the ramp, and the
		/// annotation row is capped at MAX_ANNOT_BOX_H.
		/// </summary>
		private void SnpTranslationForm_SizeChanged(object sender, EventArgs e) {
			var sh = Math.Min(snpTranSnpControl.Height, PREFERRED_SNP_BOX_H);
			splitContainerSnpRamp.SplitterDistance = sh + 5;
			tableLayoutPanel1.RowStyles[0].Height = Math.Min(MAX_ANNOT_BOX_H, snpAnnotPanel.Height);
			RecalculateScale();
			Invalidate();
		}

		/// <summary>
		/// Each transcript coordinate takes 8 px; for example, nucPos 10, OffsetX −40 and
		/// CommonLeft 20 give an X of 60.
		/// </summary>
		public int FromTranscriptCoordToScreenX(int nucPos) {
			return nucPos * 8 + Model.OffsetX + SnpTranslationElement.CommonLeft;
		}

		private void model_OffsetChanged(object sender, EventArgs e) {
			RecalculateRamps();
			snpRampControl.Refresh();
			snpTranTranslationControl.Refresh();
		}

		/// <summary>
		/// Moving the splitter changes the left edge of the translation panel, which the ramps are
		/// calculated from.
		/// </summary>
		private void splitContainer3_SplitterMoved(object sender, SplitterEventArgs e) {
			model_OffsetChanged(null, EventArgs.Empty);
			snpRampControl.Invalidate();
		}

		/// <summary>
		/// Keeps the split container exactly as tall as the translation control.
		/// </summary>
		private void snpTranTranslationControl_SizeChanged(object sender, EventArgs e) {
			splitContainer3.Height = snpTranTranslationControl.Height;
		}

		public void RecalculateRamps() {
			snpRampControl.CalcXforTranslation(splitContainer3.SplitterDistance);
		}

		/// <summary>
		/// Measured in the split container's pixels: from the splitter distance to the right edge
		/// of Panel2.
		/// </summary>
		public Interval TranslationVisibleRegion => new Interval(splitContainer3.SplitterDistance, splitContainer3.SplitterDistance + splitContainer3.Panel2.Width);

		/// <summary>
		/// Called with no balloon to hide it; otherwise the location, given relative to
		/// snpTranSnpControl, is shifted into form coordinates by adding that control's position
		/// and the SNP/ramp container's top.
		/// </summary>
		public void UpdateSnpTranSnpControlBalloon(Balloon balloon = null, Point location = new Point()) {
			if (balloon == null) {
				balloonControl.Visible = false;
			} else {
				balloonControl.Visible = true;
				CollapseBalloonContainer.Balloon = balloon;

				var left = snpTranSnpControl.Location.X + location.X;
				var top = splitContainerSnpRamp.Location.Y + snpTranSnpControl.Location.Y + location.Y;
				balloonControl.Location = new Point(left, top);
			}
			Refresh();
		}

		/// <summary>
		/// The panel is resized to the balloon's dirty rectangle after rendering, so the new size
		/// takes effect on the next paint.
		/// </summary>
		private void BalloonControl_Paint(object sender, PaintEventArgs e) {
			CollapseBalloonContainer.Render(e);
			if (CollapseBalloonContainer.Balloon != null) {
				balloonControl.Width = CollapseBalloonContainer.Balloon.DirtyRect.Width - 8;
				balloonControl.Height = CollapseBalloonContainer.Balloon.DirtyRect.Height - 11;
			}
		}

		private IContainer components = null;
		private SplitContainer splitContainer1;
		private SnpTranAnnotControl snpAnnotPanel;
		private SnpTranSnpControl snpTranSnpControl;
		private TableLayoutPanel tableLayoutPanel1;
		private Panel panel3;
		private SnpTranTranslationControl snpTranTranslationControl;
		private SplitContainer splitContainerSnpRamp;
		private SnpRampControl snpRampControl;
		private NoScrollToControlPanelXtra panelSnpTranslation;
		private SplitContainer splitContainer3;
		private DoubleBufferedPanel panelLaneList;
		private Button buttonCancel;
		private NoScrollToControlPanelXtra noScrollToControlPanelXtra1;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets up the layout: the top half stacks the annotation strip over the SNP/ramp split,
		/// and the bottom half puts the lane-name panel beside the translation control.
		/// </summary>
		private void InitializeComponent() {
			this.splitContainer1 = new SplitContainer();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.snpAnnotPanel = new SnpTranAnnotControl();
			this.splitContainerSnpRamp = new SplitContainer();
			this.noScrollToControlPanelXtra1 = new NoScrollToControlPanelXtra();
			this.snpTranSnpControl = new SnpTranSnpControl();
			this.snpRampControl = new SnpRampControl();
			this.buttonCancel = new Button();
			this.panel3 = new Panel();
			this.panelSnpTranslation = new NoScrollToControlPanelXtra();
			this.splitContainer3 = new SplitContainer();
			this.panelLaneList = new DoubleBufferedPanel();
			this.snpTranTranslationControl = new SnpTranTranslationControl();
			((ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			((ISupportInitialize)(this.splitContainerSnpRamp)).BeginInit();
			this.splitContainerSnpRamp.Panel1.SuspendLayout();
			this.splitContainerSnpRamp.Panel2.SuspendLayout();
			this.splitContainerSnpRamp.SuspendLayout();
			this.noScrollToControlPanelXtra1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panelSnpTranslation.SuspendLayout();
			((ISupportInitialize)(this.splitContainer3)).BeginInit();
			this.splitContainer3.Panel1.SuspendLayout();
			this.splitContainer3.Panel2.SuspendLayout();
			this.splitContainer3.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.BackColor = SystemColors.Control;
			this.splitContainer1.BorderStyle = BorderStyle.FixedSingle;
			this.splitContainer1.Dock = DockStyle.Fill;
			this.splitContainer1.Location = new Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = Orientation.Horizontal;
			this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel1);
			this.splitContainer1.Panel2.Controls.Add(this.panel3);
			this.splitContainer1.Size = new Size(1146, 767);
			this.splitContainer1.SplitterDistance = 424;
			this.splitContainer1.TabIndex = 0;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoScroll = true;
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.snpAnnotPanel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.splitContainerSnpRamp, 0, 1);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new Size(1144, 422);
			this.tableLayoutPanel1.TabIndex = 2;
			// 
			// snpAnnotPanel
			// 
			this.snpAnnotPanel.BorderStyle = BorderStyle.FixedSingle;
			this.snpAnnotPanel.Dock = DockStyle.Fill;
			this.snpAnnotPanel.Location = new Point(3, 4);
			this.snpAnnotPanel.Margin = new Padding(3, 4, 3, 4);
			this.snpAnnotPanel.Name = "snpAnnotPanel";
			this.snpAnnotPanel.Size = new Size(1138, 94);
			this.snpAnnotPanel.TabIndex = 0;
			// 
			// splitContainerSnpRamp
			// 
			this.splitContainerSnpRamp.BorderStyle = BorderStyle.Fixed3D;
			this.splitContainerSnpRamp.Dock = DockStyle.Fill;
			this.splitContainerSnpRamp.Location = new Point(3, 105);
			this.splitContainerSnpRamp.Name = "splitContainerSnpRamp";
			this.splitContainerSnpRamp.Orientation = Orientation.Horizontal;
			this.splitContainerSnpRamp.Panel1.Controls.Add(this.noScrollToControlPanelXtra1);
			this.splitContainerSnpRamp.Panel2.Controls.Add(this.snpRampControl);
			this.splitContainerSnpRamp.Panel2.Controls.Add(this.buttonCancel);
			this.splitContainerSnpRamp.Panel2MinSize = 50;
			this.splitContainerSnpRamp.Size = new Size(1138, 314);
			this.splitContainerSnpRamp.SplitterDistance = 151;
			this.splitContainerSnpRamp.TabIndex = 4;
			// 
			// noScrollToControlPanelXtra1
			// 
			this.noScrollToControlPanelXtra1.AlwaysScrollActiveControlIntoView = false;
			this.noScrollToControlPanelXtra1.Controls.Add(this.snpTranSnpControl);
			this.noScrollToControlPanelXtra1.Dock = DockStyle.Fill;
			this.noScrollToControlPanelXtra1.Location = new Point(0, 0);
			this.noScrollToControlPanelXtra1.Margin = new Padding(3, 2, 3, 2);
			this.noScrollToControlPanelXtra1.Name = "noScrollToControlPanelXtra1";
			this.noScrollToControlPanelXtra1.Size = new Size(1134, 147);
			this.noScrollToControlPanelXtra1.TabIndex = 2;
			// 
			// snpTranSnpControl
			// 
			this.snpTranSnpControl.BorderStyle = BorderStyle.FixedSingle;
			this.snpTranSnpControl.Dock = DockStyle.Top;
			this.snpTranSnpControl.Location = new Point(0, 0);
			this.snpTranSnpControl.Margin = new Padding(4, 4, 4, 4);
			this.snpTranSnpControl.Name = "snpTranSnpControl";
			this.snpTranSnpControl.Size = new Size(1134, 95);
			this.snpTranSnpControl.TabIndex = 1;
			// 
			// snpRampControl
			// 
			this.snpRampControl.BackColor = SystemColors.Control;
			this.snpRampControl.BorderStyle = BorderStyle.FixedSingle;
			this.snpRampControl.Dock = DockStyle.Fill;
			this.snpRampControl.Location = new Point(0, 0);
			this.snpRampControl.Margin = new Padding(5, 0, 23, 0);
			this.snpRampControl.MinimumSize = new Size(2, 50);
			this.snpRampControl.Name = "snpRampControl";
			this.snpRampControl.Size = new Size(1134, 155);
			this.snpRampControl.TabIndex = 3;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = AnchorStyles.None;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(840, 74);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Close";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// panel3
			// 
			this.panel3.BackColor = SystemColors.Control;
			this.panel3.Controls.Add(this.panelSnpTranslation);
			this.panel3.Dock = DockStyle.Fill;
			this.panel3.Location = new Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new Size(1144, 337);
			this.panel3.TabIndex = 1;
			// 
			// panelSnpTranslation
			// 
			this.panelSnpTranslation.AlwaysScrollActiveControlIntoView = false;
			this.panelSnpTranslation.Controls.Add(this.splitContainer3);
			this.panelSnpTranslation.Dock = DockStyle.Fill;
			this.panelSnpTranslation.Location = new Point(0, 0);
			this.panelSnpTranslation.Name = "panelSnpTranslation";
			this.panelSnpTranslation.Size = new Size(1144, 337);
			this.panelSnpTranslation.TabIndex = 1;
			// 
			// splitContainer3
			// 
			this.splitContainer3.BorderStyle = BorderStyle.Fixed3D;
			this.splitContainer3.Dock = DockStyle.Top;
			this.splitContainer3.Location = new Point(0, 0);
			this.splitContainer3.Name = "splitContainer3";
			this.splitContainer3.Panel1.BackColor = Color.LightGray;
			this.splitContainer3.Panel1.Controls.Add(this.panelLaneList);
			this.splitContainer3.Panel2.Controls.Add(this.snpTranTranslationControl);
			this.splitContainer3.Size = new Size(1144, 266);
			this.splitContainer3.SplitterDistance = 111;
			this.splitContainer3.TabIndex = 2;
			this.splitContainer3.SplitterMoved += new SplitterEventHandler(this.splitContainer3_SplitterMoved);
			// 
			// panelLaneList
			// 
			this.panelLaneList.Dock = DockStyle.Fill;
			this.panelLaneList.Location = new Point(0, 0);
			this.panelLaneList.Name = "panelLaneList";
			this.panelLaneList.Size = new Size(107, 262);
			this.panelLaneList.TabIndex = 0;
			this.panelLaneList.Paint += new PaintEventHandler(this.panelLaneList_Paint);
			// 
			// snpTranTranslationControl
			// 
			this.snpTranTranslationControl.BackColor = SystemColors.Control;
			this.snpTranTranslationControl.Dock = DockStyle.Top;
			this.snpTranTranslationControl.Location = new Point(0, 0);
			this.snpTranTranslationControl.Margin = new Padding(4, 4, 4, 4);
			this.snpTranTranslationControl.Name = "snpTranTranslationControl";
			this.snpTranTranslationControl.Size = new Size(1025, 150);
			this.snpTranTranslationControl.TabIndex = 0;
			this.snpTranTranslationControl.SizeChanged += new EventHandler(this.snpTranTranslationControl_SizeChanged);
			// 
			// SnpTranslationForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(1146, 767);
			this.Controls.Add(this.splitContainer1);
			this.DoubleBuffered = true;
			this.Name = "SnpTranslationForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Snp Translation";
			this.WindowState = FormWindowState.Maximized;
			this.FormClosing += new FormClosingEventHandler(this.SnpTranslationForm_FormClosing);
			this.SizeChanged += new EventHandler(this.SnpTranslationForm_SizeChanged);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.splitContainerSnpRamp.Panel1.ResumeLayout(false);
			this.splitContainerSnpRamp.Panel2.ResumeLayout(false);
			((ISupportInitialize)(this.splitContainerSnpRamp)).EndInit();
			this.splitContainerSnpRamp.ResumeLayout(false);
			this.noScrollToControlPanelXtra1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panelSnpTranslation.ResumeLayout(false);
			this.splitContainer3.Panel1.ResumeLayout(false);
			this.splitContainer3.Panel2.ResumeLayout(false);
			((ISupportInitialize)(this.splitContainer3)).EndInit();
			this.splitContainer3.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
