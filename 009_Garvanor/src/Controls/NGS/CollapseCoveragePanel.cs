using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorveRel.Cache;
using Garvanor.Controls.Collapse;
using Garvanor.Tracks;
using Garvanor.Controls;
using Garvanor.IoC;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using NorveRel;
using NorveRel.CommonModels;
using NorveRel.Tracks;
using LandaNor;
using Garvanor.Tiles;
using Garvanor.Tiles.Quant;
using Garvanor.Tracks.Quant;
using static NorveRel.CommonModels.Maps;
using NorveRel.QuantModels;
using Garvanor.Elements.Bitmaps;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Snp;

namespace Garvanor.Controls.NGS
{
    /// <summary>
    /// A collapsible panel containing copy number coverage data. The user can select which libraries are shown. 
    /// Use DisplayMode on the model to switch between Heat Map and Coverage Track. Numeric Values are not available.
    /// </summary>
    [SupportedDisplayModes(DisplayMode.BARS, DisplayMode.HEAT_MAP)]
    [HasOverlay(true)]
    [TrackType]
    public class CollapseCoveragePanel : CollapseQuantPanel, ISnpChromView, ILaneManager
    {
        /// <summary>
        /// Upper limit on the nucleotide span of one tile, in bases.
        /// </summary>
        public const int MAX_NUC_SPAN = 1500000;

        /// <summary>
        /// Create a new coverage container control to render the given coverage model
        /// </summary>
        /// <param name="trackModel">The coverage model to render</param>
        /// <param name="containerControl">The parent container control to use</param>
        public CollapseCoveragePanel(CoverageTrackModel trackModel, CollapseContainerControl containerControl)
            : base(trackModel, trackModel.Name, containerControl, trackModel.TileProvider, true)
        {
            // The log is resolved first because the following steps write to it.
            Log = Hades.Get<LowLevelLog>();

            Log.WriteLine("Creating coverage panel {0}", trackModel.Name);

            Model = CoverageTrackModel = trackModel;
            MaxTileNucSpan = MAX_NUC_SPAN;
            // The tile provider must be a CoverageTileProvider; any other type throws an
            // InvalidCastException here.
            coverageTileProvider = (CoverageTileProvider)trackModel.TileProvider;
            SummaryHeatMapGradient = new TwoToneGradient(Color.Black);

            // The handler rescales and repaints on each tile arrival; Dispose detaches it so the
            // provider does not keep this panel alive.
            coverageTileProvider.AnyTileReady += tileProvider_AnyTileReady;

            // The initial lane order follows the key order of the chromosome model's lanes.
            orderedLaneIds = trackModel.SnpChromModel.Lanes.Keys.ToList();
            CreateLanes(orderedLaneIds);
            CoverageLaneManager = this;
            Controller = trackModel.Controller;

            Log.WriteLine("Coverage panel created, attaching view");
            // The view attaches only after the lanes exist, since the controller may call back
            // into the lane methods.
            Controller.AttachView(this);
            Log.WriteLine("Coverage panel created, attaching view");

            // The scale is computed once up front and again whenever a tile arrives, as the peak
            // can change with each tile.
            UpdateLocalScale();
        }

        /// <summary>
        /// Coverage data does not distinguish between strands
        /// </summary>
        public override bool IsStrandAgnostic
        {
            get { return true; }
        }

        /// <summary>
        /// Coverage track model
        /// </summary>
        public CoverageTrackModel CoverageTrackModel { get; private set; }
        
