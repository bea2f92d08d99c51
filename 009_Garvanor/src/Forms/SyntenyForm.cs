/*
 * Lets the user pick a target organism, lists the maps syntenic with the given map, and opens the
 * chosen one. On load, an executor resolves the organism list and the genome DNA id, reusing a
 * DataStore entry keyed by map id when one exists. Its completion binds the lookup and registers
 * one task per organism. Selecting an organism runs that organism's task, which fetches synteny
 * from PlateStore and passes the list to ShowMaps. Closing the form cancels pending organism
 * tasks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI.QuickSearchGrid;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.Session;
using NorveRel.Synteny;
using NorveRel.Tree;
using TorleNex.Grid;
using DevExpress.XtraEditors;
using Qualara.Db;
using Garvanor.Config;
using Garvanor.Controls;
using Garvanor.Elements;
using Garvanor.IoC;
using Qualara.DataStore;
using Qualara.Threading;

namespace Garvanor.Forms
{
    public partial class SyntenyForm : XtraForm
    {
        private readonly Plate clickedPlate;
        private readonly SingleTaskExecutor<LoadOrganismsArgs, LoadOrganismsResult> loadOrganismsExecutor;
        private readonly TaskMap organismTaskMap;
        private const string MAP_ID_FIELD_NAME = "MapItem.MapId";
        public NumId MapId { get; private set; }
        public NumId GenomeDnaId { get; private set; }
        public string MapName { get; private set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISyntenyDao SyntenyDao { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDataStore DataStore { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PlateStore PlateStore { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMapDao MapDao { get; set; }

        public SyntenyForm(NumId mapId, NumId? genomeDnaId, string mapName, Plate plate)
        {
            // Runs before the executor below is built, because DataStore is handed to the executor
            // at construction.
            Hades.AutoWire(this);
            InitializeComponent();
            this.MapId = mapId;
            // A missing genome DNA id is stored as INVALID_ID. Load turns it back into null, so
            // the execute step resolves it from MapDao.
            GenomeDnaId = genomeDnaId ?? NumId.INVALID_ID;
            MapName = mapName;
            this.clickedPlate = plate;

            this.loadOrganismsExecutor = new SingleTaskExecutor<LoadOrganismsArgs, LoadOrganismsResult>(
                loadOrganisms_Execute, loadOrganisms_complete, SetBusy, this, this.DataStore);

            this.organismTaskMap = new TaskMap();
        }

        private LoadOrganismsResult loadOrganisms_Execute(LoadOrganismsArgs args)
        {
            // A cached result is returned as stored, so its list already holds the placeholder and
            // is not sorted again.
            if (!DataStore.TryGetValue(args.MapId, out LoadOrganismsResult result))
            {
                result = new LoadOrganismsResult
                {
                    OrganismItems = SyntenyDao.GetTargetOrganisms(args.MapId).ToList()
                };
                result.OrganismItems.Sort((kvp1, kvp2) => QualaraUtil.NaturalCompare(kvp1.Value, kvp2.Value));
                // Inserted after sorting so the placeholder stays at index 0, which the lookup
                // selects first.
                result.OrganismItems.Insert(0, new KeyValuePair<NumId, string>
                    (NumId.INVALID_ID, "< Select an organism >"));
                // Takes the passed id, else the map item's id from MapDao, else INVALID_ID.
                // INVALID_ID also covers a null map item.
                result.GenomeDnaId = args.GenomeDnaId ?? MapDao.GetMapItem(args.MapId)?.GenomeDnaId ??
                                     NumId.INVALID_ID;
            }

            return result;
        }

        private void loadOrganisms_complete(LoadOrganismsArgs args, LoadOrganismsResult result)
        {
            // An invalid result keeps the id that the constructor set.
            if (result.GenomeDnaId.IsValid)
            {
                GenomeDnaId = result.GenomeDnaId;
            }

            var items = result.OrganismItems;
            lookUpOrganisms.DisplayMember = "Value";
            lookUpOrganisms.ValueMember = "Key";
            lookUpOrganisms.DataSource = items;
            lookUpOrganisms.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Value"));
            lookUpOrganisms.SelectedIndex = 0;
            // Caps the value at 15. With the designer's 20 drop-down rows this yields 15; with 10
            // rows it would yield 10.
            lookUpOrganisms.Properties.DropDownItemHeight = lookUpOrganisms.Properties.DropDownRows <= 15 ?
                lookUpOrganisms.Properties.DropDownRows : 15;

            foreach (KeyValuePair<NumId, string> kvp in items)
            {
                // Every entry gets a task, the placeholder included, but the selection handler
                // never runs the placeholder's task because its key is invalid. The fetch reads
                // GenomeDnaId when the task runs, so it sees the value set above.
                organismTaskMap.RegisterTask(kvp.Key, orgId => SetBusy(true),
                    orgId => PlateStore.GetSynteny(GenomeDnaId, orgId),
                    ShowMaps, kvp.Key, true, false);
                organismTaskMap.TrackPerformance(kvp.Key, "Load syntenic maps for " + MapId, kvp.Key.ToString());
            }

            this.lookUpOrganisms.Enabled = true;
        }

        private void SetBusy(bool busy)
        {
            gridMaps.SpinnerVisible = busy;
        }

        private void ShowMaps(object result)
        {
            // Any other result, null included, returns without touching the grid or the buttons.
            if (!(result is IList<SyntenyMapItem> maps))
            {
                return;
            }

            gridMaps.Items = maps;
            // An empty list shows the no-synteny label and leaves the buttons and the grid
            // disabled.
            bool any = maps.Count > 0;
            labelNoSynteny.Visible = !any;

            SetBusy(false);
            SetEnabled(any);
        }

        private void SetEnabled(bool setting)
        {
            buttonDisplayAndClose.Enabled = setting;
            buttonDisplayMap.Enabled = setting;
            gridMaps.Enabled = setting;
        }

        private void SyntenyForm_Load(object sender, EventArgs e)
        {
            // Set before the organisms load starts, so the tracker factory is in place before any
            // organism task can be run from a selection.
            organismTaskMap.PerformanceTrackerFactory = Logger;
            // An invalid id is passed as null, which tells the execute step to look the id up.
            this.loadOrganismsExecutor.Execute(new LoadOrganismsArgs(MapId, GenomeDnaId.IsValid ? GenomeDnaId : null));
            Text = MapName + " - Synteny";

            var fields = new FieldList
            {
                new FieldInfo(MAP_ID_FIELD_NAME, "Map ID", typeof(NumId), true),
                new FieldInfo("MapItem.MapSetName", "Map Set", typeof(string),
                    true),
                new FieldInfo("MapItem.MapName", "Map", typeof(string), true),
                new FieldInfo("MatchCount", "Matches", typeof(int), true) { ValueFormat = "N0" },
            };

            Hades.Get<FeatureManager>().CheckIdFields(fields, MAP_ID_FIELD_NAME);
            this.gridMaps.DataSource = new QuickSearchDataSourceEx
            {
                ItemType = typeof(SyntenyMapItem),
                Fields = fields
            };
            SetEnabled(false);
        }

        private void comboBoxOrganism_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Disabled first so rows from the previous organism cannot be opened while the next
            // list loads.
            SetEnabled(false);
            object selectedValue = lookUpOrganisms.SelectedValue;
            // A null value, such as after the lookup's Delete button clears it, counts as invalid.
            NumId orgId = selectedValue == null ? NumId.INVALID_ID : (NumId) selectedValue;

            if (!orgId.IsValid)
            {
                // The placeholder or a cleared lookup empties the grid and hides the label without
                // starting a task.
                gridMaps.Items = new List<SyntenyMapItem>();
                labelNoSynteny.Visible = false;
                return;
            }

            this.organismTaskMap.Execute(orgId);
        }

        private IMapItem GetMapItem()
        {
            IList<SyntenyMapItem> maps = gridMaps.GetSelectedItems<SyntenyMapItem>();
            // Returns null when nothing is selected. With MultiSelect off, only the first row
            // matters.
            if (maps == null || maps.Count == 0)
            {
                return null;
            }

            SyntenyMapItem map = maps[0];
            return map.MapItem;
        }

        private void buttonDisplayMap_Click(object sender, EventArgs e)
        {
            DisplayMap();
        }

        private void buttonDisplayAndClose_Click(object sender, EventArgs e)
        {
            DisplayMap();
            Close();
        }

        private void DisplayMap()
        {
            IMapItem mapItem = GetMapItem();
            if (mapItem == null)
            {
                return;
            }

            // Pins the plate the form was opened from, then pins and shows the selected map on the
            // main stage.
            this.clickedPlate.PinDown();
            MainForm.MapStage.SetMapPinned(mapItem.MapId, true);
            MainForm.MapStage.ShowMap(new ShowMapInfo(mapItem));
        }

        private void SyntenyForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close: by button, by Escape through CancelButton, or by the window
            // frame.
            organismTaskMap.Cancel();
        }
    }

    /// <summary>
    /// Carries the map id and the optional genome DNA id for the organism load. Its key string is
    /// the map id alone, so two args that differ only in genome id share a key while still
    /// comparing unequal.
    /// </summary>
    struct LoadOrganismsArgs: IItemKey, IEquatable<LoadOrganismsArgs>
    {
        public readonly NumId MapId;
        public readonly NumId? GenomeDnaId;

        public LoadOrganismsArgs(NumId mapId, NumId? genomeDnaId)
        {
            this.MapId = mapId;
            this.GenomeDnaId = genomeDnaId;
        }

        public string ToKeyString()
        {
            return MapId.ToString();
        }

        public bool Equals(LoadOrganismsArgs other)
        {
            return MapId.Equals(other.MapId) && Equals(GenomeDnaId, other.GenomeDnaId);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (obj.GetType() != GetType()) return false;
            return Equals((LoadOrganismsArgs)obj);
        }

        public override int GetHashCode()
        {
            // With no genome id, only the map id hash times 397 contributes. Otherwise the genome
            // id hash is XORed in.
            int hashCode = MapId.GetHashCode() * 397;
            if (GenomeDnaId.HasValue)
                hashCode ^= GenomeDnaId.GetHashCode();

            return hashCode;
        }
    }

    /// <summary>
    /// GenomeDnaId is INVALID_ID when no id could be resolved. OrganismItems begins with the
    /// placeholder entry.
    /// </summary>
    class LoadOrganismsResult
    {
        public IList<KeyValuePair<NumId, string>> OrganismItems;
        public NumId GenomeDnaId;
    }
}
