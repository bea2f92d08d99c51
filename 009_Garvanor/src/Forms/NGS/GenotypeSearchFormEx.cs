/*
 * Dialog that shows genotypes in a quick-search grid beside a field chooser, and reports the
 * user's pick through GenotypesSelected. Populate loads the fields into both controls (as a tree
 * when one is given) and then sorts by Name. Genotypes supplies the grid rows. Grid events keep
 * the Add button caption, its enabled state and the count label in step. Add sets an OK result and
 * raises the event with a copied list while the grid selection is preserved, and closing the form
 * empties the grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TorleNex.Grid;
using NorveRel.SnpModels;
using Qualara.GUI.QuickSearchGrid;
using JetBrains.Annotations;

namespace Garvanor.Forms.NGS {
    public partial class GenotypeSearchFormEx : DevExpress.XtraEditors.XtraForm {
        /// <summary>
        /// Read from the grid's current selection on every access.
        /// </summary>
        [Description("The genotypes currently selected in this form (if any)")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<GenotypeItem> SelectedGenotypes {
            get {
                return gridGenotypes.GetSelectedItems<GenotypeItem>();
            }
        }

        [Description("The list of fields to display on the form, in the quick search control as well as the field selector.")]
        [Browsable (false)]
        [DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
        public FieldList Fields
        {
            get
            {
                return gridGenotypes.Fields;
            }
        }

        [Description("If not null, arranges the fields into a tree instead of a flat list.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FieldTree FieldTree
        {
            get
            {
                return gridGenotypes.DataSource.FieldTree;
            }
        }

        /// <summary>
        /// The getter reads from the chooser while the setter writes both controls. The cast means
        /// the assigned list must also implement the non-generic IList.
        /// </summary>
        [Description("Fields on this list will be invisible, and absent from the field chooser.")]
        public IList<string> MaskedFields
        {
            get {
                return fieldChooser.MaskedFieldNames;
            }
            set {
                gridGenotypes.MaskedFieldNames = value;
                fieldChooser.MaskedNodeKeys = (IList) value;
            }
        }

        /// <summary>
        /// Cast from the grid's items, so it holds only what was last assigned here.
        /// </summary>
        [Description("The list of genotypes to display for selection")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [NotNull]
        public IEnumerable<GenotypeItem> Genotypes {
            get {
                return (IEnumerable<GenotypeItem>) gridGenotypes.Items;
            }
            set {
                gridGenotypes.Items = value;
            }
        }

        [Description("Controls the large spinner that overlays the main grid.")]
        [DefaultValue(false)]
        public bool SpinnerVisible
        {
            get
            {
                return gridGenotypes.SpinnerVisible;
            }
            set
            {
                gridGenotypes.SpinnerVisible = value;
            }
        }

        [Description("This event is raised when the user selects some genotypes and clicks the \"Selected\" button")]
        public event GenotypesSelectedHandler GenotypesSelected;

        /// <summary>
        /// The item type is set before any data arrives. Running the selection handler with nothing
        /// selected starts the button disabled, with the caption "Add...".
        /// </summary>
        public GenotypeSearchFormEx ()
        {
            InitializeComponent ();
            gridGenotypes.DataSource.ItemType = typeof(GenotypeItem);
            gridGenotypes.AutoFitColumnsOnFieldChange = false;
            gridGenotypes.Font = new Font (FontFamily.GenericMonospace, gridGenotypes.Font.Size);
            gridGenotypes_SelectionChanged (null, EventArgs.Empty);
        }

        /// <summary>
        /// A null or empty tree falls back to a flat list. Fields are assigned before
        /// ApplyDefaultSort because that method checks that Fields is non-empty.
        /// </summary>
        public void Populate (FieldList fieldList, FieldTree fieldTree)
        {
            if (fieldTree == null || fieldTree.Nodes.Count < 1)
                fieldChooser.PopulateFlat (fieldList);
            else
                fieldChooser.PopulateTree (fieldTree, fieldList);
            gridGenotypes.Fields = fieldList;
            gridGenotypes.DataSource.FieldTree = fieldTree;
            fieldChooser.SortBy ("Caption", ListSortDirection.Ascending);
            ApplyDefaultSort ("Name");
        }

        /// <summary>
        /// Docks each named column to the left, in the order given.
        /// </summary>
        public void DockFields(params string[] fieldNames) {
            foreach (string fieldName in fieldNames)
                gridGenotypes.DockColumn(fieldName, DockStyle.Left);
        }

        protected virtual void OnGenotypesSelected (GenotypesSelectedEvent e)
        {
            GenotypesSelectedHandler handler = GenotypesSelected;
            if (handler != null)
                handler (this, e);
        }

        /// <summary>
        /// OK is set even when nothing is selected, but the event is raised only for a non-empty
        /// pick. In a modal dialog, setting DialogResult closes the form once the handler returns.
        /// </summary>
        private void buttonAdd_Click (object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            List<GenotypeItem> list = SelectedGenotypes.ToList ();
            if (list.Count > 0)
                using (gridGenotypes.PreserveSelection()) {
                    OnGenotypesSelected(new GenotypesSelectedEvent(list));
                }
        }

        private void buttonCancel_Click (object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close ();
        }

        /// <summary>
        /// Empties the grid so the closed form no longer holds the genotype list.
        /// </summary>
        private void GenotypeSearchForm_FormClosed (object sender, FormClosedEventArgs e)
        {
            Genotypes = new List<GenotypeItem> ();
        }

        /// <summary>
        /// For example, three selected rows give "Add (3)" with the button enabled. The caption is
        /// assigned only when it differs.
        /// </summary>
        private void gridGenotypes_SelectionChanged (object sender, EventArgs e)
        {
            int count = gridGenotypes.SelectedRowIndexes.Count ();
            string text;
            if (count == 0) {
                text = "Add...";
                buttonAdd.Enabled = false;
            }
            else {
                text = $"Add ({count})";
                buttonAdd.Enabled = true;
            }
            if (!text.Equals (buttonAdd.Text))
                buttonAdd.Text = text;
        }

        private void gridGenotypes_DataSourceChanged (object sender, EventArgs e)
        {
            // Uses ICollection.Count when available and enumerates otherwise.
            int count = Genotypes == null ? 0 : (Genotypes as ICollection<GenotypeItem>)?.Count ?? Genotypes.Count();
            if (count == 0) {
                labelCount.Visible = false;
            }
            else {
                labelCount.Visible = true;
                // With format ###,###, a count of 1234 gives "1,234 samples available". A count of
                // zero would format as an empty string, which is why the label is hidden above.
                labelCount.Text = $"{count:###,###} samples available";
            }
        }

        /// <summary>
        /// Sorts only when fields exist and no column is already sorted, so an existing sort is
        /// kept.
        /// </summary>
        public void ApplyDefaultSort (string fieldName)
        {
            if (Fields != null && Fields.Count > 0 && string.IsNullOrEmpty (gridGenotypes.SortedColumnName))
                gridGenotypes.SortBy (fieldName, ListSortDirection.Ascending);
        }
    }
}
