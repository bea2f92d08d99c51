/*
 * Draws one track of a multi-map stage as a horizontal box and maps the track's model coordinates
 * to screen pixels through three values: a scale (ScaleUnits), a pan in model units (XOffsetUnits)
 * and an optional left-right flip (IsInverted). Render paints the background, the zoom highlight,
 * the features, the button panel with its two checkboxes, the axis and the name label. Its helper
 * RenderFeatures also leaves shared state behind: strand rows, the feature under the mouse and the
 * set of detailed features. RenderDetailedFeatureLabels reads that state, so it belongs after
 * Render in the same frame. Animation snapshots, bookmarks, mouse handling and connector alignment
 * all work by changing the same scale, offset and ScreenY values.
 */
using NorveRel.Highlight;
using Qualara.GUI.Animation;
using Qualara.Common;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;
using NorveRel.MultiMap;
using TorleNex.GraphicsDX;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Qualara.GUI;

namespace Garvanor.Controls.MultiMap
{
    public class LineElement : IAnimatable, IEquatable<IAnimatable>, IDisposable
    {
        public int Rank = -1;

        /// <summary>
        /// Setting Level also recomputes ScreenY, for example level 2 gives 2 * 60 + 20 = 140.
        /// ShiftVertically, the animation setters and RestoreBookmark change ScreenY without
        /// touching Level, so the two can drift apart.
        /// </summary>
        public float Level
        {
            get { return _level; }
            set { _level = value; ScreenY = FromLevelToY(_level); }
        }

        /// <summary>
        /// When not null, Render shades the screen span between its two ends. ResetZoomSpan sets it
        /// to the whole model range.
        /// </summary>
        public IntervalD ZoomHighlightSpan;
        public readonly IVarietyLine LineModel;
        public readonly MultiMapStage Parent;
        /// <summary>
        /// Fixed at construction and true only for annotation tracks. It switches to a two-strand
        /// layout around a 1-pixel axis, puts the name above the box and turns on the strand arrows
        /// for the hovered feature.
        /// </summary>
        public readonly bool RespectStrand;
        /// <summary>
        /// Same left edge as ScreenRectPix, but the width stays a double and is not capped. When
        /// inverted, the model's far end (MinCoord + Length) is the leftmost pixel. Example:
        /// MinCoord 0, Length 1000, scale 0.5, offset 0, not inverted: FromModelToScreen(0) = 45,
        /// so x = 0 and the span is [0, 545].
        /// </summary>
        public IntervalD PlacementSpan
        {
            get
            {
                int x = (IsInverted ? FromModelToScreen(LineModel.MinCoord + LineModel.Length) : FromModelToScreen(LineModel.MinCoord)) - LEFT_HANDLE_W;
                double wpix = LineModel.Length * ScaleUnits + LEFT_HANDLE_W;
                return new IntervalD(x, x + wpix);
            }
        }

        /// <summary>
        /// Falls back to 0 when there is no model.
        /// </summary>
        public int SortKey => LineModel?.CommonFeatureCount ?? 0;
        public bool IsManuallyPlaced { get; set; }
        private float _level;

        /// <summary>
        /// Pixel layout constants. LEFT_HANDLE_W is the width of the button panel left of the axis,
        /// and every model-to-screen conversion adds it.
        /// </summary>
        private const int LEVEL_PITCH = 60;
        private const int ELEMENT_H = 32;
        private const int STRANDED_AXIS_Y = 16;
        public const int LEFT_HANDLE_W = 45;
        private const int TOP_PADDING = 20;
        private const int LED_DIAMETER = 10;
        private const int AXIS_H = 3;
        private const int STRANDED_FEATURE_H = 8;
        private const int CHECK_BOX_REF_X = 18;
        private const int CHECK_BOX_NEI_X = 33;
        private const int MIN_DISTANCE_FOR_HEADS = 5;
        private const int MIN_BODY_WIDTH = 10;

        /// <summary>
        /// The order matters here. MaxScale must hold a value before ScaleToFit runs, because the
        /// ScaleUnits setter clamps against it, and Level must be set so that ScreenY is valid.
        /// </summary>
        public LineElement(IVarietyLine model, int level, int pixWidth, MultiMapStage parent)
        {
            Parent = parent;
            LineModel = model;
            // ScaleToFit replaces this only when the model length is positive. Otherwise MaxScale
            // stays 1 and ScaleUnits stays 0.
            MaxScale = 1;
            ScaleToFit(pixWidth);
            Level = level;
            checkBoxRef = new CheckBoxElement();
            checkBoxNei = new CheckBoxElement();
            zoomAlpha = new ZoomAlphaManager(this, 1, 255);
            ShowName = true;
            IsManuallyPlaced = false;
            RespectStrand = model.TrackType == TrackType.ANNOT_TRACK;
            detailedFeatures = new HashSet<ILineFeature>();
        }

        public int ScreenY { get; private set; }

        public int BottomScreenY
        {
            get { return ScreenY + ELEMENT_H; }
        }

        /// <summary>
        /// Inverse of FromLevelToY, with a bias. A level starts 29 pixels above its box top: y =
        /// 111 gives (111 - 51) / 60 + 1 = 2, while y = 109 gives 1. Integer division truncates
        /// toward zero, so every y from 0 to 110 maps to level 1.
        /// </summary>
        public static int FromYtoLevel(int y)
        {
            return (y - 1 - TOP_PADDING - (ELEMENT_H - 2)) / LEVEL_PITCH + 1;
        }
        /// <summary>
        /// Fractional levels are allowed and truncate, for example level 1.5 gives 110.
        /// </summary>
        public static int FromLevelToY(float level)
        {
            return (int)(level * LEVEL_PITCH + TOP_PADDING);
        }

        public bool IsInverted { get; private set; }

        readonly CheckBoxElement checkBoxRef;
        readonly CheckBoxElement checkBoxNei;
        readonly ZoomAlphaManager zoomAlpha;

        private IBitmapDX backingBitmap;
        private int labelTopY;

        internal void SetInvert(bool isChecked, int clickX)
        {
            // Taken before IsInverted changes, so the click is read in the current orientation.
            double clickedPosInModel = FromScreenToModel(clickX);
            // Mirrors the offset around the clicked model position, so the point under the cursor
            // stays put after the flip. This runs only when isChecked differs from IsInverted.
            if (IsInverted != isChecked)
            {
                // Example: MinCoord 0, Length 1000, offset 0, click at model 200: the new offset
                // is 0 + (1000 - 400) = 600, and inverted FromModelToPix(800) = (1000 - 800) *
                // scale, the same pixel as before.
                XOffsetUnits = -XOffsetUnits + (LineModel.Length - 2 * (clickedPosInModel - LineModel.MinCoord));
                IsInverted = isChecked;
                // The cached feature image was drawn in the old orientation, so it is discarded.
                backingBitmap?.Dispose();
                backingBitmap = null;
            }
        }

