/*
 * Hosts a file list above a map-matching pane and acts as an IExternalMapView for an
 * ExternalMapMatchController. The controller given to the constructor is attached to the form, the
 * match control and the bird-eye control on Load; from then on the form reads controller state
 * whenever Update is called with flags naming what changed. Picking a file in the list goes
 * through ShowRecord, which switches the controller to that record and opens the file, and
 * UpdateProgress feeds parse results for that same file back into the controller. A record passed
 * in before it can be selected waits in nextRecord. "Show Selected Maps" closes the form and sends
 * each selected chromosome's tracks to MainForm.MapStage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.CommonModels;
using NorveRel.Files;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Repository;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using Garvanor.Controls;
using Garvanor.Controls.BirdEye;
using Garvanor.Files;
using Garvanor.Tracks;
using Qualara.Threading;
using DevExpress.XtraGrid.Views.Base;

namespace Garvanor.Forms.ExternalFile
{
    public partial class ExternalFileForm : DevExpress.XtraEditors.XtraForm, IExternalMapView
    {
        /// <summary>
        /// Built in the constructor around the message label and the Details button; Update gives
        /// it the controller's messages and whether all maps have loaded.
        /// </summary>
        private readonly FileParseMessagesController messageController;
        /// <summary>
        /// Controller passed to the constructor; only Load reads it, and FormClosing clears it so a
        /// later Load attaches nothing.
        /// </summary>
        ExternalMapMatchController nextController;
        /// <summary>
        /// Controller the form currently works with, set through the Controller property; most
        /// members do nothing while it is null.
        /// </summary>
        ExternalMapMatchController controller;
        /// <summary>
        /// Record waiting to be shown or selected in the file list; ShowRecord sets it and clears
        /// it, and Update clears it once the list manages to select it.
        /// </summary>
        FileRecordInfo nextRecord;
        IBirdEyeChromosomeFactory nextChromosomeFactory;

        private string fileName;
        private string fileLabels;

        /// <summary>
        /// Turned off during Load so that selection events raised while the file list fills and
        /// selects the pending record do not reach fileManager_SelectionChanged.
        /// </summary>
        private bool reactToSelection = true;

        /// <summary>
        /// Views are not attached here; that waits for Load, when the child controls exist and
        /// design mode can be checked.
        /// </summary>
        public ExternalFileForm(ExternalMapMatchController controller)
        {
            InitializeComponent();

            this.nextController = controller;
            this.messageController = new FileParseMessagesController(labelMessages, buttonMessageDetails, this);
        }

        /// <summary>
        /// A non-null value is stored as it is, without attaching any view; attaching happens in
        /// Load.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ExternalMapMatchController Controller
        {
            get => this.controller;
            set
            {
                if (value == null && this.controller != null)
                {
                    this.controller = null;
                    this.DetachViews();
                }
                else
                {
                    this.controller = value;
                }
            }
        }

        /// <summary>
        /// Skipped in the designer. The order below matters: views are attached before the file
        /// list gets its manager and labels, and the pending record is selected while selection
        /// events are muted.
        /// </summary>
        private void MapSetMatchForm_Load(object sender, EventArgs e)
        {
            if (GuiUtils.IsDesignMode(this))
            {
                return;
            }

            if (nextController != null)
            {
                // Update, run by the attaching below, may clear the pending record once the list
                // holds it, so the record is kept here and shown after; selection events are muted
                // from here, as the file list fills once it has its manager.
                FileRecordInfo pending = nextRecord;
                this.reactToSelection = false;
                nextController.AttachView(this);
                nextController.AttachView(this.mapSetMatchControl);
                this.mapSetMatchControl.TreeModel = nextController.TreeModel;

                nextController.AttachView(this.birdEyeChromControl);

                fileManager.ExternalFileManager = nextController.ExternalFileManager;

                // Applied here because the FileLabels setter forwards to the list only while a
                // controller is set.
                fileManager.FileLabels = this.fileLabels;

                if (pending != null)
                {
                    // Selecting while muted keeps SelectionChanged from calling ShowRecord itself;
                    // the record is shown explicitly below with the factory saved earlier.
                    fileManager.SelectRecord(pending.Record);
                }

                this.reactToSelection = true;

                if (pending != null)
                {
                    ShowRecord(pending, nextChromosomeFactory);
                }
            }
        }


        /// <summary>
        /// The ExternalFileItems flags this view handles, joined with bitwise OR; Update tests the
        /// same flags in the value it receives.
        /// </summary>
        public ExternalFileItems SupportedItems => ExternalFileItems.BestMatches |
                                                    ExternalFileItems.AllMatches |
                                                    ExternalFileItems.SelectedMaps |
                                                    ExternalFileItems.Messages |
                                                    ExternalFileItems.ParseResult |
                                                    ExternalFileItems.Chromosomes |
                                                    ExternalFileItems.Busy;

        /// <summary>
        /// Forwards to the controller; reads give null and writes are dropped while no controller
        /// is set.
        /// </summary>
        public IExternalFileRecord Record
        {
            get
            {
                if (this.controller != null)
                {
                    return this.controller.Record;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (this.controller != null)
                {
                    this.controller.Record = value;
                }
            }
        }

        /// <summary>
        /// Sets the title to "Open File", adding ": " and the name when the name is neither null
        /// nor empty; Clear passes "" and so leaves just "Open File".
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FileName
        {
            get => this.fileName;
            set
            {
                this.fileName = value;
                this.Text = "Open File";
                if (!String.IsNullOrEmpty(this.fileName))
                {
                    mapSetMatchControl.NewMapSetTreeNode = "Unlinked Data";
                    this.Text += ": " + this.fileName;
                }
            }
        }

        /// <summary>
        /// An equal value is ignored. A new value reaches the file list at once only while a
        /// controller is set; otherwise Load applies it.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FileLabels
        {
            get => this.fileLabels;
            set
            {
                if (this.fileLabels != value)
                {
                    this.fileLabels = value;
                    if (this.controller != null)
                    {
                        fileManager.FileLabels = this.fileLabels;
                    }
                }
            }
        }


        /// <summary>
        /// Drops the pending controller and detaches all three views from the current one.
        /// </summary>
        void ExternalFileForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            nextController = null;
            DetachViews();
        }

        /// <summary>
        /// Values are read before Close, since closing runs FormClosing, which detaches the views.
        /// </summary>
        private void buttonShowMaps_Click(object sender, EventArgs e)
        {
            if (this.Controller == null)
            {
                return;
            }

            var maps = this.Controller.SelectedMaps;
            IExternalFileRecord record = this.Controller.Record;
            var fileManager = this.Controller.ExternalFileManager;
            // Without a record, fixed names are used for the map set and for tracks that have no
            // name or file.
            string fileName = (record == null) ? "BedGraph" : record.FileName;
            string filePath = (record == null) ? "ExternalPath" : record.FilePath;


            // The track-direction dialog appears only when some marker map is bidirectional;
            // Cancel returns before the form closes, and otherwise its choice is applied to every
            // marker map below.
            var hasBiDirectional = maps.OfType<BirdEyeMarkers>().Any(markerMap => markerMap.IsBiDirectional);
            var biDir = false;

            if (hasBiDirectional)
            {
                var trackSelectionDlg = new MarkerTrackSelection
                {
                    // Default selection
                    BiDir = Garvanor.Properties.Settings.Default.DefaultBiDirectionalMarkers
                };
                if (trackSelectionDlg.ShowDialog() == DialogResult.Cancel)
                {
                    return;
                }
                biDir = trackSelectionDlg.BiDir;
            }

            Close();

            foreach (var chromosome in maps)
            {
                if (chromosome is BirdEyeMarkers markerMap)
                {
                    markerMap.IsBiDirectional = biDir;
                }
                var tracks = chromosome.CreateTrackModels();
                // grab these guys since the chromosome is going to get totally gutted (model is nulled out)

                foreach (var trackModel in tracks)
                {
                    // Only empty fields are filled. A file change subscription is made only for
                    // tracks whose name was unset, and only when both a record and a manager
                    // exist.
                    if (trackModel.OriginalFileName == null)
                    {
                        trackModel.OriginalFileName = filePath;
                    }
                    if (trackModel.TrackInfo.Name == null)
                    {
                        trackModel.TrackInfo.Name = fileName;
                        if (record != null && fileManager != null)
                        {
                            fileManager.SubscribeFile(record.FilePath, trackModel.HandleExternalFileChanged);
                        }
                    }
                }

                var minx = chromosome.MapSpan.Start;
                var maxx = chromosome.MapSpan.End;
                var span = Math.Abs(maxx - minx);

                // A zero-length span becomes 10 so the padded range is never empty. Example: Start
                // 100, End 200 gives span 100 and range 95 to 205; Start = End = 50 gives 49.5 to
                // 50.5.
                if (span == 0)
                {
                    span = 10;
                }

                // add in 10% padding
                IntervalD mapRange = new IntervalD(Math.Min(minx, maxx) - (span * 0.05), Math.Max(minx, maxx) + (span * 0.05));

                // The map is pinned on the stage before it is shown with its tracks and range.
                var mapId = chromosome.Map.MapId;
                MainForm.MapStage.SetMapPinned(mapId, true);

                MapItem map = new MapItem(mapId, chromosome.Name)
                {
                    MapSet = new MapSetItem()
                    {
                        MapSetId = Garvanor.Controls.MapStage.MANUAL_MAP_SET_ID,
                        Accession = filePath,
                        DisplayName = fileName,
                        DistanceUnit = chromosome.DistanceUnit
                    },
                    Start = mapRange.Start,
                    End = mapRange.End,
                };

                MainForm.MapStage.ShowExternalMap(map, tracks, mapRange);
            }
        }

        /// <summary>
        /// Does nothing while hidden, so the Checked = false in HideMarkerColorControls has no
        /// effect on the maps. Otherwise it sets the flag on every marker map and redraws.
        /// </summary>
        private void autoColorCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (!autoColorCheckbox.Visible)
            {
                return;
            }

            var autoColor = autoColorCheckbox.Checked;
            foreach (var map in this.birdEyeChromControl.AllMaps)
            {
                if (map is BirdEyeMarkers markerMap)
                {
                    markerMap.AutoColorMarkers = autoColor;
                }
            }
            birdEyeChromControl.Refresh();
        }

        /// <summary>
        /// Called by the controller with the items that changed. Some parts run on every call and
        /// others only when their flag is set.
        /// </summary>
        public void Update(ExternalFileItems updatedItems)
        {
            var result = Controller.ParseResult;
            IList<ExternalMapInfo> mapData = result?.ExternalMaps;
            IList<BirdEyeChromosome> chroms = Controller.SelectedMaps;

            // Marker color helpers
            var hasMaps = mapData != null && mapData.Count > 0;

            // Avoid enabling until all maps are complete... which helps focus UI on AllMapsLoaded completion.
            this.buttonShowMaps.Enabled = ((chroms != null) && (chroms.Count > 0)) && hasMaps && Controller.AllMapsLoaded;

            // Messages are copied only when SelectedMaps or Messages changed, but the
            // parsing-complete state is updated on every call.
            if ((updatedItems & (ExternalFileItems.SelectedMaps | ExternalFileItems.Messages)) > 0)
            {
                this.messageController.Messages = Controller.Messages;
            }
            this.messageController.ParsingComplete = Controller.AllMapsLoaded;

            if ((updatedItems & ExternalFileItems.Busy) != 0)
            {
                this.spinnerChromsBusy.Visible = Controller.Busy;
            }

     
            // Retries selecting the pending record on each update and clears it once the file list
            // holds and selects it.
            if (nextRecord != null && fileManager.SelectRecord(nextRecord.Record))
            {
                nextRecord = null;
            }

            // "No Matches" shows when a valid map set is selected and its best-match list exists
            // but is empty; the bird-eye control is hidden while it shows.
            this.labelNoMatches.Visible = Controller.SelectedMapSetId.IsValid && Controller.BestMatches != null && Controller.BestMatches.Count == 0;
            this.birdEyeChromControl.Visible = !this.labelNoMatches.Visible;

            // Map set selection and matching stay enabled only when there is no parse result or
            // the result names no map set.
            var showMapOptions = result == null || result.MapSetId == null;
            this.mapSetMatchControl.EnableMapSetSelection = showMapOptions;
            this.mapSetMatchControl.EnableMapMatching = showMapOptions;

            // Example: one marker map with a colored mapping shows the checkbox disabled and the
            // "color info" label; marker maps without colors show the checkbox enabled and hide
            // the label; no marker maps hides both.
            if (hasMaps)
            {
                if ((updatedItems & ExternalFileItems.SelectedMaps) > 0)
                {
                    var markerMapsPresent = mapData.Any(m => m is ExternalMarkerMapInfo);
                    var markerMapsWithColors = markerMapsPresent && mapData.OfType<ExternalMarkerMapInfo>().Any(mm => mm.Mappings.Any(mapping => mapping.Color != null));
                    this.autoColorCheckbox.Visible = markerMapsPresent;
                    this.autoColorCheckbox.Enabled = !markerMapsWithColors;
                    this.labelColorsPresent.Visible = markerMapsPresent && markerMapsWithColors;
                }
            }
            else
            {
                HideMarkerColorControls();
            }
        }

        /// <summary>
        /// Visible goes false before Checked changes, so autoColorCheckbox_CheckedChanged returns
        /// early.
        /// </summary>
        private void HideMarkerColorControls()
        {
            this.autoColorCheckbox.Visible = false;
            this.autoColorCheckbox.Checked = false;
            this.labelColorsPresent.Visible = false;
        }


        /// <summary>
        /// This function is called after a new record in external file list has finished
        /// parsing so our UI can swing to it.
        /// </summary>
        public void ShowRecord(FileRecordInfo record, IBirdEyeChromosomeFactory chromosomeFactory)
        {
            // Saved first, so a record passed in before a controller exists stays pending for Load
            // to show.
            this.nextRecord = record;
            this.nextChromosomeFactory = chromosomeFactory;

            if (this.controller == null)
            {
                return;
            }

            this.FileName = record.Record.FileName;

            HideMarkerColorControls();

            if (this.nextRecord == null)
            {
                return;
            }

            // The controller takes the record with its parse result, progress and chromosome
            // factory.
            controller.SwitchTo(nextRecord.Record, record.ParseResult, record.Progress, chromosomeFactory);

            if (this.fileManager.SelectRecord(record.Record))
            {
                this.nextRecord = null;
            }
            
            // The lower pane is enabled, and the pending record and factory are cleared even if
            // the file list could not select the record.
            this.splitterFileManager.Panel2.Enabled = true;
            this.nextRecord = null;
            this.nextChromosomeFactory = null;
        }

        /// <summary>
        /// Resets the title to "Open File", hides the color controls and switches the controller to
        /// no record.
        /// </summary>
        void Clear()
        {
            this.FileName = "";
            HideMarkerColorControls();
            if (Controller != null)
            {
                Controller.SwitchTo(null, null, null, null);
            }
        }

        public sealed override string Text
        {
            get => base.Text;
            set => base.Text = value;
        }

        /// <summary>
        /// Detaches in reverse order of attaching; does nothing while no controller is set.
        /// </summary>
        void DetachViews()
        {
            if (this.controller != null)
            {
                this.controller.DetachView(mapSetMatchControl);
                this.controller.DetachView(this.birdEyeChromControl);
                this.controller.DetachView(this);
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// An empty selection clears the view. Selecting the file already on show, compared by
        /// path, does nothing, so it is not parsed again. Otherwise the importer registered for the
        /// record's label is used as the chromosome factory; "as" gives null when it is not one,
        /// and the file is opened after the switch.
        /// </summary>
        private void fileManager_SelectionChanged(object sender, EventArgs e)
        {
            if (this.controller == null || !this.reactToSelection)
            {
                return;
            }

            FileRecordInfo r = fileManager.GetSelectedRecord();
            if (r == null)
            {
                Clear();
            }
            else if (Record == null || !object.Equals(r.Record.FilePath, Record.FilePath))
            {
                var fm = fileManager.ExternalFileManager;
                ShowRecord(r, fm.GetImporterByLabel(r.Label) as IBirdEyeChromosomeFactory);
                fm.Open(r.Record.FilePath, true);
            }
        }

        public void UpdateProgress(IExternalFileRecord record, ProgressInfo progress, ParsedMapFileResult result,
            FileRecordEventArgs.EventType flags)
        {
            // Progress for any file other than the one on show is ignored, as is progress that
            // arrives while no record is on show.
            if (Controller == null || Record == null || !object.Equals(Record.FilePath, record.FilePath))
            {
                return;
            }

            // With a result, the record and result are stored and progress is dropped once the
            // result is complete; without one only progress changes.
            if (result != null)
            {
                Controller.Record = record;
                Controller.ParseResult = result;
                Controller.Progress = result.IsComplete ? null : progress;
            }
            else
            {
                Controller.Progress = progress;
            }
        }


        /// <summary>
        /// Disposes the designer container, then the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lets the controller enable or disable the whole form through the interface.
        /// </summary>
        bool IMapViewBase.Enabled
        {
            set
            {
                base.Enabled = value;
            }
        }

    }
}
