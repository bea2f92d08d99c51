/*
 * Hosts a GraphicsDX drawing surface inside a scrollable DevExpress panel and paints a vertical
 * ruler in model coordinates on it. Each Render event draws the ruler line between the top and
 * bottom paddings. It then draws labelled ticks PITCH_Y pixels apart from rulerStart to rulerEnd,
 * placed through ModelToScreenY. Changing a padding calls ResizeMaps outside design mode, and a
 * size change calls ResizeMaps and invalidates the surface so it is repainted. Maps are kept in a
 * LinkedDictionary keyed by NumId.
 */
#region using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using TorleNex.GraphicsDX;
using DevExpress.XtraEditors;
using log4net;
using Garvanor.IoC;
using Garvanor.Tracks;
using Garvanor.Tracks.Bed;
using Qualara.GUI;

#endregion

namespace Garvanor.Controls.BirdEye
{
    #region BirdEyeMapsControl

    [Description("Displays a list of BirdEyeMapControls")]
    public class BirdEyeMapsControlDx : XtraScrollableControl
    {
        #region user constants

        /// <summary>
        /// Horizontal layout in pixels; RULER_X is the x position of the vertical ruler line.
        /// </summary>
        private const int LEFT_PADDING = 40;
        private const int RULER_X = 10;
        private const int RIGHT_PADDING = 20;

        /// <summary>
        /// Default vertical paddings, also reported as the designer defaults of TopPadding and
        /// BottomPadding.
        /// </summary>
        private const int TOP_PADDING = 25;
        private const int BOTTOM_PADDING = 15;

        private const int MIN_CHROM_W = 30;
        private const int MAX_CHROM_W = 85;

        #endregion

        #region fields

        private readonly LinkedDictionary<NumId,
                                          BirdEyeMapDx>
        birdEyeMaps;

        private int halfMaxNameWidth;

        private bool resizeNeeded;

        /// <summary>
        /// Start of the model range the ruler covers; rulerEnd also chooses the label unit.
        /// </summary>
        private double rulerStart;

        private double rulerEnd;

        private BirdEyeMapDx lastClickedMap;

        private BirdEyeMapDx mapUnderMouse;

        private bool handleEvents;

        #endregion

        #region properties

        [Description(
            "Fires when maps are selected or de-selected in the control")]
        public event EventHandler SelectionChanged;

        [Description(
            "If false, allows only a single map to be selected.")]
        [DefaultValue(true)]
        public bool MultiSelect { get; set; }

        [Description(
            "If true, displays a rectangle around the map under the mouse.")]
        [DefaultValue(false)]
        public bool TrackMouseHighlight { get; set; }

        [Description(
            "If false, will not draw the highlighted rectangle around the current map.")]
        [DefaultValue(true)]
        public bool DisplayMapHighlight { get; set; }

        [Description(
            "Extra space between the top edge of the maps and the top edge of the control.")]
        [DefaultValue(TOP_PADDING)]
        public int TopPadding
        {
            get => _topPadding;
            set
            {
                // Only an actual change triggers a relayout, and ResizeMaps is not called while in
                // the designer.
                if (_topPadding != value)
                {
                    _topPadding = value;
                    if (!GuiUtils.IsDesignMode(this))
                        ResizeMaps();
                }
            }
        }

        [Description(
            "Extra space between the bottom edge of the maps and the bottom edge of the control.")]
        [DefaultValue(BOTTOM_PADDING)]
        public int BottomPadding
        {
            get => _bottomPadding;
            set
            {
                if (_bottomPadding != value)
                {
                    _bottomPadding = value;
                    if (!GuiUtils.IsDesignMode(this))
                        ResizeMaps();
                }
            }
        }

        [Description(
            "All the maps")]
        public IList<BirdEyeMapDx> AllMaps =>
            birdEyeMaps.Values.ToList();

        private int _topPadding = TOP_PADDING;

        private int _bottomPadding = BOTTOM_PADDING;

        #endregion

        #region ctors and core methods

        /// <summary>
        /// Sets the same defaults the properties declare and hooks the surface's Render event;
        /// resizeNeeded starts true.
        /// </summary>
        public BirdEyeMapsControlDx()
        {
            InitializeComponent();

            birdEyeMaps = new LinkedDictionary<NumId,
                BirdEyeMapDx>();

            resizeNeeded = true;
            MultiSelect = true;
            TrackMouseHighlight = false;
            handleEvents = true;
            DisplayMapHighlight = true;

            // All painting of the control goes through this handler.
            graphicsDXControl.Render += graphicsDxControl_Render;
            Disposed += BirdEyeMapsControlDx_Disposed;
        }

        #endregion

        #region resize

        private void ResizeMaps()
        {
            if (birdEyeMaps != null)
            {
                int count
                    = birdEyeMaps.Count;
            }
        }

        #endregion

        #region drawing

