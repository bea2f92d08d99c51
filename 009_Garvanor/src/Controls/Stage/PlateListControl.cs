/*
 * Shows the map items of a set of plates in a quick-search grid and keeps that list current as
 * plates close. The constructor gives the grid three columns for map items. Populate fills a new
 * list from the plates, subscribes to each plate's close event and sorts the list. When a plate
 * closes, plate_Closed unsubscribes and removes that plate's map item. The remaining properties
 * pass selection, items and spinner state straight through to the grid.
 */
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using TorleNex.Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Garvanor.Controls.Stage
{
    [Description("Displays a list of Plates, for linking")]
    public partial class PlateListControl : DevExpress.XtraEditors.XtraUserControl
    {
        [Description("Fires when a map is selected")]
        public event EventHandler SelectionChanged
        {
            // Handlers are attached to the grid's own event, so this control keeps no
            // subscriptions of its own.
            add
            {
                grid.SelectionChanged += value;
            }
            remove
            {
                grid.SelectionChanged -= value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMapItem SelectedMap
        {
            get
            {
                // The result is null when the grid returns no selection list or when that list is
                // empty.
                var selectedMaps = grid.GetSelectedItems<IMapItem>();
                if (selectedMaps != null)
                {
                    return selectedMaps.FirstOrDefault();
                }

                return null;
            }
            set
            {
                grid.SelectedItems = new IMapItem[] { value };
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<IMapItem> Maps
        {
            get
            {
                // The as cast gives null if the grid's items are not an IList<IMapItem>.
                return grid.Items
                    as IList<IMapItem>;
            }
            set
            {
                grid.Items = value;
            }
        }

        [Description("Shows/hides the spinner")]
        [DefaultValue(false)]
        public bool SpinnerVisible
        {
            get
            {
                return grid.SpinnerVisible;
            }
            set
            {
                grid.SpinnerVisible = value;
            }
        }

        public PlateListControl()
        {
            InitializeComponent();

            // The third column reads its value through the dotted path MapSet.MapType rather than
            // from a property directly on the item.
            grid.DataSource = new QuickSearchDataSourceEx
            {
                ItemType = typeof(IMapItem),
                Fields = new Qualara.GUI.QuickSearchGrid.FieldList
                {
                    new Qualara.GUI.QuickSearchGrid.FieldInfo("MapSetName", "Map Set", typeof(string), true),
                    new Qualara.GUI.QuickSearchGrid.FieldInfo("MapName", "Map", typeof(string), true),
                    new Qualara.GUI.QuickSearchGrid.FieldInfo("MapSet.MapType", "Type", typeof(MapType), true),
                }
            };
            grid.AutoFitColumnsOnFieldChange = true;
        }

        public void Populate(IEnumerable<Elements.Plate> plates)
        {
            // Each call builds a new list and replaces whatever the grid held before.
            var items = new Qualara.Collections.Generic.ObservableList<IMapItem>();
            foreach (var plate in plates)
            {
                // Remove from the list as plates are closed elsewhere
                plate.PlateClosed += plate_Closed;
                items.Add(plate.MapItem);
            }
            grid.Items = items;
            // The grid is sorted first on map set name and then on map name.
            grid.SortBy("MapSetName", System.ComponentModel.ListSortDirection.Ascending);
            grid.SortBy("MapName", System.ComponentModel.ListSortDirection.Ascending);
        }

        private void plate_Closed(object sender, EventArgs e)
        {
            if (sender is Elements.Plate plate)
            {
                // Unsubscribing means the handler runs only once for each plate, and the closed
                // plate stops referencing this control.
                plate.PlateClosed -= plate_Closed;

                // Remove the item from the list
                var items = grid.Items as IList<IMapItem>;
                // Removal is skipped if the grid's items are not a list of map items.
                if (items != null)
                {
                    items.Remove(plate.MapItem);
                }
            }
        }
    }
}
