/*
 * Shows one annotation track as a collapsible panel. The model's genes that overlap the current
 * sequence range and match the panel's orientation become ColAnnotElement children. A
 * SingleTaskExecutor builds them in BuildElements, which stops early if the executor is cancelled,
 * and MergeElements adds them to zList. RenderContents paints the visible elements with optional
 * per-gene and quality colors, shadows for stacked or overflowing genes, and an ortholog-count
 * strip along the bottom edge. Init must run before painting, because it binds the model,
 * subscribes to the tile, ortholog and settings events, and creates the quality viewport that
 * painting uses. Dispose cancels any pending build and releases the color assets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using EvvoLia.Annotation;
using Qualara;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.Annot;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Plate;
using NorveRel.Tracks;
using TorleNex.Menu;
using Garvanor.Elements;
using Garvanor.Elements.Collapse;
using Garvanor.Elements.Tracks;
using Garvanor.Forms.Annot;
using Garvanor.IoC;
using Garvanor.Properties;
using Garvanor.Tiles;
using Garvanor.Tracks;
using Garvanor.Tracks.Annot;
using Garvanor.Tracks.Annot.Label;
using Garvanor.Tracks.Annot.Orf;
using Garvanor.Tracks.Colors;
using LandaNor.Balloon;

namespace Garvanor.Controls.Collapse
{
    /// <summary>
    /// Declares the stacked and flat display modes that RenderContents and ArrangeElements handle,
    /// and marks the panel as an annotation track with an overlay.
    /// </summary>
    [SupportedDisplayModes(new[] { DisplayMode.STACKED, DisplayMode.FLAT })]
    [TrackType(TrackType.ANNOT_TRACK)]
    [HasOverlay(true)]
    public class CollapseAnnotPanel : CollapsePanel
    {
        // Orientation copied into every SeqRangeArgs, so BuildElements keeps only genes whose span
        // has this orientation.
        readonly ORI ori;

        // Set by the constructor and replaced by Init only when Init receives an AnnotTrackModel,
        // so a model of another type leaves the current one in place.
        public AnnotTrackModel AnnotTrackModel;

        // Vertical pitch in pixels between shelves, passed to the height controller once in the
        // constructor.
        const int SHELF_PITCH = 15;
        // Pixel height of the ortholog strip at the panel bottom; it also caps each ortholog bar
        // and is added to CollapsedHeight while the strip is visible.
        const int ORTH_PANEL_HEIGHT = 5;

        // Height in pixels of the gray bars drawn under collapsed stacks and overflowing elements.
        internal const int SHADOW_H = 4;

        // Runs BuildElements with the requested range, then passes its result to MergeElements;
        // the third callback repaints the panel.
        SingleTaskExecutor<SeqRangeArgs, BuildElementsResults> createElementsExecutor;
        readonly IItemHighlightManager itemHighlightManager;
        // Created lazily by CreateColorClient and released in Dispose.
        ElementColorClientForTrack colorClient;
        #region Colors
        // Both quality lists stay null unless QualityProvider is valid, and RenderContents then
        // draws no quality colors.
        ColorList _qualityColorAssets;
        ColorList _qualityColorDarkerAssets;
        // Created in Init; RenderContents assigns its NucRange on every paint, so painting before
        // Init dereferences null.
        ITileViewPort qualityTileViewPort;
        #endregion

        #region Properties
        public string Method { get { return AnnotTrackModel.Method; } }
        // Null means unknown; only an explicit false makes the cdsOnly filter in
        // GetGenesAtPosition and GetGenesAtRegion drop genes.
        public bool? IsCdsMethod { get { return AnnotTrackModel.IsCdsMethod; } }
        #endregion

        public CollapseAnnotPanel(AnnotTrackModel model, ORI ori, CollapseContainerControl parentControl)
            : base(model, parentControl) {

            this.ori = ori;
            Name = model.Name;
            AnnotTrackModel = model;

            // Sets only the shelf pitch; other height properties keep the defaults of the height
            // controller.
            UpdatePanelHeights(new CollapsePanelHeightController.HeightControllerProperties {
                ShelfPitchInfo = new CollapsePanelHeightController.ShelfPitchInfo(SHELF_PITCH)
            });

            // The highlight subscription is removed only by the container's Disposed handler that
            // Init installs.
            itemHighlightManager = Hades.Get<IItemHighlightManager>();
            itemHighlightManager.ItemHighlightChanged += itemHighlightManager_ItemHighlightChanged;

            // The build step returns the elements and the merge step adds them, so elements appear
            // only after a build has completed.
            createElementsExecutor = new SingleTaskExecutor<SeqRangeArgs, BuildElementsResults>(
                BuildElements, MergeElements, b => Invalidate(), ParentContainer);

            // Creates the client now; later calls to CreateColorClient return this same instance.
            CreateColorClient();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ElementColorClientForTrack CreateColorClient()
        {
            // Returns the cached client, creating it only on the first call or after Dispose has
            // cleared it.
            return colorClient ?? (colorClient =
                new ElementColorClientForTrack(Model, Invalidate));
        }

        private void itemHighlightManager_ItemHighlightChanged(object sender, HighlightEventArgs e) {
            // Items that are not AnnotInfo cast to null, and ToggleAnnotHighlight ignores them.
            ToggleAnnotHighlight(e.Item as AnnotInfo, e.IsHighlighted);
        }

        // Rebinds the model, starts an element build, subscribes to provider events, prepares
        // quality colors and starts ortholog loading. Returns false only when no AnnotTrackModel
        // is available.
        public override bool Init(TrackModel tModel)
        {
            base.Init(tModel);
            // Starts from an empty element list, because MergeElements skips any gene number
            // already in zList.
            zList.Clear();


            var stlTrackModel = tModel as AnnotTrackModel;
            if(stlTrackModel != null) {
                AnnotTrackModel = stlTrackModel;
            }

            if (AnnotTrackModel == null) {
                return false;
            }

            //If we've already been loaded, just reuse the data
            if (AnnotTrackModel.IsLoaded || !AnnotTrackModel.UpdateNucRange(SeqRange)) {
                // When UpdateNucRange returns true for a model that is not yet loaded, no build is
                // started here.
                CreateElements();
            }

            if (AnnotTrackModel.Style != null) {
                if (!AnnotTrackModel.Style.BackColor.IsEmpty) {
                    // Alpha 180 of 255 leaves the track's back color partly transparent.
                    BackgroundBrush = new SolidBrush(Color.FromArgb(180, AnnotTrackModel.Style.BackColor));
                }
            }

            // Each Init call adds these handlers again; they are removed only when the parent
            // container is disposed.
            AnnotTrackModel.OrfTileProvider.AnyTileReady += orfTileProvider_AnyTileReady;
            AnnotTrackModel.LabelTileProvider.AnyTileReady += labelProvider_AnyTileReady;
            AnnotTrackModel.QualityProvider.AnyTileReady += qualityProvider_anyTileReady;

            AnnotTrackModel.OrthologDataProvider.DataReady += orthologDataProvider_dataReady;
            AnnotTrackModel.OrthologDataProvider.VisibilityChanged += orthologDataProvider_visibilityChanged;
            
            Settings.Default.PropertyChanged += SettingsPropertyChanged;

            // Without a parent container nothing detaches these handlers.
            if (ParentContainer != null) {
                ParentContainer.Disposed += (s, e) => {
                    AnnotTrackModel.OrfTileProvider.AnyTileReady -= orfTileProvider_AnyTileReady;
                    AnnotTrackModel.LabelTileProvider.AnyTileReady -= labelProvider_AnyTileReady;
                    AnnotTrackModel.QualityProvider.AnyTileReady -= qualityProvider_anyTileReady;

                    AnnotTrackModel.OrthologDataProvider.DataReady -= orthologDataProvider_dataReady;
                    AnnotTrackModel.OrthologDataProvider.VisibilityChanged -= orthologDataProvider_visibilityChanged;
                    Settings.Default.PropertyChanged -= SettingsPropertyChanged;

                    if(itemHighlightManager != null) {
                        itemHighlightManager.ItemHighlightChanged -= itemHighlightManager_ItemHighlightChanged;
                    }
                };
            }


            #region Colors
            if (AnnotTrackModel.QualityProvider.IsValid) {
                _qualityColorAssets = new ColorList(AnnotTrackModel.QualityProvider.QualityColors);
                // The darker list has one entry for each quality color, at the same index, so one
                // quality level selects matching normal and dark assets.
                _qualityColorDarkerAssets = new ColorList(AnnotTrackModel.QualityProvider.QualityColors
                                                                         .Select(Elements.Tracks.GenericBpTrack.GetDarkerColorForElement)
                                                                         .ToList());
            }
            #endregion

            qualityTileViewPort = AnnotTrackModel.QualityProvider.CreateViewPort(null);

            // Completion raises DataReady, whose handler repaints the panel.
            AnnotTrackModel.OrthologDataProvider.LoadData();

            // Reading IsOrthSubtrackVisible caches the provider's current state, and writing it
            // back sets CollapsedHeight; the repaint is skipped during Init.
            SetOrthSubtrackVisibility(IsOrthSubtrackVisible, false);

            return true;
        }
        
        // Builds one element for each gene that overlaps the range and has the requested
        // orientation. All elements share one pen and one set of brushes made from the style
        // color, so per-gene colors are applied later in RenderContents. Returns null if the
        // executor is cancelled during a long loop.
        private BuildElementsResults BuildElements(SeqRangeArgs args) {

            Color elColor = AnnotTrackModel.Style.ElementColor;
            Pen pen = new Pen(elColor.DarkerColor());
            // The two textures differ only in the last flag; directional genes get brush and the
            // others get orfBrush.
            TextureBrush brush = GuiUtils.CreateTexture(31, elColor, pen, false, true);
            TextureBrush orfBrush = GuiUtils.CreateTexture(31, elColor, pen, false, false);
            SolidBrush sBrush = new SolidBrush(elColor);
            SolidBrush dBrush = new SolidBrush(elColor.DarkerColor());
            var elements = new List<ColAnnotElement>();

            HashSet<NumId> selectedGeneNos;
            IList<GeneCoords> annotations;
            // Copies the selected gene numbers and the matching genes while holding the model's
            // SyncRoot, so the loop below works on private lists outside the lock.
            lock (AnnotTrackModel.SyncRoot) {
                selectedGeneNos = new HashSet<NumId>();
                if (AnnotTrackModel.MapModel.SelectedItems != null) {
                    foreach (var item in AnnotTrackModel.MapModel.SelectedItems.OfType<AnnotInfo>()) {
                        selectedGeneNos.Add(item.AnnotId);
                    }
                }

                annotations = AnnotTrackModel.Genes
                                             .Where(g => g.Span.Touches(args.SeqRange) && g.Span.Ori == args.Ori)
                                             .ToList();
            }

            int elCounter = 0;
            foreach (var gene in annotations) {

                if(gene.Method == null) {
                    //Should be avoided - Sometimes, ANNOTINFO returns annotation rows with null track names
                    gene.Method = Method;
                }

                // Elements for genes that are already selected start in the selected state.
                bool isSelected = selectedGeneNos.Contains(gene.GeneNo);

                //Add a ColAnnotElement to the list
                var el = new ColAnnotElement(this, ParentContainer, gene, isSelected) {
                    Pen = pen,
                    Brush = (gene.Span.IsDir) ? brush : orfBrush,
                    SolidBrush = sBrush,
                    OrfBrush = dBrush,
                };
                elements.Add(el);

                //reduce likelihood of UI lockup for very large tracks.
                if (++elCounter >= 1000) {
                    if (createElementsExecutor.IsCancelled()) {
                        return null;
                    }
                    elCounter = 0;
                }
            }
            // An index is built from this batch only when the model lacks a full annotation index;
            // otherwise Index stays null.
            return new BuildElementsResults {
                Elements = elements,
                Index = AnnotTrackModel != null && !AnnotTrackModel.HasFullAnnotIndex
                    ? AnnotDictionary.BuildIndex(annotations, false)
                    : null
            };

        }

        // Adds the newly built elements whose gene numbers are not yet in zList, reapplies sticky
        // highlights, passes the batch index to the model and requests ORF tiles for the range.
        private void MergeElements(SeqRangeArgs args, BuildElementsResults results) {
            var elements = results.Elements;
            if (elements != null) {
                // Keyed by gene number, so an existing element wins over a rebuilt one. With
                // existing genes 5 and 7 and a new batch of 5, 7 and 9, only gene 9 is added.
                var dict = new Dictionary<NumId, ColAnnotElement>();
                foreach (var element in zList.OfType<ColAnnotElement>()) {
                    dict[element.GeneCoords.GeneNo] = element;
                }

                foreach (var element in elements) {
                    if (!dict.ContainsKey(element.GeneCoords.GeneNo)) {
                        // New children go in at z level 0 and take their positions from the model.
                        AddChild(element, 0);
                        element.AdjustPositionsFromModel();
                    }
                }

                //Make sure highlighting updates as we load elements:
                var highlightedItems = itemHighlightManager?.GetHighlightedItems<AnnotInfo>();
                if(highlightedItems != null && highlightedItems.Any()) {
                    foreach (var annotEl in elements) {
                        if(highlightedItems.Any(ai => ai.AnnotId == annotEl.GeneCoords.GeneNo)) {
                            annotEl.IsStickyHighlighted = true;
                        }
                    }
                }
            }

            // Receives null when BuildElements found a full index on the model.
            AnnotTrackModel.UpdateAnnotIndex(results.Index);
            OnDisplayModeChanged();

            //only get fresh tiles when the current range is modified
            if (!AnnotTrackModel.IncludesOrfs) {
                AnnotTrackModel.OrfTileProvider.GetTiles(args.SeqRange);
            }

            Invalidate();
        }

        #region Highlighting
        private void ToggleAnnotHighlight(AnnotInfo item, bool isHighlighted) {
            if(item == null) {
                return;
            }

            // There should only ever be a one to one mapping between a GeneCoords' GeneNo
            // and an AnnotInfo's AnnotId:
            var foundElement = zList.OfType<ColAnnotElement>()
                                    .FirstOrDefault(el => el.GeneCoords.GeneNo == item.AnnotId);
            if(foundElement != null) {
                foundElement.IsStickyHighlighted = isHighlighted;
                foundElement.Invalidate();
            }
        }
        #endregion
        /// <summary>
        /// Create all of the Annot elements needed for this track based on the current Genes data
        /// </summary>
        /// <remarks>
        /// UIThread
        /// </remarks>
        void CreateElements()
        {
            if(ParentContainer == null) {
                return;
            }

            // SeqRangeArgs clones the range, so later changes to SeqRange do not alter a request
            // that is already queued.
            var args = new SeqRangeArgs(SeqRange, ori);
            createElementsExecutor.Execute(args);
        }

        #region EventHandlers
        /// <summary>
        /// Then delegate stores new data and erases current elements
        /// Call the superclass delegate, which will start loading new diagram tiles
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void LoadedNucRangeChanged(object sender, LoadedNucRangeArgs e)
        {
            // Range events that arrive before initialization are ignored, and no build starts.
            if (!Initialized) { return; }

            CreateElements();

            base.LoadedNucRangeChanged(sender, e);
        }
        void orfTileProvider_AnyTileReady(object sender, TileReadyEventArgs e)
        {
            // The cast assumes this provider delivers only OrfTile instances; UpdateCds runs on
            // the UI thread.
            ParentContainer.OnUiThread(() => UpdateCds((OrfTile)e.Tile));
        }

        void labelProvider_AnyTileReady(object sender, TileReadyEventArgs e)
        {
            // The status text changes only while the mouse is over an annotation element and the
            // tile is ready, but the balloon is redrawn whenever a parent container exists.
            if (ParentContainer == null) { return; }

            var element = ElementUnderMouse as ColAnnotElement;
            if (element == null) { return; }

            var tile = e.Tile as AnnotLabelTile;
            if (tile != null && tile.IsReady)
            {
                var label = tile.GetLabel(element.GeneCoords);
                if (label != null)
                {
                    ParentContainer.SetStatusText(label + "");
                }
            }
            ParentContainer.RedrawBalloon(this);
        }

        /// <summary>
        /// New quality data has arrived.
        /// </summary>
        void qualityProvider_anyTileReady(object sender, TileReadyEventArgs e)
        {
            // Quality tiles cause no repaint while the quality-marks setting is off.
            if (!Settings.Default.ShowAnnotationTrackQualityMarks_fast) { return; }

            Invalidate();
            ParentContainer.RedrawBalloon();
        }

        /// <summary>
        /// A Form.ApplicationSettings property has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Equals(e.PropertyName, "ShowAnnotationTrackQualityMarks")) { Invalidate(); }
        }
        #endregion

        #region Layout
        protected override ArrangeElementsResult ArrangeElements() {
            // Only stackable children take part, using the current display mode, shelf offset and
            // pitch.
            return ArrangeElements(zList.OfType<IStackableElement>(), DisplayMode, ShelfTopOffset, ShelfPitch);
        }
        #endregion

        #region Portlet
        public bool OrfsLoaded(int pos)
        {
            // ORFs carried by the model itself, or no tile provider, count as loaded.
            if (AnnotTrackModel.IncludesOrfs) { return true; }
            if (AnnotTrackModel?.OrfTileProvider == null) { return true; }

            // Asks for the one-base interval starting at pos and reports whether its first tile is
            // ready; a null tile list means not loaded.
            var tiles = AnnotTrackModel.OrfTileProvider.GetTiles(new Interval(pos, pos + 1));
            if (tiles == null) { return false; }

            var tile = tiles.FirstOrDefault();
            return tile != null && tile.IsReady;
        }

        public IList<GeneCoords> GetGenesAtPosition(int pos, bool cdsOnly) {

            // Keeps genes whose span contains pos, regardless of orientation or level.
            var genes = zList.OfType<ColAnnotElement>()
                             .Where(e => e.GeneCoords.Span.Contains(pos))
                             .Select(e => e.GeneCoords);

            if(cdsOnly) { 
                // Example: with IsCdsMethod false and cdsOnly true, a gene whose CdsSpan is null
                // is dropped; with IsCdsMethod true or null, every gene is kept.
                if(IsCdsMethod.HasValue && !IsCdsMethod.Value) {
                    genes = genes.Where(gc => gc.CdsSpan != null);
                }
            }

            return genes.ToList();
        }

        public IList<GeneCoords> GetGenesAtRegion(Interval region, bool cdsOnly) {

            // A gene counts only if the region contains its whole span, so genes that only partly
            // overlap are excluded.
            var genes = zList.OfType<ColAnnotElement>()
                             .Where(e => region.Contains(e.GeneCoords.Span))
                             .Select(e => e.GeneCoords);

            if (cdsOnly) {
                if (IsCdsMethod.HasValue && !IsCdsMethod.Value) {
                    genes = genes.Where(gc => gc.CdsSpan != null);
                }
            }

            return genes.ToList();
        }

        /// <summary>
        /// Update the cds intervals
        /// </summary>
        private void UpdateCds(OrfTile tile)
        {
            // Fills in CdsSpan from the tile's ORFs for genes that do not have one yet, matching
            // by gene number; existing spans are never overwritten.
            if (tile.Orfs.Count < 1) { return; }
            bool changed = false;
            foreach (var g in zList.OfType<ColAnnotElement>().Select(a => a.GeneCoords).Where(g => g.CdsSpan == null))
            {
                OrfInfo info;
                if (tile.Orfs.TryGetValue(g.GeneNo, out info))
                {
                    g.CdsSpan = new Interval(info.Start, info.End);
                    changed = true;
                }
            }

            if (changed)
            {
                // The translation region is cleared once any gene gains a coding span.
                ParentContainer.ClearTranslationRegion();
                if (ParentContainer.CrsContextMenu != null && ParentContainer.CrsContextMenu.IsMenuVisible)
                {
                    //ContextMenu is visible - update the detail window since we've cleared it. 
                    Interval nucRegion, aaRegion;
                    // Recomputes the translation for the visible menu; both out values are
                    // discarded.
                    ParentContainer.PrepareForTranslation(out nucRegion, out aaRegion, ORI.NO);
                }
                Invalidate();
                // Update forces an immediate repaint of the container instead of waiting for the
                // next paint cycle.
                ParentContainer.Update();
            }
        }
        public override void RenderBusyRange(ColPanelPaintRequest e)
        {
            // Draws nothing while the panel is not busy.
            if (!Busy) return;
            RenderBusyRange(e.Graphics, ParentContainer.SeqRange);
        }
        #endregion
        private class BuildElementsResults
        {
            internal IList<ColAnnotElement> Elements;
            internal AnnotDictionary Index;
        }

        // Key for the element build, compared by range and orientation. The constructor clones the
        // interval so the key does not change along with the caller's range.
        private struct SeqRangeArgs: IEquatable<SeqRangeArgs>
        {
            public readonly Interval SeqRange;
            public readonly ORI Ori;

            public SeqRangeArgs(Interval seqRange, ORI ori)
            {
                SeqRange = (Interval) seqRange.Clone();
                Ori = ori;
            }

            public bool Equals(SeqRangeArgs other)
            {
                return Equals(SeqRange, other.SeqRange) && Ori.Equals(other.Ori);
            }

            public override bool Equals(object obj)
            {
                if (obj is null) { return false; }
                return obj is SeqRangeArgs && Equals((SeqRangeArgs)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Multiplies the range hash by 397 and XORs in the orientation value; a null
                    // range contributes 0.
                    return ((SeqRange != null ? SeqRange.GetHashCode() : 0) * 397) ^ (int) Ori;
                }
            }
        }

        // Draws the label and busy range, then every element that overlaps the visible nucleotide
        // range. Elements within the allowed level are drawn in full; deeper levels in a collapsed
        // panel become shadows. Overflow shadows and the ortholog strip are drawn last, on top of
        // the elements.
        public override void RenderContents(ColPanelPaintRequest args)
        {
            using (var assets = ParentContainer.AnnotColorSet.BorrowAssets()) {

                using (args.Graphics.TemporarilySwitchTo(SmoothingMode.None))
                {
                    args.Graphics.DrawString(LabelText, Globals.FontRuler, Brushes.Gray, 0, 0);

                    RenderBusyRange(args);
                    // An expanded panel draws every level; when collapsed, FLAT mode draws levels
                    // up to 1 and STACKED mode draws only level 0.
                    int level = int.MaxValue; //This is different for collapsed vs. uncollapsed. 

                    if (IsCollapsed)
                        level = (DisplayMode == DisplayMode.FLAT) ? 1 : 0;
                    // Orders the visible bounds so the range is ascending in either direction;
                    // first 900 and last 100 give the interval 100 to 900.
                    int start = Math.Min(args.FirstVisibleNuc, args.LastVisibleNuc);
                    int end = Math.Max(args.FirstVisibleNuc, args.LastVisibleNuc);
                    var nucRange = new Interval(start, end);
                    qualityTileViewPort.NucRange = nucRange;

                    // Quality indices are fetched only while the setting is on; null disables
                    // quality colors for this paint.
                    IDictionary<NumId, byte> qualityIndices =Settings.Default.ShowAnnotationTrackQualityMarks_fast ?
                        AnnotTrackModel.QualityProvider.GetLoadedQualityIndices(nucRange) : null;


                    bool hasOrthShadows = IsOrthSubtrackVisible;

                    var shadowedElements = new List<ColAnnotElement>(zList.Count);


                    var overflowElements = new List<ColAnnotElement>();
                    // The cast inside foreach is safe because OfType already filters to
                    // ColAnnotElement.
                    foreach (ColAnnotElement element in zList.OfType<ColAnnotElement>())
                    {
                        if (!element.NucSpan.Touches(start, end)) { continue; }

                        if (element.Level2 <= level)
                        {
                            AnnotElement.QualityColorAssets qualityAssets = null;

                            TextureBrush brush = null;
                            Pen pen = null;
                            // A gene without its own color leaves brush and pen null, so the
                            // element's default assets apply.
                            if (element.GeneCoords.Color != Color.Empty) {
                                brush = ParentContainer.AnnotColorSet.GetExonBrush(
                                    assets, element.GeneCoords.Color, false, element.GeneCoords.Span.IsDir);
                                pen = ParentContainer.AnnotColorSet.GetThinPen(assets,
                                    AnnotColorSetGdi.GetContrastColor(element.GeneCoords.Color));
                            }

                            byte qualityLevel;
                            // Quality colors apply only when the indices and both color lists
                            // exist and this gene has a loaded quality level.
                            if (qualityIndices != null && _qualityColorAssets != null 
                                && _qualityColorDarkerAssets != null
                                && qualityIndices.TryGetValue(element.GeneCoords.GeneNo, out qualityLevel)) {

                                qualityAssets = new AnnotElement.QualityColorAssets {
                                    Brush = _qualityColorAssets.GetAssets().GetBrush(qualityLevel),
                                    Pen = _qualityColorAssets.GetAssets().GetPen(qualityLevel),
                                    DarkPen = _qualityColorDarkerAssets.GetAssets().GetPen(qualityLevel)
                                };

                            }
                            element.Render(args, pen, brush, qualityAssets);

                            // An element overflows when its top lies below CurrentHeight minus its
                            // height plus 1; with CurrentHeight 25 and height 10, that is any Y
                            // above 16.
                            if(element.ScreenRect.Y > CurrentHeight - element.Height + 1) { 
                                overflowElements.Add(element);
                            }
                        }
                        else
                        {
                            // An element deeper than the allowed level gets a shadow bar instead
                            // of being drawn.
                            RenderCollapsedShadows(args, element);
                        }

                        // Both drawn and shadowed elements get ortholog bars.
                        if(hasOrthShadows) {
                            shadowedElements.Add(element);
                        }
                    }

                    if(overflowElements.Any()) {
                        RenderOverflowShadows(args, overflowElements);
                    }

                    if (hasOrthShadows) {
                        RenderOrthShadows(args, AnnotTrackModel.OrthologDataProvider.Data, shadowedElements);
                    }
                }
            }
        }

        // Draws a gray bar under the element only if the model's stacked index holds more than one
        // gene for it.
        private void RenderCollapsedShadows(PaintEventArgs args, ColAnnotElement element) {

            if (element == null) {return; }

            var stack = AnnotTrackModel?.StackedAnnotIndex?[element.GeneCoords.GeneNo];
            if(stack == null || stack.Count <= 1) {
                return;
            }
            // Places the bar 1 pixel above the bottom edge; with CurrentHeight 30 it starts at y
            // 25, and at y 19 when the ortholog strip is visible.
            int y = CurrentHeight - SHADOW_H - 1;

            // If ortholog shadows are being rendered ABOVE the annot shadows,
            // need to adjust this rendering to be in the proper location:
            if(IsOrthSubtrackVisible) {
                y -= ORTH_PANEL_HEIGHT + 1;
            }
            var rect = element.ScreenRect;
            args.Graphics.FillRectangle(AnnotMapTrack.BRSH_SHADOW, new Rectangle(rect.Left, y, rect.Width, SHADOW_H));
        }

        // Render one continuous shadow for overflow elements:
        private void RenderOverflowShadows(PaintEventArgs args, IList<ColAnnotElement> elements) {

            // Purposefully ignore match colors here - use the same accent gray for everything.
            int minX = Int32.MaxValue;
            // Finds the horizontal extent covered by all overflowing elements.
            int maxX = -1;
            foreach (ColAnnotElement el in elements) {
                var rect = el.ScreenRect;
                if(rect.Left < minX) {
                    minX = rect.Left;
                }
                if(rect.Right > maxX) {
                    maxX = rect.Right;
                }
            }
            // The gradient repeats every 20 pixels, so the band from CurrentHeight - 20 to
            // CurrentHeight fades from transparent at its top to opaque white at its bottom.
            using (LinearGradientBrush linGrBrush = new LinearGradientBrush(
                new Point(0, CurrentHeight),
                new Point(0, CurrentHeight + 20),
                Color.FromArgb(0, Color.White),
                Color.FromArgb(255, Color.White))) {

                args.Graphics.FillRectangle(linGrBrush, minX, CurrentHeight - 20, maxX - minX, 20);

                // Here the strip offset is ORTH_PANEL_HEIGHT without the extra pixel used in
                // RenderCollapsedShadows.
                int y = CurrentHeight - SHADOW_H - 1;
                if (IsOrthSubtrackVisible) {
                    y -= ORTH_PANEL_HEIGHT;
                }

                foreach (ColAnnotElement element in elements) {
                    var rect = element.ScreenRect;
                    args.Graphics.FillRectangle(AnnotMapTrack.BRSH_SHADOW_EXPANDED, new Rectangle(rect.Left, y, rect.Width, SHADOW_H));
                }
            }
        }
        // Fills the strip background across the full width even when no ortholog data has arrived.
        // Then, for each element with a nonzero ortholog count, it draws a bar that starts at the
        // top of the strip.
        private void RenderOrthShadows(PaintEventArgs args, AnnotTrackOrthologCount orthData, IEnumerable<ColAnnotElement> elements) {
            int top = CurrentHeight - ORTH_PANEL_HEIGHT - 1;
            int y = top; 

            args.Graphics.FillRectangle(AnnotMapTrack.ORTH_SHADOW_BG_BRSH, 0, top, Width, ORTH_PANEL_HEIGHT);
            if (orthData == null) { return; }

            foreach (var element in elements) {
                byte orthCount;
                // A gene missing from the dictionary leaves orthCount at 0, and no bar is drawn.
                orthData.AnnotOrthologCount.TryGetValue(element.GeneCoords.GeneNo, out orthCount);
                if(orthCount > 0) {
                    var rect = element.ScreenRect;
                    int x = rect.X;
                    int w = rect.Width;

                    // Bar height is the count capped at 5; a count of 3 gives 3 pixels and a count
                    // of 12 gives 5.
                    int h = Math.Min((int)orthCount, ORTH_PANEL_HEIGHT);
                    // Elements only 1 pixel wide get a vertical line of the same height, because a
                    // filled rectangle that narrow may not show.
                    if(w > 1) {
                        args.Graphics.FillRectangle(AnnotMapTrack.ORTH_SHADOW_BRSH, new Rectangle(x, y, w, h));
                    } else {
                        args.Graphics.DrawLine(AnnotMapTrack.ORTH_SHADOW_PEN, x, y, x, y + h - 1);
                    }
                }
            }
        }
        public override void SequenceChangedHandler(object sender, EventArgs e)
        {
        }

        public override void SeqRangeChangedHandler(object sender, EventArgs e)
        {
            // Repaints the container before any rebuild, so the old elements stay visible until
            // the merge adds new ones.
            ParentContainer.Invalidate();
            // The build starts only when UpdateNucRange returns false, the same rule Init uses.
            if (!Model.UpdateNucRange(ParentContainer.SeqRange)) { CreateElements(); }

            //only get fresh tiles when the current range is modified
            if (!AnnotTrackModel.IncludesOrfs) {
                AnnotTrackModel.OrfTileProvider.GetTiles(ParentContainer.SeqRange);
            }
        }

        public void AddChild(ColBaseElement child, int z)
        {
            // Registers the child in zList at z level z, with this panel as owner.
            zList.AddElement(child, z, this);
        }
        /// <summary>
        /// Mouse has entered the element
        /// </summary>
        /// <param name="e"></param>
        protected override void OnElementMouseOver(MouseEventArgs e, ColBaseElement element)
        {

            var ann = element as ColAnnotElement;
            if (ann == null) {
                // Moving over an element that is not an annotation clears the status text.
                ParentContainer.SetStatusText(null);
                return;
            }

            TrackLoadUtils.SetGeneStatusText(ParentContainer, ann.GeneCoords, AnnotTrackModel);
        }

        /// <summary>
        /// (possibly) launch an AnnotDetailsForm
        /// </summary>
        /// <param name="e"></param>
        protected override void OnElementClick(CollapseMouseEventArgs e, ColBaseElement element)
        {
            // Only a left click on an annotation element with coordinates opens the details form.
            if (e.Button != MouseButtons.Left) { return; }

            var foundElement = element as ColAnnotElement;
            if (foundElement == null || foundElement.GeneCoords == null) { return; }

            SingletonFormController<AnnotDetailsForm>.FormInitHandler deferredInit = null;
            // For tracks that are not externally loaded, the form receives the element's cached
            // OcdnaInfo and copies newly loaded info back, so later clicks reuse it.
            if(!AnnotTrackModel.IsExternallyLoaded) { 
                deferredInit = (f, isNew) => {
                    f.OcdnaInfo = foundElement.OcdnaInfo;
                    f.OcdnaInfoLoaded += (s, e2) => { foundElement.OcdnaInfo = f.OcdnaInfo; };
                };
            }
       
            // The wait cursor covers only the synchronous part of LaunchDetailForm.
            Cursor.Current = Cursors.WaitCursor;

            Utils.LaunchDetailForm(AnnotTrackModel, foundElement.GeneCoords,
                       this.ParentContainer.ParentForm, deferredInit, CreateColorClient().IsColorProvider);

            Cursor.Current = Cursors.Arrow;
        }

        public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null) {
            // Hovering over the ortholog strip at the bottom shows only a label balloon.
            if (IsOrthSubtrackVisible) {
                if (mouseLocation.Y > ScreenRect.Y + CurrentHeight - ORTH_PANEL_HEIGHT) {
                    return BalloonExtensions.CreateMessageBalloon(mouseLocation, new MessageBalloonDto {
                        Title = Name,
                        Message = "Orthologs"
                    }, balloon);
                }
            }

            if (AnnotTrackModel != null) {
                var element = ElementUnderMouse as ColAnnotElement;
                if (element != null) {

                    var annot = new AnnotBalloonDto {
                        Title = Name,
                        Gene = element.GeneCoords,
                        Hide = !IsCollapsed,
                        IsVertical = false,
                        Unit = AnnotTrackModel.MapModel.MapItem.DistanceUnit
                    };

                    // Builds textures and pens parallel to stackGenes, adding null for genes
                    // without their own color so the list indexes stay aligned.
                    var stackGenes = AnnotTrackModel.StackedAnnotIndex[element.GeneCoords.GeneNo];
                    var textures = new List<Brush>();
                    var pens = new List<Pen>();
                    foreach (var geneCoords in stackGenes) {
                        if (geneCoords.Color != Color.Empty) {
                            textures.Add(
                                AnnotColorSetGdi.CreateExonTexture(geneCoords.Color, 9, false, geneCoords.Span.IsDir));

                            pens.Add(new Pen(AnnotColorSetGdi.GetContrastColor(geneCoords.Color)));
                        } else {
                            textures.Add(null);
                            pens.Add(null);
                        }
                    }

                    return AnnotTrackModel.CreateBalloon(mouseLocation, annot, balloon, stackGenes, textures, pens);
                }
            }

            // Positions not over an annotation element fall back to the base balloon.
            return base.CreateBalloon(mouseLocation, balloon);
        }

        /// <summary>
        /// This is called when the portlet is destroyed.
        /// release resources
        /// </summary>
        public override void Dispose() {
            // Cancels any pending build first, then releases the color client, both quality color
            // lists and the viewport, and clears their references before base cleanup.
            createElementsExecutor?.Cancel();
            colorClient?.Dispose();
            colorClient = null;

            _qualityColorAssets?.Dispose();
            _qualityColorDarkerAssets?.Dispose();
            _qualityColorAssets = null;
            _qualityColorDarkerAssets = null;

            qualityTileViewPort?.Dispose();
            qualityTileViewPort = null;

            base.Dispose();
        }

        public override IEnumerable<ICrsMenuItem> GetMenuItems(Point mouseScreenPoint) {

            // Without ortholog data the menu has only the base items.
            if(!HaveOrthData) {
                return base.GetMenuItems(mouseScreenPoint);
            }

            var menuItems = new List<ICrsMenuItem>();
            
            var items = base.GetMenuItems(mouseScreenPoint).CastList<ICrsMenuItem>() ?? new List<ICrsMenuItem>();
            menuItems.AddRange(items);

            // The state is captured when the menu opens, so a click sets the opposite of that
            // state.
            bool isOrthVisible = IsOrthSubtrackVisible;
            bool isBusy = AnnotTrackModel.OrthologDataProvider.IsBusy;
            string label = isOrthVisible ? "Hide ortholog shadows" :"Show ortholog shadows";
            if(isBusy) {
                label += " (loading...)";
            }
            menuItems.Add(new QualaraMenuItem(label, "Tracks", (s, e) => {
                SetOrthSubtrackVisibility(!isOrthVisible);
            }, 1000) {
                // The item stays disabled while ortholog data is loading.
                Enabled = !isBusy
            });

            return menuItems;
        }

        private bool HaveOrthData => AnnotTrackModel.OrthologDataProvider.Data != null;

        private bool? _isOrthSubTrackVisible;
        // Reads the provider's visibility once and caches it; afterwards it changes only through
        // SetOrthSubtrackVisibility or orthologDataProvider_visibilityChanged.
        private bool IsOrthSubtrackVisible {
            get {
                if(!_isOrthSubTrackVisible.HasValue) {
                    _isOrthSubTrackVisible = AnnotTrackModel.OrthologDataProvider.IsSubtrackVisible(true);
                }
                return _isOrthSubTrackVisible.Value;
            }
        }

        // Updates the cache, stores the setting in the provider and resizes the collapsed panel;
        // Init passes false to skip the repaint.
        private void SetOrthSubtrackVisibility(bool visible, bool invalidate = true) {
            _isOrthSubTrackVisible = visible;
            AnnotTrackModel.OrthologDataProvider.SetSubtrackVisibility(visible, true);
            UpdateCollapsedHeight();
            if(invalidate) { 
                Invalidate();
            }
        }

        private void orthologDataProvider_dataReady(object sender, AnnotOrthologDataReadyEventArgs e) {
            Invalidate();
        }
        private void orthologDataProvider_visibilityChanged(object sender, AnnotOrthologVisibilityEventArgs e) {
            // Only visibility events with ForVerticalMode set are applied to this panel.
            if(!e.ForVerticalMode) { return; }
            _isOrthSubTrackVisible = AnnotTrackModel.OrthologDataProvider.IsSubtrackVisible(true);
            UpdateCollapsedHeight();
            Invalidate();
        }

        private void UpdateCollapsedHeight() {
            int extra = (_isOrthSubTrackVisible == true) ? ORTH_PANEL_HEIGHT : 0;
            // The collapsed height is 25 pixels, or 30 while the ortholog strip is visible;
            // Rearrange then lays out the container again.
            CollapsedHeight = 25 + extra;
            ParentContainer.Rearrange();
        }
    }
}
