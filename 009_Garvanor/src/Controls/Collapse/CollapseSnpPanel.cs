/*
 * Draws a collapsible panel of SNP lanes from tiles kept around the current position, and offers
 * SNP export, assay design and translation from its context menu. The constructor wires the
 * tile-ready, position-change, colour-change and mouse events, then attaches itself to the SNP
 * controller, which drives the lane methods here (add, remove, arrange, refresh). Painting first
 * makes sure tiles are retained around the hairline, then requests tiles for the paint. A
 * collapsed panel draws shaded bars that summarise the tiles. An expanded panel decides whether
 * tile data can be shown and passes the tile args to each visible lane through the paint request.
 * The right-click location saved by the click handler is read later by the menu actions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using TorleNex.Menu;
using DevExpress.XtraEditors;
using Garvanor.Elements;
using Garvanor.Elements.Bitmaps;
using Garvanor.Elements.SnpTranslation;
using Garvanor.Elements.Tiles;
using Garvanor.Forms;
using Garvanor.IoC;
using Garvanor.Tiles;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks;
using Garvanor.Tracks.Annot;
using Garvanor.Tracks.Snp;

namespace Garvanor.Controls.Collapse
{
    [SupportedDisplayModes(new[] { DisplayMode.FLAT })]
    [HasOverlay(true)]
    public class CollapseSnpPanel : CollapseLanePanel<CollapseSnpLane>, ISnpChromView, ILaneManager
    {
        // Key under which RenderContents stores the TileRenderArgs on the paint request just
        // before calling each visible lane's RenderContents.
        protected internal const string SNP_TILE_ARGS = "sTA";

        // Lookup from DnaLibId to lane for RemoveLane, RefreshLane and GetLaneOrNull; AddLane,
        // RemoveLane and Clear update it together with Lanes.
        private readonly IDictionary<NumId, CollapseSnpLane> lanesById;
        // Set by LaneMouseOver to the highlighted lane's model, or null when no lane is
        // highlighted; it is left unchanged while the panel is collapsed.
        internal SnpChromLaneModel LaneModelUnderMouse;
        private ExportSnpsForm exportSnpsForm;
        // Saved only on right clicks; the assay and translation menu actions use it to find the
        // lane and nucleotide the menu was opened on.
        private Point rightClickedPoint;

        private static readonly Color TRANS_REGION_COLOR = Color.Gray;
        // Alpha 30 keeps the translation-region fill translucent, so the SNP data painted after it
        // stays visible.
        private static readonly Brush TRANS_REGION_BRUSH = new SolidBrush(Color.FromArgb(30, TRANS_REGION_COLOR));

        private readonly SnpTileProvider tileProvider;
        // Stays null until the first RetainTiles call; RenderContents uses that null to trigger
        // the first retention.
        private Interval tileRequestRange;
        private readonly ITileViewPort tileViewPort;

        public SnpTrackModel SnpTrackModel { get; internal set; }
        public object Key => SnpTrackModel.Key;
        public ILaneManager SnpLaneManager => this;
        public ILaneManager CoverageLaneManager => null;
        public ILaneManager AssociationLaneManager => null;
        public bool AlwaysActive => true;
        public SnpChromModel ChromModel => SnpTrackModel.SnpChromModel;
        public SnpRenderOptions SnpRenderOptions { get; set; }

        // Writable from outside but readable only here: the constructor attaches through it and
        // Dispose detaches through it.
        public SnpController Controller { private get; set; }

        public override bool IsStrandAgnostic => true;

        private LowLevelLog Log { get; set; }

        public CollapseSnpPanel(SnpTrackModel trackModel, CollapseContainerControl containerControl) : base(trackModel, containerControl)
        {
            // Log is assigned first because the constructor writes to it immediately.
            Log = Hades.Get<LowLevelLog>();

            Log.WriteLine("Creating SNP panel {0}", trackModel.Name);

            // The shelf pitch of 15 matches the 15-pixel lane rows used by ArrangeLanes and
            // RenderContents. The limit of 20 levels holds only until ArrangeLanes replaces it
            // with the lane count.
            UpdatePanelHeights(new CollapsePanelHeightController.HeightControllerProperties
            {
                ShelfPitchInfo = new CollapsePanelHeightController.ShelfPitchInfo(15, 5, null),
                MaxNumberOfLevels = 20
            });

            tileProvider = trackModel.TileProvider;
            // Each panel gets its own viewport onto the shared provider; Dispose disposes it.
            tileViewPort = tileProvider.CreateViewPort();
            tileProvider.AnyTileReady += tileProvider_AnyTileReady;

            containerControl.PositionChanged += containerControl_PositionChanged;
            lanesById = new Dictionary<NumId, CollapseSnpLane>();
            tileRequestRange = null;

            // AttachView is called near the end, once lanesById, the models and the event handlers
            // are set up, so anything the controller calls on this view during attachment finds
            // them in place.
            Controller = trackModel.Controller;

            Name = trackModel.Name;
            Model = SnpTrackModel = trackModel;

            SnpTrackModel.SnpChromModel.TrackColorsChanged += (s, e) => RefreshView();

            MouseOver += OnMouseOver;
            MouseClick += OnMouseClick;

            Log.WriteLine("SNP panel created, attaching view");
            Controller.AttachView(this);
            Log.WriteLine("SNP panel creation complete");

            // One 15-pixel row, the same height the collapsed view uses when filling the
            // translation region.
            CollapsedHeight = 15;
        }

        private void tileProvider_AnyTileReady(object sender, TileReadyEventArgs e)
        {
            // Any tile becoming ready repaints the whole panel; the next paint's RequestTiles
            // picks up the new tile.
            Invalidate();
        }

        private void containerControl_PositionChanged(object sender, PositionEventArgs e)
        {
            // Moves the retained tile window to the new position. Only the first paint retains
            // tiles by itself.
            RetainTiles(e.GlobalPosition);
        }

        public void AddLane(SnpChromLaneModel laneModel)
        {
            // New lanes start at the origin; ArrangeLanes later gives them their vertical offsets.
            // Adding the same DnaLibId twice replaces the dictionary entry, but both lanes stay in
            // Lanes.
            CollapseSnpLane lane = new CollapseSnpLane(new Point(0, 0), laneModel, ParentContainer){ ParentPanel = this };
            Lanes.Add(lane);
            lanesById[laneModel.DnaLibId] = lane;
        }

        public void RemoveLane(NumId laneId)
        {
            // An unknown id is ignored.
            CollapseSnpLane lane = GetLaneOrNull(laneId);
            if(lane != null)
            {
                lanesById.Remove(laneId);
                Lanes.Remove(lane);
            }
        }

        private CollapseSnpLane GetLaneOrNull(NumId laneId)
        {
            return lanesById.TryGetValue(laneId, out var lane) ? lane : null;
        }

        public IEnumerable<NumId> LaneIds()
        {
            // Lazily yields ids in the current Lanes order, which ArrangeLanes sets.
            return Lanes.Select(l => l.SnpLaneModel.DnaLibId);
        }

        public void InvalidateLaneBitmap(NumId laneId)
        {
            // there is no lane bitmap!
        }

        public BitmapStack GetLaneBitmapStack(NumId laneId)
        {
            // there is no lane bitmap!
            return null;
        }

        // Rebuilds Lanes in the given order, one row every 15 pixels. Ids with no lane are
        // skipped, and lanes whose id is not listed drop out of Lanes. For example, Lanes A, B, C
        // with order [C, X, A] gives Lanes [C, A] at y = 0 and 15, and the height limit becomes 2
        // levels.
        public void ArrangeLanes(IList<NumId> orderedLaneIds)
        {
            // With no lanes there is nothing to order, and the panel heights are left as they are.
            if(Lanes.Count < 1)
            {
                return;
            }

            // Indexed from the current Lanes rather than lanesById, so only lanes that are
            // actually shown can be placed.
            var allLanes = new Dictionary<NumId, CollapseSnpLane>(Lanes.Count);
            foreach (CollapseSnpLane l in Lanes)
            {
                allLanes[l.SnpLaneModel.DnaLibId] = l;
            }

            var orderedLanes = new List<CollapseSnpLane>(orderedLaneIds.Count);
            var yPos = 0;
            foreach (var laneId in orderedLaneIds)
            {
                if(allLanes.TryGetValue(laneId, out var lane))
                {
                    orderedLanes.Add(lane);
                    lane.ScreenOffset = new Point(0, yPos);
                    yPos += 15;
                }
            }

            Lanes.Clear();
            Lanes.AddRange(orderedLanes);

            // The level count follows the arranged lane count before the panel is resized to fit.
            UpdatePanelHeights(new CollapsePanelHeightController.HeightControllerProperties{ MaxNumberOfLevels = Lanes.Count });
            ResizeToBestFit();
        }

        public void RefreshView()
        {
            if(ParentContainer != null)
            {
                // Invalidates only this panel's area of the parent. Update then paints it at once
                // instead of waiting for the message loop.
                ParentContainer.Invalidate(ScreenRect);
                ParentContainer.Update();
            }
        }

        public void RefreshLane(NumId laneId)
        {
            CollapseSnpLane lane = GetLaneOrNull(laneId);
            if(lane != null)
            {
                // Repaints only that lane's rectangle; an unknown id does nothing.
                Invalidate(lane.ScreenRect);
            }
        }

        public void Clear()
        {
            Lanes.Clear();
            lanesById.Clear();
        }

        protected override void LaneMouseOver(object sender, MouseEventArgs e)
        {
            // While collapsed, lanes are not hit-tested, so no lane is highlighted.
            if(IsCollapsed)
            {
                return;
            }
            base.LaneMouseOver(sender, e);
            LaneModelUnderMouse = HighlightedLane == null ? null : HighlightedLane.SnpLaneModel;
        }

        protected override void CollapseChanged()
        {
            // Sends a mouse-leave to the highlighted lane before collapsing, so it does not keep
            // its hover state while hidden.
            if(IsCollapsed && HighlightedLane != null)
            {
                HighlightedLane.RaiseMouseLeave();
                HighlightedLane = null;
            }
            base.CollapseChanged();
        }

        public override void RenderContents(ColPanelPaintRequest e)
        {
            // Only on the first paint with lanes: tiles are retained around the nucleotide under
            // the hairline. After that, PositionChanged keeps the window current.
            if(tileRequestRange == null && Lanes.Count > 0)
            {
                RetainTiles(Lanes[0].PixToNuc(e, e.HairLinePoint.X));
            }

            int firstLane, lastLane;
            // Works out the first and last lane indices inside the vertical span, using 15-pixel
            // rows with no offset.
            GetOnScreenLaneIndices(e.VerticalPixelSpan, 15, 0, out firstLane, out lastLane);

            TileRenderArgs tArgs = RequestTiles(e);
            // Without tile args nothing is drawn, not even the translation region.
            if(tArgs == null)
            {
                return;
            }

            Graphics g = e.Graphics;

            var showRegion = TranslationRegion != null && TranslationRegion.IsValid;
            if (IsCollapsed)
            {
                // the translation region is rendered in the collapsed view as well
                if (showRegion)
                {
                    Rectangle translationRectangle = GetTranslationRegionRect(TranslationRegion);
                    // In collapsed mode the region is filled only over the single 15-pixel row.
                    g.FillRectangle(TRANS_REGION_BRUSH, translationRectangle.X, translationRectangle.Y, translationRectangle.Width, 15);
                }

                // We graphically compact the ready tiles and mask the unavailable ones.
                RenderSnpShadows(e, tArgs);
                return;
            }
            if (showRegion)
            {
                // render highlighted region
                g.FillRectangle(TRANS_REGION_BRUSH, GetTranslationRegionRect(TranslationRegion));
            }

            // Determine whether, at the current zoom level, all tiles in the render area are ready, and we can therefore display data.
            if(e.PixPerNuc >= 6d)
            {
                tArgs.AllTilesReady = true;
            }
            else
            {
                var tileSize = tileProvider.TileSize;
                // On-screen width of one tile. For example, 0.01 pixels per nucleotide and a tile
                // size of 100000 give 1000 pixels.
                var pixWidth = (int)(e.PixPerNuc * tileSize);
                if (tArgs.ReadyTilesInRange == null)
                {
                    // With no ready-tile list, data is treated as not displayable.
                    tArgs.AllTilesReady = false;
                }
                else
                {
                    tArgs.AllTilesReady = SnpRenderUtils.CanRenderAllTiles(
                        Lanes.Select(l => l.SnpLaneModel.DnaLibId),
                        tArgs.ReadyTilesInRange.Select(t => (SnpTrackTile)t.Tile),
                        pixWidth,
                        2f);
                }
            }

            // The lanes read these args and the Y scale from the request while they render.
            e[SNP_TILE_ARGS] = tArgs;
            e.ScaleY = ScaleY;

            // Only lanes from firstLane to lastLane, both included, are drawn.
            for(int x = firstLane; x <= lastLane; ++x)
            {
                Lanes[x].RenderContents(e);
            }
        }

        private void RetainTiles(int nuc)
        {
            // Asks the viewport to keep tiles around nuc, passing 1500000 and the container's
            // sequence range. The returned interval becomes the range that RequestTiles loads
            // from.
            tileRequestRange = tileViewPort.RetainTilesAroundNuc(nuc, 1500000, ParentContainer.SeqRange);
        }

        /// <summary>
        /// Renders the currently loaded tiles, or masks them if they are not available.
        /// </summary>
        /// <param name="e">PaintRequest</param>
        private void RenderSnpShadows(ColPanelPaintRequest e, TileRenderArgs tArgs)
        {
            Graphics g = e.Graphics;
            // Every shadow bar spans the panel's full current height.
            int height = CurrentHeight;

            // find out the count of maximum overlapping intervals
            var maxShadowCount = tArgs.TilesInRange.Where(ti => ti.Tile.IsReady).Select(t => ((SnpTrackTile)t.Tile).MaxShadowCount)
                .MaxOrDefault((byte)1);

            int startX = 0;
            // Pixel range from 0 to InnerWidth, handed to each tile so its bars fall within the
            // drawable width.
            var tileRange = new Interval(startX, startX + InnerWidth);
            foreach (TileInfo tileInfo in tArgs.TilesInRange)
            {
                SnpTrackTile tile = (SnpTrackTile)tileInfo.Tile;
                if (tile.IsReady)
                {
                    // note: we are using tile range that is larger than what InnerWidth spans because we want to capture the shadow positions
                    // on the boundary of the left and the right tile. Also, if left and right tile do not overlap, we will not draw everything on the canvas,
                    // because InnerWidth is a constraint.
                    var bars = tile.GetShadowBars(e.PixPerNuc, tileRange, e.NucOffset - e.ScrollOffsetX/e.PixPerNuc, maxShadowCount, 255);
                    foreach (var bar in bars)
                    {
                        // One brush per bar, with bar.Size as its alpha, disposed right after its
                        // fill.
                        using(var shadeBrush = new SolidBrush(Color.FromArgb(bar.Size, Color.Black)))
                        {
                            g.FillRectangle(shadeBrush, bar.Start, 0, bar.Span, height);
                        }
                    }
                }
                else
                {
                    // An unready tile is covered with a construction pattern across its whole
                    // nucleotide range. The +1 makes the width include both end pixels.
                    int startXUnready = ParentContainer.FromModelToLocalX(tile.NucRange.Left);
                    int endXUnready = ParentContainer.FromModelToLocalX(tile.NucRange.Right);
                    GuiGraphicsExtensions.FillConstructionRectangle(g, new Rectangle(startXUnready, 0, endXUnready - startXUnready + 1, height));
                }
            }
        }

        protected virtual TileRenderArgs RequestTiles(ColPanelPaintRequest e)
        {
            // Loads within tileRequestRange, clipped by the sequence range. Being virtual, it lets
            // derived panels change how tiles are requested.
            return TrackLoadUtils.RequestTiles(this, tileProvider, tileRequestRange, ParentContainer.SeqRange, e, 0, 0);
        }

        // Intentionally draws nothing for busy ranges.
        public override void RenderBusyRange(ColPanelPaintRequest e)
        {
        }

        protected virtual void OnMouseOver(object sender, MouseEventArgs e)
        {
            // The prospective region under the mouse is computed without a strand choice (ORI.NO).
            ParentContainer.PrepareForTranslation(out var prospectiveGene, out var prospectiveRegion, ORI.NO);

            if(prospectiveRegion.IsValid)
            {
                // Only a changed region is repainted: the old rectangle and then the new one,
                // rather than the whole panel.
                if(!Equals(TranslationRegion, prospectiveRegion))
                {
                    ParentContainer.Invalidate(GetTranslationRegionRect(TranslationRegion));
                    TranslationRegion = prospectiveRegion;
                    ParentContainer.Invalidate(GetTranslationRegionRect(TranslationRegion));
                }
            }
            else if(TranslationRegion != null && TranslationRegion.IsValid)
            {
                // If we were tracking a region and now we can't, clear the old region.
                var oldRect = GetTranslationRegionRect(TranslationRegion);
                Invalidate(oldRect);
                TranslationRegion = null;
            }
        }

        private void OnMouseClick(object sender, CollapseMouseEventArgs e)
        {
            // Only right clicks are recorded, because only the context-menu actions read the
            // point.
            if(e.Button != MouseButtons.Right)
            {
                return;
            }

            rightClickedPoint = e.Location;
        }

        private void ShowNoSequenceMessage()
        {
            // The message tells apart a missing sequence source from a region too large to fetch.
            XtraMessageBox.Show(ParentContainer.IsSequenceDaoNotAvailable ?
                "Unable to retrieve sequence. \r\nDAO is not available." :
                "Sequence for the selected region is not available. \r\nPlease select a smaller region",
            "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void exportSNPsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Inside an ExtractSeqForm the user can fetch the sequence now. Anywhere else the
            // export stops with a message.
            if (ParentContainer.Sequence == null)
            {
                var extractSeqForm = ParentContainer.ParentForm as ExtractSeqForm;
                if (extractSeqForm != null)
                {
                    if (XtraMessageBox.Show((DevExpress.LookAndFeel.UserLookAndFeel)null, "The sequence has not yet been updated. Update sequence now?",
                        "Sequence has not been retrieved.", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    {
                        return;
                    }

                    extractSeqForm.ExtractSequence(true);
                }
                else
                {
                    XtraMessageBox.Show(@"The sequence has not yet been updated. You must update the sequence before you can export SNPs.");
                    return;
                }
            }

            // This part still runs after a sequence update has been requested, so the form may
            // open while the sequence is still null.
            List<TrackModel> trackModels = new List<TrackModel>();
            // Only visible marker tracks are passed to the export form.
            foreach (TrackModel trackModel in ParentContainer.GetVisibleTrackModels())
            {
                if (Maps.IsMarkerTrack(trackModel.TrackType))
                {
                    trackModels.Add(trackModel);
                }
            }

            // The form is kept in a field so SequenceChangedHandler can hand it the sequence once
            // it arrives, and so Dispose can release it.
            exportSnpsForm = new ExportSnpsForm(ParentContainer.DirectSequence, ParentContainer.SeqRange, SnpTrackModel.TileProvider,
                Lanes.Select(l => l.SnpLaneModel), trackModels);
            exportSnpsForm.ShowDialog(ParentContainer);
        }

        private void generateSNPAssaysToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Assay design needs loaded sequence; a null or empty sequence shows the explanatory
            // message instead.
            if (!string.IsNullOrEmpty(ParentContainer.DirectSequence))
            {
                GenerateSnpAssays(rightClickedPoint);
            }
            else
            {
                ShowNoSequenceMessage();
            }
        }

        private void generateTranslationsToolStripMenuItem_Click(ORI ori)
        {
            var currentSequenceWindow = ParentContainer.PrepareForTranslation(out var gene, out var region, ori);

            // Nothing is translated when there is no valid region under the mouse.
            if(region == null || !region.IsValid)
            {
                return;
            }
            if(currentSequenceWindow != null && currentSequenceWindow.Count > 0)
            {
                var firstOri = currentSequenceWindow.First().Ori;
                // A sequence window whose entries differ in Ori is not translated: the region is
                // cleared and the method returns.
                if(currentSequenceWindow.Any(a => a.Ori != firstOri))
                {
                    ParentContainer.ClearTranslationRegion();
                    return;
                }
            }

            string geneSequenceFragment = null;
            string sequence = ParentContainer.DirectSequence;

            if(ParentContainer.SeqRange.Contains(gene) && sequence != null)
            {
                // The gene fragment is cut relative to the loaded range. For example, a range
                // starting at 1000 and a gene at 1200 of length 300 give Substring(200, 300). If
                // the gene lies outside the range or no sequence is loaded, the fragment stays
                // null.
                geneSequenceFragment = sequence.Substring(gene.Left - ParentContainer.SeqRange.Left, gene.Length);
            }

            if(currentSequenceWindow != null && currentSequenceWindow.Count > 0)
            {
                int ptMouseClickX = ParentContainer.FromLocalXtoModel(rightClickedPoint.X);

                // The lane under the saved right-click point, or id -1 when the click fell between
                // lanes.
                CollapseSnpLane lane = Lanes.FirstOrDefault(l => l.ScreenRect.Contains(rightClickedPoint));
                NumId laneId = lane != null ? lane.SnpLaneModel.LaneId : new NumId(-1);

                // The modal form is disposed as soon as it closes.
                using(var form = new SnpTranslationForm(gene, currentSequenceWindow, SnpTrackModel, laneId, ptMouseClickX, geneSequenceFragment))
                {
                    form.ShowDialog(ParentContainer);
                }
            }
        }

        public override void SequenceChangedHandler(object sender, EventArgs e)
        {
            // Keeps an open export form's sequence current. This matters when the export started
            // before the sequence had been fetched.
            if (exportSnpsForm != null)
            {
                exportSnpsForm.Sequence = ParentContainer.DirectSequence;
            }
        }

        public override void SeqRangeChangedHandler(object sender, EventArgs e)
        {
        }

        // Does nothing unless the point falls inside a lane.
        public void GenerateSnpAssays(Point point)
        {
            int ptMouseClickX = ParentContainer.FromLocalXtoModel(point.X);
            var ptNuc = ptMouseClickX;

            CollapseSnpLane lane = Lanes.FirstOrDefault(l => l.ScreenRect.Contains(point));

            if(lane != null)
            {

                Interval region = ParentContainer.SeqRange;
                // if the region is long, scale it down to 100
                Interval activeRegion = new Interval(Math.Max(ptNuc - 100, region.Left), Math.Min(ptNuc + 100, region.Right));

                var allTrackModels = SnpTrackModel.MapModel.GetTrackModels();

                List<AnnotTrackModel> annotModels = allTrackModels
                                                   .Where(tm => tm.TrackType == Maps.TrackType.ANNOT_TRACK)
                                                   .Cast<AnnotTrackModel>()
                                                   .ToList();

                Interval nucRange;
                string nucSequence;

                // When the radius fits before the range end, the window is centred on the click
                // and cut from the loaded sequence. Otherwise it ends at region.Right and spans
                // twice the radius. For example, with a radius of 500, range 1000 to 10000 and
                // click 10000, it becomes 9000 to 10000 and takes the last nucRange.Length
                // characters of the sequence.
                if (ptNuc + ExportSnpAssaysForm.PRELOADED_NUC_RANGE_RADIUS <= region.Right)
                {
                    nucRange = new Interval(Math.Max(ptNuc - ExportSnpAssaysForm.PRELOADED_NUC_RANGE_RADIUS, region.Left), Math.Min(ptNuc + ExportSnpAssaysForm.PRELOADED_NUC_RANGE_RADIUS, region.Right));
                    nucSequence = IntervalUtils.IntersectFragments(new KeyValuePair<Interval, string>(ParentContainer.SeqRange, ParentContainer.DirectSequence), nucRange).Value;
                }
                else
                {
                    nucRange = new Interval(Math.Max(region.Right - ExportSnpAssaysForm.PRELOADED_NUC_RANGE_RADIUS * 2, region.Left + 1), region.Right);
                    nucSequence = ParentContainer.DirectSequence.SafeSubstring(ParentContainer.DirectSequence.Length - nucRange.Length, nucRange.Length);
                }

                ExportSnpAssaysForm form = new ExportSnpAssaysForm(ptNuc, tileProvider,
                    activeRegion, lane.SnpLaneModel, annotModels, nucRange, nucSequence);

                // Each SNP the form reports is marked on the clicked lane, and the panel repaints.
                form.SnpFound += (s, e) =>
                {
                    lane.SnpAssayPosition = e.ClickedSnpNuc;
                    Invalidate();
                };

                form.ShowDialog(ParentContainer);
                // Clears the lane's assay marker once the dialog has closed.
                lane.SnpAssayPosition = -1;
            }
        }

        public override IEnumerable<ICrsMenuItem> GetMenuItems(Point mouseScreenPoint)
        {
            // Starts from the base panel's items, or an empty list when it returns none.
            IList<ICrsMenuItem> menuItems = base.GetMenuItems(mouseScreenPoint)?.CastList<ICrsMenuItem>() ??
                                            new List<ICrsMenuItem>();

            // SNP Panel
            var currentSequenceWindow = ParentContainer.PrepareForTranslation(out Interval gene, out Interval region, ORI.NO);

            menuItems.Add(new QualaraMenuItem("Export SNPs", "ExtractSeqForm.exportSnpsMenuItem", "SNPs", Properties.Resources.export_icon,
                exportSNPsToolStripMenuItem_Click, 0));

            List<ICrsMenuItem> subTranslationItems = new List<ICrsMenuItem>
                {
                    new QualaraMenuItem("For positive strand", "SNPs", (s, e) =>
                        generateTranslationsToolStripMenuItem_Click(ORI.DIR), 0),
                    new QualaraMenuItem("For negative strand", "SNPs", (s, e) =>
                        generateTranslationsToolStripMenuItem_Click(ORI.OPP), 1)
                };

            // when we allow a gene that is not bounded by left to right on the sequence window, we show submenu
            // with explanation as to what is going to be translated
            QualaraMenuItem menuItem = new QualaraMenuItem(TRANSLATIONS_MENU_TEXT, TRANSLATIONS_MENU_ITEM, "SNPs",
                (s, e) => generateTranslationsToolStripMenuItem_Click(ORI.NO), 1)
            {
                Enabled = region != null && region.IsValid &&
                          currentSequenceWindow != null && currentSequenceWindow.Count > 0
            };

            // When the window mixes orientations, the item gets a submenu so the user picks the
            // positive or negative strand.
            if (currentSequenceWindow != null && currentSequenceWindow.Count > 0)
            {
                var firstOri = currentSequenceWindow.First().Ori;
                if (currentSequenceWindow.Any(a => a.Ori != firstOri))
                {
                    menuItem.ChildItems = subTranslationItems;
                }
            }

            menuItems.Add(menuItem);

            menuItems.Add(new QualaraMenuItem("Design SNP assay", "generateSNPAssaysMenuItem", "SNPs",
                generateSNPAssaysToolStripMenuItem_Click, 2));

            return menuItems;
        }

        public override void Dispose()
        {
            // The controller may be null, so detaching is skipped in that case.
            Controller?.DetachView(this);

            // Stops tile and position notifications before the base disposes, so no repaint is
            // triggered on a disposed panel.
            tileProvider.AnyTileReady -= tileProvider_AnyTileReady;
            tileViewPort.Dispose();

            ParentContainer.PositionChanged -= containerControl_PositionChanged;

            exportSnpsForm?.Dispose();

            base.Dispose();
        }

        public const string TRANSLATIONS_MENU_ITEM = "menuTranslation";
        public const string TRANSLATIONS_MENU_TEXT = "Generate Translations for Gene";
        public const string TRANSLATIONS_MENU_TEXT_BUSY = "(loading)";
    }
}