        /// <summary>
        /// ScaleToFit sets this to 1e7 / Length, which keeps the whole line at no more than 1e7
        /// pixels wide.
        /// </summary>
        public double MaxScale { get; private set; }

        private double _scale;

        public double ScaleUnits
        {
            get { return _scale; }
            // Values are clamped to MaxScale, with no lower bound. Every scale change in this
            // class passes through this clamp, including animation and bookmarks.
            set { _scale = value < MaxScale ? value : MaxScale; }
        }

        /// <summary>
        /// Pan in model units, added to a coordinate before it is scaled. Under inversion a
        /// positive value therefore moves content the other way on screen.
        /// </summary>
        public double XOffsetUnits { get; private set; }

        public Rectangle ScreenRectPix
        {
            get
            {
                int x = (IsInverted ? FromModelToScreen(LineModel.MinCoord + LineModel.Length) : FromModelToScreen(LineModel.MinCoord)) - LEFT_HANDLE_W;
                // The cap keeps the cast to int within range at extreme zoom.
                int wpix = (int)Math.Min(1 << 30, LineModel.Length * ScaleUnits + LEFT_HANDLE_W);
                return new Rectangle(x, ScreenY, wpix, ELEMENT_H);
            }
        }

        public int AxisY
        {
            get { return ScreenY + STRANDED_AXIS_Y; }
        }

        public int ContentWidthPix
        {
            get
            {
                return (int)(LineModel.Length * ScaleUnits);
            }
        }

        private const int MAX_BITMAP_WIDTH_PIX = 10000;
        private const int BITMAP_TOLERANCE = 100;

        public int DirStrandY;
        public int OppStrandY;
        public int FeatureHeight;

        private Rectangle[] rectangleBuffer;
        private Rectangle[] duplicateRectangleBuffer;

        /// <summary>
        /// The area to repaint. It starts one element height above the box to cover labels drawn
        /// there, reaches 6 pixels below it, and is at least as wide as the measured label plus the
        /// handle. The left edge is trimmed to the visible edge.
        /// </summary>
        public Rectangle DirtyRect
        {
            get
            {
                Rectangle scr = ScreenRectPix;
                return new Rectangle(LeftTrimX(scr.X, Parent.OffsetX),
                    scr.Y - ELEMENT_H,
                    Math.Max(scr.Width + 3, (int)labelSize.Width + 3 + LEFT_HANDLE_W),
                    scr.Height + 6 + ELEMENT_H);
            }
        }

        public bool ShowName { get; set; }

        private string DisplayName
        {
            get
            {
                string dispName = (LineModel?.DisplayName ?? "");
                // Marks the reference line with a suffix. A null parent or model yields the plain
                // or empty name.
                return Equals(Parent?.ReferenceLine, LineModel) ? dispName + " (reference)" : dispName;
            }
        }

        /// <summary>
        /// Clearing the size makes the next DrawLabel measure again. Until then IsLabelHit and
        /// DirtyRect use a zero label width.
        /// </summary>
        public void RebuildLabel()
        {
            labelSize = SizeF.Empty;
        }

        /// <summary>
        /// Returns the feature RenderFeatures found under the mouse, or null. Drawing order sets
        /// what covers what: background, zoom shade, features, button panel, axis, icons,
        /// checkboxes, label.
        /// </summary>
        public ILineFeature Render(GraphicsDX g, MultiMapStageAssets assets, Point? mouseOverPos = null, bool drawOffscreen = false)
        {
            int renderWidth = Parent.RenderWidth;

            // fontHeight is static, so it is measured once with the label font, at the first
            // render of any element.
            if (fontHeight == 0)
                fontHeight = (int)g.MeasureString("X", labelFontB).Height;

            int renderWidthHalf = -Parent.OffsetX + renderWidth / 2;
            Rectangle scr = ScreenRectPix;

            // Moves the box to y 0. RenderFeatures gets this shifted rectangle, so the strand rows
            // it computes start from 0 too.
            if (drawOffscreen)
                scr = new Rectangle(scr.X, 0, scr.Width, scr.Height);

            Rectangle screenRect = GraphicsExtension.SafeRectH(scr, renderWidthHalf, renderWidth);
            // A mouse outside the box is dropped, so no feature is hit-tested.
            if (mouseOverPos != null && !scr.Contains(mouseOverPos.Value))
                mouseOverPos = null;

            // Stranded tracks put the label one font height above the box. labelTopY is also where
            // RenderDetailedFeatureLabels writes feature names.
            if (RespectStrand)
                labelTopY = screenRect.Top - fontHeight + 1;
            else
                labelTopY = screenRect.Top;

            // Checkbox offsets inside the button panel. RenderButtonPanel updates the panel
            // location on every frame.
            checkBoxRef.LocalLocation = new Point(CHECK_BOX_REF_X, 1);
            checkBoxNei.LocalLocation = new Point(CHECK_BOX_NEI_X, 1);

            // screenRect может содержать отрицательные координаты, это ок
            if (screenRect.Width > 0 && screenRect.Height > 0)
                g.DrawFilledRectangleWithShadow(assets.EdgePen, assets.BackBrush, screenRect, 3);

            if (ZoomHighlightSpan != null)
            {
                int zl = FromModelToScreen(ZoomHighlightSpan.Left);
                int zr = FromModelToScreen(ZoomHighlightSpan.Right);
                // Min and Abs handle the inverted case, where Left maps to the right of Right. The
                // height leaves the axis band uncovered.
                Rectangle zr2 = new Rectangle(Math.Min(zl, zr), screenRect.Y, Math.Abs(zr - zl), screenRect.Height - AXIS_H);
                if (zr2.Width > 0 && zr2.Height > 0)
                {
                    g.FillRectangle(assets.ZoomBrush, zr2);
                    g.DrawRectangle(assets.ZoomPen, zr2);
                }
            }

            ILineFeature featureOfMouse = RenderFeatures(g, assets, scr, mouseOverPos);

            // Keeps the panel and label at the visible left edge. Example: scr.X = -300 and offset
            // 100 give X = max(-300, -100) = -100, which is screen x 0 after the 100-pixel
            // transform.
            Rectangle tscr = LeftTrimRectangle(scr, g.TransformOffsetX);
            // The panel sits 32 - 12 - 3 = 17 pixels below the box top.
            RenderButtonPanel(g, assets, tscr.X, tscr.Bottom - (LED_DIAMETER + 2) - AXIS_H);

            int ww = screenRect.Width - LEFT_HANDLE_W;
            if (ww > 0)
            {
                // Stranded tracks get a 1-pixel axis between the two strand rows. Other tracks get
                // a 3-pixel bar along the bottom.
                if (RespectStrand)
                    g.FillRectangle(assets.AxisBrush, screenRect.Left + LEFT_HANDLE_W, tscr.Top + STRANDED_AXIS_Y, ww, 1);
                else
                    g.FillRectangle(assets.AxisBrush, screenRect.Left + LEFT_HANDLE_W, tscr.Bottom - AXIS_H, ww, AXIS_H);
            }

            DrawRefIcon(g, assets, tscr.X + CHECK_BOX_REF_X + 1, tscr.Y + 3);
            // Only non-reference lines get the neighbor checkbox and icon.
            if (!LineModel.Equals(Parent.ReferenceLine))
            {
                checkBoxNei.Render(g, LineModel.EnableNeighborConnectors);
                DrawNeiIcon(g, assets, tscr.X + CHECK_BOX_NEI_X + 1, tscr.Y + 3);
            }

            checkBoxRef.Render(g, LineModel.EnableConnectors);

            if (ShowName)
                DrawLabel(g, assets, tscr);

            return featureOfMouse;
        }

