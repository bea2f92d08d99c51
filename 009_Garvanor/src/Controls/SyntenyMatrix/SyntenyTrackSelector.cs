/*
 * A user control that pairs a map set tree with a track dropdown and publishes the chosen map set
 * and track through TrackSelectionChanged. Picking a map set first publishes a selection with no
 * track, disables the dropdown and starts a track load through a single-task executor. When the
 * load completes, the dropdown is rebuilt, filtered by IncludedTrackTypes, and any pending track
 * name from the Selection setter is re-selected; the resulting selection is then published. The
 * handleEvents flag stays false while the control changes the tree or dropdown itself, so its
 * handlers do not republish mid-update. The small picture box shows a spinner while loading and
 * otherwise the icon for the selected track's type.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tree;
using TorleNex.Common;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using LandaNor;
using Garvanor.Controls.MultiMap;
using Garvanor.IoC;
using Garvanor.Properties;
using Key = NorveRel.Tree.TreeStore.TrackNamesKey;

namespace Garvanor.Controls.SyntenyMatrix {
    /// <summary>
    /// Displays the track tree at the top, and a track selection combo box at the bottom
    /// </summary>
    [Description("Displays the track tree at the top, and a track selection combo box at the bottom")]
    public partial class SyntenyTrackSelector : DevExpress.XtraEditors.XtraUserControl {
        /// <summary>
        /// Input for one track load: the key pairs the map set id with the requested track types,
        /// and the map set name travels with it.
        /// </summary>
        internal struct LoadTracksArgs {
            public readonly Key Key;
            public readonly string MapSetName;

            public LoadTracksArgs(Qualara.Db.NumId mapSetId, string mapSetName, TrackType[] trackTypes) {
                Key = new Key(mapSetId, trackTypes);
                MapSetName = mapSetName;
            }
        }

        /// <summary>
        /// Values double as indices into the icons collection, which the constructor fills in the
        /// same order: Markers 0, Genes 1. Unknown is 2, for which no image exists.
        /// </summary>
        internal enum TrackTypeIcon { Markers, Genes, Unknown }

        /// <summary>
        /// Only physical and genetic maps are offered in the tree.
        /// </summary>
        private static readonly MapType[] MAP_TYPES = { MapType.Physical, MapType.Genetic };

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public TreeStore TreeStore { get; set; }

        /// <summary>
        /// Loads the track infos for a map set and passes the list to the completion callback set
        /// up in the constructor.
        /// </summary>
        private readonly Qualara.Threading.SingleTaskExecutor<LoadTracksArgs, System.Collections.Generic.IList<TrackInfo>> loadTracksExecutor;

        /// <summary>
        /// The selection last published through TrackSelectionChanged.
        /// </summary>
        private SyntenyTrackSelection _selection;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public SyntenyTrackSelection Selection {
            get => _selection;
            // Equal values are ignored. The value is stored both as current and as pending, so
            // that once tracks for its map set load, RebuildTrackItems can select the requested
            // track name.
            set {
                if (Equals(_selection, value)) {
                    return;
                }

                _selection = value;
                _nextSelection = value;
                mapSetTree.SelectMapSet(value.MapSetId);
            }
        }

        /// <summary>
        /// Pending selection whose track name should be selected once matching tracks are loaded;
        /// reset to default after it has been applied.
        /// </summary>
        private SyntenyTrackSelection _nextSelection;

        /// <summary>
        /// Unfiltered items from the last load; null when nothing has been loaded or the list was
        /// cleared.
        /// </summary>
        private System.Collections.Generic.IList<TrackDropdownItem> loadedTracks;

        private readonly ImageCollection icons;

        /// <summary>
        /// When non-null (the spinner during a load), this image is shown in place of the
        /// track-type icon.
        /// </summary>
        private System.Drawing.Image overrideImage;

        private System.Collections.Generic.IList<TrackType> _includedTrackTypes;

        private bool handleEvents;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public System.Collections.Generic.IList<TrackType> IncludedTrackTypes {
            get => _includedTrackTypes;
            set {
                // A null list and an empty list both mean no filter, so switching between them
                // does nothing; an unchanged set of elements also skips the rebuild.
                if ((_includedTrackTypes?.Count ?? 0) == 0) {
                    if ((value?.Count ?? 0) == 0) {
                        return;
                    }
                }

                if (Qualara.Common.QualaraUtil.ContainsSameElements(_includedTrackTypes, value)) {
                    return;
                }

                _includedTrackTypes = value;
                RebuildTrackItems();
            }
        }

        [Description("The label for the first column in the tree; will always be visible on top of the view")]
        [DefaultValue("Map Set")]
        public string MainLabel {
            get => mapSetTree.MainLabel;
            set => mapSetTree.MainLabel = value;
        }

        [Description("Fires when track selection has changed.")]
        public event EventHandler<SyntenyTrackChangedEventArgs> TrackSelectionChanged;

        public SyntenyTrackSelector()
        {
            InitializeComponent();
            comboBoxTrack.Properties.View.OptionsView.ShowIndicator = false;
            overrideImage = null;

            icons = new ImageCollection();
            icons.AddImage(Resources.markerIcon);
            icons.AddImage(Resources.geneIcon);
            repositoryItemIcon.SmallImages = icons;
            repositoryItemIcon.Items.Add("Markers", (int)TrackTypeIcon.Markers, (int)TrackTypeIcon.Markers);
            repositoryItemIcon.Items.Add("Genes", (int)TrackTypeIcon.Genes, (int)TrackTypeIcon.Genes);

            // In design mode, dependency wiring, the map filter and the loader are skipped, so
            // loadTracksExecutor stays null.
            if (Qualara.GUI.GuiUtils.IsDesignMode(this)) {
                return;
            }

            // Must run before any load, because the executor's query reads TreeStore.
            Hades.AutoWire(this);

            mapSetTree.FilterMaps(MAP_TYPES, null);
            _selection = SyntenyTrackSelection.EMPTY;
            handleEvents = true;

            // The first delegate queries distinct track infos. The second applies the result with
            // events suppressed and publishes the resulting selection once. The third shows the
            // spinner while busy (b is true) and restores the track icon afterwards.
            loadTracksExecutor = new Qualara.Threading.SingleTaskExecutor<LoadTracksArgs, System.Collections.Generic.IList<TrackInfo>>(
                a => TreeStore.GetDistinctTrackInfos(a.Key.MapSetId, a.Key.TrackTypes).ToList(),
                (a, r) => {
                    handleEvents = false;
                    try {
                        // A null result leaves loadedTracks null, so the rebuild empties the
                        // dropdown.
                        loadedTracks = r?.Select(t => new TrackDropdownItem(t.Name, TrackTypeFromString(t.TrackType))).ToList();
                        RebuildTrackItems();
                        comboBoxTrack.Enabled = true;
                        // With no argument, this keeps the current map set and takes whatever
                        // track the rebuild left selected.
                        HandleTrackSelectionChanged();
                    }
                    finally {
                        handleEvents = true;
                    }
                },
                b => {
                    overrideImage = b ? Resources.spinner_small : null;
                    SetMainIcon();
                }, this) { AlwaysExecute = true };
        }

        private void RebuildTrackItems()
        {
            // A pending track name wins. Without one, the name currently selected in the dropdown
            // is kept, so refiltering keeps the user's choice when it passes the filter. For
            // example, with only Genes included, a selected marker track is not found and the
            // dropdown is cleared.
            bool trackNameConflicts = !string.IsNullOrEmpty(_nextSelection.TrackName);
            string selectedTrackName = trackNameConflicts
                    ? _nextSelection.TrackName
                    : ((TrackDropdownItem)comboBoxTrack.GetSelectedDataRow())?.TrackName
                ;
            var filteredTracks = loadedTracks;
            if (filteredTracks != null && _includedTrackTypes != null && _includedTrackTypes.Count > 0) {
                filteredTracks = filteredTracks
                   .Where(it => _includedTrackTypes.Contains(it.TrackType))
                   .ToList();
            }
            comboBoxTrack.Properties.DataSource = filteredTracks;

            if (filteredTracks != null) {
                comboBoxTrack.Properties.AutoHeight = true;

                TrackDropdownItem newItem = null;
                if (selectedTrackName != null) {
                    newItem = filteredTracks.FirstOrDefault(it => Equals(it.TrackName, selectedTrackName));
                }
                if (newItem != null) {
                    comboBoxTrack.EditValue = newItem;
                    // The pending selection is used up only once the published map set matches it;
                    // otherwise it stays pending.
                    if(trackNameConflicts && Equals(_selection.MapSetId, _nextSelection.MapSetId)) {
                        _nextSelection = default(SyntenyTrackSelection);
                    }
                }
                else {
                    comboBoxTrack.EditValue = null;
                }
            }
            else {
                comboBoxTrack.EditValue = null;
            }
        }

        /// <summary>
        /// Dropping the loaded tracks empties the dropdown, and the icon is refreshed afterwards.
        /// </summary>
        private void ClearItems()
        {
            loadedTracks = null;
            RebuildTrackItems();
            SetMainIcon();
        }

        private void mapSetTree_MapSetSelected(object sender, MapSetTreeItemSelectedEventArgs e)
        {
            if (!handleEvents) {
                return;
            }
            // The dropdown stays disabled until the load's completion callback enables it again.
            comboBoxTrack.Enabled = false;

            handleEvents = false;
            try {
                // Publishes the new map set at once with no track, so listeners see the change
                // before the tracks arrive.
                HandleTrackSelectionChanged(new SyntenyTrackSelection(e.MapSetId, e.DisplayText, null));

                // An invalid id loads nothing: the spinner is dropped and the dropdown is emptied.
                if (e.MapSetId.IsValid) {
                    loadTracksExecutor.Execute(
                        new LoadTracksArgs(e.MapSetId, e.DisplayText, MultiMapUtils.ALL_MULTI_MAP_TRACKS),
                        true
                    );
                }
                else {
                    overrideImage = null;
                    ClearItems();
                }
            }
            finally {
                handleEvents = true;
            }
        }

        private void comboBoxTrack_EditValueChanged(object sender, EventArgs e)
        {
            // The icon is refreshed even while events are suppressed, so changes made by the
            // control still update it.
            SetMainIcon();

            if (!handleEvents) {
                return;
            }
            HandleTrackSelectionChanged();
        }

        /// <summary>
        /// With no argument, the selection keeps the current map set and takes the dropdown's
        /// track. The event fires only when the result differs from _selection, so repeated calls
        /// publish once.
        /// </summary>
        private void HandleTrackSelectionChanged(SyntenyTrackSelection? newSelection = default(SyntenyTrackSelection?))
        {
            if (!newSelection.HasValue) {
                newSelection = new SyntenyTrackSelection(_selection.MapSetId, _selection.MapSetName, GetSelectedTrack());
            }

            if (!Equals(_selection, newSelection.Value)) {
                _selection = newSelection.Value;
                TrackSelectionChanged?.Invoke(this, new SyntenyTrackChangedEventArgs(_selection));
            }
        }

        private void SetMainIcon()
        {
            // The spinner takes priority over the track icon.
            if (overrideImage != null) {
                spinnerTracks.Image = overrideImage;
                spinnerTracks.Visible = true;
                return;
            }

            TrackDropdownItem it = GetSelectedTrack();
            if (it == null) {
                spinnerTracks.Visible = false;
                return;
            }

            int iconIndex = GetIconIndex(it.TrackType);
            // Unknown (index 2) lies beyond the two images, so the box stays visible but shows no
            // image.
            if (iconIndex >= 0 && iconIndex < icons.Images.Count) {
                spinnerTracks.Image = icons.Images[iconIndex];
            }
            else {
                spinnerTracks.Image = null;
            }
            spinnerTracks.Visible = true;
        }

        /// <summary>
        /// EditValue can hold the item itself or a string key, which starts out empty as set in the
        /// designer. A non-empty string is matched by name against the unfiltered loadedTracks.
        /// </summary>
        private TrackDropdownItem GetSelectedTrack()
        {
            object editValue = comboBoxTrack.EditValue;
            if (editValue == null) {
                return null;
            }

            if (editValue is TrackDropdownItem dropdownItem) {
                return dropdownItem;
            }

            var editString = editValue.ToString();
            if (string.IsNullOrEmpty(editString)) {
                return null;
            }
            return loadedTracks?.FirstOrDefault(t => Equals(t.TrackName, editString));
        }

        internal static int GetIconIndex(TrackType trackType)
        {
            // If a type counts as both a marker track and an annotation track, the marker icon is
            // used.
            if (MultiMapUtils.IsMarkerTrack(trackType)) {
                return (int)TrackTypeIcon.Markers;
            }

            if (MultiMapUtils.IsAnnotTrack(trackType)) {
                return (int)TrackTypeIcon.Genes;
            }

            return (int)TrackTypeIcon.Unknown;
        }

        /// <summary>
        /// Before the popup opens, this hides the row indicator, sizes the popup through GridUtils
        /// with 20 as the argument and fits the columns to their content. The popup is never
        /// cancelled.
        /// </summary>
        private void comboBoxTrack_QueryPopUp(object sender, CancelEventArgs e)
        {
            var r = comboBoxTrack.Properties;
            r.View.OptionsView.ShowIndicator = false;
            GridUtils.AutoSetPopupHeight(comboBoxTrack, 20);
            r.View.BestFitColumns(true);
            e.Cancel = false;
        }
    }
}
