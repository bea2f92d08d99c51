/*
 * Draws a vertical strip of chromosome bands, one CytobandElement per Cytoband in the track model.
 * CreateLowResElements must run first: it builds the elements and wires the mouse and highlight
 * events, and Render draws nothing while Elements is null. Each element is positioned from the
 * band's Left and Length and filled with a brush chosen by stain. Its rounded-end shape comes from
 * the band's place within its arm or next to a stalk. Each Render recomputes the visible index
 * range topIndex..bottomIndex. Hover hit-testing, balloons, the details form and the redraw of
 * selected bands all reuse that range, so they act on what was last painted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Tracks;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using Garvanor.Controls;
using Garvanor.Controls.Collapse;
using Garvanor.Forms;
using Garvanor.IoC;
using Garvanor.Tracks;
using Color = System.Drawing.Color;

namespace Garvanor.Elements.Tracks
{
    using Balloon = LandaNor.Balloon.Balloon;
    [DefaultWidth(80)]
    [TrackType(TrackType.CYTOBAND_TRACK)]
    [SupportedDisplayModes(DisplayMode.FLAT)]
    public sealed class CytobandTrack : Track
    {
        /// <summary>
        /// Base colour for every normal-state brush; each stain brush below varies only its alpha.
        /// </summary>
        private static readonly Color Color = Color.Black;

        /// <summary>
        /// Null until CreateLowResElements runs and kept in top-to-bottom screen order, which
        /// inversion preserves by reversing the list.
        /// </summary>
        public List<CytobandElement> Elements { get; private set; }

        public float CytobandCornerRadius { get; set; }

        public int BandWidth { get; set; }

        /// <summary>
        /// First and last element indices drawn by the last Render, shared with mouse hit-testing
        /// and RenderSelectedRegions; InvertElements resets both to 0.
        /// </summary>
        private int topIndex;
        private int bottomIndex;
        /// <summary>
        /// Minimum ParentScaleY * ScaleY at which RenderSelectedRegions redraws selected bands; set
        /// by DefineZoomThreshold.
        /// </summary>
        private float zoomThreshold;

        /// <summary>
        /// Left offset of each band inside the track area, in pixels.
        /// </summary>
        private const int AXIS_SHIFT = 5;

        //Brushes init
        #region Brushes
        private static readonly SolidBrush GnegBrush = new SolidBrush(Color.FromArgb(0, Color));
        /// <summary>
        /// Alpha rises with the stain level (62 up to 250 of 255), so darker-stained bands paint
        /// more opaque; GNeg uses alpha 0 and leaves the background showing.
        /// </summary>
        private static readonly SolidBrush Gpos25Brush = new SolidBrush(Color.FromArgb(62, Color));
        private static readonly SolidBrush Gpos33Brush = new SolidBrush(Color.FromArgb(82, Color));
        private static readonly SolidBrush Gpos50Brush = new SolidBrush(Color.FromArgb(125, Color));
        private static readonly SolidBrush Gpos66Brush = new SolidBrush(Color.FromArgb(165, Color));
        private static readonly SolidBrush Gpos75Brush = new SolidBrush(Color.FromArgb(188, Color));
        private static readonly SolidBrush Gpos100Brush = new SolidBrush(Color.FromArgb(250, Color));

        private static readonly TextureBrush GvarBrush = GetGvarBrush(Color);
        private static readonly TextureBrush StalkBrush = GetStalkBrush(Color);
        private static readonly TextureBrush AcenBrush = GetAcenBrush(Color);
        #endregion

        //Highlighted brushes init
        #region Highlighted brushes
        private static readonly Color HighlightColor = Color.Red;

        /// <summary>
        /// Red highlight brushes start at alpha 100, so even a GNeg band, invisible in normal
        /// state, shows a visible tint when highlighted.
        /// </summary>
        private static readonly SolidBrush HighlightGnegBrush = new SolidBrush(Color.FromArgb(100, HighlightColor));
        private static readonly SolidBrush HighlightGpos25Brush = new SolidBrush(Color.FromArgb(120, HighlightColor));
        private static readonly SolidBrush HighlightGpos33Brush = new SolidBrush(Color.FromArgb(140, HighlightColor));
        private static readonly SolidBrush HighlightGpos50Brush = new SolidBrush(Color.FromArgb(160, HighlightColor));
        private static readonly SolidBrush HighlightGpos66Brush = new SolidBrush(Color.FromArgb(180, HighlightColor));
        private static readonly SolidBrush HighlightGpos75Brush = new SolidBrush(Color.FromArgb(200, HighlightColor));
        private static readonly SolidBrush HighlightGpos100Brush = new SolidBrush(Color.FromArgb(220, HighlightColor));

        private static readonly TextureBrush HighlightGvarBrush = GetGvarBrush(HighlightColor);
        private static readonly TextureBrush HighlightStalkBrush = GetStalkBrush(HighlightColor);
        private static readonly TextureBrush HighlightAcenBrush = GetAcenBrush(HighlightColor);
        #endregion

        private BaseElement currentElement;
        private readonly CytobandTrackModel cytobandTrackModel;
        private readonly IItemHighlightManager _itemHighlightManager;

        public CytobandTrack(RectangleF panel, CytobandTrackModel trackModel)
            : base(panel)
        {
            if (trackModel == null) { throw new ArgumentNullException(nameof(trackModel)); }

            // Stored both in the base Model and in a typed field; the typed field is what
            // CreateBalloon checks.
            Model = cytobandTrackModel = trackModel;

            Name = trackModel.Name;

            // Default band geometry, assigned before ApplyTrackStyle and SetLabelWidth run.
            BandWidth = 14;
            CytobandCornerRadius = 5f;

            TrackLoadUtils.ApplyTrackStyle(this);

            // The manager may be absent; CreateLowResElements checks it for null before use.
            _itemHighlightManager = Hades.Get<IItemHighlightManager>();

            SetLabelWidth();
        }

        public override void CreateLowResElements()
        {
            // Highlighted items are read before any elements exist, so bands highlighted elsewhere
            // start out sticky-highlighted.
            IEnumerable<MarkerInfo> highlighted = null;
            if (_itemHighlightManager != null)
            {
                highlighted = _itemHighlightManager.GetHighlightedItems<MarkerInfo>();
                _itemHighlightManager.ItemHighlightChanged += (s, e) => ToggleCytobandHighlight(e.Item as MarkerInfo, e.IsHighlighted);
            }

            if (!(Model is CytobandTrackModel cytobandModel))
            {
                return;
            }

            var cytElements = new List<CytobandElement>();
            IList<Cytoband> cytobands = cytobandModel.Cytobands;
            // Shapes are computed over the whole list at once, because a band's type can depend on
            // the bands before and after it.
            IList<CytobandElement.CytobandElementType> cytobandElementType = GetElementType(cytobands);
            int count = cytobands.Count;
            for (int i = 0; i < count; i++)
            {
                Cytoband cytoband = cytobands[i];
                Brush mainBrush = GetBrush(cytoband.GieStain);
                Brush highlightBrush = GetHighlightBrush(cytoband.GieStain);

                // Vertical position comes from the band's Left mapped to local Y, and height is
                // Length times logicalScaleY. A band of length 2,000,000 at a logicalScaleY of
                // 0.00001 is therefore 20 units tall. Labels are shown unless the model has a
                // style that turns them off.
                var el = new CytobandElement(new RectangleF(AXIS_SHIFT, FromModelToLocalY(cytoband.Left), BandWidth,
                                                             (float)(cytoband.Length * logicalScaleY)),
                                   cytoband.Name, new Pen(Color), mainBrush, cytoband,
                                   cytobandElementType[i], cytobandModel.Style == null || cytobandModel.Style.ShowLabels,
                                   this, CytobandCornerRadius)
                {
                    HighlightBrush = highlightBrush
                };

                cytElements.Add(el);

                if (highlighted != null && highlighted.Any(item => item.MarkerId == cytoband.MarkerId))
                {
                    el.IsStickyHighlighted = true;
                }
            }

            Elements = cytElements;

            // Elements are built in model order, so an inverted track mirrors and reverses them
            // once here, right after building.
            if (IsInverted)
            {
                InvertElementsOnly();
            }

            DefineZoomThreshold();

            // These handlers depend on Elements and the visible range, so they are attached only
            // after the elements exist.
            MouseOvers += FindElementUnderMouse;
            MouseDown += ShowElementDetails;
            LeftClick += ShowElementDetails;

            Invalidate();
        }

        /// <summary>
        /// Reacts to highlight changes made elsewhere. Items that are not MarkerInfo, or that
        /// arrive before elements exist, are ignored. Only the first element with a matching
        /// MarkerId is toggled.
        /// </summary>
        private void ToggleCytobandHighlight(MarkerInfo item, bool isHighlighted)
        {
            if (item == null || Elements == null) { return; }

            CytobandElement cytobandToggle =
                Elements.FirstOrDefault(el => el.Cytoband.MarkerId == item.MarkerId);

            if (cytobandToggle == null) { return; }

            cytobandToggle.IsStickyHighlighted = isHighlighted;
            cytobandToggle.Invalidate();

            cytobandToggle.Label?.Invalidate();
        }

        /// <summary>
        /// Assigns Top at an arm change, Bottom to the band before it, and Bottom to the last band.
        /// Stalk bands get None, and the band just after a stalk becomes Top. For arms [p,p,q,q],
        /// index 2 becomes Top and index 1 Bottom, and index 3 ends as Bottom. Index 0 is Top only
        /// if its arm differs from ChromosomeArm's zero value.
        /// </summary>
        private static IList<CytobandElement.CytobandElementType> GetElementType(IList<Cytoband> cytobands)
        {
            int count = cytobands.Count;
            CytobandElement.CytobandElementType[]
            elementType = new CytobandElement.CytobandElementType[count];
            const Cytoband.GiemsaStainResult startGie = Cytoband.GiemsaStainResult.Unknown;
            // Zero-valued arm and Unknown stain act as the "previous band" for index 0.
            ChromosomeArm tmp = 0;
            Cytoband.GiemsaStainResult tmpGie = startGie;
            for (int i = 0; i < count; i++)
            {
                Cytoband cytoband = cytobands[i];
                CytobandElement.CytobandElementType elToAdd = CytobandElement.CytobandElementType.Middle;
                ChromosomeArm arm = cytoband.ChromosomeArm;
                Cytoband.GiemsaStainResult gieStain = cytoband.GieStain;
                if (arm != tmp)
                {
                    elToAdd = CytobandElement.CytobandElementType.Top;
                    if (i > 0) { elementType[i - 1] = CytobandElement.CytobandElementType.Bottom; }
                }
                // A band following a stalk starts a new rounded segment.
                if (tmpGie == Cytoband.GiemsaStainResult.Stalk)
                {
                    elToAdd = CytobandElement.CytobandElementType.Top;
                }
                if (gieStain == Cytoband.GiemsaStainResult.Stalk)
                {
                    elToAdd = CytobandElement.CytobandElementType.None;
                    // The band before the first stalk in a run is closed off. At i == 1 that band
                    // is the very first one and is marked Top instead. For stains [GNeg, Stalk,
                    // GNeg], index 0 becomes Top, index 1 None and index 2 Top, and the last-band
                    // rule then turns index 2 into Bottom.
                    if (i > 0 && tmpGie != Cytoband.GiemsaStainResult.Stalk)
                    {
                        elementType[i - 1] = i == 1 ? CytobandElement.CytobandElementType.Top
                            : CytobandElement.CytobandElementType.Bottom;
                    }
                }
                elementType[i] = elToAdd;
                tmp = arm;
                tmpGie = gieStain;
            }
            // The last band always closes as Bottom, overriding whatever the loop chose for it.
            if (count > 0) { elementType[count - 1] = CytobandElement.CytobandElementType.Bottom; }
            return elementType;
        }

        /// <summary>
        /// Maps a stain to one of the shared static brushes; any stain not listed, Unknown
        /// included, falls back to the GNeg brush.
        /// </summary>
        private static Brush GetBrush(Cytoband.GiemsaStainResult gieStain)
        {
            switch (gieStain)
            {
                case Cytoband.GiemsaStainResult.GNeg:
                    return GnegBrush;

                case Cytoband.GiemsaStainResult.GPos25:
                    return Gpos25Brush;

                case Cytoband.GiemsaStainResult.GPos33:
                    return Gpos33Brush;

                case Cytoband.GiemsaStainResult.GPos50:
                    return Gpos50Brush;

                case Cytoband.GiemsaStainResult.GPos66:
                    return Gpos66Brush;

                case Cytoband.GiemsaStainResult.GPos75:
                    return Gpos75Brush;

                case Cytoband.GiemsaStainResult.GPos100:
                    return Gpos100Brush;
                case Cytoband.GiemsaStainResult.GVar:
                    return GvarBrush;

                case Cytoband.GiemsaStainResult.Stalk:
                    return StalkBrush;
                case Cytoband.GiemsaStainResult.Acen:
                    return AcenBrush;
                default:
                    break;
            }
            return GnegBrush;
        }

        /// <summary>
        /// Same mapping as GetBrush but with the red highlight set; unlisted stains fall back to
        /// the highlight GNeg brush.
        /// </summary>
        private static Brush GetHighlightBrush(Cytoband.GiemsaStainResult gieStain)
        {
            switch (gieStain)
            {
                case Cytoband.GiemsaStainResult.GNeg:
                    return HighlightGnegBrush;

                case Cytoband.GiemsaStainResult.GPos25:
                    return HighlightGpos25Brush;

                case Cytoband.GiemsaStainResult.GPos33:
                    return HighlightGpos33Brush;

                case Cytoband.GiemsaStainResult.GPos50:
                    return HighlightGpos50Brush;

                case Cytoband.GiemsaStainResult.GPos66:
                    return HighlightGpos66Brush;

                case Cytoband.GiemsaStainResult.GPos75:
                    return HighlightGpos75Brush;

                case Cytoband.GiemsaStainResult.GPos100:
                    return HighlightGpos100Brush;
                case Cytoband.GiemsaStainResult.GVar:
                    return HighlightGvarBrush;

                case Cytoband.GiemsaStainResult.Stalk:
                    return HighlightStalkBrush;
                case Cytoband.GiemsaStainResult.Acen:
                    return HighlightAcenBrush;
                default:
                    break;
            }
            return HighlightGnegBrush;
        }

        /// <summary>
        /// Tiles a 4x4 bitmap with one anti-diagonal line, from top-right to bottom-left, giving
        /// diagonal hatching in the given colour.
        /// </summary>
        private static TextureBrush GetGvarBrush(Color color)
        {
            using (var texture = new Bitmap(4, 4))
            {
                texture.SetPixel(3, 0, color);
                texture.SetPixel(2, 1, color);
                texture.SetPixel(1, 2, color);
                texture.SetPixel(0, 3, color);
                return new TextureBrush(texture);
            }
        }

        /// <summary>
        /// Tiles a 2x2 bitmap with two diagonal pixels, giving a fine checkerboard.
        /// </summary>
        private static TextureBrush GetStalkBrush(Color color)
        {
            using (var texture = new Bitmap(2, 2))
            {
                texture.SetPixel(0, 0, color);
                texture.SetPixel(1, 1, color);
                return new TextureBrush(texture);
            }
        }

        /// <summary>
        /// Tiles a 4x4 bitmap with a stepped diagonal of paired pixels, giving a coarser slanted
        /// pattern than GetGvarBrush.
        /// </summary>
        private static TextureBrush GetAcenBrush(Color color)
        {
            using (var texture = new Bitmap(4, 4))
            {
                texture.SetPixel(0, 0, color);
                texture.SetPixel(3, 0, color);
                texture.SetPixel(0, 1, color);
                texture.SetPixel(1, 1, color);
                texture.SetPixel(1, 2, color);
                texture.SetPixel(2, 2, color);
                texture.SetPixel(2, 3, color);
                texture.SetPixel(3, 3, color);
                return new TextureBrush(texture);
            }
        }

        /// <summary>
        /// Items that are not MarkerInfo are ignored. The result holds the model's Cytoband
        /// objects, not the MarkerInfo items, because BuildSelectedZoomRegion and
        /// RenderSelectedRegions cast selected items to Cytoband.
        /// </summary>
        protected override IList GetSelectableItems(IEnumerable<IItemHighlight> itemsToHighlight)
        {
            HashSet<NumId> ids = new HashSet<NumId>(
                from i in itemsToHighlight.OfType<MarkerInfo>()
                select i.MarkerId);
            return ((CytobandTrackModel)Model).Cytobands.Where(m => ids.Contains(m.MarkerId)).ToList();
        }

        protected override IntervalD BuildSelectedZoomRegion(IEnumerable newlySelectedItems)
        {
            // The interval grows to cover every selected band's Left..Right span, and each band is
            // flagged Selected on the way.
            IntervalD result = new IntervalD();

            if (Model == null || !Model.IsLoaded)
            {
                Trace.TraceError("SelectMarkers was caled on track {0} ({1}) before its Model was loaded; ignoring the call", Name, GetType());
                return result;
            }
            foreach (Cytoband marker in newlySelectedItems)
            {
                marker.Selected = true;
                result.GrowOri(new IntervalD(marker.Left, marker.Right));
            }

            // Pad the result so that we highlight something even if the clicked marker was the only marker in the framework
            if (result.IsValid)
            {
                double pad;
                // The pad depends on the distance unit: 25 on a cM map, 1e6 on a bp map, and none
                // otherwise.
                if (Model.MapModel.DistanceUnitType == DistanceUnitTypes.CM_DU)
                {
                    pad = 25;
                }
                else if (Model.MapModel.DistanceUnitType == DistanceUnitTypes.BP_DU)
                {
                    pad = 1e6;
                }
                else
                {
                    pad = 0;
                }
                // The span is padded on both sides. One band spanning 10..20 on a cM map becomes
                // -15..45; on a bp map 1e6 is added on each side.
                result = new IntervalD(result.Left - pad, result.Right + pad);
            }

            return result;
        }

        /// <summary>
        /// Undoes the Selected flags that BuildSelectedZoomRegion set on each Cytoband, then defers
        /// to the base.
        /// </summary>
        public override void ClearSelectedItems()
        {
            foreach (Cytoband m in this.SelectedItems)
            {
                m.Selected = false;
            }
            base.ClearSelectedItems();
        }

        public override void RenderSelectedRegions(PlatePaintRequest e)
        {
            // Selection intervals are always painted; the bands themselves are redrawn only when
            // zoomed in past zoomThreshold.
            GuiUtils.RenderPlateSelectionIntervals(e, Globals.MARKER_SELECTION_BRUSH, this, SelectedItems.Select(m => new GuiUtils.IntervalInfo((Cytoband)m)));
            if (Elements != null && CanRenderMarkerElements())
            {
                // Same origin as Render uses, the track rectangle shifted right by LabelWidth, so
                // redrawn bands land exactly over the painted ones.
                Point location = new Point(ScreenRect.X + LabelWidth, ScreenRect.Y);
                int count = Elements.Count - 1;
                if (count < 0)
                {
                    return;
                }

                // The range is clamped to the last rendered visible range and to the list bounds,
                // so stale indices after a list change cannot index past the end.
                count = Math.Min(count, bottomIndex);

                List<NumId> selected = SelectedItems.Cast<Cytoband>().Select(m => m.MarkerId).ToList();

                for (int i = Math.Max(0, topIndex); i <= count; i++)
                {
                    CytobandElement el = Elements[i];
                    if (!selected.Contains(el.Cytoband.MarkerId))
                    {
                        continue;
                    }
                    el.SetParentScaleY(ParentScaleY * ScaleY);
                    el.SetParentOffset(location);
                    el.RenderCytoband(e);
                }
            }
        }

        /// <summary>
        /// Fills the background whenever it overlaps the clip area, then returns early if the model
        /// is not loaded. Otherwise it positions the visible bands, spreads their labels and draws
        /// them.
        /// </summary>
        public override void Render(PaintEventArgs args)
        {
            if (Elements == null || Elements.Count == 0) { return; }

            // Render background
            Rectangle r = ScreenRect;
            Rectangle cleanSp = r.SafeRectV();
            r = new Rectangle(r.Location.X + LabelWidth, r.Location.Y, r.Width, r.Height);

            Graphics g = args.Graphics;
            // The clip rectangle is grown by one pixel so the one-pixel border drawn below is not
            // skipped at the clip edge.
            Rectangle clipRect = Rectangle.Truncate(g.ClipBounds);
            clipRect.Inflate(1, 1);
            if (!clipRect.IntersectsWith(cleanSp))
            {
                return;
            }

            g.FillRectangle(BackBrush ?? Brushes.White, cleanSp);
            g.DrawRectangle(Pens.DarkGray, cleanSp);

            // Is track loaded?
            if (!Model.IsLoaded) { return; }

            // Keeps a stale topIndex in range before DefineTopNode starts scanning from it.
            if (topIndex >= Elements.Count && Elements.Count > 0)
            {
                topIndex = Elements.Count - 1;
            }
            float topCoord = FromScreenToModelY(0);
            DefineTopNode(topCoord);
            // Assumes every band is visible until the loop below finds the first one whose top
            // lies below the control.
            bottomIndex = Elements.Count - 1;

            ReadjustConnectedElements(r);

            for (int i = topIndex; i < Elements.Count; i++)
            {
                CytobandElement el = Elements[i];
                el.SetParentScaleY(ParentScaleY * ScaleY);
                el.SetParentOffset(r.Location);
                // The first band past the bottom edge becomes bottomIndex, so it is still
                // positioned, spread and drawn, and a band cut by the edge is not dropped.
                if (el.ScreenRect.Top > DrawingControl.Height)
                {
                    bottomIndex = i;
                    break;
                }
            }

            // Labels of the visible bands are spread apart, using the font height as spacing,
            // before any band is drawn.
            Spreader<CytobandElement> s = new Spreader<CytobandElement>(Elements.GetRange(topIndex, bottomIndex - topIndex + 1), (int)LabelElement.FontHeight);
            s.ArrangeItems();

            for (int i = topIndex; i <= bottomIndex; i++)
            {
                Elements[i].RenderCytoband(args);
            }

            RenderLabel(g);
        }

        /// <summary>
        /// Scans forward from the previous topIndex to the first band whose Right lies past
        /// topCoord, then backward to the first band whose Left lies before it. With bands 0-10,
        /// 10-20 and 20-30 and topCoord 15, both scans give 1. After scrolling up from index 2 to
        /// topCoord 5, the forward scan stops at 2 and the backward scan walks down to 0.
        /// </summary>
        private void DefineTopNode(float topCoord)
        {
            if (topCoord < 0)
            {
                topIndex = 0;
            }

            if (Elements != null && Elements.Count > 0)
            {
                for (int i = topIndex; i < Elements.Count; i++)
                {
                    if (Elements[i].Cytoband.Right > topCoord)
                    {
                        topIndex = i;
                        break;
                    }
                }
                for (int i = topIndex; i >= 0; i--)
                {
                    if (Elements[i].Cytoband.Left < topCoord)
                    {
                        topIndex = i;
                        break;
                    }
                }
            }
        }

        private bool CanRenderMarkerElements()
        {
            // With 600 intervals the threshold is 2, so selected bands are redrawn only at a
            // combined scale of 2 or more.
            return ParentScaleY * ScaleY >= zoomThreshold;
        }

        protected override void InvertElements()
        {
            InvertElementsOnly();

            // Indices from before the flip point at the wrong bands, so the next Render recomputes
            // them.
            topIndex = 0;
            bottomIndex = 0;
        }

        private void InvertElementsOnly()
        {
            if (Elements != null)
            {
                // Mirrors each band within the track height. The list is then reversed so index 0
                // is again the topmost band, which DefineTopNode's scans depend on.
                Elements.ForEach(me => me.Y = Height - me.Y - me.Height);
                Elements.ForEach(me => me.Invert());
                Elements.Reverse();
            }
        }

        /// <summary>
        /// Hit-tests only the range drawn by the last Render and returns the first band hit, or
        /// null if the range is empty or stale.
        /// </summary>
        private BaseElement GetElementUnderMouse(Point location, AbstractBaseElement.HitTypes hitType)
        {
            if (bottomIndex >= topIndex && bottomIndex < Elements.Count && topIndex >= 0)
            {
                AbstractBaseElement.ChildHitArgs args = new AbstractBaseElement.ChildHitArgs(hitType, false, false);
                return Elements.GetRange(topIndex, bottomIndex - topIndex + 1).FirstOrDefault(me => me.IsChildHit(location, args));
            }
            return null;
        }

        public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
        {
            if (cytobandTrackModel != null)
            {
                // Shows a balloon only while a cytoband is hovered; over empty track space no
                // balloon is created.
                if (!(currentElement is CytobandElement cytobandElement))
                {
                    return null;
                }

                return cytobandTrackModel.CreateBalloon(mouseLocation, new CytoBandBalloonDto()
                {
                    Title = Name,
                    CytobandElement = cytobandElement
                }, balloon);
            }
            return base.CreateBalloon(mouseLocation, balloon);
        }

        private void FindElementUnderMouse(object sender, MouseEventArgs args)
        {
            // The visible range from the last render, as GetElementUnderMouse takes it, a single
            // visible band included.
            if (bottomIndex >= topIndex && bottomIndex < Elements.Count && topIndex >= 0)
            {
                BaseElement element = GetElementUnderMouse(args.Location, AbstractBaseElement.HitTypes.MouseOver);

                if (element != null)
                {
                    Cursor.Current = Cursors.Hand;
                    element.Highlight();
                }

                // The previous band loses its highlight when the pointer moves to another band or
                // off all bands. currentElement then becomes null, which also stops CreateBalloon.
                if (currentElement != null && element != currentElement)
                {
                    currentElement.UnHighlight();
                }

                currentElement = element;
            }
        }

        protected override object GetElementUnderMouse()
        {
            return currentElement;
        }

        private void DefineZoomThreshold()
        {
            if (Model.Intervals.Count > 0)
            {
                // The threshold grows with the interval count. Dense maps must be zoomed in
                // further before RenderSelectedRegions redraws the selected bands.
                zoomThreshold = (Model.Intervals.Count) / 300f;
            }
            else
            {
                zoomThreshold = 0;
            }
        }

        private void ShowElementDetails(object sender, MouseEventArgs args)
        {
            if (Elements == null)
            {
                return;
            }

            // The hovered band is preferred. Otherwise a fresh hit test at the click point is
            // used, which lets a click work without a prior hover.
            if (!((currentElement ?? GetElementUnderMouse(args.Location, AbstractBaseElement.HitTypes.MouseOver)) is CytobandElement element))
            {
                return;
            }

            // The details form needs the parent Plate's MapItem, so nothing opens outside a plate
            // that has one.
            if (Parent is Plate parentPlate && parentPlate.MapItem != null)
            {
                Cursor.Current = Cursors.WaitCursor;
                var mapStage = DrawingControl as MapStage;
                CytobandDetailsForm.ShowForm(element.Cytoband, parentPlate.MapItem, mapStage, DrawingControl);
            }
        }
    }
}
