/*
 * Shows a marker track as a shelf of pins, each carrying a vertical text label. CreateElements
 * turns the loaded MarkerIntervalModels into ColLabelElements in zList, and LoadedNucRangeChanged
 * empties and rebuilds that list. AdjustSize sets the shelf height from the widest marker name.
 * RenderContents paints the background, the overlays and either plain bars when collapsed or the
 * visible, spread-out labels; it refills visibleElements, which hit testing then searches.
 * Mouse-over sets HighlightedElement, which picks the balloon content, is drawn last and is opened
 * on left click.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Tracks;
using TorleNex.GraphicsDX;
using LandaNor.Balloon;
using Garvanor.Controls;
using Garvanor.Elements;
using Garvanor.Elements.Collapse;
using Garvanor.Elements.Tracks;
using Garvanor.Forms;
using Garvanor.IoC;
using Garvanor.Tracks;
using Garvanor.Tracks.Colors;
using Garvanor.Tracks.Marker;

namespace Garvanor.Controls.Collapse {
    [SupportedDisplayModes(DisplayMode.FLAT, DisplayMode.STACKED_CONDENSED, DisplayMode.STACKED)]
    [HasOverlay(true)]
    [TrackType(TrackType.MARKER_TRACK)]
    public class CollapseMarkerPanel : CollapseGenericPanel {
        public const int                   MARKER_PIN_HEIGHT = 6;
        public const int                   LABEL_TOP_MARGIN  = 10;
        /// <summary>
        /// The value -1 means not yet measured; the first RenderContents stores the line height of
        /// "X" here and uses it as the label column width.
        /// </summary>
        private      int                   fontWidth         = -1;
        /// <summary>
        /// Largest measured pixel width of any marker name seen so far; AdjustSize only ever raises
        /// it, so the shelf never shrinks back when shorter names load.
        /// </summary>
        private      int                   labelHeight;
        /// <summary>
        /// Rebuilt on each non-collapsed paint from the elements near the visible range;
        /// FindElementUnderMouse searches only this list, so it holds what was last drawn.
        /// </summary>
        private readonly IList<ColLabelElement>      visibleElements;
        private readonly GenericBpTrackModel         genericBpTrackModel;
        private          TrackRenderInfo             trackRenderInfo;
        /// <summary>
        /// RenderContents resets this to null at the start of every paint, and GetDirtyRectangle
        /// returns no rectangle while it is null.
        /// </summary>
        private          Interval                    dirtyInterval;
        /// <summary>
        /// A non-null value here also records that the highlight-changed handler has already been
        /// attached.
        /// </summary>
        private          IItemHighlightManager       itemHighlightManager;
        private          ElementColorClientForTrack  colorClient;
        /// <summary>
        /// Supplies the colors for markers that have no color of their own but whose id is listed
        /// in the model's DuplicateMarkerIds.
        /// </summary>
        private          DuplicateMarkerColorAssets  duplicateColorAssets;

        public CollapseMarkerPanel(TrackModel model, CollapseContainerControl parentContainer) : base(model, parentContainer) {
            genericBpTrackModel = model as GenericBpTrackModel;
            visibleElements     = new List<ColLabelElement>();
            dirtyInterval       = null;
            // Uses the track background color at alpha 180 of 255, or no brush when the track has
            // no background brush.
            BackgroundBrush     = trackRenderInfo.BackgroundBrush == null ? null : new SolidBrush(Color.FromArgb(180, trackRenderInfo.BackgroundBrush.BrushColor()));
            CreateColorClient();
            duplicateColorAssets = new DuplicateMarkerColorAssets();

            // Starts with one level at scale 1 on all three factors; AdjustSize replaces the shelf
            // pitch once label widths are known.
            UpdatePanelHeights(new CollapsePanelHeightController.HeightControllerProperties {
                MaxNumberOfLevels = 1,
                ScaleInfo = new CollapsePanelHeightController.ScaleInfo(1.0f, 1.0f, 1.0f)
            });

            PanelScalingEnabled = false;
        }

        public ColLabelElement HighlightedElement { get; protected internal set; }
        public override  bool  IsStrandAgnostic => true;

        /// <summary>
        /// Each field is nulled after disposal, so the ?. guards make a second Dispose skip them.
        /// </summary>
        public override void Dispose() {
            colorClient?.Dispose();
            colorClient = null;
            duplicateColorAssets?.Dispose();
            duplicateColorAssets = null;
            base.Dispose();
        }

        /// <summary>
        /// For a GenericBpTrackModel the hovered marker supplies label and interval, and with no
        /// hovered marker the balloon shows only the panel name; other models use the base balloon.
        /// </summary>
        public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null) {
            if (genericBpTrackModel != null) {
                if (HighlightedElement != null) {
                    return genericBpTrackModel.CreateBalloon(
                        mouseLocation,
                        new GenericBpBalloonDto {
                            Title    = Name,
                            Label    = HighlightedElement.Label,
                            Interval = HighlightedElement.Model
                        },
                        balloon);
                }

                return genericBpTrackModel.CreateBalloon(mouseLocation, new GenericBpBalloonDto { Title = Name }, balloon);
            }

            return base.CreateBalloon(mouseLocation, balloon);
        }

        /// <summary>
        /// Sets the shelf height to fit the longest label: 11 pixels plus the widest name, or 25
        /// when no named marker touches the range. For example, a widest name of 80 pixels gives a
        /// pitch of 91 for all three shelf modes.
        /// </summary>
        protected override void AdjustSize(ArrangeElementsResult result) {
            Interval seqRegion = null;
            if (ParentContainer != null) {
                seqRegion = ParentContainer.SeqRange;
            }

            IList<MarkerIntervalModel> source;
            // The filtered intervals are copied to a list under the model lock, so text measuring
            // runs after the lock is released. With no parent container every named interval
            // counts.
            lock (Model.SyncRoot) {
                source = Model.Intervals.Where(x => x.Name != null && (seqRegion == null || x.Touches(seqRegion))).ToList();
            }

            int height;
            if (source.Count > 0) {
                foreach (var m in source) {
                    var width = TextRenderer.MeasureText(m.Name, Globals.FontLabel).Width;
                    if (width > labelHeight) {
                        labelHeight = width;
                    }
                }

                height = 11 + labelHeight;
            }
            else {
                height = 25;
            }

            UpdatePanelHeights(new CollapsePanelHeightController.HeightControllerProperties {
                ShelfPitchInfo = new CollapsePanelHeightController.ShelfPitchInfo(height, height, height)
            });
            ResizeToBestFit();
            ParentContainer?.Rearrange();
        }

        protected override ArrangeElementsResult ArrangeElements() {
            // Only elements that implement IStackableElement take part in the layout.
            return base.ArrangeElements(zList.OfType<IStackableElement>(), DisplayMode, ShelfTopOffset, ElementHeight);
        }

        /// <summary>
        /// Draws nothing here, because RenderContents paints the selection band itself.
        /// </summary>
        public override bool RenderCustomSelection(PaintEventArgs e) {
            return true;
        }

        public override bool RenderCustomZoomRegion(PaintEventArgs e) {
            return true;
        }

        public override void RenderContents(ColPanelPaintRequest e) {
            // The borrowed color assets stay in scope for the whole paint, and every brush and pen
            // taken from MarkerColorSet below is tied to them.
            using var assets = ParentContainer.MarkerColorSet.BorrowAssets();
            if (fontWidth < 1) {
                fontWidth = TextRenderer.MeasureText("X", Globals.FontLabel).Height;
            }

            dirtyInterval = null;
            var g = e.Graphics;
            g.Clear(BackgroundColor);
            if (Model.IsFiltered) {
                g.DrawString($"{Name}: Filtered", Globals.FontRuler, Globals.GRAY_BRUSH, 0, 0);
            }
            else {
                RenderName(g);
            }

            g.DrawRectangle(Pens.LightGray, 0, 0, Width - 1, CurrentHeight - 1);

            if (e.SelectedSpanPix != null && e.SelectedSpanPix.IsValid) {
                // The pixel span is moved into panel coordinates by the margin; the outline is one
                // pixel narrower so its right edge stays inside the span.
                var highlightRect = new Rectangle(e.SelectedSpanPix.Left - GetMargin().X, 0, e.SelectedSpanPix.Length, CurrentHeight);
                g.FillRectangle(CollapseContainerControl.SELECTION_BRUSH, highlightRect);
                g.DrawRectangle(CollapseContainerControl.SELECTION_PEN, highlightRect.X, highlightRect.Y, highlightRect.Width - 1, highlightRect.Height);
            }

            if (e.ZoomSpanPix != null && e.ZoomSpanPix.IsValid) {
                var highlightRect = new Rectangle(e.ZoomSpanPix.Left - GetMargin().X, 0, e.ZoomSpanPix.Length, CurrentHeight);
                g.FillRectangle(CollapseContainerControl.ZOOM_REGION_BRUSH, highlightRect);
                g.DrawRectangle(CollapseContainerControl.ZOOM_REGION_PEN, highlightRect.X, highlightRect.Y, highlightRect.Width - 1, highlightRect.Height);
            }

            // A collapsed panel draws every element in zList as a bare bar with no label and
            // leaves visibleElements untouched, while FindElementUnderMouse returns null.
            if (IsCollapsed) {
                // just color the bar
                foreach (var markerElement in zList.OfType<ColLabelElement>()) {
                    RenderMarkerElement(assets, e, markerElement, renderLabel: false);
                }

                return;
            }

            using (g.TemporarilySwitchTo(SmoothingMode.AntiAlias)) {
                // Render visible elements, sorting out those that are visible.

                // add some nucs so the labels get seen even if the pin is not visible
                var extracNucs                      = (int) (ParentContainer.NucPerPix * fontWidth);
                // Example: at 50 nucleotides per pixel and a 14 pixel label width, the range grows
                // by 700 nucleotides on each side. The cast truncates any fraction.
                var visibleNucRange                 = new Interval(e.FirstVisibleNuc - extracNucs, e.LastVisibleNuc + extracNucs);
                visibleElements.Clear();
                var halfFontWidth = fontWidth / 2;
                foreach (var ele in zList.OfType<ColLabelElement>().Where(ele => ele.Model.Touches(visibleNucRange))) {
                    visibleElements.Add(ele);
                    // Each label box is centred on its pin, starts 5 pixels below the element and
                    // is one line high across and the widest name long downward. The Spreader then
                    // works on these boxes.
                    ele.LabelScreenRect = new Rectangle(ele.PinPosition.X - halfFontWidth, ShelfTopOffset + ele.Height + 5, fontWidth, labelHeight);
                }

                // Spread out the visible labels so that they don't overlap.
                var smd = new Spreader<ColLabelElement>(visibleElements, fontWidth);
                smd.ArrangeItems();

                var lastPinPosition = Point.Empty;
                // The hovered element is left out here and drawn after the loop, so it ends up on
                // top of its neighbours.
                foreach (var element in visibleElements.Where(e2 => e2 != HighlightedElement)) {
                    // always render intercalary regions
                    if (element.Model.Length > 1) {
                        // Markers longer than one nucleotide clear the last pin, so they are
                        // always drawn in full even when they share a pin with the previous one.
                        lastPinPosition = Point.Empty;
                    }

                    // Only a marker whose pin differs from the one drawn just before gets its pin
                    // drawn. A run of markers on the same pin draws the pin once, and the later
                    // ones draw only their spread labels.
                    if (!lastPinPosition.Equals(element.PinPosition)) {
                        // only render and label those elements on new nucs on first pass
                        RenderMarkerElement(assets, e, element, renderLabel: true);
                        lastPinPosition = element.PinPosition;
                    }
                    else if (element.HasLabel) {
                        if (!IsCollapsed) {
                            // render only the overlapped labels on second pass
                            if (!element.LabelScreenRect.IsEmpty) {
                                GetRenderAssetsForMarker(assets, element.Model,out _, out var brush, out var darkPen);
                                element.RenderLabel(e, darkPen, brush);
                            }
                        }
                    }
                }

                if (HighlightedElement != null) {
                    RenderMarkerElement(assets, e, HighlightedElement, renderLabel: true);
                }
            }
        }

        /// <summary>
        /// Colors are chosen in order: the marker's own color, giving a half-transparent fill at
        /// alpha 128, a solid brush and a darker thin pen; then the duplicate-marker colors when
        /// enabled and the id is listed; otherwise all three outputs are null. A null
        /// DuplicateMarkerIds counts as not listed.
        /// </summary>
        private void GetRenderAssetsForMarker(IDisposable borrowedAssets, MarkerIntervalModel markerModel, out Brush fillerBrush, out Brush brush, out Pen darkPen) {
            if (markerModel.Color != Color.Empty) {
                fillerBrush = ParentContainer.MarkerColorSet.GetSolidBrush(borrowedAssets, Color.FromArgb(128, markerModel.Color));
                brush       = ParentContainer.MarkerColorSet.GetSolidBrush(borrowedAssets, markerModel.Color);
                darkPen     = ParentContainer.MarkerColorSet.GetThinPen(borrowedAssets, GenericBpTrack.GetDarkerColorForElement(markerModel.Color));
                return;
            }

            if (duplicateColorAssets.Enabled) {
                if (Model.DuplicateMarkerIds?.Contains(markerModel.MarkerId) ?? false) {
                    fillerBrush = duplicateColorAssets.FillerBrush;
                    brush       = duplicateColorAssets.Brush;
                    darkPen     = duplicateColorAssets.DarkPen;
                    return;
                }
            }

            fillerBrush = null;
            brush       = null;
            darkPen     = null;
        }

        /// <summary>
        /// With renderLabel false the text brush is passed as null, as in collapsed mode.
        /// </summary>
        private void RenderMarkerElement(IDisposable borrowedAssets, ColPanelPaintRequest e, ColLabelElement markerElement, bool renderLabel) {
            GetRenderAssetsForMarker(borrowedAssets, markerElement.Model,out var filler, out var brush, out var darkPen);
            markerElement.Render(e, darkPen, filler, renderLabel ? brush : null);
        }

        protected override T FindElementUnderMouse<T>(Point mouseLocation) {
            if (IsCollapsed) {
                return null;
            }

            // Takes the first hit in paint order and casts it; if that element is not a T the
            // result is null, even when a later hit would be.
            return visibleElements.Where(element => element.IsHit(mouseLocation)).Select(element => element as T).FirstOrDefault();
        }

        protected override void CreateElements(IEnumerable<MarkerIntervalModel> intervals) {
            // Read before the manager is fetched again, so it tells whether an earlier call
            // already attached the handler.
            var attached = itemHighlightManager != null;
            itemHighlightManager = Hades.Get<IItemHighlightManager>();
            IEnumerable<MarkerInfo> highlightedNames = null;
            if (itemHighlightManager != null) {
                highlightedNames                               =  itemHighlightManager.GetHighlightedItems<MarkerInfo>();
                // The handler is attached on the first call only; the calls for each new loaded
                // range keep using it.
                if (!attached)
                    itemHighlightManager.ItemHighlightChanged += (s, e) => ToggleMarkerHighlight(e.Item as MarkerInfo, e.IsHighlighted);
            }

            // Read again on every call, so the elements built for a newly loaded range use the
            // track's current fill, outline and highlight brushes.
            trackRenderInfo = TrackLoadUtils.GetTrackRenderInfo(Model, false);
            foreach (var iv in intervals) {
                var ele = new ColLabelElement(iv, this, ParentContainer, trackRenderInfo.FillBrush, trackRenderInfo.OutlinePen, trackRenderInfo.HighlightBrush) {
                    Label = iv.Name
                };
                zList.AddElement(ele, 0, this);
                // A marker starts sticky-highlighted when the manager already lists its id; the
                // list is searched once for each interval.
                if (highlightedNames != null && highlightedNames.Any(item => item.MarkerId == iv.MarkerId)) {
                    ele.IsStickyHighlighted = true;
                }
            }

            OnDisplayModeChanged();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ElementColorClientForTrack CreateColorClient() {
            // Created once and reused; it gets Invalidate as its callback, and the click handler
            // asks it whether colors can be edited.
            return colorClient ?? (colorClient = new ElementColorClientForTrack(Model, Invalidate));
        }

        private void ToggleMarkerHighlight(MarkerInfo item, bool isHighlighted) {
            // Events whose item is not a MarkerInfo end up here as null and are ignored.
            if (item == null)
                return;
            var changeMade = false;
            foreach (var ele in zList.OfType<ColLabelElement>()) {
                // Every element with the matching id is updated, so duplicate markers change
                // together.
                if (ele.Model.MarkerId == item.MarkerId) {
                    ele.IsStickyHighlighted = isHighlighted;
                    changeMade              = true;
                }
            }

            // Only redraw the panel if something has changed.
            if (changeMade) {
                Invalidate();
            }
        }

        protected override void LoadedNucRangeChanged(object sender, LoadedNucRangeArgs e) {
            // The order matters: old elements go first, new ones are built for the intervals
            // touching the current range, and visibleElements is cleared so no stale element can
            // be hit before the next paint.
            zList.Clear();
            CreateElements(Model.Intervals.Where(i => i.Touches(ParentContainer.SeqRange)));
            visibleElements.Clear();
            ParentContainer.Rearrange();
            base.LoadedNucRangeChanged(sender, e);
        }

        protected override void OnElementMouseOver(MouseEventArgs e, ColBaseElement element) {
            base.OnElementMouseOver(e, element);
            var labelElement = element as ColLabelElement;
            // Moving within the same element returns early, so the status text, cursor and repaint
            // are not redone on every mouse move.
            if (HighlightedElement == labelElement) {
                return;
            }

            // The previous element is repainted so its highlight is drawn away.
            HighlightedElement?.Invalidate();

            if (labelElement != null) {
                ParentContainer.SetStatusText($"Marker: {labelElement.Label}");
                ParentContainer.Cursor = Cursors.Hand;
                labelElement.Invalidate();
            }
            else {
                ParentContainer.SetStatusText(null);
                ParentContainer.Cursor = Cursors.Default;
            }

            HighlightedElement = labelElement;
        }

        protected override void OnElementMouseOut(MouseEventArgs e) {
            base.OnElementMouseOut(e);
            HighlightedElement?.Invalidate();
            HighlightedElement = null;
        }

        protected override void OnElementClick(CollapseMouseEventArgs e, ColBaseElement clickedElement) {
            base.OnElementClick(e, clickedElement);
            // Only a left click on a hovered marker opens the details; other clicks stop after the
            // base handling.
            if (e.Button != MouseButtons.Left || HighlightedElement == null)
                return;

            Cursor.Current = Cursors.WaitCursor;
            var model = HighlightedElement.Model;
            MarkerDetailsForm.ShowForm(new MarkerDetails(model) {
                    MapId         = Model.MapModel.MapId,
                    ColorIsEditable = CreateColorClient().IsColorProvider || model.Color != Color.Empty,
                    Color         = model.Color
                },
                new MapItem {MapId = Model.MapModel.MapId, MapSet = new MapSetItem {DistanceUnit = "bp"}},
                null, ParentContainer);
        }

        protected internal override Rectangle? GetDirtyRectangle(int leftHairLineX, int rightHairLineX, Interval verticalScreenBounds) {
            // No drag necessary for markers.
            if (dirtyInterval == null)
                return null;
            // The dirty area takes its horizontal extent from dirtyInterval and its height from
            // the given screen bounds; the hairline positions are not used.
            return new Rectangle(dirtyInterval.Left, verticalScreenBounds.Left, dirtyInterval.Length, verticalScreenBounds.Length);
        }

        public override void SeqRangeChangedHandler(object sender, EventArgs e) {
            // Only passes the new range to the model; elements are rebuilt in
            // LoadedNucRangeChanged.
            Model.UpdateNucRange(ParentContainer.SeqRange);
        }
    }
}
