/*
 * Shows the locations of one QTL in a grid and, for the selected row, that mapping's qualifiers in
 * the lower panel of a vertical splitter. Callers set QtlId, then call Initialize with the details
 * object; Initialize fills the grid, collapses the qualifier panel when no location has any
 * qualifiers, and hides the busy spinners. Selecting a row looks up its qualifier model in the
 * stored details, and the Display Map button opens the selected location's map zoomed around it. A
 * custom binding list and comparer control how grid columns sort, with positions grouped by
 * distance unit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using NorveRel.Qualifier;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using QuickSearchGrid = Qualara.GUI.QuickSearchGrid;
using NorveRel.CommonModels;
using NorveRel.QtlModels;
using TorleNex.Grid;

namespace Garvanor.Controls
{
	/// <summary>Specifies the type of new search to perform on pedigree member selection.
	/// sync - update selections based on existing search results if any.
	/// new - add to existing search results or create a new search.</summary>
	public class SearchArgs : EventArgs
	{
		public enum SearchMode { SyncWithExistingSearch, NewSearch }
		public NorveRel.TO.TraitTerm DisplayTrait { get; private set; }
		public SearchMode Mode { get; private set; }

		/// <summary>Create a SearchArgs with an optional display trait.</summary>
		public SearchArgs(SearchMode mode, NorveRel.TO.TraitTerm displayTrait = null)
		{
			Mode = mode;
			DisplayTrait = displayTrait;
		}
	}

	/// <summary>A control to display qtl locations.</summary>
	public partial class QtlLocationsControl : DevExpress.XtraEditors.XtraUserControl
	{
		private readonly Qualara.GUI.TransparentSpinnerOverlay spinnerLocations;
		private readonly Qualara.GUI.TransparentSpinnerOverlay spinnerLocationQualifiers;
		/// <summary>
		/// Set by Initialize; PopulateQualifiers returns early while it is null, so selection
		/// changes before Initialize do nothing.
		/// </summary>
		private QtlLocationDetails details;

		/// <summary>The id of the qtl the control is showing locations for.</summary>
		[Description("The id of the qtl the control is showing locations for.")]
		public NumId QtlId { get; set; }

		public QtlLocationsControl()
		{
			InitializeComponent();
			this.dataGridViewLocation.DataSource.ItemType = typeof (QtlLocation);
			// configure grid. we don't have column chooser so these have to stay
			this.dataGridViewLocation.Fields = new QuickSearchGrid.FieldList
			{
				new QuickSearchGrid.FieldInfo("Organism", "Organism", typeof(String), true),
				new QuickSearchGrid.FieldInfo("MapSetName", "Map Set", typeof(String), true),
				new QuickSearchGrid.FieldInfo("MapName", "Map", typeof(String), true),
				new QuickSearchGrid.FieldInfo("Position", "Map Position", typeof(String), true)
			};
			// these don't have to be docked but kind of annoying if they're floating as soon as they're
			// shown when in the modal info dialog.
			this.dataGridViewLocation.DockColumn("Organism", DockStyle.Left);
			// The same four names are the case labels in QtlLocationComparer.Compare, which
			// switches on Property.Name; any other name falls to the default comparison with a
			// trace warning.
			this.dataGridViewLocation.DockColumn("MapSetName", DockStyle.Left);
			this.dataGridViewLocation.DockColumn("MapName", DockStyle.Left);
			this.dataGridViewLocation.DockColumn("Position", DockStyle.Left);

			spinnerLocations = GuiUtils.CreateSpinnerOverlay(this.dataGridViewLocation, this.ParentForm);
			spinnerLocationQualifiers = GuiUtils.CreateSpinnerOverlay(this.tableMappingQualifier, this.ParentForm);
		}

		public void SetBusy(bool isBusy)
		{
			spinnerLocations.Visible = isBusy;
			spinnerLocationQualifiers.Visible = isBusy;
		}

		public void Initialize(QtlLocationDetails d)
		{
			details = d;
			// details is assigned before this check, so a null argument or one without Info still
			// replaces the stored details before the throw.
			if(d?.Info == null)
			{
				throw new ArgumentNullException("db");
			}
			// QtlId must be set before Initialize; the map button later passes it as the only QTL
			// to show.
			if(QtlId == NumId.INVALID_ID)
			{
				throw new InvalidOperationException("QtlId is invalid and should be set by now.");
			}
			this.dataGridViewLocation.Items = new QtlLocationBindingList(d.Info.Locations);
			this.dataGridViewLocation.AutoFitColumns(null, false);
			// This can only collapse the qualifier panel, never reopen it, so once hidden it stays
			// hidden across later Initialize calls.
			CheckQualifiersExist(d.Info.Locations);
			SetBusy(false);
		}

		/// <summary>Determine if there's nothing to show in qualifiers area.</summary>
		private void CheckQualifiersExist(IEnumerable<QtlLocation> qtlLocations)
		{
			// Stops at the first mapping whose model has at least one qualifier. With three
			// locations where only the second has qualifiers, the loop ends there with show true;
			// with none, or an empty list, the panel is hidden.
			IEnumerable<NumId> mappingIds = qtlLocations.Select(l => l.MappingId);
			bool show = false;
			foreach(NumId id in mappingIds)
			{
				QualifierFormattingModel qm = details.GetQualifierModel(id);
				if(qm != null && qm.Qualifiers.Count > 0)
				{
					show = true;
					break;
				}
			}
			if(!show)
			{
				HideQualifiers();
			}
		}

		private void PopulateQualifiers()
		{
			if(details == null)
			{
				return;
			}
			// Only the first selected item is used; the grid is configured with MultiSelect false.
			IList<QtlLocation> selected = dataGridViewLocation.GetSelectedItems<QtlLocation>();
			if(selected == null || selected.Count <= 0)
			{
				return;
			}
			QtlLocation location = selected[0];
			if(location == null)
			{
				return;
			}
			QualifierFormattingModel qm = details.GetQualifierModel(location.MappingId);
			// When a mapping has no model, the table keeps showing the previous row's qualifiers.
			if(qm != null)
			{
				tableMappingQualifier.UpdateData(qm.Qualifiers, qm.QualifierLinks);
			}
		}

		private void dataGridViewLocation1_SelectionChanged(object sender, EventArgs e)
		{
			PopulateQualifiers();
		}

		public void Closing()
		{
			// The owner must call this when closing; Dispose does not call DisposeTable.
			tableMappingQualifier.DisposeTable();
		}

		private void buttonDisplayMap_Click(object sender, EventArgs e)
		{
			IList<QtlLocation> selected = dataGridViewLocation.GetSelectedItems<QtlLocation>();
			// should never happen but just in case.
			if(selected == null || selected.Count <= 0)
			{
				return;
			}
			QtlLocation location = selected[0];
			// Locations without an end position do not open the map.
			if(location == null || location.EndPos == null)
			{
				return;
			}
			// Start and end may be stored in either order. Example: StartPos 40, EndPos 30 gives
			// start 30, end 40, range 10, so the zoom region is 20 to 50.
			double start = Math.Min(location.StartPos, (double) location.EndPos);
			double end = Math.Max(location.StartPos, (double) location.EndPos);
			// expand 100% either way.
			double zoomRange = end - start;
			IntervalD zoomRegion = new IntervalD((float) (start - zoomRange), (float) (end + zoomRange));

			// The tab is activated before MapStage is read and the map is shown.
			MainForm.ActivateMapAlignTab();
			MapStage mapStage = MainForm.MapStage;

			ShowMapInfo info = new ShowMapInfo(new MapItem(location.MapId, location.MapName)
			{
				MapSet = new MapSetItem { MapSetId = location.MapSetId, DisplayName = location.MapSetName, DistanceUnit = location.DistanceUnit }
			});
			info.ZoomRegion = zoomRegion;
			info.QtlsToShow = new[] { QtlId };

			mapStage.ShowMap(info);
		}

		private void HideQualifiers()
		{
			// Collapses the qualifier panel, locks the splitter and leaves only the location grid
			// visible.
			this.splitContainerControl.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel2;
			this.splitContainerControl.Collapsed = true;
			this.splitContainerControl.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.Panel1;
			this.splitContainerControl.IsSplitterFixed = true;
			this.splitContainerControl.PanelVisibility = DevExpress.XtraEditors.SplitPanelVisibility.Panel1;
		}
	}

	public class QtlLocationBindingList : SortableBindingList<QtlLocation>
	{
		public QtlLocationBindingList(IEnumerable<QtlLocation> items)
		{
			// A null sequence gives an empty list instead of an exception.
			if(items == null)
			{
				return;
			}
			foreach(QtlLocation location in items)
			{
				Add(location);
			}
		}

		/// <summary>
		/// Makes grid sorting go through QtlLocationComparer instead of the base property comparer.
		/// </summary>
		public override PropertyComparer<QtlLocation> CreatePropertyComparer(PropertyDescriptor property, ListSortDirection direction)
		{
			return new QtlLocationComparer(property, direction);
		}
	}

	public class QtlLocationComparer : PropertyComparer<QtlLocation>
	{
		public QtlLocationComparer(PropertyDescriptor property, ListSortDirection direction) : base(property, direction)
		{
		}

		public override int Compare(QtlLocation firstItem, QtlLocation secondItem)
		{
			switch(Property.Name)
			{
				case "Organism":
					return CompareByDirection(firstItem.Organism, secondItem.Organism);
				case "MapSetName":
					return CompareByDirection(firstItem.MapSetName, secondItem.MapSetName);
				case "MapName":
					return CompareByDirection(firstItem.MapName, secondItem.MapName);
				case "Position":
					// Positions in the same unit sort by StartPos (3.0 before 12.5 ascending),
					// while mixed units sort by unit, so each unit forms its own group; EndPos is
					// ignored.
					if(firstItem.DistanceUnit == secondItem.DistanceUnit)
					{
						return CompareByDirection(firstItem.StartPos, secondItem.StartPos);
					}
					return CompareByDirection(firstItem.DistanceUnit, secondItem.DistanceUnit);
				default:
					Trace.TraceWarning("Unhandled property comparison.");
					return base.Compare(firstItem, secondItem);
			}
		}
	}
}