        /// <summary>
        /// Draws a horizontal bar with an upward arrow touching it from below.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void DrawRefIcon(GraphicsDX g, MultiMapStageAssets assets, int x, int y)
        {
            g.DrawLine(assets.LegendPen, x, y - 1, x + LED_DIAMETER, y - 1);
            g.DrawLine(assets.LegendPen, x + LED_DIAMETER / 2, y, x + LED_DIAMETER / 2, y + (LED_DIAMETER + 2));
            g.DrawLine(assets.LegendPen, x + LED_DIAMETER / 2, y, x + LED_DIAMETER / 2 - 3, y + 3);
            g.DrawLine(assets.LegendPen, x + LED_DIAMETER / 2, y, x + LED_DIAMETER / 2 + 3, y + 3);
        }

        /// <summary>
        /// Draws a downward arrow onto a bar beneath it, matching the "neighbours below" tooltip.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void DrawNeiIcon(GraphicsDX g, MultiMapStageAssets assets, int x, int y)
        {
            g.DrawLine(assets.LegendPen, x + LED_DIAMETER / 2, y, x + LED_DIAMETER / 2, y + LED_DIAMETER + 1);
            g.DrawLine(assets.LegendPen, x, y + (LED_DIAMETER + 1) + 1, x + LED_DIAMETER, y + (LED_DIAMETER + 1) + 1);
            g.DrawLine(assets.LegendPen, x + LED_DIAMETER / 2, y + (LED_DIAMETER + 1), x + LED_DIAMETER / 2 - 3, y + (LED_DIAMETER + 1) - 3);
            g.DrawLine(assets.LegendPen, x + LED_DIAMETER / 2, y + (LED_DIAMETER + 1), x + LED_DIAMETER / 2 + 3, y + (LED_DIAMETER + 1) - 3);
        }

        /// <summary>
        /// Draws a 45 by 14 panel with a direction arrow: green pointing right when normal, red
        /// pointing left when inverted. The arrow images are built once and shared statically by
        /// all elements. Setting the checkbox ParentLocation here makes their positions follow the
        /// trimmed panel.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RenderButtonPanel(GraphicsDX g, MultiMapStageAssets assets, int x, int y)
        {
            g.DrawFilledRectangle(assets.ButtonPanelPen, assets.ButtonPanelBrush, new Rectangle(x, y, LEFT_HANDLE_W, 14));
            
            if (arrowRightImage == null)
            {
                arrowRightImage = RenderArrow(true, Brushes.Chartreuse, Pens.DarkGreen);
                arrowLeftImage = RenderArrow(false, Brushes.Red, Pens.DarkRed);
            }

            g.DrawImage(!IsInverted ? arrowRightImage : arrowLeftImage, x + 3f, y + AXIS_H - 1f);

            checkBoxRef.ParentLocation = new Point(x, y);
            checkBoxNei.ParentLocation = new Point(x, y);
        }

        static Image arrowRightImage;
        static Image arrowLeftImage;

        private static readonly Color BUTTON_PANEL_COLOR = Color.LightGray;

        /// <summary>
        /// Returns a new 10 by 10 bitmap that the caller owns. Clearing it to the panel color first
        /// means the triangle blends into the panel.
        /// </summary>
        private static Image RenderArrow(bool isRight, Brush brush, Pen pen)
        {
            Bitmap bm = new Bitmap(10, 10);
                
            using (var gr = Graphics.FromImage(bm))
            {
                gr.Clear(BUTTON_PANEL_COLOR);
                gr.SmoothingMode = SmoothingMode.HighQuality;
                Point[] points = isRight ? new[]
                {
                    new Point(0, 0), new Point(LED_DIAMETER, LED_DIAMETER / 2), new Point(0, LED_DIAMETER)
                } : new[]
                {
                    new Point(LED_DIAMETER, 0), new Point(0, LED_DIAMETER / 2), new Point(LED_DIAMETER, LED_DIAMETER)
                };

                gr.FillPolygon(brush, points);
                gr.DrawPolygon(pen, points);
            }

            return bm;
        }

        /// <summary>
        /// The hit area begins right after the handle, spans the last measured label width plus 2
        /// and covers the full box height at the box's top.
        /// </summary>
        public bool IsLabelHit(Point p, int offsetX)
        {
            Rectangle scr = ScreenRectPix;

            Rectangle tscr = LeftTrimRectangle(scr, offsetX);
            return new Rectangle(tscr.X + LEFT_HANDLE_W, tscr.Y, (int)labelSize.Width + 2, tscr.Height).Contains(p);
        }

        /// <summary>
        /// DrawLabel honours this only for unstranded tracks with details on. HandleMouseOut clears
        /// it.
        /// </summary>
        public bool LabelIsShifted { get; set; }

        /// <summary>
        /// Moves only X, to the visible left edge -offset, and keeps the width.
        /// </summary>
        private Rectangle LeftTrimRectangle(Rectangle sr, int offset)
        {
            if (offset < -sr.X)
                return new Rectangle(Math.Max(sr.X, -offset), sr.Y, sr.Width, sr.Height);
            return sr;
        }

