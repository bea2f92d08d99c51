/*
 * Shows the contigs of one map set in a multi-select list and keeps the chosen contigs in step
 * with the controller's variant configuration. On load it gets the contig store and controller
 * from Hades and subscribes to the store's ContigsChanged event. A new map set ID, or a store
 * change for the current map set, runs ReloadContigs. ReloadContigs rebinds the list, restores the
 * saved selection or else picks the first contig, raises ContigsSelected and writes the contigs
 * and selection back to the controller. User clicks reach listBox_SelectedValueChanged, which
 * writes the selection and raises the event; eventsEnabled mutes that handler while code changes
 * the selection.
 */
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Ngs;
using DevExpress.XtraEditors;
using Garvanor.IoC;
using Garvanor.Tiles.Snp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Garvanor.Controls.NGS
{
    [Description("Maintains a list of chromosomes for a map set.")]
    public partial class MapSetContigsControl : XtraUserControl
    {
        private SnpContigsStore store;
        private NumId mapSetId;
        /// <summary>
        /// False while code sets the selection, so listBox_SelectedValueChanged neither writes to
        /// the controller nor raises ContigsSelected.
        /// </summary>
        private bool eventsEnabled;

        public MapSetContigsControl()
        {
            InitializeComponent();
            mapSetId = NumId.INVALID_ID;
            eventsEnabled = true;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SnpContigsStore SnpContigsStore
        {
            get
            {
                return store;
            }

            set
            {
                if (store == value)
                {
                    return;
                }
                // Unhooking the old store keeps its ContigsChanged from still reloading this
                // control after the swap.
                DetachEvents(store);
                store = value;
                AttachEvents(store);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SnpController Controller { get; set; }

        [Description("Setting this value will update the list of currently visible chromosomes")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public NumId SelectedMapSetId
        {
            get
            {
                return mapSetId;
            }
            set
            {
                // Only a real change reloads; with no store yet the current list is only
                // reselected from the new map set's saved configuration.
                if (mapSetId != value)
                {
                    mapSetId = value;
                    if (store != null)
                    {
                        ReloadContigs(store.GetCachedContigs(mapSetId));
                    }
                    else UpdateSelectedContigs();
                }
            }
        }

        [Description("The list of currently selected contigs, or an empty list if none are selected")]
        public IList<NgsBaseChromModel> SelectedContigs
        {
            get
            {
                // Builds a new list on each read, empty when nothing is selected.
                return listBox.SelectedItems.OfType<NgsBaseChromModel>().ToList();
            }
        }

        [Description("Fires when chromosomes have been selected or de-selected.")]
        public event EventHandler<ContigsSelectedEventArgs> ContigsSelected;

        /// <summary>
        /// A version of the selection setter that doesn't trigger events.
        /// </summary>
        public void SelectContigs(ICollection<NumId> genomeDnaIds)
        {
            // Before any data is bound there is nothing to select, so the call does nothing.
            var contigList = listBox.DataSource as IList<NgsBaseChromModel>;
            if (contigList == null)
            {
                return;
            }
            var wasEnabled = eventsEnabled;
            eventsEnabled = false;
            listBox.BeginUpdate();
            try
            {
                for (int i = 0; i < contigList.Count; i++)
                {
                    // Every row is set, so rows whose ID is absent are deselected; with rows A, B,
                    // C and IDs {B}, only row 1 stays selected. genomeDnaIds must not be null.
                    listBox.SetSelected(i, genomeDnaIds.Contains(contigList[i].GenomeDnaId));
                }
            }
            finally
            {
                listBox.EndUpdate();
                // Restores the earlier flag rather than true, so inside ReloadContigs events stay
                // off until it re-enables them.
                eventsEnabled = wasEnabled;
            }
        }

        private void MapSetContigsControl_Load(object sender, EventArgs e)
        {
            // Assigning through the property setter is what attaches the store's ContigsChanged
            // handler.
            SnpContigsStore = Hades.Get<SnpContigsStore>(this);
            Controller = Hades.Get<SnpController>(this);
        }

        private void DetachEvents(SnpContigsStore oldStore)
        {
            if (oldStore != null)
            {
                oldStore.ContigsChanged -= store_ContigsChanged;
            }
        }

        private void AttachEvents(SnpContigsStore newStore)
        {
            if (newStore != null)
            {
                newStore.ContigsChanged += store_ContigsChanged;
            }
        }

        /// <summary>
        /// Updates the set of selected contigs from the variant configuration in the controller.
        /// </summary>
        private void UpdateSelectedContigs()
        {
            if (Controller != null)
            {
                var vconfig = Controller.GetVariantConfig(mapSetId);
                if (vconfig != null)
                {
                    SelectContigs(vconfig.SelectedGenomeDnaIds);
                }
            }
        }

        private void store_ContigsChanged(object sender, ContigsChangedEventArgs e)
        {
            // Ignores changes from a store that is no longer assigned and changes for other map
            // sets.
            if (sender == store && e.MapSetId == mapSetId)
            {
                ReloadContigs(e.Contigs);
            }
        }

        private void ReloadContigs(IList<NgsBaseChromModel> contigs)
        {
            // Rebinding and reselecting below can raise SelectedValueChanged; this keeps those
            // partial selections from reaching the controller.
            eventsEnabled = false;
            listBox.DataSource = contigs;

            // Restore the previous selection from the variant configuration.
            UpdateSelectedContigs();

            // If we failed to load any previous selections from the snp config, pick the first contig.
            if (listBox.SelectedItems.Count == 0)
            {
                var contigList = listBox.DataSource as IList<NgsBaseChromModel>;
                if (contigList != null && contigList.Count > 0)
                {
                    // If no saved ID matches, for example when nothing is saved and five contigs
                    // are bound, row 0 becomes the selection.
                    listBox.SetSelected(0, true);
                }
            }

            // Re-enable events and notify that we have a new contig selection.
            eventsEnabled = true;
            // Raised even when the list is empty, then with an empty selection.
            OnContigsSelected(new ContigsSelectedEventArgs(SelectedContigs));

            // Set the new contigs in the store with the selection shown, which may be the first
            // contig picked above.
            if (Controller != null)
            {
                // Sends the full contig list with the selected IDs, so a first-contig fallback is
                // saved too.
                Controller.UpdateVariantConfigChromosomes(mapSetId, contigs, SelectedContigs.Select(c => c.GenomeDnaId));
            }
        }

        private void listBox_SelectedValueChanged(object sender, EventArgs e)
        {
            if (!eventsEnabled) return;
            var selectedItems = listBox.SelectedItems;
            var selectedContigs = selectedItems?.OfType<NgsBaseChromModel>().ToList() ?? new List<NgsBaseChromModel>();
            if (Controller != null)
            {
                // Passes null for the contigs, unlike ReloadContigs, and sends only the selected
                // IDs.
                Controller.UpdateVariantConfigChromosomes(mapSetId, null, selectedContigs.Select(c => c.GenomeDnaId));
            }
            OnContigsSelected(new ContigsSelectedEventArgs(selectedContigs));
        }

        protected virtual void OnContigsSelected(ContigsSelectedEventArgs e)
        {
            ContigsSelected?.Invoke(this, e);
        }
    }
}
