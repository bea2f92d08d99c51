using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using NorveRel.Blast;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tree;
using TorleNex.Common;
using TorleNex.ErrorMessageController;
using DevExpress.XtraEditors;
using Garvanor.Blast;
using Garvanor.Controls;
using Garvanor.Files;
using Garvanor.IoC;
using Qualara.Blast;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;

namespace Garvanor.Forms.BlastRun {
    /// <summary>
    /// This form displays blast processing results for an external blast file.
    /// </summary>
    [Description("Displays external blast file processing results based on the type of blast (nucleotide or protein) once the external blast has been provided and a map set selected.")]
    public partial class ExternalBlastProcessingForm : XtraForm {
        /// <summary>
        /// Returns the tree model for the reference (label) map set selection control
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMapSetTreeModel TreeModel {
            // Wraps the tree control's model; the setter skips reassignment when the same instance
            // is passed so the control is not reset needlessly.
            get { return mapSetTreeControl.Model; }
            set {
                if (mapSetTreeControl.Model != value) {
                    mapSetTreeControl.Model = value;
                }
            }
        }

        /// <summary>
        /// Hides/shows the spinner control
        /// </summary>
        [Description("Whether or not the spinner control is visible.")]
        public bool SpinnerVisible {
            get { return spinner.Visible; }
            set { spinner.Visible = value; }
        }

        /// <summary>
        /// Returns false if any HSP set name in the external blast starts with a numeric id or if the 
        /// external blast has not yet been provided, otherwise it returns true.
        /// </summary>
        [Description("Returns false if all the names of HSP sets in the external blast are numeric or if the " +
                     "external blast has not yet been provided, otherwise it returns true.")]
        public bool IsBlastFormatFriendly { get; set; }

        #region Private Members

        private BlastResultMeta _blastResultMeta;
        private BlastResultData _blastResult;
        private readonly Dictionary<string, string> hspSetNameReplacements = new Dictionary<string, string>();
        private readonly string blastFilePath;
        protected readonly ExternalFileManager externalFileManager;
        private ExternalBlastProcessor externalBlastProcessor;
        private readonly ErrorMessageController errorMessageController;

        #endregion Private Members

        /// <summary>
        /// Public constructor which performs view initialization and sets the external blast file path and the
        /// external file manager.
        /// </summary>
        /// <param name="blastFilePath">The external blast result file path</param>
        /// <param name="externalFileManager">Manages external blast result or hsp set files, for
        /// now we preload this with the blast file that we're processing.</param>
        public ExternalBlastProcessingForm(string blastFilePath, 
                          ExternalFileManager externalFileManager) {
            InitializeComponent();
            // Errors raised while processing are shown through the hyperlink label in the bottom
            // row, and the label opens a titled error dialog with an advanced option.
            errorMessageController = new ErrorMessageController(new TorleNex.Common.DevExpressHyperLinkLabel(hyperlinkLabelControlErrors), this, true) { 
                FormTitle = "Error Processing External Blast",
                ShowAdvancedCheckbox = true
            };
            this.externalFileManager = externalFileManager;
            this.blastFilePath = blastFilePath;
        }

        #region Public Methods
        /// <summary>
        /// Stores the blast result, checks its HSP set names for numeric ids and either shows the
        /// processing user interface for the blast or, if the blast is not format friendly, shows
        /// the blast results form straight away and closes this form.
        /// </summary>
        /// <param name="blastResultData">a blast result - could be partially or fully populated</param>
        /// <param name="blastRawResult">the raw result from processing a blast search</param>
        public void SetBlastResult(BlastResultData blastResultData, string blastRawResult) {
            // Must be called before the user can select a map set, because the selection handler
            // treats a null result as "nothing to process" and leaves the view button disabled.
            _blastResult = blastResultData;
            _blastResultMeta = new BlastResultMeta();
            _blastResultMeta.InitializeFromData(_blastResult);
            // Only the first blast in the list is examined; an empty or null list marks the file
            // as not format friendly and skips the processor setup.
            Qualara.Blast.Blast blast = _blastResult?.BlastList?.FirstOrDefault();

            if (blast == null) {
                IsBlastFormatFriendly = false;

            } else {
                IsBlastFormatFriendly = true;

                // We check each HSP set name to see if they have numeric IDs....
                // If they do, we track the original ID, and then replace the name
                // with the actual hsp set name so we can rename our blast results
                // when we import the external blast.
                foreach (BlastHspSet hspSet in blast.HspSetList) {
                    string hspSetName = string.Empty;

                    // Check for numeric names, if they exist
                    IsBlastFormatFriendly = !ExternalBlastProcessorHelper.DoesHspSetNameStartWithNumericId(
                                                                            hspSet.Name, out hspSetName) 
                                            && IsBlastFormatFriendly;

                    // The name is overwritten with whatever the helper returned through its out
                    // parameter, for friendly and unfriendly names alike.
                    hspSet.Name = hspSetName;
                }
            }

            if (IsBlastFormatFriendly) {
                // The processor is only created for friendly blasts; the selection handler
                // dereferences it, so it relies on selection never happening on the unfriendly
                // path, which closes the form straight away.
                externalBlastProcessor = ExternalBlastProcessorHelper.CreateExternalBlastProcessingFactory(blast);

                externalBlastProcessor.ExternalBlastProcessingCompleteHandler +=
                    this.externalBlastProcessor_ExternalBlastProcessingCompleteHandler;

                // This factory method prepares the UI that we pass into this form...
                Control controlUserInterface = externalBlastProcessor.ShowUserInterface();

                if (controlUserInterface != null) {
                    controlUserInterface.Dock = DockStyle.Fill;
                    // The map set group is put back to two columns here, so calling this again
                    // after a run without a processing view restores the split layout.
                    tableLayoutMain.SetColumnSpan(groupControlMapSet, 2);
                    groupControlBlastProcessingResults.Show();

                    // This little song and dance allows us to add the label alignment control to our form
                    // while allowing the factory object to handle the business logic
                    groupControlBlastProcessingResults.Controls.Clear();
                    groupControlBlastProcessingResults.Controls.Add(controlUserInterface);
                } else {
                    groupControlBlastProcessingResults.Hide();
                    // Without a processing view the map set tree spans all four columns and the
                    // form shrinks to 60% of its width, e.g. 653 becomes 392.
                    tableLayoutMain.SetColumnSpan(groupControlMapSet, 4);
                    this.Width = (int)Math.Round(this.Width*.6);
                }
                return;
            }  

            // The unfriendly path bypasses map set selection and sets DialogResult to OK so the
            // closed handler keeps the blast file that the results form is shown for.
            DialogResult = DialogResult.OK;
            ShowBlastResultsForm();
            Close();
        }

