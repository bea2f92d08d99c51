/*
 * Keeps a list of qualifier filters in a read-only grid, with delete and edit buttons on each row
 * and a dialog for choosing new filters. Whenever the selection or the master-list loader changes,
 * UpdateDatasource runs the loader on a SingleTaskExecutor together with the spinner. It then
 * drops saved filters whose qualifier is missing from the loaded dictionary and rebinds the grid,
 * and the grid's DataSourceChanged event raises SelectedQualifiersChanged. SavedQualifiers holds
 * the list last assigned or filtered, while SelectedQualifiers reads whatever the grid is bound
 * to. Saved state round-trips through the string form of QualifierFilter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Garvanor.Forms;
using Qualara.Threading;
using Qualara.GUI;

namespace Garvanor.Controls
{
    [Description("Allows the user to select qualifiers as key-value pairs from a master list")]
    public partial class QualifierSelectionControl : DevExpress.XtraEditors.XtraUserControl, ISavedStateProvider
    {
        /// <summary>
        /// Grid column indices of the delete and edit buttons. SetDataGridDatasource appends these
        /// buttons after the columns that binding generates.
        /// </summary>
        private const int IDX_DELETE = 2;
        private const int IDX_EDIT = 3;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ICollection<QualifierFilter> SelectedQualifiers
        {
            // Returns the grid's bound collection, not SavedQualifiers, or an empty array when
            // nothing of that type is bound. The setter stores the list but rebinds only when a
            // load handler is set.
            get
            {
                return AssembleSelectedQualifiers();
            }
            set
            {
                SelectQualifiers(value);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ICollection<QualifierFilter> SavedQualifiers { get; private set; }

        [Description("Fires when items are added or removed from the grid")]
        public event EventHandler SelectedQualifiersChanged;
        protected virtual void OnSelectedQualifiersChanged()
        {
            var handler = SelectedQualifiersChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDictionary<string, string> AllQualifiers { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<IDictionary<string, string>> LoadQualifiersHanlder
        {
            get { return _loadQualifiersHanlder; }
            // Assigning the loader reloads and rebinds at once, so a selection set before the
            // loader still reaches the grid.
            set
            {
                _loadQualifiersHanlder = value;
                UpdateDatasource();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<string, IList<string>> LoadQualifiersValuesHanlder { get; set; }

        private string _titleQualifiersDialog = "Qualifiers";
        public string TitleQualifiersDialog { get { return _titleQualifiersDialog; } set { _titleQualifiersDialog = value; } }

        public QualifierSelectionControl()
        {
            InitializeComponent();
            // Centres the spinner over the layout; it is passed to each load task that
            // UpdateDatasource starts.
            spinner.BackgroundControl = layoutMain;
            spinner.AutoCenter = true;
        }

        private ICollection<QualifierFilter> AssembleSelectedQualifiers()
        {
            var savedQualifiers = grid.DataSource as ICollection<QualifierFilter>;
            if (savedQualifiers != null)
                return savedQualifiers;

            return new QualifierFilter[0];
        }

        private delegate void SelectQualifiersCallback(ICollection<QualifierFilter> selectedQualifiers);

        private void SelectQualifiers(ICollection<QualifierFilter> selectedQualifiers)
        {
            if (!ReferenceEquals(selectedQualifiers, SavedQualifiers))
                SavedQualifiers = selectedQualifiers;

            if (LoadQualifiersHanlder != null)
                UpdateDatasource();
        }

        /// <summary>
        /// Creates a new executor on every call, and its callback ignores the ok flag. A null
        /// handler yields a null dictionary, and FilterQualifiers then keeps every non-null filter.
        /// </summary>
        private void UpdateDatasource()
        {
            Action<bool, IDictionary<string, string>> updateGridCallback = (ok, qualifiers) =>
            {
                FilterQualifiers(qualifiers);
                SetDataGridDatasource();
            };
            var hasQualifierTask = new SingleTaskExecutor<bool, IDictionary<string, string>>((runAsync) => LoadQualifiersHanlder == null ? null : LoadQualifiersHanlder(), updateGridCallback, spinner);
            hasQualifierTask.Execute(false);
        }

        /// <summary>
        /// An empty list binds without adding any buttons. The four-column check stops the two
        /// button columns from being appended again on later rebinds.
        /// </summary>
        private void SetDataGridDatasource()
        {
            grid.DataSource = SavedQualifiers;
            if (SavedQualifiers.Count == 0)
                return;
            if (grid.Columns.Count >= 4)
                return;

            AddDataGridViewButtonColumn("X", "Delete row");
            AddDataGridViewButtonColumn("...", "Select values");

            grid.SetColumnFillWeight("Qualifier", 80);
        }

        /// <summary>
        /// Example: saved filters A and B with a loaded dictionary of {A: "Alpha"} leave only A,
        /// with its QualifierText set to "Alpha". With a null dictionary both stay and their text
        /// becomes empty. Null entries are dropped, and SavedQualifiers ends up as a new, non-null
        /// list.
        /// </summary>
        private void FilterQualifiers(IDictionary<string, string> qualifiers)
        {
            var validQualifiers = new List<QualifierFilter>();
            if (SavedQualifiers != null)
            {
                foreach (var qf in SavedQualifiers)
                {
                    if (qf != null)
                    {
                        string definition = "";
                        if (qualifiers == null || qualifiers.TryGetValue(qf.Qualifier, out definition))
                        {
                            qf.QualifierText = definition;
                            validQualifiers.Add(qf);
                        }
                    }
                }
            }
            SavedQualifiers = validQualifiers;
        }

        /// <summary>
        /// UseColumnTextForButtonValue makes the button on every row show the column's Text label.
        /// </summary>
        private void AddDataGridViewButtonColumn(string slabel, string stooltip)
        {
            var btn = new DataGridViewButtonColumn();
            btn.Text = slabel;
            btn.Width = 25;
            btn.UseColumnTextForButtonValue = true;
            btn.ToolTipText = stooltip;

            var idx = grid.Columns.Add(btn);
            grid.Columns[idx].Width = 30;
        }

        /// <summary>
        /// Serializes what the grid is bound to, read through SelectedQualifiers.
        /// </summary>
        public bool CollectControlState(out object state)
        {
            state = QualifierFilter.QualifierFiltersToString(SelectedQualifiers);
            return false;
        }

        public void RestoreControlState(object state)
        {
            // A non-string state is passed on as null. The parsed filters are copied into a list
            // before being assigned.
            SelectedQualifiers = QualifierFilter.QualifierFiltersFromString(state as string).ToList();
        }

        private void grid_DataSourceChanged(object sender, EventArgs e)
        {
            OnSelectedQualifiersChanged();
        }

        private Func<IDictionary<string, string>> _loadQualifiersHanlder;

        private void buttonQualifiers_Click(object sender, EventArgs e)
        {
            // The dialog starts from SavedQualifiers and both loaders. Only OK replaces the
            // selection, which then reloads and rebinds the grid.
            using (var form = new GeneticMapFilterQualifierForm(SavedQualifiers, LoadQualifiersHanlder, LoadQualifiersValuesHanlder, _titleQualifiersDialog))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;

                SelectedQualifiers = form.NewQualifierFilters;
            }
        }

        private void QualifierSelectionControl_Load(object sender, EventArgs e)
        {
        }

        private void grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            var grid = sender as DataGridView;
            if (grid == null) return;
            // Ignores clicks on header cells (index -1), on non-button columns and on rows without
            // a bound QualifierFilter.
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;

            var column = grid.Columns[e.ColumnIndex] as DataGridViewButtonColumn;
            if (column == null) return;

            var qualifierToRemove = grid.Rows[e.RowIndex].DataBoundItem as QualifierFilter;
            if (qualifierToRemove == null) return;

            if (e.ColumnIndex == IDX_EDIT)
            {
                // Edits go to a clone, so a cancelled dialog leaves the bound filter untouched. On
                // OK only Values is copied back, and Refresh redraws the grid with the new values.
                var qfDeepCopy = (QualifierFilter)qualifierToRemove.Clone();

                var form = new QualifierValuesForm(qfDeepCopy, LoadQualifiersValuesHanlder);
                if (form.ShowDialog(this) != DialogResult.OK) return;

                qualifierToRemove.Values = qfDeepCopy.Values;
                grid.Refresh();
            }
            else
            {
                // Treats any button column other than IDX_EDIT as delete, after a Yes/No
                // confirmation.
                if (DialogResult.Yes != MessageBox.Show("Do you want to remove the qualifier \"" + qualifierToRemove.Qualifier + "\" from this list ?", "Confirm remove", MessageBoxButtons.YesNo)) return;
                
                RemoveQualifier(qualifierToRemove);
            }
        }

        private void RemoveQualifier(QualifierFilter mqf)
        {
            // Builds a new list without any filter equal to the given one, so duplicates are
            // removed too. Assigning it through SelectedQualifiers reloads, rebinds and raises the
            // change event.
            SelectedQualifiers = SavedQualifiers.Where(q => !q.Equals(mqf)).ToList();
        }

        /// <summary>
        /// Handling DataError, even with an empty body, keeps the grid from showing its default
        /// error dialog.
        /// </summary>
        private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }
    }
}
