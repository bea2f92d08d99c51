/*
 * Gathers search identifiers, typed in or loaded from a file, together with a set of checked
 * subject types, and raises request or cancel events when the Find button is pressed. The
 * resolvingIds flag makes that one button act as both Find and Cancel, swapping its caption and
 * locking or unlocking the other inputs through OnResolvingIdsChanged. Once the lookup finishes,
 * the host must call IdsResolved to bring back the Find state. Whenever the checks or lines
 * change, CheckSelectedSubjectTypes decides whether Find can be clicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LandaNor.ExportEngine.UI.Controls
{
    /// <summary>
    /// Displays a text box where the user can enter IDs line by line or select a text file that contains the IDs.
    /// </summary>
    [Description("Displays a text box where the user can enter IDs line by line or select a text file that contains the IDs.")]
    public partial class ExportIdListControl : DevExpress.XtraEditors.XtraUserControl
    {
        #region Constant/Read-Only Fields

        /// <summary>
        /// The designer also uses this as the button's starting caption, and OnResolvingIdsChanged
        /// switches the caption between it and CANCEL_TEXT.
        /// </summary>
        private const string FIND_TEXT = "Find";
        private const string CANCEL_TEXT = "Cancel";

        #endregion

        #region Events

        /// <summary>
        /// Handles the resolve ids request.
        /// </summary>
        [Description("Handles the resolve ids request.")]
        public event EventHandler ResolveIdsRequested;

        /// <summary>
        /// Handles the cancel resolve ids request.
        /// </summary>
        [Description("Handles the cancel resolve ids request.")]
        public event EventHandler ResolveIdsCancelled;

        #endregion

        #region Instance Fields

        /// <summary>
        /// Set by a Find click and cleared by a Cancel click or by IdsResolved; it decides the
        /// button caption and whether the inputs are enabled.
        /// </summary>
        private bool resolvingIds;

        #endregion

        #region Properties

        /// <summary>
        /// The types of subjects to lookup IDs for.
        /// </summary>
        [Description("The types of subjects to lookup IDs for.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public NorveRel.Common.SubjectTypes SelectedSubjectTypes
        {
            get
            {
                // Starts with no flags and ORs in every checked item whose Value parses as a
                // SubjectTypes name. For example, if only the ANNOTATION and QTL items are checked
                // and both parse, the result is ANNOTATION | QTL; if nothing is checked, the
                // result is 0.
                NorveRel.Common.SubjectTypes subjects = 0;

                foreach (DevExpress.XtraEditors.Controls.CheckedListBoxItem item in this.checkedListBoxControlSubjectTypes.CheckedItems)
                {
                    // Only items whose state is fully Checked are counted.
                    if (item.CheckState == System.Windows.Forms.CheckState.Checked)
                    {
                        NorveRel.Common.SubjectTypes subjectType;
                        if (Enum.TryParse<NorveRel.Common.SubjectTypes>(item.Value.ToString(), out subjectType))
                        {
                            subjects |= subjectType;
                        }
                    }
                }

                return subjects;
            }
            set
            {
                // An item is checked when its parsed flag shares any bit with value and unchecked
                // otherwise; an item whose Value fails to parse keeps its current state.
                foreach (DevExpress.XtraEditors.Controls.CheckedListBoxItem item in this.checkedListBoxControlSubjectTypes.Items)
                {
                    NorveRel.Common.SubjectTypes subjectType;
                    if (Enum.TryParse<NorveRel.Common.SubjectTypes>(item.Value.ToString(), out subjectType))
                    {
                        if ((subjectType & value) > 0)
                        {
                            item.CheckState = System.Windows.Forms.CheckState.Checked;
                        }
                        else
                        {
                            item.CheckState = System.Windows.Forms.CheckState.Unchecked;
                        }
                    }
                }

                // Updates the Find button so it matches the check states just set.
                CheckSelectedSubjectTypes();
            }
        }

        /// <summary>
        /// The list of identifiers to lookup.
        /// </summary>
        [Description("The list of identifiers to lookup.")]
        public ICollection<string> IdentifierList
        {
            set
            {
                // A null value clears the box; empty strings are dropped and the remaining lines
                // are trimmed.
                var lines = new List<string>();
                if (value != null)
                {
                    lines.AddRange(from line in value where !string.IsNullOrEmpty(line) select line.Trim());
                }

                this.textIdList.EntryLines = lines;
            }
            get
            {
                var idList = new List<string>();
                // A trimmed line with a comma after its first character is split into trimmed
                // parts, so "A, B" gives "A" and "B"; a line whose only comma is at index 0 is
                // kept whole, and the parts are not filtered for emptiness.
                foreach (var item in from line in this.textIdList.Entries where !string.IsNullOrEmpty(line) select line.Trim())
                {
                    if (item.IndexOf(",") > 0)
                    {
                        foreach (var splitItem in from l in item.Split(',') select l.Trim())
                        {
                            idList.Add(splitItem);
                        }
                    }
                    else
                    {
                        idList.Add(item);
                    }
                }

                return idList;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ExportIdListControl()
        {
            InitializeComponent();

            // Outside design mode, sets Find's starting availability from the default checked
            // items and the starting lines.
            if (!Qualara.GUI.GuiUtils.IsDesignMode(null))
            {
                CheckSelectedSubjectTypes();
            }
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// To be called when lookup has been completed
        /// </summary>
        public void IdsResolved()
        {
            // Does nothing when no lookup is running, for example after the user has already
            // pressed Cancel, so the state is not reset twice.
            if (!this.resolvingIds)
            {
                return;
            }

            this.resolvingIds = false;
            this.OnResolvingIdsChanged();
        }

        #endregion

        #region Event Handlers

        #region Control Events

        private void buttonOpenFile_Click(object sender, EventArgs e)
        {
            string fileName;
            // The dialog is disposed before the file is handed to the text box; if the user
            // cancels, the list stays as it was.
            using (var dialog = new System.Windows.Forms.OpenFileDialog())
            {
                if (dialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                fileName = dialog.FileName;
            }

            this.textIdList.BeginOpenFile(fileName);
        }

        private void CheckSelectedSubjectTypes()
        {
            // Both conditions must hold: with two types checked and no lines, Find stays disabled.
            this.buttonFind.Enabled = this.checkedListBoxControlSubjectTypes.CheckedItemsCount > 0 && this.textIdList.EntryLines.Count > 0;
        }

        private void checkedListBoxControlSubjectTypes_ItemCheck(object sender, DevExpress.XtraEditors.Controls.ItemCheckEventArgs e)
        {
            CheckSelectedSubjectTypes();
        }

        private void buttonFind_Click(object sender, EventArgs e)
        {
            EventHandler handler;
            // The state and caption are updated before the event is raised, so subscribers already
            // see the new mode; the handler is copied to a local variable before the null check.
            if (this.resolvingIds)
            {
                this.resolvingIds = false;
                this.OnResolvingIdsChanged();
                handler = this.ResolveIdsCancelled;
            }
            else
            {
                this.resolvingIds = true;
                this.OnResolvingIdsChanged();
                handler = this.ResolveIdsRequested;
            }

            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Other Events



        /// <summary>
        /// Recomputes Find's availability whenever the text box reports that its lines changed.
        /// </summary>
        private void textIdList_LinesChanged(object sender, EventArgs e)
        {
            CheckSelectedSubjectTypes();
        }

        #endregion

        #endregion

        #region Helper Methods

        private void OnResolvingIdsChanged()
        {
            // While a lookup runs, the inputs are locked and the caption reads Cancel. The last
            // step enables the button in both modes, because EnableDisbaleControls also sets
            // buttonFind.
            if (!this.resolvingIds)
            {
                buttonFind.Text = FIND_TEXT;
                EnableDisbaleControls(true);
            }
            else
            {
                buttonFind.Text = CANCEL_TEXT;
                EnableDisbaleControls(false);
            }

            buttonFind.Enabled = true;
        }

        public void EnableDisbaleControls(bool enabled)
        {
            // The same flag is applied to all four input controls, the Find button included.
            bool resolving = enabled;
            buttonOpenFile.Enabled = textIdList.Enabled = resolving;
            checkedListBoxControlSubjectTypes.Enabled = buttonFind.Enabled = resolving;
        }

        #endregion
    }
}