        private int LeftTrimX(int x, int offset)
        {
            if (x < -offset)
                return Math.Max(x, -offset);
            return x;
        }

        private int RightTrimX(int right, int offset, int viewWidth)
        {
            if (right > viewWidth - offset)
                return viewWidth - offset;
            return right;
        }

        /// <summary>
        /// With no rectangle passed in, it works out the trimmed position from ScreenRectPix. A
        /// label that would pass the right edge is pulled back inside. Example: renderWidth 800,
        /// offset 0, x 700, width 150: 850 &gt; 800, so x = 800 - 150 - 0 - 1 = 649.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawLabel(GraphicsDX g, MultiMapStageAssets assets, Rectangle sr = default(Rectangle))
        {
            int renderWidth = Parent.RenderWidth;

            // Measured lazily and cached until RebuildLabel clears it.
            if (labelSize.IsEmpty)
                labelSize = g.MeasureString(DisplayName, labelFontB);

            int x;

            if (sr.IsEmpty)
            {
                Rectangle scr = ScreenRectPix;
                x = LeftTrimX(scr.X, g.TransformOffsetX) + LEFT_HANDLE_W;
                sr = new Rectangle(x, scr.Y, scr.Width, scr.Height);
            }
            else
            {
                x = sr.Left + LEFT_HANDLE_W;
            }

            int width = (int)labelSize.Width + 2;
            int height = (int)labelSize.Height;
            int labelY = LabelIsShifted && !RespectStrand && renderDetails ? sr.Y - height : sr.Y;
            
            if (x + width + g.TransformOffsetX > renderWidth)
                x = renderWidth - width - g.TransformOffsetX - 1;

            Rectangle backRect = new Rectangle(x, labelY, width, height);
            g.FillRectangle(assets.NameBackBrush, backRect);
            g.DrawRectangle(assets.NameEdgePen, backRect);
            // The brush depends on orientation. The text sits 1 pixel right of and 1 pixel above
            // the label box corner.
            g.DrawString(DisplayName, labelFontB, IsInverted ? assets.OppNameBrush : assets.DirNameBrush, x + 1, labelY - 1);
        }

        /// <summary>
        /// Lays out the strand rows, works out alphas and the detail mode, finds the visible index
        /// range and draws features in batches. It then fills detailedFeatures with the feature
        /// near the mouse, if within 5 pixels, plus every feature whose global id is pinned in the
        /// parent.
        /// </summary>
        private ILineFeature RenderFeatures(GraphicsDX g, MultiMapStageAssets assets, Rectangle screenRectangle, Point? mouseOverPos = null)
        {
            if (LineModel?.Features == null || Parent == null)
                return null;

            if (LineModel.Features.Count == 0)
                return null;

            if (RespectStrand)
            {
                // Example with top 140: axis at 156, direct row at 146, opposite row at 158, both
                // 8 pixels high. Unstranded tracks use one row below the name that reaches down to
                // the axis.
                int dirStrandY = screenRectangle.Top + STRANDED_AXIS_Y;
                DirStrandY = dirStrandY - STRANDED_FEATURE_H - 2;
                OppStrandY = dirStrandY + 2;
                FeatureHeight = STRANDED_FEATURE_H;
            }
            else
            {
                DirStrandY = screenRectangle.Top + fontHeight;
                OppStrandY = DirStrandY;
                FeatureHeight = screenRectangle.Height - AXIS_H - fontHeight;
            }

            int controlWidth = Parent.RenderWidth;
            
            zoomAlpha.ControlWidth = controlWidth;
            
            // Reset so the nearest-feature search for this frame starts fresh.
            minDistancePix = int.MaxValue;

            // Оцениваем максимальное количество фичей внутри интервала
            if (LineModel.Features != null && zoomAlpha.NumFeatures == -1)
                zoomAlpha.NumFeatures = LineModel.Features.Count;

            int defaultAlpha = zoomAlpha.CalculateAlpha(Parent.OffsetX);
            // The alpha is split by RedBlueRatio, for example 200 with ratio 0.75 gives blue 150
            // and red 50 before trimming. The results index the brush arrays.
            int blueAlpha = zoomAlpha.TrimAlpha((int) (defaultAlpha * Parent.RedBlueRatio));
            int redAlpha = zoomAlpha.TrimAlpha((int) (defaultAlpha * (1.0 - Parent.RedBlueRatio)));

            // Detail mode means fewer than one feature per 5 visible pixels, for example 100
            // features over 600 pixels gives 500 < 600. It enables mouse hit-testing, label
            // lifting and the nearest-feature search.
            renderDetails = zoomAlpha.NumFeatures * 5 < zoomAlpha.VisibleWidth(Parent.OffsetX);

            detailedFeatures.Clear();
            featureUnderMouse = null;
            FindIndexesOnScreen(LineModel.Features, g, controlWidth, out int firstFeatureIndex, out int lastFeatureIndex);

            zoomAlpha.NumFeatures = lastFeatureIndex - firstFeatureIndex + 1;
            zoomAlpha.FirstIndex = firstFeatureIndex;
            zoomAlpha.LastIndex = lastFeatureIndex;

            bool useBackingBitmap = false;
            bool redraw = false;

            if (useBackingBitmap)
            {
                useBackingBitmap = screenRectangle.Width <= MAX_BITMAP_WIDTH_PIX && screenRectangle.Width > 0;
                redraw = useBackingBitmap && (backingBitmap == null ||
                                              backingBitmap.Width / BITMAP_TOLERANCE
                                              != screenRectangle.Width / BITMAP_TOLERANCE);
            }

            IBrushDX featureBrush = assets.BlueAlphaBrushes[blueAlpha];

            if (redraw)
            {
                backingBitmap?.Dispose();

                var bitmap = g.CreateOffScreenBitmap(screenRectangle.Width, screenRectangle.Height);
                bitmap.TranslateTransform(-screenRectangle.Left, -screenRectangle.Top);
                minDistancePix = RenderScreenFeatures(bitmap, LineModel.Features, featureBrush, mouseOverPos);

                if (LineModel.MissingFeatures != null && LineModel.MissingFeatures.Count > 0)
                {
                    IBrushDX brush = assets.RedAlphaBrushes[redAlpha];
                    RenderScreenFeatures(bitmap, LineModel.MissingFeatures, brush, null);
                }

                backingBitmap = bitmap.GetBitmap();
            }

            if (useBackingBitmap)
            {
                g.DrawImage(backingBitmap,
                    new Rectangle(screenRectangle.X + LEFT_HANDLE_W, screenRectangle.Y, screenRectangle.Width - LEFT_HANDLE_W, screenRectangle.Height),
                    new Rectangle(LEFT_HANDLE_W, 0, backingBitmap.Width - LEFT_HANDLE_W, backingBitmap.Height));
            }
            else
            {
                if (backingBitmap != null)
                {
                    backingBitmap.Dispose();
                    backingBitmap = null;
                }

                // Duplicate-flagged features are batched under DuplicateLineBrush.
                minDistancePix = RenderScreenFeatures(g, LineModel.Features, featureBrush, firstFeatureIndex, lastFeatureIndex, mouseOverPos, assets.DuplicateLineBrush);

                if (LineModel.MissingFeatures != null && LineModel.MissingFeatures.Count > 0)
                {
                    IBrushDX brush = assets.RedAlphaBrushes[redAlpha];
                    // Missing features are a separate sorted list, so their visible range is
                    // searched again. With a null mouse they skip hit-testing, and minDistancePix
                    // comes back unchanged.
                    FindIndexesOnScreen(LineModel.MissingFeatures, g, controlWidth, out firstFeatureIndex, out lastFeatureIndex);
                    minDistancePix = RenderScreenFeatures(g, LineModel.MissingFeatures, brush, firstFeatureIndex, lastFeatureIndex, null, assets.DuplicateLineBrush);
                }
            }

            // A small feature whose center is within 4 pixels counts as hovered. A large feature
            // hit directly sets the distance to 0.
            if (minDistancePix < MIN_DISTANCE_FOR_HEADS)
                detailedFeatures.Add(featureUnderMouse);
            else
                featureUnderMouse = null;

            // Only VarietyLine models offer the global-id lookup. The HashSet drops a feature that
            // is both hovered and pinned.
            IDictionary<NumId, IEnumerable<ILineFeature>> dictByGlobalId = (LineModel as VarietyLine)?.FeaturesByGlobalId;

            if (dictByGlobalId != null && dictByGlobalId.Count > 0)
            {
                foreach (var ih in Parent.PinnedFeatures)
                {
                    if (dictByGlobalId.TryGetValue(ih.GlobalId, out var val))
                        foreach (ILineFeature f in val)
                            detailedFeatures.Add(f);
                }
            }

            return featureUnderMouse;
        }

