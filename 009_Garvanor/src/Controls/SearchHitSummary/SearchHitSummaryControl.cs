/*
 * A WinForms control that draws a vertical ruler beside a row of per-map hit columns for one map
 * set, or a centred "Loading..." message while the controller is busy. Hits and selection are
 * passed through to a SearchHitSummaryController, and the control reacts to its events. When the
 * first selected map set changes, or its details finish loading, the control pushes the map set's
 * interval into the ruler and its map summaries into the map manager, resizes itself to fit and
 * repaints. Mouse downs go to the map manager, whose hit selections update the controller and the
 * AnnotationSearchControl.
 */
using DevExpress.XtraEditors;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Search;
using NorveRel.Tree;
using Garvanor.Controls.Search;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Garvanor.Controls.SearchHitSummary
{
    [Description("Displays as a summary of hits accross a set of maps.")]
    public class SearchHitSummaryControl : XtraUserControl
    {
        #region Properties
        [Description("The hits resulting from a search"),
            Browsable(false),
            DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public IList<SearchHit> Hits
        {
            get
            {
                
                return controller.Hits;
            }
            set
            {
                controller.Hits = value;
            }
        }

        /// <summary>
        /// The getter returns only the first selected hit. Setting null clears the controller's
        /// selection, and any other value becomes a one-element selection.
        /// </summary>
        public SearchHit SelectedSearchHit
        {
            get
            {
                return controller.SelectedSearchHits.FirstOrDefault();
            }
            set
            {
                if (value == null)
                {
                    controller.SelectedSearchHits = null;
                }
                else
                {
                    controller.SelectedSearchHits = new SearchHit[] { value };
                }
                
            }
        }

        /// <summary>
        /// Must be assigned before a map hit can be clicked, because MapsManager_SearchHitSelected
        /// calls into it without a null check.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AnnotationSearchControl AnnotationSearchControl { get; set; }

        #endregion

        #region Private variables
        private const int DEFAULT_RULER_MARKING_TEXT_HEIGHT = 10;
        private const int DEFAULT_RULER_MARKING_TEXT_WIDTH = 25;
        private const int DEFAULT_RULER_LINE_WIDTH = 10;
        private const int RULER_MARGIN_RIGHT = 15;
        private const int DEFAULT_MAP_WIDTH = 15;
        private const int DEFAULT_MAP_NAMES_HEIGHT = 10;
        private const int DEFAULT_MIN_MAP_MARGIN = 5;
        private const int DEFAULT_MIN_MAP_PIXEL_HEIGHT = 2;
        private const int MARGIN_TOP = 5;
        private const int MARGIN_BOTTOM = 5;
        private const int MARGIN_LEFT = 5;
        private const int MARGIN_RIGHT = 5;
        private const int NUMBER_OF_RULER_TICKS = 7;
        private static readonly Font DEFAULT_FONT = new Font("Microsoft Sans Serif", 6.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
        
        /// <summary>
        /// Written on every mouse down with the click location.
        /// </summary>
        private Point clickPoint = Point.Empty;

        private readonly SearchHitSummaryController controller;
        private bool elementSizesConfigured;
        private SizeF chromNamesSize;
        private readonly SearchHitSummaryRuler ruler;
        private readonly SearchHitSummaryMapManager mapsManager;
        private const string LOADING_TEXT = "Loading...";
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Constructors
        /// <summary>
        /// InitializeComponent runs first so that Width and Height already hold the designer size
        /// (263 by 153) when the layout helpers run. With a height of 153, the ruler gets
        /// 153-5-10-5 = 133 px and the maps get 153-5-5 = 143 px. The ruler must exist before the
        /// map manager, because the manager's Left and Width are both derived from ruler.Width.
        /// </summary>
        public SearchHitSummaryControl()
        {
            InitializeComponent();
            controller = new SearchHitSummaryController();
            controller.BusyChanged += new EventHandler(Controller_BusyChanged);
            controller.SelectedMapSetIdsChanged += new EventHandler(Controller_SelectedMapSetIdsChanged);
            controller.SearchHitDetailsLoaded += new EventHandler<SearchHitDetailsLoadedEventArgs>(Controller_SearchHitDetailsLoaded);
            // Top is pushed down by the marking text height so that the topmost tick label has
            // room above the ruler line.
            ruler = new SearchHitSummaryRuler()
            {
                NumberOfTicks = NUMBER_OF_RULER_TICKS,
                Height = CalculateRulerHeight(),
                Top = MARGIN_TOP + DEFAULT_RULER_MARKING_TEXT_HEIGHT,
                Left = MARGIN_LEFT,
                Font = DEFAULT_FONT,
                MarkingTextWidth = DEFAULT_RULER_MARKING_TEXT_WIDTH,
                MarkingTextHeight = DEFAULT_RULER_MARKING_TEXT_HEIGHT,
                RulerLineBoxWidth = DEFAULT_RULER_LINE_WIDTH
            };

            mapsManager = new SearchHitSummaryMapManager()
            {
                Left = MARGIN_LEFT + ruler.Width + RULER_MARGIN_RIGHT,
                Top = MARGIN_TOP,
                Height = CalculateMapsHeight(),
                Font = DEFAULT_FONT,
                MapNamesHeight = DEFAULT_MAP_NAMES_HEIGHT,
                MapWidth = DEFAULT_MAP_WIDTH,
                MapMarginBottom = MARGIN_BOTTOM,
                MapNameMargin = 5,
                Width = CalculateMapSectionWidth(),
                MinimumMapMargin = DEFAULT_MIN_MAP_MARGIN,
                MinMapPixelHeight = DEFAULT_MIN_MAP_PIXEL_HEIGHT
            };

            mapsManager.SearchHitSelected += new System.EventHandler<SearchHit>(MapsManager_SearchHitSelected);
        }
        #endregion

        /// <summary>
        /// Null selections are ignored. The hit is passed on with an "as" cast, so a hit that is
        /// not an AnnotSearchHit reaches the search control as null.
        /// </summary>
        private void MapsManager_SearchHitSelected(object sender, SearchHit e)
        {
            if(e == null) { return; }
            controller.SelectedSearchHits = new SearchHit[] { e };
            AnnotationSearchControl.SelectDisplaySearchHit(e as AnnotSearchHit);
        }

        /// <summary>
        /// Only the first selected map set id is displayed; an empty or null selection leaves the
        /// current drawing unchanged.
        /// </summary>
        private void Controller_SelectedMapSetIdsChanged(object sender, EventArgs e)
        {
            ICollection<NumId> mapSetIds = controller.SelectedMapSetIds;
            if(mapSetIds == null || mapSetIds.Count == 0) { return; }

            var mapSetId = mapSetIds.FirstOrDefault();
            UpdateControls(controller.GetMapsetInfo(mapSetId));


        }

        /// <summary>
        /// If the summary is not loaded yet, null is passed for both the interval and the
        /// summaries, which empties the map row. The interval is set before the summaries because
        /// the manager copies its current display interval into each map it builds.
        /// RecalculateWidth then reads the TotalWidth that the summaries assignment just computed.
        /// </summary>
        private void UpdateControls(HitMapSetSummary mapSetSummary)
        {
            IntervalD mapSetInterval = null;
            IList<HitMapSummary> mapSummaries = null;

            if (mapSetSummary.IsLoaded)
            {
                mapSetInterval = controller.GetMapSetInterval(mapSetSummary.MapSetId);
                mapSummaries = mapSetSummary.MapSummaries;
            }

            SetMapSetInterval(mapSetInterval);
            mapsManager.MapSummaries = mapSummaries;
            RecalculateWidth();
            this.Refresh();
        }

        /// <summary>
        /// Loads that do not include the first selected map set are ignored, so unrelated
        /// background loads never redraw the view.
        /// </summary>
        private void Controller_SearchHitDetailsLoaded(object sender, SearchHitDetailsLoadedEventArgs e)
        {
            ICollection<NumId> ids = controller.SelectedMapSetIds;
            if(ids == null || ids.Count == 0) { return; }

            var mapSetId = ids.FirstOrDefault();

            if (!e.LoadedMapSetIds.Contains(mapSetId)) { return; }

            UpdateControls(controller.GetMapsetInfo(mapSetId));
        }

        /// <summary>
        /// Invalidate makes OnPaint switch between the loading text and the normal ruler and maps
        /// drawing.
        /// </summary>
        private void Controller_BusyChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        #region Event handlers
        /// <summary>
        /// The ruler turns the raw interval into its display interval, and the manager is given
        /// that display interval so the map columns use the same scale as the ruler ticks.
        /// </summary>
        private void SetMapSetInterval(IntervalD mapSetInterval)
        {
            ruler.MapSetInterval = mapSetInterval;
            mapsManager.MapSetDisplayInterval = ruler.MapSetDisplayInterval;
        }

        /// <summary>
        /// Nothing is drawn while there are no hits. While busy, only the loading text is drawn.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if(!controller.HasHits) { return; }

            if (controller.Busy)
            {
                RenderBusy(e);
            }
            else
            {
                ruler.Render(e);
                mapsManager.Render(e);

            }
        }

        /// <summary>
        /// Centres the text using the control's own Font. For example, with a width of 263 and a
        /// text width of 50, x = 131 - 25 = 106.
        /// </summary>
        private void RenderBusy(PaintEventArgs args)
        {
            var graphics = args.Graphics;
            SizeF textSize = graphics.MeasureString(LOADING_TEXT, Font);
            var x = (Width / 2) - (textSize.Width / 2);
            var y = (Height / 2) - (textSize.Height / 2);
            graphics.DrawString(LOADING_TEXT, Font, Brushes.Black, x, y);
        }

        /// <summary>
        /// Only the ruler follows the control's font; the map manager keeps the font it was given
        /// in the constructor.
        /// </summary>
        private void MapHitSummaryControl_FontChanged(object sender, EventArgs e)
        {
            ruler.Font = this.Font;
        }

        private int CalculateRulerHeight()
        {
            return Height - MARGIN_TOP - DEFAULT_MAP_NAMES_HEIGHT - MARGIN_BOTTOM;
        }

        private int CalculateMapsHeight()
        {
            return Height - MARGIN_TOP - MARGIN_BOTTOM;
        }

        /// <summary>
        /// Recomputes the ruler height and the map section size from the new client size. Setting
        /// the manager's Width re-lays out its maps.
        /// </summary>
        private void SearchHitSummaryControl_Resize(object sender, EventArgs e)
        {
            ruler.Height = CalculateRulerHeight();
            mapsManager.Height = CalculateMapsHeight();
            mapsManager.Width = CalculateMapSectionWidth();
        }

        private int CalculateMapSectionWidth()
        {
            return Width - ruler.Width - RULER_MARGIN_RIGHT - MARGIN_LEFT - MARGIN_RIGHT;
        }

        /// <summary>
        /// Sets Width to the ruler plus margins plus the manager's TotalWidth. The resulting Resize
        /// then computes a map section width exactly equal to TotalWidth. If the maps did not fit,
        /// TotalWidth was their packed minimum width, so the second layout pass spreads them at
        /// exactly the minimum margin.
        /// </summary>
        private void RecalculateWidth()
        {
            Width = ruler.Width + RULER_MARGIN_RIGHT + MARGIN_LEFT + MARGIN_RIGHT + mapsManager.TotalWidth;
            
        }

        private void SearchHitSummaryControl_MouseDown(object sender, MouseEventArgs e)
        {
            clickPoint = e.Location;
            mapsManager.MouseDown(e);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Name = "SearchHitSummaryControl";
            this.Size = new System.Drawing.Size(263, 153);
            this.FontChanged += new System.EventHandler(this.MapHitSummaryControl_FontChanged);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SearchHitSummaryControl_MouseDown);
            this.Resize += new System.EventHandler(this.SearchHitSummaryControl_Resize);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Event data that carries a single search hit.
    /// </summary>
    public class SearchHitEventArgs : EventArgs
    {
        public readonly SearchHit SearchHit;
        public SearchHitEventArgs(SearchHit searchHit)
        {
            SearchHit = searchHit;
        }
    }
}