        #endregion

        #region Private Form Event Methods

        /// <summary>
        /// The model is built on Load rather than in the constructor and starts with an invalid id,
        /// so no map set is preselected.
        /// </summary>
        private void ExternalBlastProcessingForm_Load(object sender, EventArgs e) {
            // NOTE: We removed multiseries maps from label options because blast results should
            // only be relevant to single series maps.......
            GarvanorMapSetTreeModel localMapSetTreeModel =
                new GarvanorMapSetTreeModel(this) {
                    ExcludedMapTypes = new[] {
                        MapType.Mt_Multiseries_Special
                    },
                    MapDao = Hades.Get<IMapDao>(),
                    TreeStore = Hades.Get<TreeStore>(),
                    SelectedMapSetId = NumId.INVALID_ID
                };
            TreeModel = localMapSetTreeModel;
        }

        /// <summary>
        /// Sets hspSetNameReplacements to empty and passes the selected map set to the tree model
        /// and the external blast processor when a map set is selected in the map set selection control.
        /// </summary>
        /// <param name="sender">Reference name map selection control</param>
        /// <param name="e">Event arguments containing information about the selected reference name map</param>
        private void mapSetTreeControl_MapSetSelected(object sender, MapSetTreeItemSelectedEventArgs e) {

            // A non-map-set node or an invalid id disables the view button; a valid selection does
            // not enable it here, which is left to the processor's completion handler.
            if (_blastResult == null || !e.IsMapSet || !e.MapSetId.IsValid) {
                buttonShowBlastResults.Enabled = false;
                return;
            }

            // Replacements from the previously selected map set are discarded so names are not
            // mixed between map sets.
            hspSetNameReplacements.Clear();

            TreeModel.SelectedMapSetId = e.MapSetId;
            externalBlastProcessor.MapSetId = e.MapSetId;
        }

        /// <summary>
        /// Sets the dialog result to OK, shows the blast results form and closes the form.
        /// </summary>
        /// <param name="sender">view blast results button object</param>
        /// <param name="e">Event arguments</param>
        private void buttonShowBlastResults_Click(object sender, EventArgs e) {
            // OK must be set before Close; the closed handler deletes the blast file for any other
            // result.
            DialogResult = DialogResult.OK;
            ShowBlastResultsForm();
            Close();
        }

        /// <summary>
        /// If the dialog result is not ok then the external blast file is removed from the system.
        /// </summary>
        /// <param name="sender">parent object</param>
        /// <param name="e">form closed event args</param>
        private void ExternalBlastProcessingForm_FormClosed(object sender, FormClosedEventArgs e) {
            // Every close that is not OK deletes the file, including the Close button, the Escape
            // key and the window's close box.
            if (DialogResult != DialogResult.OK) {
                externalFileManager.RemoveFile(blastFilePath);
            }
        }

        /// <summary>
        /// Sets the dialog result to cancel and closes the form.
        /// </summary>
        /// <param name="sender">cancel button object</param>
        /// <param name="e">Event arguments</param>
        private void buttonCancel_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        /// <summary>
        /// Takes the processor's HSP set name replacements for the selected map set and shows its
        /// error, if any; the results can be viewed whenever replacements came back.
        /// </summary>
        private void externalBlastProcessor_ExternalBlastProcessingCompleteHandler(ExternalBlastProcessingResults processingResults) {
            errorMessageController.ClearErrors();
            var error = processingResults.ExternalBlastProcessingError;
            if (!string.IsNullOrEmpty(error.ErrorCode)) {
                errorMessageController.AddError(new SimpleErrorMessage(error.ErrorCode, error.ErrorMessage));
            }

            hspSetNameReplacements.Clear();
            if (processingResults.HspSetNameReplacements != null) {
                foreach (var kvp in processingResults.HspSetNameReplacements) {
                    hspSetNameReplacements[kvp.Key] = kvp.Value;
                }
            }
            buttonShowBlastResults.Enabled = processingResults.HspSetNameReplacements != null;
        }
        #endregion

        private void ShowBlastResultsForm() {
            // The parser is built from the current replacement map, so it reflects whatever map
            // set was last selected.
            MapNameSeqHeaderParser mapNameSeqHeaderParser =
                new MapNameSeqHeaderParser(hspSetNameReplacements);

            var blastResultsFormExLauncher = Hades.Get<BlastResultsFormExLauncher>();
            blastResultsFormExLauncher.ShowRealTimeBlast(
                new ShowBlastResultsFormExArgs(
                    _blastResult, 
                    _blastResultMeta, 
                    blastFilePath, 
                    mapNameSeqHeaderParser, 
                    IsBlastFormatFriendly,
                    MainForm.MainFormInstance,
                    true));
        }
    }
}
