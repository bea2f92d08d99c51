/*
 * Shows one trait term and its related data. Setting TraitTerm clears the view, shows the spinner
 * and passes the term to retrieveTermDetailsExecutor. Its execute callback fetches the details
 * from TraitTermStore, fills in missing relation colors from Model, collects the swatch colors and
 * decides whether the term has QTL study data. The completion callback then fills the grids, sizes
 * the layout rows and hides the spinner. The Load handler must run first, because it decides
 * whether cross-references are used, sets up the layout and configures the grids. Link clicks in
 * the relationship grids raise RelatedTraitTermClicked, and cross-reference links are opened
 * through Process.Start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Db;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.GUI;
using QuickSearchGrid = Qualara.GUI.QuickSearchGrid;
using Qualara.Obo;
using Qualara.Threading;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;
using Garvanor.IoC;
using NorveRel.Session;
using NorveRel.Term;
using NorveRel.TO;
using NorveRel.Qtl;
using NorveRel.QtlModels;
using TorleNex.Grid;
using TorleNex.Common;
using TorleNex.DevEx;

namespace Garvanor.Controls {
	[Description("Displays details about trait terms as well as synonyms, parent terms, child terms, and related terms.")]
	public partial class TraitTermDetailControl : XtraUserControl {
		/// <summary>
		/// Backing field for TraitTerm; null means no term is displayed.
		/// </summary>
		private TraitTerm traitTerm;
		/// <summary>
		/// Set in Initialize during Load. It is true in design mode; otherwise it is true only when
		/// both the feature flag and the store allow cross-references. It decides whether details
		/// are requested with cross-references and whether the cross-reference grid is configured
		/// and filled.
		/// </summary>
		private bool traitXRefsEnabled;

		[Description("The trait term being displayed.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TraitTerm TraitTerm {
			get { return traitTerm; }
			set {
				// Assigning the term already shown does nothing: no new fetch and no
				// TraitTermChanged event. Equals(object, object) copes with null on either side.
				if (Equals(traitTerm, value)) {
					return;
				}
				traitTerm = value;
				// The fetch is started before the event is raised, so handlers see the new term
				// while its details may still be loading.
				UpdateTraitTermDetails();
				OnTraitTermChanged();
			}
		}

		[Description("Session logger to write exceptions and event data to.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ISessionLogger SessionLogger { get; set; }

		[Description("The ontology model that contains all the trait terms.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ITraitOntologyModel Model { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TraitTermStore TraitTermStore { get; set; }

        /// <summary>
        /// Shown by UpdateTraitTermDetails when a fetch starts.
        /// </summary>
        public bool SpinnerVisible {
			get { return spinner.Visible; }
			set { spinner.Visible = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public QtlStore QtlStore { get; set; }

		/// <summary>
		/// Pairs retrieveTermDetailsExecutor_Execute, which builds the details for a term, with
		/// retrieveTermDetailsExecutor_Complete, which receives that term and the result and
		/// updates the controls.
		/// </summary>
		private readonly SingleTaskExecutor<TraitTerm, TraitTermDetails> retrieveTermDetailsExecutor;

		public event EventHandler<RelatedTraitTermLinkClickedEventArgs> RelatedTraitTermClicked;
		public event EventHandler<EventArgs> TraitTermChanged;

		public TraitTermDetailControl() {
			InitializeComponent();

			spinner.SpinnerRotated += spinner_Rotated;

			// The stores and the logger are resolved in the constructor, so they are set before
			// Load runs Initialize.
			TraitTermStore = Hades.Get<TraitTermStore>(this);
			QtlStore = Hades.Get<QtlStore>(this);
			SessionLogger = Hades.Get<ISessionLogger>();
			retrieveTermDetailsExecutor = new SingleTaskExecutor<TraitTerm, TraitTermDetails>(retrieveTermDetailsExecutor_Execute, retrieveTermDetailsExecutor_Complete, parentControl: this);
		}

		/// <summary>
		/// Repaints the two editors that lie beneath the transparent spinner, so they are redrawn
		/// each time it rotates.
		/// </summary>
		private void spinner_Rotated(object sender, EventArgs e) {
			textAccession.Refresh();
			memoEditDescription.Refresh();
		}

		private void Initialize() {
			// In design mode cross-references count as enabled, so the designer shows both the
			// synonym group and the cross-reference group.
			if(GuiUtils.IsDesignMode(null)) {
				traitXRefsEnabled = true;
				// don't need the rest in design mode
				return;
			}

			// Because of &&, the store is asked only when the feature flag is on.
			traitXRefsEnabled = Hades.IsFeatureEnabled("EnableTraitXRefs", true) && this.TraitTermStore.SupportsTermXRefs();

			// When cross-references are off, the synonyms group takes both columns of row 2 and
			// the cross-reference group is hidden.
			if (traitXRefsEnabled) return;

			// don't use synonym and dbxref groups since we're not getting data for them
			tableLayoutMain.SetColumnSpan(groupControlSynonyms, 2);
			groupControlDbXRefs.Hide();
		}

		private void retrieveTermDetailsExecutor_Complete(TraitTerm term, TraitTermDetails traitTermDetails) {
			// A null result is how retrieveTermDetailsExecutor_Execute reports a caught exception,
			// so the view is cleared and the user is told.
			if (traitTermDetails == null) {
				EmptyDetails();
				XtraMessageBox.Show(LookAndFeel, this, "An error occured while loading the trait details. Please try again later.", "Unable to load trait details");
				return;
			}

			gridSynonyms.DataSource.Items = traitTermDetails.TermSynonyms;
			// Each relationship grid gets its items and its sort by trait name inside one
			// PerformUpdate scope.
			using(gridTraitChildren.PerformUpdate()) {
				gridTraitChildren.DataSource.Items = traitTermDetails.ChildTermRelations;
				gridTraitChildren.SortBy(RELATIONSHIP_GRID_SORT_COLUMN, ListSortDirection.Ascending);
			}
			using(gridTraitParents.PerformUpdate()) {
				gridTraitParents.DataSource.Items = traitTermDetails.ParentTermRelations;
				gridTraitParents.SortBy(RELATIONSHIP_GRID_SORT_COLUMN, ListSortDirection.Ascending);
			}
			using(gridOtherRelationships.PerformUpdate()) {
				gridOtherRelationships.DataSource.Items = traitTermDetails.OtherTermRelations;
				gridOtherRelationships.SortBy(RELATIONSHIP_GRID_SORT_COLUMN, ListSortDirection.Ascending);
			}
			// The cross-reference grid is filled only when the feature is on, the same condition
			// under which Load configured it.
			if(traitXRefsEnabled) {
				using (gridTermXRefs.PerformUpdate()) {
					gridTermXRefs.DataSource.Items = traitTermDetails.TermXrefs;
					gridTermXRefs.SortBy("DbXRef.Name", ListSortDirection.Ascending);
				}
			}

			// A row with data takes its 25 percent share of the height; a row with null or empty
			// data shrinks to AutoSize. Row 1 (details) stays AutoSize. Row 2 holds both synonyms
			// and cross-references, so it grows if either has items. Example: parents 3, synonyms
			// 0, cross-references 0, children 5, other 0 gives Percent for rows 0 and 3 and
			// AutoSize for rows 2 and 4.
			tableLayoutMain.RowStyles[0].SizeType = (traitTermDetails.ParentTermRelations != null && traitTermDetails.ParentTermRelations.Count > 0) ? SizeType.Percent : SizeType.AutoSize;
			tableLayoutMain.RowStyles[2].SizeType = ((traitTermDetails.TermSynonyms != null && traitTermDetails.TermSynonyms.Count > 0) || (traitTermDetails.TermXrefs != null && traitTermDetails.TermXrefs.Count > 0)) ? SizeType.Percent : SizeType.AutoSize;
			tableLayoutMain.RowStyles[3].SizeType = (traitTermDetails.ChildTermRelations != null && traitTermDetails.ChildTermRelations.Count > 0) ? SizeType.Percent : SizeType.AutoSize;
			tableLayoutMain.RowStyles[4].SizeType = (traitTermDetails.OtherTermRelations != null && traitTermDetails.OtherTermRelations.Count > 0) ? SizeType.Percent : SizeType.AutoSize;
			// ColorValues hold ARGB ints built in the execute callback; they are turned back into
			// Colors here.
			colorSwatchControl.Colors = traitTermDetails.ColorValues.Select(Color.FromArgb).ToList();
			buttonShowInQtlBrowser.Enabled = traitTermDetails.IsStudyTrait;
			// The name, accession and description come from the term that was passed to the
			// executor, not from the fetched details.
			textName.Text = term.Name;
			textAccession.Text = term.AccessionNo;
			memoEditDescription.Text = term.Description;

			SpinnerVisible = false;
		}

		private TraitTermDetails retrieveTermDetailsExecutor_Execute(TraitTerm term) {
			if(Model == null) {
				// This should have already been checked when starting the background task, but it is being checked here
				// just to be safe.
				throw new InvalidOperationException("Model should be initialized by now, but it is not.");
			}
			// Any exception inside the try is logged and turns the result into null. The Model
			// check above is outside the try, so that exception is not converted.
			TraitTermDetails traitTermDetails = null;
			try {
				using(var tracker = SessionLogger.TrackPerformance(
					"TraitTermDetailControl.RetrieveTermDetailsExecutor", term))
                {
                    traitTermDetails = TraitTermStore.GetTraitTermDetails(term.TraitId, traitXRefsEnabled);

                    if (traitTermDetails.ChildTermRelations != null && traitTermDetails.ChildTermRelations.Count > 0) {
						// A child whose color is empty or black takes the color of the Model term
						// with the same TraitId.
						foreach (var childTermRelation in traitTermDetails.ChildTermRelations.Where(childTermRelation => IsColorEmpty(childTermRelation.TraitTerm.Color))) {
							childTermRelation.TraitTerm.Color = Model.GetTerm(childTermRelation.TraitTerm.TraitId).Color;
						}
					}

					// The swatch set starts with the term's own color and adds each parent's color
					// after the fill-in. Example: the term is red and the parents are red, black
					// and blue, giving {red, black, blue}. The count is above 1, so black is
					// removed, leaving {red, blue}.
					var colorValues = new HashSet<Color> { term.Color };
					if(traitTermDetails.ParentTermRelations != null && traitTermDetails.ParentTermRelations.Count > 0) {
						foreach(var parentTermRelation in traitTermDetails.ParentTermRelations) {
							if(IsColorEmpty(parentTermRelation.TraitTerm.Color)) {
								parentTermRelation.TraitTerm.Color = Model.GetTerm(parentTermRelation.TraitTerm.TraitId).Color;
							}
							colorValues.Add(parentTermRelation.TraitTerm.Color);
						}
					}
					// Now remove white/empty colors
					if(colorValues.Count > 1) {
						colorValues.RemoveWhere(IsColorEmpty);
					}

					traitTermDetails.ColorValues = colorValues.Select(c => c.ToArgb()).ToList();

					if (traitTermDetails.OtherTermRelations != null && traitTermDetails.OtherTermRelations.Count > 0) {
						foreach (var otherTermRelation in traitTermDetails.OtherTermRelations.Where(otherTermRelation => IsColorEmpty(otherTermRelation.TraitTerm.Color))) {
							otherTermRelation.TraitTerm.Color = Model.GetTerm(otherTermRelation.TraitTerm.TraitId).Color;
						}
					}

                    // The set of TraitIds from AllStudyTraits in the initial QTL tab data, used
                    // for the lookups below.
                    var studyTraits = new HashSet<NumId>(this.QtlStore.GetInitialQtlTabData().AllStudyTraits.Select(st => st.TraitId));

					// Determines whether IsStudyTrait is true by checking if this trait has any child traits with data in this study
					// This is done because the By Trait tab initially shows its own trait's data plus data for child traits, so this
					// page should show the same way, instead of just traits with data.
					if (studyTraits.Contains(term.TraitId))
					{
						// An exact match returns early; the using block still disposes the
						// performance tracker.
						traitTermDetails.IsStudyTrait = true;
						return traitTermDetails;
					}
					
					// if the exact trait was not a StudyTrait, then look for a child trait with study data
					traitTermDetails.IsStudyTrait = this.Model.GetChildren(term.TraitId).Any(tc => studyTraits.Contains(tc.TraitId));
				}
            }
			catch(Exception e) {
				SessionLogger.LogExceptionAsync(e);
				traitTermDetails = null;
			}

			return traitTermDetails;
		}

		private void UpdateTraitTermDetails() {
			// The old values are cleared first, so a new or null term never shows the previous
			// term's data.
			EmptyDetails();
			if(traitTerm == null) {
				return;
			}
			// Without a model no fetch starts, so the spinner is never shown on this path.
			if(Model == null) {
				XtraMessageBox.Show(LookAndFeel, this, "The trait ontology data has not yet been initialized. Please try again later.", "Unable to Display Trait");
				return;
			}
			SpinnerVisible = true;
			this.retrieveTermDetailsExecutor.Execute(traitTerm);
		}

		private void OnTraitTermChanged() {
			// The handler is copied to a local before the null check, so an unsubscribe between
			// the check and the call cannot make it null.
			EventHandler<EventArgs> handler = TraitTermChanged;
			if (handler != null) {
				handler(this, EventArgs.Empty);
			}
		}

		private void OnRelatedTraitTermClicked(TraitTerm clickedTraitTerm, RelatedTraitTermLinkClickedEventArgs.RelationshipType relationship) {
			EventHandler<RelatedTraitTermLinkClickedEventArgs> handler = RelatedTraitTermClicked;
			if (handler != null) {
				handler(this,
					new RelatedTraitTermLinkClickedEventArgs(TraitTerm, clickedTraitTerm, relationship));
			}
		}

		/// <summary>
		/// Initialize must run before the grids are set up, because the cross-reference grid is
		/// configured only when traitXRefsEnabled or design mode is true.
		/// </summary>
		private void TraitTermDetailControl_Load(object sender, EventArgs e) {
			Initialize();
			SetupRelationshipGrid(gridTraitParents);
			SetupRelationshipGrid(gridTraitChildren);
			SetupRelationshipGrid(gridOtherRelationships);

			SetupSynonymsGrid();

			if(GuiUtils.IsDesignMode(this) || traitXRefsEnabled) {
				SetupTermXRefsGrid();
			}
		}

		/// <summary>
		/// Resets the text, the swatch and four grids to empty lists. The cross-reference grid
		/// keeps its items until the next completion replaces them.
		/// </summary>
		private void EmptyDetails() {
			colorSwatchControl.ClearColors();
			textName.Text = String.Empty;
			textAccession.Text = String.Empty;
			memoEditDescription.Text = String.Empty;
			gridTraitChildren.DataSource.Items = new List<TraitTermRelation>();
			gridTraitParents.DataSource.Items = new List<TraitTermRelation>();
			gridOtherRelationships.DataSource.Items = new List<TraitTermRelation>();
			gridSynonyms.DataSource.Items = new List<TermSynonym>();
		}
        /// <summary>
        /// The three relationship grids share one static field list, paint handler and link
        /// handler; the link handler tells them apart by sender.
        /// </summary>
        private void SetupRelationshipGrid(QuickSearchGridEx relationshipGrid) {
			relationshipGrid.AutoFitColumnsOnFieldChange = true;
			relationshipGrid.MultiSelect = true;
			relationshipGrid.Fields = TermRelationshipFieldList;
			relationshipGrid.CellCustomPaintHandler = RelationshipGridCellCustomPainthandler;
			relationshipGrid.CellLinkClicked += RelationshipGridCellLinkClicked;
		}

		/// <summary>
		/// Paints a square of side COLOR_BOX_SIDE_LENGTH, only in the "1" Color column. Example:
		/// bounds left 100, top 20, bottom 40 give x = 110 and a centre y of 30, so the rectangle
		/// is (110, 25, 10, 10). Only Color.IsEmpty counts as unset here, so a black color is
		/// painted as black.
		/// </summary>
		private void RelationshipGridCellCustomPainthandler(ICellPaintEventArgs paintArgs) {
			if (!(paintArgs.Item is TraitTermRelation) || !paintArgs.FieldName.Equals("1")) return;
			var termRelation = paintArgs.Item as TraitTermRelation;
			Color fillColor;
			Color borderColor;

			if (termRelation.TraitTerm.Color.IsEmpty) {
				fillColor = Color.Transparent;
				borderColor = Color.LightGray;
			}
			else {
				fillColor = termRelation.TraitTerm.Color;
				borderColor = fillColor.DarkerColor();
			}

			var x = paintArgs.Bounds.Left + COLOR_BOX_X_OFFSET;
			var y = paintArgs.Bounds.Top + (paintArgs.Bounds.Bottom - paintArgs.Bounds.Top)/2;
			var rectangle = new Rectangle(x, y - COLOR_BOX_SIDE_LENGTH/2, COLOR_BOX_SIDE_LENGTH, COLOR_BOX_SIDE_LENGTH);
			var graphics = paintArgs.Graphics;
			using(var brush = new SolidBrush(fillColor))
			using(var pen = new Pen(borderColor)) {
				graphics.DrawFilledRectangle(pen, brush, rectangle);
			}
		}

		private void RelationshipGridCellLinkClicked(object sender, CellLinkClickedEventArgs args) {
			// The relationship kind comes from the grid that raised the click. Any grid other than
			// parents or children counts as Other.
			if (!(args.RowItem is TraitTermRelation)) return;
			RelatedTraitTermLinkClickedEventArgs.RelationshipType relationship;
			if (ReferenceEquals(sender, gridTraitParents)) {
				relationship = RelatedTraitTermLinkClickedEventArgs.RelationshipType.Parent;
			} else if (ReferenceEquals(sender, gridTraitChildren)) {
				relationship = RelatedTraitTermLinkClickedEventArgs.RelationshipType.Child;
			} else {
				relationship = RelatedTraitTermLinkClickedEventArgs.RelationshipType.Other;
			}
			OnRelatedTraitTermClicked((args.RowItem as TraitTermRelation).TraitTerm, relationship);
		}

		private void SetupSynonymsGrid() {
			gridSynonyms.Fields = new QuickSearchGrid.FieldList {
				new QuickSearchGrid.FieldInfo("Name", "Name", typeof(string), true),
				new QuickSearchGrid.FieldInfo("Type", "Type", typeof(string), true),
				new QuickSearchGrid.FieldInfo("Scope", "Scope", typeof(string), true),
			};
			gridSynonyms.AutoFitColumnsOnFieldChange = true;
		}

		private void SetupTermXRefsGrid() {
			gridTermXRefs.Fields = new QuickSearchGrid.FieldList {
				new QuickSearchGrid.FieldInfo("DbXRef.Name", "DB", true),
				new QuickSearchGrid.FieldInfo("XrefLinkText", "XRef", true) {
					ToolTipPropertyName = "XrefLinkUrl"
				},
			};
			gridTermXRefs.AutoFitColumnsOnFieldChange = true;
			gridTermXRefs.CellWidgetHandler += this.gridTermXRefs_CellWidgetHandler;
			gridTermXRefs.CellLinkClicked += this.gridTermXRefs_CellLinkClicked;
		}

		private void gridTermXRefs_CellWidgetHandler(ICellWidgetEventArgs widget) {

			// A cell becomes a link only when it has a URL; otherwise it is plain text.
			if (!widget.FieldName.Equals("XrefLinkText")) return;

			var xRef = widget.Item as TraitTermXRef;
			if(xRef == null) return;

			widget.Widget = string.IsNullOrEmpty(xRef.XrefLinkUrl)
				? QuickSearchGrid.FieldInfo.WidgetType.Text
				: QuickSearchGrid.FieldInfo.WidgetType.Link;
		}

		private void gridTermXRefs_CellLinkClicked(object sender, CellLinkClickedEventArgs e) {

			var xRef = e.RowItem as TraitTermXRef;
			if(xRef == null) return;

			// Passes the cross-reference URL to Process.Start.
			Process.Start(xRef.XrefLinkUrl);
		}

		/// <summary>
		/// The Color column uses the field name "1", which RelationshipGridCellCustomPainthandler
		/// matches to paint the color box.
		/// </summary>
		private static readonly QuickSearchGrid.FieldList TermRelationshipFieldList = new QuickSearchGrid.FieldList {
				new QuickSearchGrid.FieldInfo("TraitTerm.Name", "Trait", typeof(string), true) {
					Widget = QuickSearchGrid.FieldInfo.WidgetType.Link,
				},
				new QuickSearchGrid.FieldInfo("1", "Color", typeof(Color), true),
				new QuickSearchGrid.FieldInfo("TermRelation.Type", "Relationship Type", typeof(string), true)
			};

		/// <summary>
		/// This sorts by the same property that the Trait link column shows.
		/// </summary>
		private const string RELATIONSHIP_GRID_SORT_COLUMN = "TraitTerm.Name";
		private const int COLOR_BOX_SIDE_LENGTH = 10;
		private const int COLOR_BOX_X_OFFSET = 10;

		/// <summary>
		/// Treats both an unset Color and any color with R, G and B all 0, whatever its alpha, as
		/// empty. Black relation colors are therefore replaced from Model, and black is dropped
		/// from a swatch that has other colors.
		/// </summary>
		private static bool IsColorEmpty(Color color) {
			return color.IsEmpty || (color.R == 0 && color.G == 0 && color.B == 0);
		}

		private void buttonShowInQtlBrowser_Click(object sender, EventArgs e)
		{
			// Opens a new QTL search for the current term. The button is enabled only when the
			// last completed fetch found study data.
			MainForm.ActivateQtlSearch(new SearchArgs(SearchArgs.SearchMode.NewSearch, TraitTerm));
		}
	}
}