        /// <summary>
        /// Combo lane model, or null if no coverage data
        /// </summary>
        protected override IQuantLaneModel ComboModel
        {
            get 
            {
                if (CoverageTrackModel != null)
                {
                    return CoverageTrackModel.ComboModel;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Lane models, or null if no data
        /// </summary>
        protected override IEnumerable<IQuantLaneModel> LaneModels
        {
            get
            {
                if (CoverageTrackModel != null)
                {
                    return CoverageTrackModel.LaneModels;
                }
                else
                {
                    return null;
                }
            }
        }

        private void tileProvider_AnyTileReady(object sender, TileReadyEventArgs e)
        {
            UpdateLocalScale();
            Invalidate();
        }

        readonly CoverageTileProvider coverageTileProvider;
        private IList<NumId> orderedLaneIds;

        /// <summary>
        /// Rebuild the panel using the new lane arrangement
        /// </summary>
        /// <param name="newOrderedLaneIds"></param>
        public override void RebuildLanes(IEnumerable<NumId> newOrderedLaneIds)
        {
            // A copy is taken so later changes to the caller's sequence do not alter the stored
            // order.
            orderedLaneIds = newOrderedLaneIds.ToList();
            base.RebuildLanes(orderedLaneIds);
            // Resets the label margin so it is measured again for the new lane set.
            LabelMargin = SizeF.Empty;
        }

        /// <summary>
        /// Add the args lane model to the Lanes display
        /// </summary>
        /// <param name="laneModel"></param>
        public void AddLane(SnpChromLaneModel laneModel)
        {
            // Only the model check holds the lock; the rebuild runs outside it. A lane the model
            // does not know about is ignored.
            lock (SyncRoot)
            {
                // Only add lanes if modeled in the NGSTrackModel
                if (CoverageTrackModel.GetLaneOrNull(laneModel.DnaLibId) == null)
                    return;
            }

            // rebuild
            RebuildLanes(orderedLaneIds);
        }

        /// <summary>
        /// Remove the requested lane from the Lanes display. Do not delete the lane from the database.
        /// </summary>
        /// <param name="laneId"></param>
        public void RemoveLane(NumId laneId)
        {
            lock (SyncRoot)
            {
                // Removes only the first lane with a matching id and rebuilds inside the lock; an
                // unknown id does nothing.
                for (int i = 0; i < CoverageTrackModel.LaneModels.Count; i++)
                {
                    if (CoverageTrackModel.LaneModels[i].LaneId == laneId)
                    {
                        CoverageTrackModel.LaneModels.RemoveAt(i);
                        RebuildLanes(orderedLaneIds);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Handle display mode changed
        /// </summary>
        protected override void OnDisplayModeChanged()
        {
            switch (DisplayMode)
            {
                case DisplayMode.HEAT_MAP:
                    HeatMapMode = true;
                    break;
                case DisplayMode.BARS:
                    HeatMapMode = false;
                    break;
                // Modes not declared in SupportedDisplayModes leave HeatMapMode unchanged and only
                // log a warning.
                default:
                    Trace.TraceWarning("Panel {0} is ignoring unsupported display mode {1}", Name, DisplayMode);
                    break;
            }
        }

        /// <summary>
        /// Create a coverage lane
        /// </summary>
        /// <param name="laneModel"></param>
        /// <param name="parentContainer"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        protected override CollapseQuantLane CreateLane(IQuantLaneModel laneModel, CollapseContainerControl parentContainer, string label)
        {
            // Every lane model here must be a CoverageLaneModel, or the cast throws.
            return new CollapseCoverageLane((CoverageLaneModel)laneModel, parentContainer, label);
        }

        /// <summary>
        /// Update the local scale.
        /// </summary>
        protected virtual void UpdateLocalScale()
        {
            // The peak scale is taken over the parent's visible sequence range only.
            var localScale = coverageTileProvider.GetLocalPeakScale(ParentContainer.SeqRange);
            base.UpdateLocalScale(localScale);
        }

        /// <summary>
        /// Override RequestTiles to add peak scale data
        /// </summary>
        /// <param name="e"></param>
        /// <param name="firstLaneIndex"></param>
        /// <param name="lastLaneIndex"></param>
        /// <returns></returns>
        protected override TileRenderArgs RequestTiles(ColPanelPaintRequest e, int firstLaneIndex, int lastLaneIndex)
        {
            var args = base.RequestTiles(e, firstLaneIndex, lastLaneIndex);

            // Tiles get both the chromosome-wide and the visible-range peak, so rendering can
            // scale against either one.
            args.ChromosomeScale = CoverageTrackModel.ChromosomePeakScale;
            args.LocalScale = coverageTileProvider.GetLocalPeakScale(ParentContainer.SeqRange);

            // Return args to caller
            return args;
        }


        /// <summary>
        /// Size change notification: no-op
        /// </summary>
        public override void SizeChanged()
        {
            //no-op
        }

        #region ISnpChromView implementation
        /// <summary>
        /// Keyof track to which this view is attached
        /// </summary>
        public object Key { get{return CoverageTrackModel.Key;}}

        /// <summary>
        /// Controller to callback for repaint and repopulate if the view becomes idle after too long a delay
        /// </summary>
        public SnpController Controller { private get; set; }

        /// <summary>
        /// Chromosome scale model for this display panel
        /// </summary>
        public SnpChromModel ChromModel { get { return CoverageTrackModel.SnpChromModel; } }

        /// <summary>
        /// SnpRenderOptions toggles display of various display features
        /// </summary>
        public SnpRenderOptions SnpRenderOptions { private get; set; }

        /// <summary>
        /// SNPs are not rendered in a coverage track
        /// </summary>
        public ILaneManager SnpLaneManager { get { return null; } }

        /// <summary>
        /// The CollapseCoveragePanel's lane manager
        /// </summary>
        public ILaneManager CoverageLaneManager { get; private set; }

        /// <summary>
        /// Associations are not rendered in a coverage track
        /// </summary>
        public ILaneManager AssociationLaneManager { get { return null; } }
        #endregion

        #region IViewLanes Implementation

        #region IChromosomeLaneView Implementation
        
        /// <summary>
        /// To minimize peak memory usage and avoid problems with garbage collection and free list,
        /// do not discard lane data that is scrolled offscreen
        /// </summary>
        public bool AlwaysActive { get { return true; } }

        /// <summary>
        /// Arrange the lanes in the new display order
        /// </summary>
        /// <param name="newOrderedLaneIds"></param>
        public void ArrangeLanes(IList<NumId> newOrderedLaneIds)
        {
            // The caller's list is stored without a copy, unlike RebuildLanes.
            orderedLaneIds = newOrderedLaneIds;
            RebuildLanes(orderedLaneIds);
        }


        /// <summary>
        /// Repaint displayed data only (no repopulate)
        /// </summary>
        public void RefreshView()
        {
            Invalidate();
        }
        #endregion

        #region Implementation of ILaneManager

        #region ILaneBitmapIndex Implementation
        /// <summary>
        /// Set of lanes currently displayed
        /// </summary>
        /// <returns></returns>
        public IEnumerable<NumId> LaneIds()
        {
            // Return list of active lane indices
            return Lanes.Select(l => l.Model.LaneId);
        }

        /// <summary>
        /// Signal the receiver that the contents of the specified lane have changed.
        /// </summary>
        /// <param name="laneId"></param>
        public void InvalidateLaneBitmap(NumId laneId)
        { }

        /// <summary>
        /// Return the bitmap stack for the specified lane, or null if not found.
        /// </summary>
        /// <param name="laneId"></param>
        /// <returns></returns>
        public BitmapStack GetLaneBitmapStack(NumId laneId)
        {
            // Coverage lanes draw from tiles, not bitmap stacks, so no stack exists.
            return null;
        }

        /// <summary>
        /// Repaint the specified lane (but do not repopulate)
        /// </summary>
        /// <param name="laneId"></param>
        public void RefreshLane(NumId laneId)
        {
            Invalidate();
        }

        /// <summary>
        /// Clear associations
        /// </summary>
        public void Clear()
        { }
        #endregion

        #endregion

        #endregion


        public override void Dispose()
        {
            // Unsubscribes and detaches before the base dispose so no tile or controller callback
            // reaches a disposed panel.
            coverageTileProvider.AnyTileReady -= tileProvider_AnyTileReady;
            Controller.DetachView(this);
            base.Dispose();
        }

        private LowLevelLog Log { get; set; }
    }
}
