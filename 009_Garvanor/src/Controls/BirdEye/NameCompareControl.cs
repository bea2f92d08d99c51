/*
 * Shows two prefix lists side by side: the database map names and the external contig names from
 * the controller's `NameComparisonModel`. `Update` reloads the model when match, criteria, map set
 * or parse data change, and shows or hides the spinner on `Busy` changes. When the user edits a
 * prefix in either list, `PrefixChangeHandler` is raised and both current prefixes are pushed to
 * `MatchingController.UpdatePrefixes`. This is suppressed through `canFireEvent` while the `Model`
 * setter repopulates the lists, and the "Hide Prefix" box switches prefix display in both lists.
 */
using System;
using System.ComponentModel;
using Qualara.GUI;
using DevExpress.XtraEditors;

namespace Garvanor.Controls.BirdEye {
    [Description("Displays a list of map names (or map accessions) from database and a list of contig names from external files, with prefix respectively. ")]
    public partial class NameCompareControl : XtraUserControl, IEditableMapView {

        [Description("Fired when prefix of external names is edited in UI.")]
        public event EventHandler PrefixChangeHandler;
        /// <summary>
        /// Shared empty array used to clear both lists when the model is null.
        /// </summary>
        private static readonly string[] EMPTY_MAPS = new string[0];

        /// <summary>
        /// False while the lists are being filled from a model, so the prefix changes that filling
        /// causes are not reported.
        /// </summary>
        private bool canFireEvent;
        private NameComparisonModel model;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MapMatchingController MatchingController { get; set; }

        public ExternalFileItems SupportedItems {
            get {
                var items = ExternalFileItems.BestMatches |
                            ExternalFileItems.MatchCriteria |
                            ExternalFileItems.SelectedMapSet |
                            ExternalFileItems.ParseResult |
                            ExternalFileItems.Busy;
                return items;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public NameComparisonModel Model {
            get => model;
            // Saves and restores the previous flag instead of setting it back to true, so a
            // suppression already in effect outside this setter is kept. A null model clears both
            // labels and both lists.
            set {
                model = value;
                var oldFirePrefix = canFireEvent;
                canFireEvent = false;
                if (value == null) {
                    MapSetName = "";
                    ExternalFileName = "";
                    prefixControlMapNames.UpdateList(EMPTY_MAPS, "");
                    prefixControlExternalNames.UpdateList(EMPTY_MAPS, "");
                } else {
                    MapSetName = value.InternalMaps.Title;
                    ExternalFileName = value.ExternalContigs.Title;
                    prefixControlMapNames.UpdateList(value.InternalMaps.MapNames, value.InternalMaps.Prefix);
                    prefixControlExternalNames.UpdateList(value.ExternalContigs.MapNames, value.ExternalContigs.Prefix);
                }
                canFireEvent = oldFirePrefix;
            }
        }

        public string MapSetName {
            get => prefixControlMapNames.Label;
            set => prefixControlMapNames.Label = value;
        }

        public string ExternalFileName {
            get => prefixControlExternalNames.Label;
            set => prefixControlExternalNames.Label = value;
        }

        public string MapNamePrefix => prefixControlMapNames.CurrentPrefix;

        public string ExternalPrefix => prefixControlExternalNames.CurrentPrefix;

        public NameCompareControl()
        {
            InitializeComponent();
            spinner.AutoCenter = true;
            spinner.Spinner.SpinnerRotated += spinner_Rotated;
            canFireEvent = true;
            // Setting this from its default runs `checkEditHidePrefix_CheckedChanged`, so both
            // lists start with prefixes hidden.
            checkEditHidePrefix.Checked = true;
            // Both lists share one handler, so an edit in either one reports both prefixes.
            prefixControlMapNames.PrefexChangeEvent += ExternalNames_PrefixChange;
            prefixControlExternalNames.PrefexChangeEvent += ExternalNames_PrefixChange;
            spinner.Visible = false;
        }

        /// <summary>
        /// On each spinner rotation, the two lists and the layout panel are repainted.
        /// </summary>
        private void spinner_Rotated(object sender, EventArgs e) {
            prefixControlExternalNames.Refresh();
            prefixControlMapNames.Refresh();
            tableLayoutNames.Refresh();
        }

        private void ExternalNames_PrefixChange(object sender, EventArgs e) {
            if (PrefixChangeHandler != null && canFireEvent) {
                PrefixChangeHandler(sender, e);
            }
            if (MatchingController != null && canFireEvent) {
                // The external prefix is passed first and the map name prefix second.
                MatchingController.UpdatePrefixes(ExternalPrefix, MapNamePrefix);
            }
        }

        private void HidePrefix(bool hide) {
            prefixControlMapNames.SetShowPrefix(!hide);
            prefixControlExternalNames.SetShowPrefix(!hide);
        }

        private void checkEditHidePrefix_CheckedChanged(object sender, EventArgs e) {
            HidePrefix(checkEditHidePrefix.Checked);
        }

        /// <summary>
        /// A `Busy`-only update toggles the spinner without reloading the model. Nothing happens
        /// when there is no controller or no comparison model, even for `Busy`.
        /// </summary>
        public void Update(ExternalFileItems updatedItems) {
            if ((updatedItems & SupportedItems) <= 0) return;
            if (MatchingController == null || MatchingController.NameComparisonModel == null) {
                return;
            }
            if ((updatedItems & (ExternalFileItems.BestMatches | ExternalFileItems.MatchCriteria | ExternalFileItems.SelectedMapSet | ExternalFileItems.ParseResult)) > 0) {
                Model = MatchingController.NameComparisonModel;
            }
            if ((updatedItems & ExternalFileItems.Busy) != 0) {
                spinner.Visible = MatchingController.Busy;
            }
        }

        bool IMapViewBase.Enabled {
            set { Enabled = value; }
        }
    }
}