        /// <summary>
        /// Draws a leader line and name from labelTopY down to each detailed feature. If
        /// RenderFeatures found no feature under the mouse, it hit-tests each name box, placed 2
        /// pixels above the box top. The first box in set iteration order that contains the mouse
        /// wins. The chosen feature is then highlighted.
        /// </summary>
        public ILineFeature RenderDetailedFeatureLabels(GraphicsDX g, MultiMapStageAssets assets, Point? mouseOverPos = null)
        {
            if (detailedFeatures.Count > 0)
            {
                int dirLabelTopY = 0;

                if (featureUnderMouse == null && mouseOverPos != null)
                {
                    dirLabelTopY = ScreenRectPix.Top - 2;
                }

                foreach (ILineFeature f in detailedFeatures)
                {
                    Rectangle r = GetFeatureScreenRect(f);
                    var centerX = r.CenterX();
                    g.DrawLine(assets.NearestFeaturePen, centerX, labelTopY, centerX, r.Top);
                    g.DrawString(f.DisplayName, labelFont, assets.DirNameBrush, centerX, labelTopY);

                    if (featureUnderMouse == null && mouseOverPos != null)
                    {
                        Size labelSize = g.MeasureString(f.DisplayName, labelFont).ToSize();
                        Rectangle backgroundRect = new Rectangle(centerX - 2, dirLabelTopY, labelSize.Width + 5, labelSize.Height + 5);

                        if (backgroundRect.Contains(mouseOverPos.Value.X, mouseOverPos.Value.Y))
                            featureUnderMouse = f;
                    }
                }

                if (featureUnderMouse != null)
                {
                    Rectangle rect = GetFeatureScreenRect(featureUnderMouse);
                    g.FillRectangle(assets.HighlightBrush, rect);
                    g.DrawRectangle(assets.NearestFeaturePen, rect);

                    // рисуем стрелки
                    if (RespectStrand)
                    {
                        // Chevrons are spaced half the feature height apart, for example height 8
                        // gives 4. Narrower features get none.
                        int legWidth = rect.Height / 2;

                        if (rect.Width >= legWidth)
                        {
                            g.PushClip(rect);
                            int fmcy = (rect.Top + rect.Bottom) / 2;
                            int fmy1 = fmcy - legWidth;
                            int fmy2 = fmcy + legWidth;

                            // Direct-strand features get ">" chevrons stepping right to left.
                            // Opposite-strand features get "<" chevrons stepping left to right.
                            // Both are clipped to the feature rectangle.
                            if ((featureUnderMouse.Flags & FeatureFlags.OppStrand) == 0)
                            {
                                {
                                    for (int z = rect.Right; z >= rect.Left; z -= legWidth)
                                    {
                                        g.DrawLine(assets.NearestFeaturePen, z, fmcy, z - legWidth, fmy1);
                                        g.DrawLine(assets.NearestFeaturePen, z, fmcy, z - legWidth, fmy2);
                                    }
                                }
                            }
                            else
                            {
                                for (int z = rect.Left; z <= rect.Right; z += legWidth)
                                {
                                    g.DrawLine(assets.NearestFeaturePen, z, fmcy, z + legWidth, fmy1);
                                    g.DrawLine(assets.NearestFeaturePen, z, fmcy, z + legWidth, fmy2);
                                }
                            }

                            g.PopClip();
                        }
                    }
                }

                return featureUnderMouse;
            }

            return null;
        }

        /// <summary>
        /// Оптимизированный поиск по списку ILineFeature
        /// </summary>
        private void FindIndexesOnScreen(IList<ILineFeature> features, GraphicsDX g, int controlWidth, out int firstFeatureIndex, out int lastFeatureIndex)
        {
            // Widens the view by one pixel on each side. With the list sorted, the left edge is
            // matched on feature Right and the right edge on feature Left.
            double leftEdge = FromScreenToModel(-g.TransformOffsetX - 1);
            double rightEdge = FromScreenToModel(controlWidth - g.TransformOffsetX + 1);

            if (!IsInverted)
            {
                firstFeatureIndex = features.BinarySearch(leftEdge, f => f.Right);
                lastFeatureIndex = features.BinarySearch(rightEdge, f => f.Left);
            }
            else
            {
                // Under inversion the screen's left edge has the larger model coordinate. This
                // search then yields the larger index, and the swap below puts the pair back in
                // order.
                firstFeatureIndex = features.BinarySearch(leftEdge, f => f.Left);
                lastFeatureIndex = features.BinarySearch(rightEdge, f => f.Right);
            }

            if (firstFeatureIndex > lastFeatureIndex)
            {
                int t = firstFeatureIndex;
                firstFeatureIndex = lastFeatureIndex;
                lastFeatureIndex = t;
            }

            // Clamped to the list. An empty list gives first 0 and last -1, so render loops run
            // zero times.
            firstFeatureIndex = Math.Max(0, firstFeatureIndex);
            lastFeatureIndex = Math.Min(features.Count - 1, lastFeatureIndex);
        }

