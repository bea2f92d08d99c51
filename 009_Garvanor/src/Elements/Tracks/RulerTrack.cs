/*
 * Draws a vertical ruler for a map, made of an axis line, tick marks and labels whose spacing
 * follows the current zoom, and an overlay for the selected region with a direction arrow. The
 * selection is held twice: SelectedRegion as doubles for drawing and SelectedSeqRegion as integers
 * for sequence positions, and SetSelectedRegion and SetSelectedSeqRegion keep the two in step.
 * Render recomputes rectSelection from SelectedRegion, and the mouse handlers and balloon logic
 * then hit-test against that last painted rectangle. Hovering shows a balloon that reports the
 * parent Plate's shift-selection, a Ctrl-held selection, the selection under the pointer or the
 * pointer position, and clicking inside the selection opens ExtractSeqForm.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;
using TorleNex.Menu;
using Garvanor.Controls;
using Garvanor.Controls.Collapse;
using Garvanor.Forms;
using Garvanor.IoC;
using Garvanor.Tracks;
using static System.Windows.Forms.Cursors;
using static Qualara.GUI.GraphUtil;
using static LandaNor.Balloon.BalloonExtensions;
using static NorveRel.CommonModels.ModelUtils;


namespace Garvanor.Elements.Tracks {
    using Balloon = LandaNor.Balloon.Balloon;

    [DefaultWidth(RulerW)]
    public class RulerTrack : Track {

        #region fields

        /// <summary>
        /// Pens and brushes are static, so every RulerTrack shares the same drawing objects.
        /// </summary>
        private static readonly Pen penAxis = new Pen(Color.Black, 2);
        /// <summary>
        /// Edge colour for the arrow of a forward (IsDir) selection; the next pen is for reverse
        /// selections.
        /// </summary>
        private static readonly Pen penSelectionEdgePos = new Pen(Color.FromArgb(200, 0, 180, 0));
        private static readonly Pen penSelectionEdgeNeg = new Pen(Color.FromArgb(200, 200, 0, 0));
        private static readonly Brush brushSelection = new SolidBrush(Color.FromArgb(150, Color.Bisque));
        public const int TRACK_ORDER_NO = -100;

        private const int RulerW = 55;
        private const int AxisX = 2;
        /// <summary>
        /// Measured once, on the first Render that finds it unset, and then reused by every ruler
        /// instance.
        /// </summary>
        private static float textHeight;
        /// <summary>
        /// Selection in model coordinates. It may be null, and drawing code checks it before use.
        /// </summary>
        public IntervalD SelectedRegion;
        /// <summary>
        /// Integer form of the selection, used for balloons and sequence extraction.
        /// ClearRegionSelection nulls it together with SelectedRegion.
        /// </summary>
        public Interval SelectedSeqRegion;
        /// <summary>
        /// Screen rectangle of the selection as last drawn. Only DrawSelectionRegion and
        /// ClearRegionSelection change it, so hit tests use the previous paint's geometry.
        /// </summary>
        private Rectangle rectSelection;
        public Rectangle SelectionRect => rectSelection;
        private bool prevScreenSelectedRectangleNeedToBeFlash;

        /// <summary>
        /// One-shot flag: the getter returns true at most once after being set, then resets itself,
        /// so a single read in SetSelectedRegion consumes it.
        /// </summary>
        public bool PrevScreenSelectedRectangleNeedToBeFlash {
            private get {
                if (prevScreenSelectedRectangleNeedToBeFlash) {
                    prevScreenSelectedRectangleNeedToBeFlash = false;
                    return true;
                }

                return false;
            }
            set => prevScreenSelectedRectangleNeedToBeFlash = value;
        }
        /// <summary>
        /// Area invalidated for the previous selection. It is unioned into the next invalidation so
        /// the old overlay is erased.
        /// </summary>
        private Rectangle previousScreenSelectedRectangle;

        #endregion

        #region props
        private LowLevelLog Log { get; set; }
        #endregion

        #region ctors

        /// <summary>
        /// Throws when model is null. It then wires the hover, leave and left-click handlers and
        /// resolves the log from the Hades container.
        /// </summary>
        public RulerTrack(RectangleF rect, RulerTrackModel model) :
            base(rect) {
            Model = model ?? throw new ArgumentNullException(nameof(model));
            Name = model.Name;
            Width = RulerW;
            HitType = HitTypes.AllHits;

            MouseOvers += RulerTrack_MouseOvers;
            MouseLeaves += RulerTrack_MouseLeaves;
            LeftClick += RulerTrackLeftClick;

            Log = Hades.Get<LowLevelLog>();
        }

        #endregion

        #region methods
        /// <summary>
        /// logicalScaleY is pixels per model unit: for example, a height of 1000 and a length of
        /// 50000 give 0.02. Render uses it to space the ticks.
        /// </summary>
        public void SetMapModel([NotNull] MapModel mapModel) {
            if (mapModel == null) {
                throw new ArgumentNullException(nameof(mapModel));
            }

            Model.MapModel = mapModel;
            logicalScaleY = (RectInParent.Height / mapModel.Length);
        }

        /// <summary>
        /// The checks run in order of precedence: a non-empty shift rectangle on the Plate, then a
        /// valid sequence selection while Ctrl is held, then the pointer inside the drawn selection
        /// on a map that can have sequence. Otherwise it resets the cursor and shows the position
        /// under the pointer.
        /// </summary>
        public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null) {
            Plate plate = Parent as Plate;
            if (plate != null) {
                if (!plate.RectShiftSelect.IsEmpty) {
                    return mouseLocation.CreateMessageBalloon(new MessageBalloonDto {
                        Message = GetMessageForSelection(mouseLocation.Y, plate.RectShiftSelect)
                    }, balloon);
                }
            }
            if (plate != null && SelectedSeqRegion != null && SelectedSeqRegion.IsValid && (Control.ModifierKeys & Keys.Control) > 0) {
                return mouseLocation.CreateMessageBalloon(new MessageBalloonDto {
                    Message = GetMessageForSelection(mouseLocation.Y, SelectedSeqRegion)
                }, balloon);
            }

            if (rectSelection.Contains(mouseLocation)
                && Model.MapModel.CanHaveSequence
                && plate != null
                && SelectedSeqRegion != null) {
                return CreateHorizontalViewSelectionBalloon(mouseLocation, balloon,
                    string.IsNullOrEmpty(plate.MapSetName) ? "Loading..." : plate.MapSetName, 
                    SelectedSeqRegion);
            }
            DrawingControl.Cursor = Default;
            return mouseLocation.CreateMessageBalloon(new MessageBalloonDto {
                Message = GetCursorLocationText(mouseLocation.Y)
            }, balloon);
        }
        /// <summary>
        /// Converts the rectangle's top and bottom edges to model coordinates and truncates them to
        /// integers before sizing.
        /// </summary>
        private string GetMessageForSelection(int y, Rectangle rect) {
            return GetMessageForSelection(y, new Interval((int)FromScreenToModelY(rect.Top), (int)FromScreenToModelY(rect.Bottom)));
        }
        private string GetMessageForSelection(int y, IInterval iv) {
            // The size counts both ends: Left 100 and Right 199 report a size of 100.
            return GetCursorLocationText(y, true) + "\nSize: " + GetLocationText(iv.Right - iv.Left +1, Model.MapModel.DistanceUnitType, false);
        }

        public Balloon CreateHorizontalViewSelectionBalloon(Point mouseLocation,
            Balloon balloon, string title, Interval region) {

            string messsage = null;
            if (region != null) {
                // Positions are shown 1-based, so Start 0 and End 99 read "1 --> 100".
                messsage = $"{region.Start + 1:N0} --> {region.End + 1:N0}" +
                           $"\nSize: {GetLocationText(region.Length, Model.MapModel.DistanceUnitType, false)}" +
                           "\nClick arrow to view nucleotides." +
                           "\nCtrl & Drag to select specific region.";
            }
            return mouseLocation.CreateMessageBalloon(
                new MessageBalloonDto {
                    Title = title,
                    Message = messsage
                },
                balloon);
        }

        /// <summary>
        /// The model position is clamped to MinCoord..MaxCoord, with both bounds truncated to
        /// integers first. Without a map model it returns "Loading...".
        /// </summary>
        private string GetCursorLocationText(int y, bool useIndent = false) {
            if (Model != null && Model.MapModel != null) {
                string indent = useIndent ? " Pos: " : "";
                double z = FromScreenToModelY(y);
                z = Math.Max(z, (int)Model.MapModel.MinCoord);
                z = Math.Min(z, (int)Model.MapModel.MaxCoord);

                // Bp readouts are floored to the base under the mouse, whole units as the ruler's
                // ticks; other units are left as they are.
                if (Model.MapModel.DistanceUnitType == DistanceUnitTypes.BP_DU) {
                    z = Math.Floor(z);
                }

                return indent + GetLocationText(z, Model.MapModel.DistanceUnitType, true);
            }

            return "Loading...";
        }
        public override void CreateLowResElements() { }
        /// <summary>
        /// Acts only inside the last drawn selection on a map that can have sequence. When a
        /// DrawingControl exists, the form is owned by that control's form.
        /// </summary>
        private void RulerTrackLeftClick(object sender, MouseEventArgs args) {
            if (rectSelection.Contains(args.Location)
                && Model.MapModel.CanHaveSequence) {
                Cursor.Current = WaitCursor;
                IMapItem mapItem = null;
                Plate kind = Parent as Plate;
                if (kind != null) {
                    mapItem = kind.MapItem;
                }
                // When Parent is not a Plate, the groups are passed as null, like mapItem.
                ExtractSeqForm extractSeqForm = new ExtractSeqForm(Model.MapModel.MapId, this, mapItem, kind?.Groups);
                if (DrawingControl != null) {
                    extractSeqForm.Show(DrawingControl.FindForm());
                } else {
                    extractSeqForm.Show();
                }
            }
        }
        /// <summary>
        /// Shows the hand only when neither Ctrl nor Shift is held. The cursor returns to Default
        /// on leave, or when CreateBalloon falls through to the position readout.
        /// </summary>
        private void RulerTrack_MouseOvers(object sender, MouseEventArgs args) {
            if (rectSelection.Contains(args.Location)
                && Model.MapModel.CanHaveSequence
                && ((Control.ModifierKeys & Keys.Control) == 0)
                && ((Control.ModifierKeys & Keys.Shift) == 0) ) {
                DrawingControl.Cursor = Hand;
            }
        }
        private void RulerTrack_MouseLeaves(object sender, EventArgs e) {
            if (DrawingControl != null) {
                DrawingControl.Cursor = Default;
            }
        }

        /// <summary>
        /// Nothing is invalidated here, so the overlay disappears at the next paint.
        /// </summary>
        public void ClearRegionSelection() {
            rectSelection = Rectangle.Empty;
            SelectedRegion = null;
            SelectedSeqRegion = null;
        }

        /// <summary>
        /// Passing no rectangle means the track's ScreenRect is used. With IsInverted the Right end
        /// maps to the top edge. The width leaves ArrowStemWidth pixels free at the right.
        /// SelectedRegion must be non-null.
        /// </summary>
        private Rectangle ScreenSelectionRectangle(Rectangle sr = default(Rectangle)) {
            if (sr == default(Rectangle)) {
                sr = ScreenRect;
            }

            int top = (int)FromModelToScreenY(IsInverted ? (float)SelectedRegion.Right : (float)SelectedRegion.Left);
            Rectangle show = new Rectangle(sr.X, top, 
                sr.Width - ArrowStemWidth, 
                (int)FromModelToScreenY(IsInverted 
                                        ? (float)SelectedRegion.Left 
                                        :  (float)SelectedRegion.Right) - top);
            // Keeps very short selections visible. For example, if the ends map to y 40 and 40.5,
            // the truncated height is 0 and is raised to 2.
            if (show.Height < 2) {
                show.Height = 2;
            }
            return show;
        }
        /// <summary>
        /// Sets rectSelection as a side effect, which later hit tests rely on. The arrow points
        /// down on screen for a forward selection on a normal track or a reverse one on an inverted
        /// track. Its colour depends on IsDir alone.
        /// </summary>
        private void DrawSelectionRegion(Graphics gr, Rectangle sr) {
            if (SelectedRegion != null && SelectedRegion.IsValid) {
                rectSelection = ScreenSelectionRectangle(sr);
                gr.DrawFilledRectangle(Pens.DarkOrange, brushSelection, rectSelection);
                if (Model.MapModel.CanHaveSequence) {
                    Point[] pf;
                    if ((SelectedRegion.IsDir && !IsInverted) 
                         || (!SelectedRegion.IsDir && IsInverted)) {
                        pf = BuildArrowDown();
                    } else {
                        pf = BuildArrowUp();
                    }

                    if (SelectedRegion.IsDir) {
                        gr.FillPolygon(Brushes.LightGreen, pf);
                        gr.DrawPolygon(penSelectionEdgePos, pf);
                    } else {
                        gr.FillPolygon(Brushes.LightCoral, pf);
                        gr.DrawPolygon(penSelectionEdgeNeg, pf);
                    }
                }
            }
        }
        /// <summary>
        /// The arrow lies inside the right end of rectSelection. It is ArrowStemWidth + 2 *
        /// ArrowIndent = 16 px wide and ends ArrowRightPad px from the right edge.
        /// </summary>
        private const int ArrowIndent = 3;
        private const int ArrowHeadHeight = 5;
        private const int ArrowStemWidth = 10;
        private const int ArrowRightPad = 2;
        #region arrow down
        /// <summary>
        /// Builds a seven-point polygon with its tip at the bottom centre, a head ArrowHeadHeight
        /// tall and a stem reaching the top. For example, with rectSelection.Right = 50 the values
        /// are left 32, right 48, ileft 35, iright 45 and middle 40. arrowTop is clamped to top
        /// when the selection is shorter than the head.
        /// </summary>
        private Point[] BuildArrowDown() {
            int left = rectSelection.Right - ArrowStemWidth - 2 * ArrowIndent - ArrowRightPad;
            int right = rectSelection.Right - ArrowRightPad;

            int ileft = left + ArrowIndent;
            int middle = (left + right) / 2;
            int iright = right - ArrowIndent;
            int bottom = rectSelection.Bottom;
            int top = rectSelection.Top;
            int arrowTop = Math.Max(bottom - ArrowHeadHeight, top);

            return new[] {
                new Point(middle, bottom),
                new Point(right, arrowTop),
                new Point(iright, arrowTop),
                new Point(iright, top),
                new Point(ileft, top),
                new Point(ileft, arrowTop),
                new Point(left, arrowTop)
            };
        }

        #endregion


        #region arrow up

        /// <summary>
        /// Mirror of BuildArrowDown, with the tip at the top centre and arrowTop clamped to bottom.
        /// </summary>
        private Point[] BuildArrowUp() {
            int left = rectSelection.Right - ArrowStemWidth - 2 * ArrowIndent - ArrowRightPad;
            int right = rectSelection.Right - ArrowRightPad;

            int ileft = left + ArrowIndent;
            int middle = (left + right) / 2;
            int iright = right - ArrowIndent;
            int top = rectSelection.Top;
            int bottom = rectSelection.Bottom;
            int arrowTop = Math.Min(top + ArrowHeadHeight, bottom);

            return new[] {
                new Point(middle, top),
                new Point(right, arrowTop),
                new Point(iright, arrowTop),
                new Point(iright, bottom),
                new Point(ileft, bottom),
                new Point(ileft, arrowTop),
                new Point(left, arrowTop)
            };
        }
        #endregion

        /// <summary>
        /// Unlike SetSelectedRegion, this does no trimming to the map bounds. It invalidates the
        /// whole track rather than just the selection area.
        /// </summary>
        public void SetSelectedSeqRegion([NotNull]Interval seqRange) {
            SelectedSeqRegion = seqRange;
            SelectedRegion = new IntervalD(seqRange.Start, seqRange.End);
            MainForm.SetStatusText("Selection size: " + SelectedSeqRegion.Length.ToString("N0"));
            Invalidate();
        }

        /// <summary>
        /// Returns without change when there is no map model. The range is copied into a new
        /// IntervalD before TrimSelectedRegion adjusts it, and the integer copy truncates both
        /// ends.
        /// </summary>
        public void SetSelectedRegion([NotNull] IntervalD range) {
            if (Model?.MapModel == null)
            {
                return;
            }

            SelectedRegion = new IntervalD(range.Start, range.End);
            SelectedSeqRegion = new Interval((int)range.Start, (int)range.End);

            TrimSelectedRegion();            

            if (DrawingControl != null) {
                Rectangle show = ScreenSelectionRectangle();
                // Inflated by one pixel so the orange outline drawn on the rectangle's edge is
                // repainted too.
                show.Inflate(1, 1);

                // When the flag was set, the old area is stretched from the parent's top (not
                // below 0) down by the control's full height, so the whole column repaints once.
                if (PrevScreenSelectedRectangleNeedToBeFlash) {
                    previousScreenSelectedRectangle = new Rectangle(
                        previousScreenSelectedRectangle.X,
                        Math.Max((int)Parent.RectInParent.Y, 0),
                        previousScreenSelectedRectangle.Width,
                        DrawingControl.Height
                        );
                }
                
                DrawingControl.Invalidate(Rectangle.Union(show, previousScreenSelectedRectangle));
                previousScreenSelectedRectangle = show;
            }
        }

        /// <summary>
        /// Returns early when the paint clip misses the track. The text and smoothing modes are
        /// switched only for the scope of the using blocks.
        /// </summary>
        public override void Render(PaintEventArgs args) {
            Graphics gr = args.Graphics;
            Rectangle sr = ScreenRect.SafeRectV();
            if (!args.ClipRectangle.IntersectsWith(sr)) {
                return;
            }
            using (gr.TemporarilySwitchTo(TextRenderingHint.ClearTypeGridFit))
            using (gr.TemporarilySwitchTo(SmoothingMode.HighSpeed)) {
                #region draw the elements
                if (Model != null && Model.MapModel != null && Model.MapModel.Length > 0) {

                    RectangleF test =
                        RectangleF.Intersect(gr.ClipBounds, (RectangleF)sr);
                    // This return, and the one for a short track below, also skip base.Render.
                    if (test.Height <= 0) {
                        return;
                    }

                    DrawSelectionRegion(gr, sr);


                    #region draw ruler
                                      

                    int textIndent = sr.Left + 2;
                    int lineRight = textIndent + 3;
                    int showLeft = textIndent + 5;
                    int topY = sr.Top;
                    int bottomY = sr.Bottom;
                    gr.DrawLine(penAxis, textIndent, topY, textIndent, bottomY);

                    if (textHeight <= 0) {
                        textHeight = gr.MeasureString("XXX", Globals.FontLabel).Height;
                    }
                    float halfTextHeight = textHeight / 2;
                    // Skips the ticks when the track is shorter than two text heights. For
                    // example, with a text height of 12 a height of 23 gives 0.
                    if ((int)(sr.Height / 2f / textHeight) <= 0) {
                        return;
                    }

                    bool wholeUnits = Model.MapModel.DistanceUnitType == DistanceUnitTypes.BP_DU;
                    // Aims for about five text heights between labels. With a text height of 12
                    // and a combined scale of 0.02 px per unit, the raw step is 60 / 0.02 = 3000
                    // before ClosestHumanNumber adjusts it. Base-pair steps are never below 1.
                    double tickStep = textHeight * 5 / (logicalScaleY * ScaleY * ParentScaleY);
                    if (wholeUnits && tickStep < 1) {
                        tickStep = 1;
                    }
                    tickStep = ClosestHumanNumber(tickStep);
                    Func<double, string> formatTick = GetTickMarkFormatter(tickStep, wholeUnits);

                    // Gets the visible model range from the clip and swaps it on inverted tracks
                    // so that fromY is not greater than toY.
                    double fromY = FromScreenToModelY((int)test.Top);
                    double toY = FromScreenToModelY((int)test.Bottom);
                    if (IsInverted) {
                        double swap = fromY;
                        fromY = toY;
                        toY = swap;
                    }
                    toY = Math.Min(toY, Model.MapModel.MaxCoord);
                    // Snaps the start down to a multiple of the step. In base pairs it moves one
                    // unit lower, so the +1 in the labels lands on round 1-based numbers. For
                    // example, with a step of 1000 and fromY 2345, it gives 1999, labelled "2000".
                    fromY = Math.Floor(fromY / tickStep) * tickStep;
                    if (wholeUnits) {
                        fromY--;
                    }

                    for (double tick = fromY; tick <= toY; tick += tickStep) {
                        // Ticks below MinCoord are drawn at MinCoord. For example, a tick at -1
                        // with MinCoord 0 is drawn at 0 and labelled 1 in base pairs.
                        double pos = Math.Max(tick, Model.MapModel.MinCoord);
                        float y = (float)FromModelToScreenYd(pos);
                        gr.DrawLine(Pens.Black, textIndent, y, lineRight, y);
                        string label = formatTick(wholeUnits ? pos + 1 : pos);
                        gr.DrawString(label, Globals.FontRuler, Brushes.Black, showLeft, y - halfTextHeight);
                    }

                    #endregion
                }

                base.Render(args);
                #endregion
            }
        }

        /// <summary>
        /// Returns no menu items, so the ruler has no context menu of its own.
        /// </summary>
        public override IEnumerable<ICrsMenuItem> GetMenuItems(Point mouseScreenPoint) {
            return null;
        }
        protected override void InvertElements() { }



        /// <summary>
        /// Clamps the selection to MinCoord (0 when the map is missing) and MaxCoord (skipped when
        /// missing). For a forward selection Start is the low end; for a reverse one End is. Both
        /// SelectedRegion and SelectedSeqRegion must be non-null.
        /// </summary>
        public void TrimSelectedRegion() {
            double left = Model?.MapModel?.MinCoord ?? 0;
            double? rite = Model?.MapModel?.MaxCoord;
            if (SelectedRegion.IsDir) {
                if (SelectedRegion.Start < left) {
                    SelectedRegion.Start = left;
                    SelectedSeqRegion.Start = (int)left;
                }

                if (rite.HasValue && SelectedRegion.End > rite.Value) {
                    SelectedRegion.End = rite.Value;
                    SelectedSeqRegion.End = (int) rite.Value;
                }
            } else {
                if (SelectedRegion.End < left) {
                    SelectedRegion.End = left;
                    SelectedSeqRegion.End = (int)left;
                }

                if (rite.HasValue && SelectedRegion.Start > rite.Value) {
                    SelectedRegion.Start = rite.Value;
                    SelectedSeqRegion.Start = (int)rite.Value;
                }
            }
        }
        #endregion
    }
}
