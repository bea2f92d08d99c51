/*
 * Shows a read-only summary of one track connector: its name, the map set, map and location of
 * each end, and its qualifiers in a grid, plus the qualifiers of the destination map. The
 * constructor seeds the shared details field from the connector and the two map items. On Load the
 * cached details are shown at once. If metadata or qualifiers are missing, a background load
 * fetches fuller details, which are shown and then stored back in the field. The zoom buttons read
 * that same field to ask the map stage to show a map zoomed to the connector's span.
 */
namespace Garvanor.Forms
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using Qualara;
	using Qualara.Common;
	using Qualara.Db;
	using Qualara.Db.Query;
	using Qualara.GUI;
	using Qualara.GUI.QuickSearchGrid;
	using Qualara.Threading;

	using TorleNex.DevEx;
	using TorleNex.Grid;

	using NorveRel.Plate;
	using NorveRel.CommonModels;
	using NorveRel.DataStore;
	using NorveRel.Tree;

	using DevExpress.XtraEditors;

	using JetBrains.Annotations;

	using Garvanor.Controls;


	public partial class TrackConnectorDetailsForm : XtraForm
	{
		/// <summary>
		/// Shared state: passed into each background load, read by every zoom handler, and replaced
		/// when a load completes.
		/// </summary>
		private TrackConnectorRibbonDetails details;
		private readonly Garvanor.Controls.MapStage mapStage;
		private readonly SingleTaskExecutor<NumId, TrackConnectorRibbonDetails> loadExecutor;


		[UsedImplicitly] public Qualara.DataStore.IDataStore DataStore { get; set; }


		[UsedImplicitly] public PropertyStore PropertyStore { get; set; }


		public TrackConnectorDetailsForm()
		{
			InitializeComponent();
			// PropertyStore and DataStore are read only after this call, so the executor and
			// qualifiers control get whatever values it assigned.
			IoC.Hades.AutoWire(this);

			mapQualifiersControl.PropertyStore = PropertyStore;

			// The load sends the current details to PropertyStore.UpdateTrackConnectorDetails. On
			// completion the result is shown before it replaces the field. While busy, the grid
			// shows its spinner.
			loadExecutor = new SingleTaskExecutor<NumId, TrackConnectorRibbonDetails>(id =>
			{
				return PropertyStore.UpdateTrackConnectorDetails(id, details);
			}, (id, d) => { ShowDetails(d); details = d; }, busy => gridQualifiers.SpinnerVisible = busy, this, DataStore);
		}


		/// <summary>
		/// Chaining to this() builds the controls and executor before details are seeded. With the
		/// parameterless constructor mapStage stays null, and ZoomMap then does nothing.
		/// </summary>
		public TrackConnectorDetailsForm(
			Garvanor.Controls.MapStage mapStage, TrackConnectorRibbon connector, IMapItem fromMap, IMapItem toMap) : this()
		{
			this.mapStage = mapStage;

			details = new TrackConnectorRibbonDetails
			{
				TrackConnectorId = connector.TrackConnectorId,
				Connector        = connector
			};
			// Only the two map entries are filled here; qualifiers and metadata are left for Load
			// to fetch.
			UpdateDetails(details, fromMap, toMap);
		}


		public static void ShowForm(Garvanor.Controls.MapStage mapStage, TrackConnectorRibbon connector, IMapItem fromMap, IMapItem toMap)
		{
			IoC.Hades.Get<TrackConnectorDetailsFormLauncher>().Show(mapStage, connector, fromMap, toMap);
		}


		private void UpdateDetails(TrackConnectorRibbonDetails d, IMapItem fromMap, IMapItem toMap)
		{
			d.FromMap = UpdateMapDetails(d.FromMap, fromMap);
			d.ToMap   = UpdateMapDetails(d.ToMap, toMap);
		}


		/// <summary>
		/// A null map item keeps the existing entry, which may itself be null; otherwise a fresh
		/// object replaces it.
		/// </summary>
		private TrackConnectorMapDetails UpdateMapDetails(TrackConnectorMapDetails md, IMapItem map)
		{
			if (map != null)
			{
				return new TrackConnectorMapDetails
				{
					MapId        = map.MapId,
					MapName      = map.MapName,
					MapSetName   = map.MapSetName,
					DistanceUnit = map.DistanceUnit
				};
			}

			return md;
		}


		private void ShowDetails(TrackConnectorRibbonDetails d)
		{
			// Runs before the null check, so a null d still disables all three zoom buttons.
			ToggleZoomButtons(d);

			if (d == null) { return; }

			if (d.FromMap != null)
			{
				GuiUtils.SetTextOrDisable(textBoxFromMapSet, d.FromMap.MapSetName);
				GuiUtils.SetTextOrDisable(textBoxFromMap, d.FromMap.MapName);
			}

			// Stays invalid unless the To map has a valid id, so only the destination map's
			// qualifiers are loaded.
			var mapId = NumId.INVALID_ID;

			if (d.ToMap != null)
			{
				GuiUtils.SetTextOrDisable(textBoxToMapSet, d.ToMap.MapSetName);
				GuiUtils.SetTextOrDisable(textBoxToMap, d.ToMap.MapName);

				if (d.ToMap.MapId.IsValid) { mapId = d.ToMap.MapId; }
			}

			if (mapId.IsValid)
			{
				mapQualifiersControl.LoadQualifiers(mapId);
			}

			if (!d.Connector.IsEmpty)
			{
				// Falls back to the connector id's text when the display name is null or empty.
				GuiUtils.SetTextOrDisable(
					textBoxName,
					string.IsNullOrEmpty(d.Connector.DisplayName)
						? d.Connector.TrackConnectorId.ToString()
						: d.Connector.DisplayName);

				if (d.FromMap != null)
				{
					SetLocationText(textBoxFromLocation, d.Connector.FromSpan, d.FromMap.DistanceUnit);
				}

				if (d.ToMap != null)
				{
					SetLocationText(textBoxToLocation, d.Connector.ToSpan, d.ToMap.DistanceUnit);
				}
			}

			// check null values
			if (d.HasQualifiers())
			{
				// apply a natural sort on keys
				List<KeyValuePair<string, string>> list = d.Qualifiers.ToList();

				// The sort works on a copy from ToList, so d.Qualifiers keeps its own order.
				list.Sort(
					(kvp1, kvp2) => QualaraUtil.NaturalCompare(
						kvp1.Key, kvp2.Key, false));

				gridQualifiers.Items = list;
			}
		}


		private void ToggleZoomButtons(TrackConnectorRibbonDetails d)
		{
			bool from = false, to = false;

			if (d != null)
			{
				if (!d.Connector.IsEmpty)
				{
					from = d.FromMap != null && d.FromMap.MapId.IsValid;
					to   = d.ToMap != null && d.ToMap.MapId.IsValid;
				}
			}

			buttonZoomFrom.Enabled = from;
			buttonZoomTo.Enabled   = to;
			// Zoom both is enabled if either end can zoom; ZoomMap rechecks each end, so a bad end
			// is simply skipped.
			buttonZoomBoth.Enabled = from || to;
		}


		private void SetLocationText(TextBoxEx textBox, DoubleLightInterval fromSpan, string distanceUnit)
		{
			// Leaves the box's existing text untouched when the span is empty or the unit is
			// missing.
			if (fromSpan.IsEmpty || string.IsNullOrEmpty(distanceUnit)) { return; }

			textBox.Text = ModelUtils.GetLocationText(
				fromSpan.Start, fromSpan.End, distanceUnit);
		}


		private void TrackConnectorDetailsForm_Load(object sender, EventArgs e)
		{
			// The field names Key and Value match the properties of the KeyValuePair items
			// assigned in ShowDetails.
			gridQualifiers.DataSource = new QuickSearchDataSourceEx
			{
				ItemType = typeof(KeyValuePair<string, string>),
				Fields = new FieldList
				{
					new FieldInfo("Key"),
					new FieldInfo("Value")
				}
			};

			if (details != null)
			{
				ShowDetails(details);

				// qualifiers are loaded immediately with the ribbon navigation
				// if they are already loaded and part of the ribbon details
				// consider it a cache hit

				// metadata POIs are never paged and always loaded with the ribbon
				// if the qualifiers are there we have everything we need

				if (!details.HasMetadata() || !details.HasQualifiers())
				{
					// Only a cache miss starts a load; its result redraws the form and replaces
					// details.
					loadExecutor.Execute(details.TrackConnectorId);
				}
			}
		}


		private void ZoomMap(TrackConnectorMapDetails map, DoubleLightInterval region)
		{
			// Nothing happens without a stage, with an empty region or null map, or when the map
			// id is invalid.
			if (mapStage != null && !region.IsEmpty && map != null)
			{
				if (map.MapId.IsValid)
				{
					mapStage.ShowMap(new ShowMapInfo(new MapGridViewItem(new NumId(map.MapId)))
					{
						ZoomRegion = new IntervalD(region.Start, region.End)
					});
				}
			}
		}


		private void buttonZoomFrom_Click(object sender, EventArgs e)
		{
			if (details != null)
			{
				ZoomMap(details.FromMap, details.Connector.FromSpan);
			}
		}


		private void buttonZoomTo_Click(object sender, EventArgs e)
		{
			if (details != null)
			{
				ZoomMap(details.ToMap, details.Connector.ToSpan);
			}
		}


		private void buttonZoomBoth_Click(object sender, EventArgs e)
		{
			if (details == null) { return; }

			// Each end is zoomed independently, so an unusable From end does not stop the To end.
			ZoomMap(details.FromMap, details.Connector.FromSpan);
			ZoomMap(details.ToMap, details.Connector.ToSpan);
		}


		private void buttonClose_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
