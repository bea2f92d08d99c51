/*
 * Lays out and draws a horizontal row of SearchHitSummaryMap columns, one for each map summary
 * whose map item has both a start and an end. Most layout setters do nothing when the value is
 * unchanged. Otherwise they push the new value to every existing map, or re-run the layout, or
 * both. Assigning MapSummaries rebuilds all maps and calls DetermineWidths. DetermineWidths either
 * spreads the maps evenly across Width, or, when they cannot fit, packs them at the minimum margin
 * and reports a larger TotalWidth for the host to adopt. Mouse downs are routed to the map under
 * the cursor, and each map's selection is re-raised through SearchHitSelected.
 */
using Qualara.Common;
using Qualara.Collections.Generic;
using NorveRel.CommonModels;
using NorveRel.Search;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Garvanor.Controls.SearchHitSummary
{
    public class SearchHitSummaryMapManager
    {
        #region Events
        /// <summary>
        /// Raised with the selecting map as the sender, not the manager.
        /// </summary>
        public event System.EventHandler<SearchHit> SearchHitSelected;
        #endregion

        #region Properties
        public bool RenderDebuggingInfo
        {
            get
            {
                return renderDebuggingInfo;
            }
            set
            {
                if(renderDebuggingInfo == value) { return; }
                renderDebuggingInfo = value;
                OnRenderDebugginInfoChanged();
            }
        }

        public int Left
        {
            get
            {
                return left;
            }

            set
            {
                if(left == value) {  return; }
                left = value;
                OnPositionChanged();
            }
        }

        public int Top
        {
            get
            {
                return top;
            }

            set
            {
                if (top == value) { return; }
                top = value;
                OnPositionChanged();
            }
        }

        /// <summary>
        /// Moves both coordinates at once and re-positions the maps a single time.
        /// </summary>
        public Point Position
        {
            get
            {
                return new Point(left, top);
            }
            set
            {
                if((left == value.X)  && (top == value.Y)) { return; }
                left = value.X;
                top = value.Y;
                OnPositionChanged();
            }
        }

        public int Height
        {
            get
            {
                return height;
            }

            set
            {
                if(height == value) { return; }
                height = value;
                OnHeightChanged();
            }
        }

        public int Width
        {
            get
            {
                return width;
            }

            set
            {
                if(width == value) { return; }
                width = value;
                OnDisplayWidthChanged();
            }
        }

        /// <summary>
        /// Used to reject mouse downs that fall outside the map area before the individual maps are
        /// tested.
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                return new Rectangle(left, top, width, height);
            }
        }

        /// <summary>
        /// A change resizes every map and re-runs the width layout, since the minimum width depends
        /// on the map width.
        /// </summary>
        public int MapWidth
        {
            get
            {
                return mapWidth;
            }

            set
            {
                if(mapWidth == value) { return; }
                mapWidth = value;
                OnMapWidthChanged();
            }
        }

        public int MapNamesHeight
        {
            get
            {
                return mapNamesHeight;
            }

            set
            {
                if(value == mapNamesHeight) { return; }
                mapNamesHeight = value;
                OnMapNamesHeightChanged();
            }
        }

        public Font Font
        {
            get
            {
                return font;
            }

            set
            {
                if(Object.Equals(font, value)) { return; }
                font = value;
                OnFontChanged();
            }
        }

        /// <summary>
        /// Computed by DetermineWidths and equal to the larger of Width and MinimumWidth. The host
        /// uses it to size itself.
        /// </summary>
        public int TotalWidth
        {
            get
            {
                return totalWidth;
            }
        }

        /// <summary>
        /// Defaults to 0, because the constructor does not initialise it. Changes are pushed to
        /// maps that already exist.
        /// </summary>
        public int MinMapPixelHeight
        {
            get
            {
                return minMapPixelHeight;
            }
            set
            {
                if(minMapPixelHeight == value) { return; }
                minMapPixelHeight = value;
                OnMinMapPixelHeightChanged();
            }
        }

        /// <summary>
        /// Equals n map widths plus (n-1) minimum margins. For example, 4 maps of 15 px with a
        /// margin of 5 give 4*20-5 = 75. With no maps the result is -5 at the defaults, so any
        /// width counts as wide enough.
        /// </summary>
        public int MinimumWidth
        {
            get
            {
                var totalMargins = maps.Count * (mapWidth + minimumMapMargin);
                return totalMargins - minimumMapMargin;
            }
        }

        public int MinimumMapMargin
        {
            get
            {
                return minimumMapMargin;
            }
            set
            {
                if(minimumMapMargin == value) { return; }
                minimumMapMargin = value;
                OnMinimumMapMarginChanged();
            }
        }

        /// <summary>
        /// Read-only; DetermineWidths computes it as the gap between neighbouring maps.
        /// </summary>
        public int MapMargin
        {
            get
            {
                return mapMargin;
            }
        }

        public int MapNameMargin
        {
            get
            {
                return mapNameMargin;
            }
            set
            {
                if(mapNameMargin == value) { return; }
                mapNameMargin = value;
                OnMapNameMarginChanged();
            }
        }

        public int MapMarginBottom
        {
            get
            {
                return mapMarginBottom;
            }
            set
            {
                if(mapMarginBottom == value) { return; }
                mapMarginBottom = value;
                OnMapMarginBottomChanged();
            }
        }

        /// <summary>
        /// When the interval changes, it is forwarded to every map so their hit positions are
        /// rescaled.
        /// </summary>
        public IntervalD MapSetDisplayInterval
        {
            get
            {
                return mapsetDisplayInterval;
            }

            set
            {
                if(IntervalD.SafeEquals(mapsetDisplayInterval, value)) { return; }
                mapsetDisplayInterval = value;
                OnMapSetDisplayIntervalChanged();
            }
        }

        /// <summary>
        /// Both the getter and the setter clone the summaries, so callers never share HitMapSummary
        /// instances with the manager. The setter treats null as empty and sorts with
        /// HitMapSummary.COMPARER, which fixes the left-to-right column order. It always rebuilds
        /// the maps, even if the content is unchanged.
        /// </summary>
        public IList<HitMapSummary> MapSummaries
        {
            get
            {
                var list = mapSummaries.Select(ms => (HitMapSummary)ms.Clone()).ToList();
                return list;
            }

            set
            {
                mapSummaries.Clear();
                if (value != null)
                {
                    mapSummaries.AddRange(value.Select(ms => (HitMapSummary)ms.Clone()));
                }

                mapSummaries.Sort(HitMapSummary.COMPARER);
                OnMapSummariesChanged();
            }
        }
        #endregion

        #region Private variables

        private const int DEFAULT_MAP_NAME_MARGIN = 5;
        private const int DEFAULT_MAP_MARGIN_BOTTOM = 5;
        private const int DEFAULT_MAP_NAMES_HEIGHT = 8;
        private const int DEFAULT_MAP_WIDTH = 15;
        private const int DEFAULT_MAP_MARGIN = 5;
        private const int DEFAULT_MIN_MAP_MARGIN = 5;
        private static readonly Font DEFAULT_FONT = new Font("Microsoft Sans Serif", 6.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
        /// <summary>
        /// The sorted clones from the last MapSummaries assignment; maps holds the columns built
        /// from them, in the same order.
        /// </summary>
        private readonly IList<HitMapSummary> mapSummaries;
        private readonly IList<SearchHitSummaryMap> maps;
        private bool renderDebuggingInfo;
        private int left;
        private int top;
        private int height;
        private int width;
        private int mapWidth;
        private int mapNamesHeight;
        private Font font;
        private int totalWidth;
        private int minMapPixelHeight;
        private int minimumMapMargin;
        private int mapMargin;
        private int mapNameMargin;
        private int mapMarginBottom;
        private IntervalD mapsetDisplayInterval;
        #endregion

        #region Constructors
        /// <summary>
        /// Height, width, position and the minimum pixel height stay 0 until the host assigns them.
        /// </summary>
        public SearchHitSummaryMapManager()
        {
            maps = new List<SearchHitSummaryMap>();
            mapSummaries = new List<HitMapSummary>();
            mapWidth = DEFAULT_MAP_WIDTH;
            mapMargin = DEFAULT_MAP_MARGIN;
            mapNamesHeight = DEFAULT_MAP_NAMES_HEIGHT;
            mapMarginBottom = DEFAULT_MAP_MARGIN_BOTTOM;
            mapNameMargin = DEFAULT_MAP_NAME_MARGIN;
            minimumMapMargin = DEFAULT_MIN_MAP_MARGIN;
            font = DEFAULT_FONT;
        }
        #endregion

        /// <summary>
        /// Coordinates are in the host control's client space, the same space as Left and Top. Only
        /// the first map whose bounds contain the point receives the event.
        /// </summary>
        internal void MouseDown(MouseEventArgs e)
        {
            if(!Bounds.Contains(e.Location)) { return; }
            foreach(var map in maps)
            {
                if (map.Bounds.Contains(e.Location))
                {
                    map.MouseDown(e);
                    return;
                }
            }
        }

        /// <summary>
        /// The debug outline is drawn before the maps, so the maps paint over it.
        /// </summary>
        public void Render(PaintEventArgs args)
        {
            if (maps.Count == 0) { return; }
            if (renderDebuggingInfo) { RenderDebugInfo(args); }

            foreach (var map in maps)
            {
                map.Render(args);
            }
        }

        private void RenderDebugInfo(PaintEventArgs args)
        {
            if(maps.Count == 0) { return; }
            args.Graphics.DrawRectangle(Pens.Red, left, top, Width, height);
            
        }

        /// <summary>
        /// Does not re-run the layout, so TotalWidth and MapMargin keep their last values until the
        /// next layout change.
        /// </summary>
        public void ClearMaps()
        {
            maps.Clear();
            mapSummaries.Clear();
        }

        #region Event handlers
        private void OnPositionChanged()
        {
            UpdateMapPositions();
        }
        private void OnMapMarginChanged()
        {
            UpdateMapPositions();
        }

        /// <summary>
        /// Summaries whose map item lacks a start or an end get no map, so there can be fewer maps
        /// than summaries. Each new map takes the manager's current height, top, interval and
        /// styling; its Left is set afterwards by DetermineWidths through UpdateMapPositions. The
        /// map name width is tied to the map width.
        /// </summary>
        private void OnMapSummariesChanged()
        {
            maps.Clear();
            foreach(var mapSummary in mapSummaries)
            {

                if (mapSummary.MapItem.Start.HasValue && mapSummary.MapItem.End.HasValue)
                {
                    var map = new SearchHitSummaryMap()
                    {
                        Height = height,
                        Width = MapWidth,
                        Top = top,
                        MapInterval = new IntervalD(
                            start: mapSummary.MapItem.Start.Value,
                            end: mapSummary.MapItem.End.Value
                            ),
                        MapSetDisplayInterval = mapsetDisplayInterval,
                        Font = font,
                        MapName = mapSummary.MapItem.MapName,
                        MapNameHeight = mapNamesHeight,
                        MapNameWidth = mapWidth,
                        MapMarginBottom = mapMarginBottom,
                        MapNameMargin = mapNameMargin,
                        MinMapPixelHeight = minMapPixelHeight,
                        SearchHits = mapSummary.Hits,                        
                    };

                    map.SearchHitSelected += new System.EventHandler<SearchHit>(map_OnSearchHitSelected);

                    maps.Add(map);
                }
            }
            DetermineWidths();
        }

        private void map_OnSearchHitSelected(object sender, SearchHit e)
        {
            SearchHitSelected?.Invoke(sender, e);
        }

        /// <summary>
        /// Only the maps' heights change; widths and positions stay as they are.
        /// </summary>
        private void OnHeightChanged()
        {
            foreach(var map in maps)
            {
                map.Height = height;
            }
        }

        private void OnMapSetDisplayIntervalChanged()
        {
            foreach (var map in maps)
            {
                map.MapSetDisplayInterval = mapsetDisplayInterval;
            }
        }

        /// <summary>
        /// Places maps left to right from Left, each step being the map's width plus mapMargin. For
        /// example, with Left 55, width 15 and margin 5, the maps sit at 55, 75 and 95.
        /// </summary>
        private void UpdateMapPositions()
        {
            var relativeMapLeft = Left;
            
            foreach(var map in maps)
            {
                map.Left = relativeMapLeft;
                map.Top = top;
                relativeMapLeft += map.Width + mapMargin;
            }
        }

        private void OnRenderDebugginInfoChanged()
        {
            foreach(var map in maps)
            {
                map.RenderDebuggingInfo = renderDebuggingInfo;
            }
        }

        /// <summary>
        /// Every map's width is updated before the layout is recomputed, because DetermineWidths
        /// reads mapWidth.
        /// </summary>
        private void OnMapWidthChanged()
        {
            foreach(var map in maps)
            {
                map.Width = mapWidth;
            }
            DetermineWidths();
        }

        private void OnMapNamesHeightChanged()
        {
            foreach(var map in maps)
            {
                map.MapNameHeight = mapNamesHeight;
            }
        }

        private void OnFontChanged()
        {
            foreach(var map in maps)
            {
                map.Font = font;
            }
        }

        private void OnMapNameMarginChanged()
        {
            foreach(var map in maps)
            {
                map.MapNameMargin = mapNameMargin;
            }
        }

        private void OnMapMarginBottomChanged()
        {
            foreach(var map in maps)
            {
                map.MapMarginBottom = mapMarginBottom;
            }
        }

        /// <summary>
        /// A new display width may change whether the maps fit, and so the margin between them.
        /// </summary>
        private void OnDisplayWidthChanged()
        {
            DetermineWidths();
        }

        private void OnMinimumMapMarginChanged()
        {
            DetermineWidths();
        }
        #endregion

        /// <summary>
        /// There are two cases. When the maps fit, the spare width is shared equally between the
        /// gaps using integer division. For example, a width of 200 with 4 maps of 15 px gives
        /// (200-60)/3 = 46 px per gap, the last map ends at 198, and TotalWidth is 200. When they
        /// do not fit, for example 20 maps needing 395 px, the margin falls back to the minimum and
        /// TotalWidth becomes 395. With 0 or 1 maps, the margin is the minimum margin.
        /// </summary>
        private void DetermineWidths()
        {
            
            var minMapDisplayWidth = MinimumWidth;
            var displayWidthBelowMinDisplay = minMapDisplayWidth > width;
            
            if (displayWidthBelowMinDisplay)
            {
                mapMargin = minimumMapMargin;
                totalWidth = minMapDisplayWidth;
            }
            else
            {
                var mapCount = maps.Count;
                var mapsWidth = mapCount * mapWidth;
                var marginSpace = width - mapsWidth;
                mapMargin = mapCount > 1 ? marginSpace / (mapCount - 1) : minimumMapMargin;
                totalWidth = width;   
            }

            UpdateMapPositions();
        }

        
        
        /// <summary>
        /// Only pushes the value to existing maps; the layout is not affected.
        /// </summary>
        private void OnMinMapPixelHeightChanged()
        {
           foreach(var map in maps)
            {
                map.MinMapPixelHeight = minMapPixelHeight;
            }
        }



    }
}