        /// <summary>
        /// Несмещённое отображение с заданными индексами
        /// </summary>
        private int RenderScreenFeatures(
            GraphicsDX g, 
            IList<ILineFeature> features, 
            IBrushDX brush, 
            int firstFeatureIndex, 
            int lastFeatureIndex, 
            Point? mouseOverPos,
            IBrushDX duplicateBrush = null)
        {
            // Collects rectangles into reusable buffers and fills them in two calls, one per
            // brush, instead of one draw per feature. Hit-testing runs only in detail mode with a
            // mouse position. It updates the featureUnderMouse and minDistancePix fields and
            // returns the latter.
            bool detectMouse = renderDetails && mouseOverPos != null;
            int mouseX, mouseY;

            if (detectMouse)
            {
                mouseX = mouseOverPos.Value.X;
                mouseY = mouseOverPos.Value.Y;
            }
            else
            {
                mouseX = 0;
                mouseY = 0;
            }
            
            int maxNumRectangles = lastFeatureIndex - firstFeatureIndex + 1;

            // The buffers only grow. Both are sized for the worst case, where every feature in the
            // range lands in one of them.
            if (rectangleBuffer == null || maxNumRectangles > rectangleBuffer.Length)
            {
                rectangleBuffer = new Rectangle[maxNumRectangles];
                duplicateRectangleBuffer = new Rectangle[maxNumRectangles];
            }

            int numRectangles = 0;
            int numDupeRectangles = 0;

            for (int i = firstFeatureIndex; i <= lastFeatureIndex; i++)
            {
                ILineFeature f = features[i];
                bool isOpp = (f.Flags & FeatureFlags.OppStrand) != 0;

                // Unstranded tracks have equal rows, so the flag changes nothing there.
                int y = isOpp ? OppStrandY : DirStrandY;

                int x1 = FromModelToScreen(f.Left);
                int x2, xmid;
                bool isBig = false;

                bool isDuplicate = duplicateBrush != null && (f.Flags & FeatureFlags.Duplicate) != 0;

                Rectangle scrRect;

                if ((f.Flags & FeatureFlags.Point) != 0)
                {
                    xmid = x2 = x1;
                    scrRect = new Rectangle(x1, y, 1, FeatureHeight);
                }
                else
                {
                    x2 = FromModelToScreen(f.Right);
                    xmid = (x2 + x1) / 2;
                    // The +1 keeps a feature whose two ends map to the same pixel 1 pixel wide.
                    // Widths above 3 pixels count as big.
                    scrRect = new Rectangle(Math.Min(x1, x2), y, Math.Abs(x2 - x1) + 1, FeatureHeight);
                    isBig = scrRect.Width > 3;    
                }

                if (isDuplicate)
                    duplicateRectangleBuffer[numDupeRectangles++] = scrRect;
                else
                    rectangleBuffer[numRectangles++] = scrRect;

                if (detectMouse)
                {
                    // The vertical hit band runs from 1 pixel above the row to its bottom.
                    if (mouseY >= y - 1 && mouseY <= y + FeatureHeight)
                    {
                        if (isBig)
                        {
                            if (x2 > x1)
                            {
                                if (mouseX >= x1 && mouseX <= x2)
                                {
                                    // The first big feature containing the mouse ends detection
                                    // for the rest of this call.
                                    minDistancePix = 0;
                                    featureUnderMouse = f;
                                    detectMouse = false;
                                }
                            }
                            else if (mouseX >= x2 && mouseX <= x1)
                            {
                                minDistancePix = 0;
                                featureUnderMouse = f;
                                detectMouse = false;
                            }
                        }
                        else
                        {
                            // Small features compete by center distance. Example: mouse x 203 and
                            // centers 200 and 210 give 3 and 7, and the first wins.
                            int distance = Math.Abs(mouseX - xmid);

                            if (distance < minDistancePix)
                            {
                                minDistancePix = distance;
                                featureUnderMouse = f;
                            }
                        }
                    }
                }
            }

            if (numRectangles > 0)
            {
                g.Brush = brush;

                g.FillRectangles(rectangleBuffer, numRectangles);
            }

            if (numDupeRectangles > 0)
            {
                g.Brush = duplicateBrush;

                g.FillRectangles(duplicateRectangleBuffer, numDupeRectangles);
            }
            
            return minDistancePix;
        }

        /// <summary>
        /// Same geometry as RenderScreenFeatures. It relies on the strand rows and height from the
        /// last render and on the current offset and scale.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Rectangle GetFeatureScreenRect(ILineFeature f)
        {
            int y = RespectStrand && (f.Flags & FeatureFlags.OppStrand) != 0 ? OppStrandY : DirStrandY;
            int x1 = FromModelToScreen(f.Left);

            if ((f.Flags & FeatureFlags.Point) != 0)
                return new Rectangle(x1, y, 1, FeatureHeight);

            int x2 = FromModelToScreen(f.Right);
            return x2 >= x1 ? new Rectangle(x1, y, Math.Abs(x2 - x1) + 1, FeatureHeight) : new Rectangle(x2, y, Math.Abs(x2 - x1) + 1, FeatureHeight);
        }
        
        /// <summary>
        /// Renders the whole list. No duplicate brush is passed, so duplicate-flagged features
        /// share the main brush.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int RenderScreenFeatures(GraphicsDX g, IList<ILineFeature> features, IBrushDX brush, Point? mouseOverPos)
        {
            if (features == null)
                return 0;

            return RenderScreenFeatures(g, features, brush, 0, features.Count - 1, mouseOverPos);
        }

        /// <summary>
        /// Snapshot of offset, Y and zoom. SetAnimationState and SetIntermediateState cast back to
        /// ElementState and throw InvalidCastException for any other object.
        /// </summary>
        public object GetAnimationState()
        {
            return new ElementState(XOffsetUnits, ScreenY, ScaleUnits);
        }

