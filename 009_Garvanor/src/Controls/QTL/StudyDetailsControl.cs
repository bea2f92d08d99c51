/*
 * Shows one grid row per study of a QtlStudiesModel, with fixed columns for study, source and
 * parents followed by one QTL-count column per trait term found among the studies. Assigning Model
 * moves the PropertyChanged subscription to the new model and rebuilds the rows, and later model
 * changes rebuild them again, apart from changes to SelectedStudyDetails or SelectedMapSetId. Grid
 * selection is written back to the model's SelectedStudyDetails, but only while handleEvents is
 * true, which RebuildRows clears while it restores a saved selection into the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI.QuickSearchGrid;
using Qualara.OGNL;
using NorveRel;
using NorveRel.QtlModels;
using NorveRel.TO;
using TorleNex.DevEx;
using TorleNex.Grid;
using Qualara.GUI;


namespace Garvanor.Controls.QTL {
	[Description("Displays detailed QTL counts for a subset of selected studies, using a grid.")]
	public partial class StudyDetailsControl : DevExpress.XtraEditors.XtraUserControl {
		/// <summary>
		/// Columns docked to the left; RebuildRows clones them for each new data source, and the
		/// first one's property name is the column used for row colors.
		/// </summary>
		private static readonly FieldList DEFAULT_FIELDS = new FieldList {
			new FieldInfo("Study.StudyName", "Study", typeof(string), true),
			new FieldInfo("Study.Source", "Source", typeof(string), true),
			new FieldInfo("MaleParent", "Male\nParent", typeof(string), true),
			new FieldInfo("FemaleParent", "Female\nParent", typeof(string), true)
		};


		private QtlStudiesModel model;
		/// <summary>
		/// Gates gridStudies_SelectionChanged so selection set by code during a rebuild is not
		/// pushed back into the model.
		/// </summary>
		private bool handleEvents;


		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public QtlStudiesModel Model {
			get { return model; }
			// The old model is detached before the swap so its later property changes no longer
			// rebuild this control.
			set {
				if(model != value) {
					DetachEvents(model);
					model = value;
					AttachEvents(model);
					RebuildRows();
				}
			}
		}
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable<StudyModel> SelectedStudies {
			get {
				var selectedItems = gridStudies.GetSelectedItems<StudyQtlInfo>();
				return (selectedItems == null) ? null :
					selectedItems.Select(r => r.Study);
			}
		}

		[Description("Fires when items are selected or deselected in the grid.")]
		public event EventHandler SelectionChanged {
			add { gridStudies.SelectionChanged += value; }
			remove { gridStudies.SelectionChanged -= value; }
		}
		[Description("Shows/hides the grid spinner.")]
		[DefaultValue(false)]
		public bool SpinnerVisible {
			get { return gridStudies.SpinnerVisible; }
			set { gridStudies.SpinnerVisible = value; }
		}
		[Description("Supplies custom row colors.")]
		[DefaultValue(false)]
		public IRowColorSourceEx RowColorSource {
			// Without a data source the getter yields null and the setter drops the value;
			// RebuildRows copies the current source into each new data source so it survives
			// rebuilds.
			get {
				return (gridStudies.DataSource != null) ? gridStudies.DataSource.RowColorSource : null;
			}
			set {
				if(gridStudies.DataSource != null) {
					gridStudies.DataSource.RowColorSource = value;
				}
			}
		}



		public StudyDetailsControl() {
			InitializeComponent();
			// In the designer no model is created, so the grid stays empty.
			if(!GuiUtils.IsDesignMode(this)) {
				Model = new QtlStudiesModel();
			}
			handleEvents = true;
		}

		public void SelectStudiesByIndex(IEnumerable<int> rowIndexes) {
			gridStudies.SelectedRowIndexes = rowIndexes;
		}

		private void StudyDetailsControl_Load(object sender, EventArgs e) {
			gridStudies.WrapColumnHeaders(true, numLines: 2);
			foreach(var field in DEFAULT_FIELDS) {
				gridStudies.DockColumn(field.PropertyName, System.Windows.Forms.DockStyle.Left);
			}
		}

		private void AttachEvents(QtlStudiesModel newModel) {
			if(newModel != null) {
				newModel.PropertyChanged += model_PropertyChanged;
			}
		}
		private void DetachEvents(QtlStudiesModel oldModel) {
			if(oldModel != null) {
				oldModel.PropertyChanged -= model_PropertyChanged;
			}
		}
		private void model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Selection properties are skipped because this control writes them itself; rebuilding
			// on them would reset the grid on every click.
			if(e.PropertyName != nameof(QtlStudiesModel.SelectedStudyDetails) &&
				e.PropertyName != nameof(QtlStudiesModel.SelectedMapSetId)) {
				RebuildRows();
			}
		}



		private void RebuildRows() {
			// Missing pieces give an empty grid rather than an exception.
			if(model == null || model.TraitOntologyModel == null || model.Studies == null) {
				gridStudies.Items = new List<StudyQtlInfo>();
				return;
			}

			if(model.SelectedStudyDetails != null) {
				handleEvents = false;
			}

			var colFields = new FieldList();
			colFields.AddRange(DEFAULT_FIELDS.Select(f => (FieldInfo)f.Clone()));

			foreach(var field in colFields) {
				gridStudies.DockColumn(field.PropertyName, System.Windows.Forms.DockStyle.Left);
			}

			// Collects the terms of every trait id across all studies, dropping ids the ontology
			// cannot resolve.
			var traitTerms = new LinkedSet<TraitTerm>(
				model.Studies
				.Where(study => study.TraitIds != null)
				.SelectMany(study => study.TraitIds, (study, traitId) => new { study, traitId })
				.Select(a => new { a.study, a.traitId, term = model.TraitOntologyModel.GetTerm(a.traitId) })
				.Where(a => a.term != null)
				.Select(a => a.term));

			// The sort fixes column order; column i binds to QtlCount[i], which the item loop
			// below fills from traitTerms[i], so both must use this same list.
			traitTerms.Sort((t1, t2) => QualaraUtil.NaturalCompare(t1.Name, t2.Name));
			for(int i = 0; i < traitTerms.Count; i++) {
				var term = traitTerms[i];
				colFields.Add(new FieldInfo(
					"QtlCount[" + i.ToString() + "]",
					term.Name + "\nQTLs",
					typeof(int?),
					visible: true));
			}


			var items = new List<StudyQtlInfo>();
			foreach(var study in model.Studies) {
				string femaleParent = null;
				string maleParent = null;
				// Without a genotype table both parents stay null; an unknown genotype id gives
				// empty strings instead.
				if(model.GenotypesById != null) {
					GetParents(study.GenotypeId, out femaleParent, out maleParent);
				}

				var item = new StudyQtlInfo {
					Study = study,
					FemaleParent = femaleParent,
					MaleParent = maleParent,
					QtlCount = new int?[traitTerms.Count]
				};
				for(int i = 0; i < traitTerms.Count; i++) {
					var term = traitTerms[i];
					int count = -1;
					if((study.QtlCountByTrait != null) &&
						study.QtlCountByTrait.TryGetValue(term.TraitId, out count)) {
						// For example, counts {T1: 3, T2: 0} with terms [T1, T2, T3] give QtlCount
						// [3, null, null].
						if(count > 0) {		// only # counts; ignore 0-value or negative (unavailable) counts
							item.QtlCount[i] = count;
						}
					}
				}
				items.Add(item);
			}


			// Set up data items.
			var dataSource = new QuickSearchDataSourceEx {
				ItemType = typeof(StudyQtlInfo),
				Fields = colFields,
				Items = items,
				RowColorSource = this.RowColorSource,
				RowColorColumnName = DEFAULT_FIELDS[0].PropertyName
			};
			gridStudies.DataSource = dataSource;

			// Row indexes follow Model.Studies because items were built in that order; with
			// Studies [A, B, C] and selected {C} the grid selects row 2.
			if(model.SelectedStudyDetails != null) {
				var selectedStudies = new System.Collections.Generic.List<int>();
				for(int i = 0; i < Model.Studies.Count; i++) {
					if(Model.SelectedStudyDetails.Contains(Model.Studies[i])) {
						selectedStudies.Add(i);
					}
				}
				gridStudies.SelectedRowIndexes = selectedStudies;
			}
			handleEvents = true;
			// Runs after handleEvents is restored, so selecting the first row by default also
			// updates the model's selection.
			if(gridStudies.SelectedItemCount == 0) {
				gridStudies.SelectedRowIndexes = new int[] { 0 };
			}
		}

		private bool GetParents(NumId genotypeId, out string femaleParent, out string maleParent) {
			if(model.GenotypesById.TryGetValue(genotypeId, out var genotype)) {
				femaleParent = genotype.FemaleParent;
				maleParent = genotype.MaleParent;
				return true;
			}
			femaleParent = string.Empty;
			maleParent = string.Empty;
			return false;
		}

		public void RebuildColors() {
			if(gridStudies.DataSource != null) {
				// Rebuild the row colors.
				gridStudies.DataSource.RefreshColors();
			}
		}

		private void gridStudies_SelectionChanged(object sender, EventArgs e) {
			if(handleEvents && Model != null) {
				// The PropertyChanged this may raise for SelectedStudyDetails is ignored by
				// model_PropertyChanged, so it does not start another rebuild.
				Model.SelectedStudyDetails = SelectedStudies.CastList<StudyModel>();
			}
		}
	}
}
