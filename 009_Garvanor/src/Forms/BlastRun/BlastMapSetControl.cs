/*
 * Draws the hits of the controller's selected map set as chromosomes in a bird-eye control and
 * mirrors the controller's HSP selection onto them. HandleDataChanged is the entry point: it
 * rebuilds the chromosomes through BuildChromosomes when the loaded data requires it, then
 * highlights the maps that hold the selected HSPs. mapData keeps the last built map set, so a
 * later selection change can tell whether only the highlighting needs updating. Selection set
 * through the HSP or hit id properties is passed back to the controller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using NorveRel.Plate;
using Garvanor.Controls.BirdEye;
using System.ComponentModel;
using System.Collections.Generic;
using NorveRel.Blast;

namespace Garvanor.Forms.BlastRun
{
    [Description("Displays a BirdEyeChromosomeControl showing a single map set")]
    public partial class BlastMapSetControl : DevExpress.XtraEditors.XtraUserControl,
        IBlastView,
        IHspSelector,
        IHitSelector
    {
        /// <summary>
        /// Map set shown by the last BuildChromosomes; null when the controller had none selected.
        /// </summary>
        private BlastMapSetInfo mapData;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BlastHitDetailsController Controller { get; set; }

        [Description("Does not show anything if there are more than this many maps on the screen")]
        [DefaultValue(100)]
        public int MaxMaps { get; set; }

        public BlastMapSetControl()
        {
            InitializeComponent();
            // Matches the DefaultValue attribute, so the designer treats 100 as unchanged.
            MaxMaps = 100;
            mapData = null;

            // In the designer the control stops here, leaving the placeholder title and skipping
            // the wiring call.
            if (Qualara.GUI.GuiUtils.IsDesignMode(this))
                return;

            // Set default Title
            labelTitle.Text = "";

            Garvanor.IoC.Hades.AutoWire(this);
        }
        
        public void HandleDataChanged(BlastHitDetailsController.Items loadedItems, BlastHitDetailsController.Items selectedItems)
        {
            if (Controller == null)
                return;
            bool updated = false;
            // Update the chromosome image ribbon if necessary
            if (loadedItems != BlastHitDetailsController.Items.File)
            {
                // Any load other than exactly File rebuilds, including None or a combination that
                // contains File.
                BuildChromosomes();
                updated = true;
            }

            // See if our selected map set changed
            if ((selectedItems & (BlastHitDetailsController.Items.Maps | BlastHitDetailsController.Items.Hsps)) != 0 && mapData != null
                && mapData.MapSet != null && Controller.SameMapSetSelected(mapData.MapSet.MapSetId))
            {
                // Just update the selection
                SelectSelectedMaps();
                // The same map set is still on screen, so only the highlighted maps change and a
                // repaint is enough.
                birdEyeControl.Refresh();
            }
            else
            {
                // Either update the chromosomes or reshow them
                if (!updated)
                    BuildChromosomes();
                // Selection is reapplied after any rebuild because the displayed chromosome set
                // may have been replaced.
                SelectSelectedMaps();
            }
        }

        private void SelectSelectedMaps()
        {
            birdEyeControl.SelectMaps(Controller.GetMapIdsForSelectedHsps());
        }

        public void HandleBusyChanged(BlastHitDetailsController.Items busyItems)
        {
            // The spinner shows while any item is busy and hides only when the controller reports
            // None.
            birdEyeControl.SpinnerVisible = busyItems != BlastHitDetailsController.Items.None;
        }

        private void BuildChromosomes()
        {
            if (Controller == null)
                return;
            // Get the map data
            mapData = Controller.GetSelectedMapSetHsps();
            if (mapData == null)
            {
                // No data to display
                labelTitle.Text = "";
                birdEyeControl.DisplayChromosomes(Enumerable.Empty<BirdEyeChromosome>());
                // Returns before starting the HSP task, leaving an empty title and no chromosomes.
                return;
            }
            
            // First start a task to fetch the visible HSPs
            Task<IList<BlastHspResult>> exportableHsps = Task.Factory.StartNew(() => Controller.GetVisibleHspResults());

            IEnumerable<BirdEyeChromosome> chroms;
            if (mapData.Maps != null)
            {
                // Create the image mapping
                SequenceType seqType = Controller.BlastRun == null ? SequenceType.Protein : Controller.BlastRun.SequenceType;
                // Deferred query: the BlastHspHit wrappers are created only when the ToList below
                // runs, after the task result is available.
                var maps = mapData.Maps.Select(map => Tuple.Create(map, map.Hsps
                        .Select(res => new BlastHspHit(res))
                        .ToList()));
                // Wait for exportable HSPs
                var sorted = exportableHsps.Result;
                // Result blocks the calling thread until GetVisibleHspResults finishes; every
                // chromosome receives the same list.
                chroms = maps.Select(tuple => new BirdEyeHspChromosome(seqType, tuple.Item1.MapItem, tuple.Item2, this, sorted)).ToList();
            }
            else
            {
                chroms = Enumerable.Empty<BirdEyeChromosome>();
            }
            // Display the title and chromosomes
            labelTitle.Text = mapData.MapSet == null ? "BLAST results" : mapData.MapSet.DisplayName;
            birdEyeControl.DisplayChromosomes(chroms);
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ICollection<Qualara.Db.NumId> SelectedHspIds 
        {
            get
            {
                // Returns null, not an empty set, when no controller is attached.
                return Controller == null ? null : Qualara.Common.QualaraUtil.CastSet<Qualara.Db.NumId>(Controller.Selection.SelectedHspIds);
            }
            // A null value is sent as an empty id array, which clears the controller's selection;
            // with no controller the assignment is dropped.
            set { Controller?.Select(new BlastSelection { SelectedHspIds = value ?? new Qualara.Db.NumId[0]}); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ICollection<Qualara.Db.NumId> SelectedHitIds { get { return SelectedHspIds; } set { SelectedHspIds = value; } }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public NorveRel.Plate.BlastRun BlastRun { get { return Controller?.BlastRun; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<BirdEyeChromosome> SelectedMaps => birdEyeControl.SelectedMaps;
    }
}