        public void SetAnimationState(object obj)
        {
            var state = (ElementState)obj;
            XOffsetUnits = state.X;
            ScreenY = (int)state.Y;
            ScaleUnits = state.Zoom;
        }

        /// <summary>
        /// Writes _level directly so the saved ScreenY is not recomputed. The zoom is still clamped
        /// by the current MaxScale.
        /// </summary>
        public void RestoreBookmark(VarietyLineState vs)
        {
            XOffsetUnits = vs.X;
            ScreenY = (int)vs.Y;
            _level = vs.Level;
            ScaleUnits = vs.Zoom;
            IsInverted = vs.IsInverted;
            IsManuallyPlaced = true;
        }

        /// <summary>
        /// Linear interpolation: factor 0 gives the start and 1 the end, for example X from 100 to
        /// 200 at 0.25 gives 125. A component that is equal at both ends is left alone, so other
        /// changes to it survive.
        /// </summary>
        public void SetIntermediateState(object startState, object endState, double factor)
        {
            var ss = (ElementState)startState;
            var es = (ElementState)endState;

            if (ss.X != es.X)
                XOffsetUnits = ss.X + (es.X - ss.X) * factor;

            if (ss.Y != es.Y)
                ScreenY = (int)(ss.Y + (es.Y - ss.Y) * factor);

            if (ss.Zoom != es.Zoom)
                ScaleUnits = ss.Zoom + (es.Zoom - ss.Zoom) * factor;
        }

        /// <summary>
        /// Reference equality through object.Equals.
        /// </summary>
        public bool Equals(IAnimatable other)
        {
            return base.Equals(other);
        }

        public static int GetBodyWidth(int totalWidth)
        {
            return totalWidth - LEFT_HANDLE_W;
        }

        /// <summary>
        /// Fits at least 10 pixels of body. Example: width 545 and length 1000 give 500 / 1000 =
        /// 0.5, while width 50 gives max(10, 5) / 1000 = 0.01. Length must be nonzero.
        /// </summary>
        private double GetScaleToFit(int pixWidth)
        {
            return Math.Max(MIN_BODY_WIDTH, GetBodyWidth(pixWidth)) / LineModel.Length;
        }

        /// <summary>
        /// Factor that would bring the current scale to the fit scale, for example fit 0.5 over
        /// current 0.25 gives 2. It returns 1 when there is no positive length.
        /// </summary>
        public double CalculateZoomFactor(int newWidth)
        {
            double zoomRatio = 1;
            if (LineModel?.Length > 0)
                zoomRatio = GetScaleToFit(newWidth) / ScaleUnits;

            return zoomRatio;
        }

        /// <summary>
        /// Does nothing for a missing or non-positive length.
        /// </summary>
        public void ScaleToFit(int pixWidth)
        {
            if (LineModel?.Length > 0)
            {
                MaxScale = 1e7 / LineModel.Length;
                ScaleUnits = Math.Min(MaxScale, GetScaleToFit(pixWidth));
            }
        }