        /// <summary>
        /// Draws the ruler on each repaint; the pen and brush are created from the render surface
        /// on the first call and reused afterwards.
        /// </summary>
        private void graphicsDxControl_Render(object sender,
                                              GraphicsDX e)
        {
            if (rulerPen == null)
            {
                rulerPen = e.CreatePen(Color.Black,
                                       1.0F);
                rulerBrush = e.CreateBrush(Color.Black);
            }

            e.BeginDraw(
                false);

            // The ruler line is skipped when the paddings leave no vertical room.
            if (Height - _bottomPadding - _topPadding > 0)
                e.DrawLine(rulerPen,
                           RULER_X,
                           TopPadding,
                           RULER_X,
                           Height - BottomPadding);

            // Model distance covered by one PITCH_Y step; with scaleY at its initial 1, ticks fall
            // every 20 units.
            var p = PITCH_Y / scaleY;

            // Labels are scaled by rulerEnd: below 1000 they show raw values with two decimals,
            // below 1,000,000 they show thousands with a K suffix, and otherwise whole millions
            // with M. For example, 45,300 with rulerEnd 500,000 prints 45.30K.
            int d = 1000000;
            string n = "N0";
            string u = "M";
            if (rulerEnd < 1000.0)
            {
                d = 1;
                u = "";
                n = "N2";
            }
            else if (rulerEnd < 1000000.0)
            {
                d = 1000;
                u = "K";
                n = "N2";
            }

            // Steps back from the rounded start until it is at or below rulerStart, so the first
            // tick is never inside the range: 10.6 rounds to 11, which exceeds it, so one pitch is
            // subtracted.
            double t = Math.Round(rulerStart);
            while (t > rulerStart)
                t -= p;
            double v = t;
            while (v < rulerEnd)
            {
                int r = ModelToScreenY(v);
                // Each tick is a short horizontal line from RULER_X to x = BOTTOM_PADDING, with
                // its label at x 16, drawn 4 pixels above the tick's y.
                e.DrawLine(rulerPen, RULER_X, r, BOTTOM_PADDING, r);

                var vv = v / d;

                e.DrawString(vv.ToString(n) + u,
                             Globals.FontRuler,
                             rulerBrush,
                             16.0F,
                             r - 4);

                v += p;
            }

            e.EndDraw();
        }

        private IPenDX rulerPen;
        private IBrushDX rulerBrush;

        #endregion

        #region coordinate transformations

        /// <summary>
        /// Subtracts rulerStart, multiplies by scaleY, truncates and adds the top padding;
        /// ScreenToModelY reverses this apart from the truncation. Example: rulerStart 1000, scaleY
        /// 0.5, padding 25, model 1200 gives 100 + 25 = 125.
        /// </summary>
        internal int ModelToScreenY(double modelCoord)
        {
            return (int)((modelCoord - rulerStart) * scaleY) + _topPadding;
        }

        internal double ScreenToModelY(int screenCoord)
        {
            return (screenCoord - _topPadding) / scaleY + rulerStart;
        }

        #endregion

        #region scaling and rulers

        /// <summary>
        /// Pixel distance between ruler ticks.
        /// </summary>
        private const int PITCH_Y = 20;

        /// <summary>
        /// Pixels per model unit, used by both coordinate conversions and the tick pitch.
        /// </summary>
        private double scaleY = 1;

        #endregion

        private void BirdEyeMapsControlDx_Disposed(object sender,
                                                   EventArgs e)
        {
        }

        /// <summary>
        /// Relayout and repaint are requested before the base handler raises SizeChanged.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            ResizeMaps();
            graphicsDXControl.Invalidate();
            base.OnSizeChanged(e);
        }

        #region Dispose Pattern

        /// <summary>
        /// Designer components are disposed only on an explicit dispose; the base class then
        /// releases the rest.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.graphicsDXControl = new TorleNex.GraphicsDX.GraphicsDXControl();
            this.SuspendLayout();
            // 
            // graphicsDXControl
            // 
            this.graphicsDXControl.CalculateTimePerFrame = false;
            this.graphicsDXControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphicsDXControl.Location = new System.Drawing.Point(0, 0);
            this.graphicsDXControl.Margin = new System.Windows.Forms.Padding(2);
            this.graphicsDXControl.MessageLogger = null;
            this.graphicsDXControl.MillisecondsPerFrameAverage = ((long)(0));
            this.graphicsDXControl.Name = "graphicsDXControl";
            this.graphicsDXControl.Size = new System.Drawing.Size(0, 0);
            this.graphicsDXControl.TabIndex = 0;
            // 
            // BirdEyeChromosomesControlDx
            // 
            this.Controls.Add(this.graphicsDXControl);
            this.Name = "BirdEyeChromosomesControlDx";
            this.ResumeLayout(false);

        }

        private IContainer components;
        private GraphicsDXControl graphicsDXControl;

        #endregion
    }

    #endregion
}
