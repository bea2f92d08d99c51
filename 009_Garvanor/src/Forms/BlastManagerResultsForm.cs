/*
 * Lists the saved BLAST results from the injected BlastResultsController in a grid and lets the
 * user open or delete one. Each result meta is wrapped in BlastResultMetaGridWrapper so the grid
 * can read display columns by property name. On Shown the form builds the columns, fills the grid
 * from the controller's current list, subscribes to the controller's two events and asks for an
 * asynchronous list reload; FormClosing removes both subscriptions. Opening a result sets
 * blastLoadRequested and starts an asynchronous load, and only a BlastDataLoaded event arriving
 * while that flag is set launches the results form and closes this dialog with OK.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Threading;
using NorveRel.Blast;
using TorleNex.ErrorMessageController;
using JetBrains.Annotations;
using Garvanor.Controls.Blast;
using Garvanor.Forms.BlastRun;
using Garvanor.IoC;
using QuickSearchGrid = Qualara.GUI.QuickSearchGrid;

namespace Garvanor.Forms
{
    public partial class BlastManagerResultsForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// The grid reads these properties by the string names given in
        /// InitGridAndAttachToController ("CreationDateLabel", "QuerySingleLine", "Subject",
        /// "HSPs", "Parameters", and "CreationDate"/"Query" for tooltips), so renaming one breaks
        /// its column.
        /// </summary>
        private sealed class BlastResultMetaGridWrapper
        {
            [NotNull]
            public BlastResultMeta BlastResultMeta { get; private set; }

            public string Query { get { return BlastResultMeta.GetQuery(); } }

            private string _queryString;
            private string _querySingleLineString;
            public string QuerySingleLine
            {
                get
                {
                    // Built on first read and cached for the wrapper's lifetime, so later changes
                    // to Queries are not reflected until the grid gets new wrappers.
                    if (_querySingleLineString == null)
                    {
                        // Each entry becomes ">key value" (or just "value" when the key is empty)
                        // with newlines removed, and entries are joined by ", ". With null Queries
                        // the join gets an empty sequence.
                        _querySingleLineString = string.Join(", ",
                            BlastResultMeta.Queries?.Select(kv => (kv.Key.Length > 0 ? ">" + kv.Key + " " : "") + kv.Value.Replace("\n", "")) ?? Enumerable.Empty<string>());
                    }

                    return _querySingleLineString;
                }
            }

            public string CreationDateLabel
            {
                get
                {
                    // A temporary result shows "Last result" in place of its date; ordering is
                    // unaffected because grid_Sort compares CreationTime for this column.
                    if (BlastResultMeta.Temporary)
                    {
                        return "Last result";
                    }

                    return CreationDate;
                }
            }
            /// <summary>
            /// Converted to local time and formatted with the "G" pattern of the current culture;
            /// also used as the Date column's tooltip.
            /// </summary>
            public string CreationDate { get { return BlastResultMeta.CreationTime.ToLocalTime().ToString("G"); } }
            public string Subject { get { return BlastResultMeta.SubjectDisplayName; } }
            public string Parameters { get { return BlastResultMeta.Parameters; } }
            public Qualara.Blast.Blast.BlastTypes BlastType { get { return BlastResultMeta.BlastType; } }
            public int HSPs { get { return BlastResultMeta.TotalHSPs; } }

            public BlastResultMetaGridWrapper([NotNull] BlastResultMeta meta)
            {
                BlastResultMeta = meta;
            }
        }

        /// <summary>
        /// Returns the meta of the first selected wrapper, or null when nothing is selected or the
        /// selection holds no wrapper.
        /// </summary>
        private BlastResultMeta SelectedItem
        {
            get
            {
                var selectedItems = grid.SelectedItems;
                if (selectedItems == null)
                {
                    return null;
                }

                var first = selectedItems.OfType<BlastResultMetaGridWrapper>().FirstOrDefault();
                return first?.BlastResultMeta;
            }
        }
        private readonly BlastResultsController blastResultsController;
        /// <summary>
        /// Set only when this form requests a load, so BlastDataLoaded events for loads started
        /// elsewhere are ignored.
        /// </summary>
        private bool blastLoadRequested;
        private readonly ErrorMessageController errorMessageController;

        public BlastManagerResultsForm()
        {
            blastResultsController = Hades.Get<BlastResultsController>();

            InitializeComponent();
            // Must follow InitializeComponent, since it wraps hyperlinkLabelControlErrors, which
            // InitializeComponent creates.
            errorMessageController = new ErrorMessageController(new TorleNex.Common.DevExpressHyperLinkLabel(hyperlinkLabelControlErrors), this, true);
        }

        private System.Collections.Generic.IList<BlastResultMetaGridWrapper> GetItemsListForGrid()
        {
            return blastResultsController.GetBlastResultsList().Select(x => new BlastResultMetaGridWrapper(x)).ToList();
        }

        private void BlastManagerResultsForm_Shown(object sender, EventArgs e)
        {
            // Cleared on each show so a request from an earlier showing cannot open a result.
            blastLoadRequested = false;
            InitGridAndAttachToController();
        }

        private void BlastManagerResultsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Detaches both handlers so the controller no longer calls into this closing form.
            blastResultsController.BlastResultsUpdated -= OnBlastResultsUpdated;
            blastResultsController.BlastDataLoaded -= OnBlastDataLoaded;
        }

        private void InitGridAndAttachToController()
        {
            var fields = new Qualara.GUI.QuickSearchGrid.FieldList
            {
                new Qualara.GUI.QuickSearchGrid.FieldInfo("CreationDateLabel", "Date", typeof (string), true, new Qualara.GUI.QuickSearchGrid.FieldWeight(20)) {ToolTipPropertyName = "CreationDate"},
                new Qualara.GUI.QuickSearchGrid.FieldInfo("QuerySingleLine", "Query", typeof (string), true, new Qualara.GUI.QuickSearchGrid.FieldWeight(35)) {ToolTipPropertyName = "Query"},
                new Qualara.GUI.QuickSearchGrid.FieldInfo("Subject", "Subject", typeof (string), true, new Qualara.GUI.QuickSearchGrid.FieldWeight(30)),
                new Qualara.GUI.QuickSearchGrid.FieldInfo("HSPs", "HSPs", typeof (int), true, new Qualara.GUI.QuickSearchGrid.FieldWeight(5)),
                new Qualara.GUI.QuickSearchGrid.FieldInfo("Parameters", "Parameters", typeof (string), true, new Qualara.GUI.QuickSearchGrid.FieldWeight(10))
            };
            // Column names must match wrapper property names; the five FieldWeight values sum to
            // 100.
            grid.Fields = fields;
            grid.Items = GetItemsListForGrid();
            // The custom comparer is installed before SortBy so the Date column orders by
            // CreationTime, newest first, rather than by label text.
            grid.GridSortHandler = grid_Sort;
            grid.SortBy("CreationDateLabel", ListSortDirection.Descending);

            // The grid first shows the controller's current list; a later ListChanged update from
            // the requested reload replaces the items.
            UpdateControlsAvailability();

            blastResultsController.BlastResultsUpdated += OnBlastResultsUpdated;
            blastResultsController.BlastDataLoaded += OnBlastDataLoaded;
            blastResultsController.LoadBlastResultsListAsync();
        }

        private void UpdateControlsAvailability()
        {
            // Open and Delete are enabled only with a selected row and an idle controller; this is
            // re-evaluated on selection changes and on Busy updates.
            var enabled = SelectedItem != null && !blastResultsController.Busy;
            buttonOpen.Enabled = enabled;
            buttonDelete.Enabled = enabled;
        }

        protected void OnBlastResultsUpdated(BlastResultsController sender, BlastResultsUpdateArgs args)
        {
            // The body touches grid and buttons, so it runs through UIThread.
            this.UIThread(() =>
            {
                // UpdateType is a flag set; one update can carry several flags, each handled
                // independently in this order.
                BlastResultsUpdate flags = args.UpdateType;
                if ((flags & BlastResultsUpdate.ListChanged) != 0)
                {
                    // New wrappers replace the old ones; the selection is restored afterwards and
                    // the list re-sorted because GetItemsListForGrid returns it unsorted.
                    using (grid.PreserveSelection())
                    {
                        grid.Items = GetItemsListForGrid();
                        grid.SortBy("CreationDateLabel", ListSortDirection.Descending);
                    }
                }

                if ((flags & BlastResultsUpdate.Error) != 0)
                {
                    errorMessageController.AddError(args.Error);
                }

                if ((flags & BlastResultsUpdate.Busy) != 0)
                {
                    UpdateControlsAvailability();
                }
            });
        }

        protected void OnBlastDataLoaded(BlastResultsController sender, BlastDataLoadArgs args)
        {
            // The flag is checked and cleared here, so only the first completed load after a
            // request shows results.
            if ((args.UpdateType & BlastDataLoadUpdate.BlastDataLoaded) != 0 && blastLoadRequested)
            {
                blastLoadRequested = false;
                this.UIThread(() => ShowBlastData(args.BlastResultMeta, args.BlastResultData));
            }
        }

        private void LoadBlastData(BlastResultMeta meta)
        {
            // Set before starting the load so a completion arriving quickly is not ignored.
            blastLoadRequested = true;
            blastResultsController.LoadBlastResultAsync(meta);
        }

        private void ShowBlastData(BlastResultMeta meta, BlastResultData data)
        {
            // Results open in a separate form parented to the main form; this dialog then closes
            // with OK.
            Hades.Get<BlastResultsFormExLauncher>().ShowRealTimeBlast(new ShowBlastResultsFormExArgs(data, meta, null, null, parentForm: MainForm.MainFormInstance));

            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            var selectedItem = SelectedItem;
            if (selectedItem != null)
            {
                LoadBlastData(selectedItem);
            }
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            BlastResultMeta selectedItem = SelectedItem;
            if (selectedItem != null)
            {
                // Deletion starts only after Yes; the grid changes when the controller reports
                // ListChanged.
                if (DevExpress.XtraEditors.XtraMessageBox.Show(this,
                        text: "Are you sure you want to delete this result ?", caption: "Confirm deletion",
                        buttons: MessageBoxButtons.YesNo, icon: MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    blastResultsController.DeleteBlastResultAsync(selectedItem);
                }
            }
        }

        private void grid_SelectionChanged(object sender, EventArgs e)
        {
            UpdateControlsAvailability();
        }

        private void grid_RowDoubleClicked(object sender, Qualara.GUI.ItemEventArgs e)
        {
            // The cast holds because GetItemsListForGrid fills the grid only with wrappers.
            var selectedItem = (BlastResultMetaGridWrapper) e.RowItem;
            LoadBlastData(selectedItem.BlastResultMeta);
        }

        /// <summary>
        /// Returns null for every field except the Date column, leaving those to the grid's default
        /// comparison; for two wrappers it returns DateTime.Compare of their CreationTime values,
        /// negative when the first is earlier.
        /// </summary>
        private int? grid_Sort(object gridItem1, object gridItem2, string fieldName)
        {
            if (string.Equals(fieldName, "CreationDateLabel")
                   && gridItem1 is BlastResultMetaGridWrapper
                   && gridItem2 is BlastResultMetaGridWrapper)
            {
                return DateTime.Compare(((BlastResultMetaGridWrapper) gridItem1).BlastResultMeta.CreationTime,
                    ((BlastResultMetaGridWrapper) gridItem2).BlastResultMeta.CreationTime);
            }
            return null;
        }
    }
}