        /// <summary>
        /// Pixel relative to MinCoord, without offset or handle. Example: MinCoord 100, Length
        /// 1000, scale 0.5, unit 300 gives 100, or (1000 - 200) * 0.5 = 400 when inverted. The
        /// result is truncated.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int FromModelToPix(double unit)
        {
            unit -= LineModel.MinCoord;

            if (IsInverted)
                return (int)((LineModel.Length - unit) * ScaleUnits);

            return (int)(unit * ScaleUnits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double FromModelToPixSpan(double wid)
        {
            return wid * ScaleUnits;
        }

        /// <summary>
        /// Inverse of FromModelToPix, apart from truncation: inverted pixel 400 gives 1000 - 800 +
        /// 100 = 300.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double FromPixToModel(int pix)
        {
            if (IsInverted)
                return LineModel.Length - (pix / ScaleUnits) + LineModel.MinCoord;

            return (pix / ScaleUnits) + LineModel.MinCoord;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double FromPixToModelSpan(int pixSpan)
        {
            return pixSpan / ScaleUnits;
        }

        /// <summary>
        /// The offset is added in model units before mapping and the handle width after.
        /// FromScreenToModel undoes both in reverse order.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int FromModelToScreen(double unit)
        {
            return FromModelToPix(unit + XOffsetUnits) + LEFT_HANDLE_W;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double FromScreenToModel(int pix)
        {
            return FromPixToModel(pix - LEFT_HANDLE_W) - XOffsetUnits;
        }

        /// <summary>
        /// Inversion flips the sign, so content follows the drag in both orientations. Example:
        /// scale 0.5 and 10 pixels give 20 units, and the content moves 10 pixels right either way.
        /// </summary>
        public void ShiftHorizontallyByPixels(int nPixels)
        {
            double unitOffset = FromPixToModelSpan(nPixels);
            XOffsetUnits += IsInverted ? -unitOffset : unitOffset;
        }

        /// <summary>
        /// Moves only ScreenY; Level keeps its old value.
        /// </summary>
        public void ShiftVertically(int nPixels)
        {
            ScreenY += nPixels;
        }

        public void ShiftBy(int xPix, int yPix)
        {
            ShiftHorizontallyByPixels(xPix);
            ScreenY += yPix;
        }

        public string GenerateToolTip(Point adjPoint)
        {
            if (checkBoxRef.ScreenRect.Contains(adjPoint))
                return "Connect to reference";

            if (checkBoxNei.ScreenRect.Contains(adjPoint))
                return "Connect to neigbours below";

            // Falls back to the model coordinate under the cursor, plus 1 for the BP_DU unit,
            // formatted with "N0", which rounds to a whole number with group separators.
            return (FromScreenToModel(adjPoint.X) + (LineModel.DistanceUnit == DistanceUnitTypes.BP_DU ? 1 : 0)).ToString("N0");
        }

        private readonly HashSet<ILineFeature> detailedFeatures;
        private bool renderDetails;

        public void ResetOffset()
        {
            XOffsetUnits = 0;
        }

        private ILineFeature featureUnderMouse;

        /// <summary>
        /// Returns false outside the box and true inside. It updates checkbox highlights, and in
        /// detail mode it runs FindNearestFeature, which records nearestFeatureIndex.
        /// </summary>
        public bool HandleMouseOver(Point p)
        {
            if (!ScreenRectPix.Contains(p))
                return false;

            if (checkBoxRef.ScreenRect.Contains(p))
                checkBoxRef.Highlight();
            else
                checkBoxRef.UnHighlight();

            if (checkBoxNei.ScreenRect.Contains(p))
                checkBoxNei.Highlight();
            else
                checkBoxNei.UnHighlight();

            if (renderDetails)
            {
                FindNearestFeature(FromScreenToModel(p.X));
                return true;
            }

            return true;
        }

        int minDistancePix = int.MaxValue;
        int nearestFeatureIndex;

        /// <summary>
        /// Scans from FirstIndex up to but not including LastIndex. It stops once the distance to
        /// feature Left stops shrinking, which relies on features being sorted by Left. Example:
        /// coordinate 50 and lefts 10, 40, 60 give 40, 10, then 10 &gt;= 10, so it stops at index
        /// 1. Ties keep the earlier feature. It returns null for an empty range.
        /// </summary>
        [CanBeNull]
        public ILineFeature FindNearestFeature(double modelCoord)
        {
            double mindist = double.MaxValue;
            nearestFeatureIndex = -1;

            for (int i = zoomAlpha.FirstIndex; i < zoomAlpha.LastIndex; i++)
            {
                double d = Math.Abs(modelCoord - LineModel.Features[i].Left);

                if (d >= mindist)
                    break;

                nearestFeatureIndex = i;
                mindist = d;
            }

            if (nearestFeatureIndex >= 0)
                return LineModel.Features[nearestFeatureIndex];

            return null;
        }

        public void HandleMouseOut(Point p)
        {
            checkBoxRef.UnHighlight();
            checkBoxNei.UnHighlight();
            // Mouse-out also drops the lifted label position.
            LabelIsShifted = false;
        }

        /// <summary>
        /// Only the left button counts. The new state is the negation of the model's current flag
        /// and is handed to the controller; the element changes nothing itself. Toggling on the
        /// reference line applies to all lines. It returns true when a checkbox took the click.
        /// </summary>
        public bool HandleMouseClick(Point p, MouseButtons buttons)
        {
            if (buttons != MouseButtons.Left)
                return false;

            var parentController = Parent?.ParentController as IMultiMapController;

            if (checkBoxRef.HandleClick(p))
            {
                bool checkState = !(LineModel.EnableConnectors);

                if (Equals(LineModel, Parent?.ReferenceLine))
                    parentController?.EnableAllConnectors(checkState);
                else
                    parentController?.EnableConnectors(LineModel, checkState);

                return true;
            }

            if (checkBoxNei.HandleClick(p))
            {
                parentController?.EnableNeighborConnectors(LineModel, !LineModel.EnableNeighborConnectors);

                return true;
            }

            return false;
        }

        public void ResetZoomSpan()
        {
            ZoomHighlightSpan = new IntervalD(LineModel.MinCoord, LineModel.MinCoord + LineModel.Length);
        }

        /// <param name="set">Активные коннекторы</param>
        /// <param name="refLineElement"></param>
        public void AdjustSizeAndPlacement(ConnectorSet set, LineElement refLineElement)
        {
            double thisPos = 0;
            double refPos = 0;
            var cPair = set.GetCoreIntervals(refLineElement.LineModel, LineModel);
            bool adjusted = false;

            if (cPair.IsValid)
            {
                int refPosX = refLineElement.FromModelToScreen(cPair.FromCore.Left);
                int delta = Math.Abs(refLineElement.FromModelToScreen(cPair.FromCore.Right) - refPosX);

                if (delta > 0)
                {
                    ScaleUnits = (delta / cPair.ToCore.Length);
                    adjusted = true;
                }

                // The inverted side anchors on End, because that end is leftmost on screen.
                thisPos = IsInverted ? cPair.ToCore.End : cPair.ToCore.Start;
                refPos = refLineElement.IsInverted ? cPair.FromCore.End : cPair.FromCore.Start;
            }

            if (!adjusted)
                ScaleUnits = Parent.RenderWidth / LineModel.Length / 2;

            // With no connectors, model position 0, or the core start, goes to the handle edge.
            int pixel = set.Connectors.Count > 0 ? refLineElement.FromModelToScreen(refPos) : LEFT_HANDLE_W;
            PlaceUnitAtPix(pixel, thisPos);
        }

        /// <summary>
        /// Multiplies the scale and shifts the offset so that unit keeps its screen pixel. Example:
        /// MinCoord 0, offset 0, unit 100, scale from 1 to 2: the shift is 100 pixels and the
        /// offset becomes -50, so unit 100 still maps to pixel 100. The int cast can drift by up to
        /// a pixel.
        /// </summary>
        public void ZoomAroundUnit(double unit, double zoomFactor)
        {
            double prevZoom = ScaleUnits;
            ScaleUnits *= zoomFactor;
            unit -= LineModel.MinCoord;
            int shiftFactor = IsInverted ? (int)((LineModel.Length - unit - XOffsetUnits) * (-ScaleUnits + prevZoom)) : (int)((unit + XOffsetUnits) * (ScaleUnits - prevZoom));
            XOffsetUnits -= shiftFactor / ScaleUnits;
        }

        /// <summary>
        /// Sets the offset so unit lands on screen pixel pix. Example: pix 245, unit 300, MinCoord
        /// 0, scale 0.5: the unit's pixel is 150, the difference 50 pixels is 100 units, so the
        /// offset is 100, and FromModelToScreen(300) = 400 * 0.5 + 45 = 245.
        /// </summary>
        public void PlaceUnitAtPix(int pix, double unit)
        {
            pix -= LEFT_HANDLE_W;
            int pixelOfInterest = FromModelToPix(unit);
            int pixelOfLeftHandle = 0;
            int deltaPixels = pixelOfInterest - pixelOfLeftHandle;
            double deltaUnits = FromPixToModelSpan(pix - deltaPixels);
            XOffsetUnits = IsInverted ? -deltaUnits : deltaUnits;
        }

        public void DisposeBackingBitmap()
        {
            if (backingBitmap != null)
            {
                backingBitmap.Dispose();
                backingBitmap = null;
            }
        }

        /// <summary>
        /// Releases only the backing bitmap. The static arrow images and fonts are shared by every
        /// element.
        /// </summary>
        public void Dispose()
        {
            DisposeBackingBitmap();
        }

        /// <summary>
        /// Shared by every element and set by the first Render that runs.
        /// </summary>
        private static int fontHeight = 0;

        SizeF labelSize = SizeF.Empty;

        /// <summary>
        /// The bold-named font is used for track names and their measurements, the other for
        /// feature names.
        /// </summary>
        private static readonly Font labelFontB = new Font("Verdana", 11);
        private static readonly Font labelFont = new Font("Verdana", 10);
    }
}
