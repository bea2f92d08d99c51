/*
 * Lays out and paints one map's summary strip: a name label at the top, a filled rectangle for the
 * map's interval, and a horizontal line for each search hit, all scaled against a shared display
 * interval. Layout inputs arrive through properties whose setters ignore unchanged values and
 * otherwise recompute the cached rectangle and hit Y positions, so Render and the mouse hit test
 * only read cached pixels. MouseDown marks the first hit within a few pixels of the pointer as
 * selected and raises SearchHitSelected. Nothing is positioned or drawn until both MapInterval and
 * MapSetDisplayInterval are set and valid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using NorveRel.Search;

namespace Garvanor.Controls.SearchHitSummary
{
	public class SearchHitSummaryMap
	{
		private static readonly Font DEFAULT_FONT = new Font( "Microsoft Sans Serif",
															  6.75F,
															  FontStyle.Regular,
															  GraphicsUnit.Point,
															  0 );

		private const int DEFAULT_MAP_MARGIN_BOTTOM = 5;
		private const int DEFAULT_MAP_NAME_HEIGHT = 10;
		private const int DEFAULT_MAP_NAME_MARGIN = 5;
		private const int DEFAULT_MAP_NAME_WIDTH = 5;

		private int left;
		private int top;
		private int height;
		private int width;

		private IntervalD mapInterval;
		private Font font;
		private string mapName;

		private int mapNameWidth;
		private int mapNameHeight;

		private int mapNameMargin;
		private int mapMarginBottom;

		/// <summary>
		/// Lower bound for the drawn map rectangle's height, so a very short interval still shows
		/// as a visible bar.
		/// </summary>
		private int minMapPixelheight;

		/// <summary>
		/// Interval whose length spans the whole usable strip height; all pixel offsets are
		/// proportions of its length.
		/// </summary>
		private IntervalD mapSetDisplayInterval;

		/// <summary>
		/// The list holds these structs by value, so every update builds a new instance and writes
		/// it back through the indexer; changing a field on the copy the indexer returns would be
		/// lost.
		/// </summary>
		protected struct SearchHitRenderable
		{
			public readonly SearchHit SearchHit;

			// may be -1 to indicate undefined/invalid 
			public int PixelYPosition;

			// whether or not this one is selected (from clicking on the hit)
			public bool IsSelected;

			public SearchHitRenderable( SearchHit searchHit )
			{
				SearchHit = searchHit;
				PixelYPosition = -1;
				IsSelected = false;
			}

			public SearchHitRenderable( SearchHit searchHit, int pixelYPosition, bool isSelected )
			{
				SearchHit = searchHit;
				PixelYPosition = pixelYPosition;
				IsSelected = isSelected;
			}
		}

		/// <summary>
		/// Selection as set from outside through SelectedSearchHits; a click in MouseDown only
		/// flags the renderable and does not add to this list.
		/// </summary>
		private readonly IList<SearchHit> selectedSearchHits;

		private readonly IList<SearchHitRenderable> searchHits;

		/// <summary>
		/// Cached by CalculateMapRectangle and only read by Render.
		/// </summary>
		private Rectangle displayRect;

		/// <summary>
		/// Maximum vertical distance in pixels between the pointer and a hit line for a click to
		/// count.
		/// </summary>
		private const int HIT_TOLERANCE = 5;

		public event EventHandler<SearchHit> SearchHitSelected;

		public int Left
		{
			get { return left; }
			set
			{
				if (left == value) return;

				left = value;
				OnPositionChanged();
			}
		}

		public int Top
		{
			get { return top; }
			set
			{
				if (top == value) return;

				top = value;
				OnPositionChanged();
			}
		}

		public Point Position
		{
			get { return new Point( left, top ); }
			set
			{
				// Both coordinates are updated before one recomputation, instead of the two that
				// setting Left and Top separately would trigger.
				if (top == value.Y && left == value.X) return;

				top = value.Y;
				left = value.X;
				OnPositionChanged();
			}
		}

		public int Height
		{
			get { return height; }
			set
			{
				if (height == value) return;

				height = value;
				OnHeightChanged();
			}
		}

		public int Width
		{
			get { return width; }
			set
			{
				if (width == value) return;

				width = value;
				OnWidthChanged();
			}
		}

		public Rectangle Bounds
		{
			get { return new Rectangle( left, top, width, height ); }
		}

		public Font Font
		{
			get { return font; }
			set
			{
				if (Equals( font, value )) return;

				font = value;
				OnFontChanged();
			}
		}

		public string MapName
		{
			get { return mapName; }
			set
			{
				if (string.Equals( mapName, value )) return;

				mapName = value;
				OnMapNameChanged();
			}
		}

		public int MapNameWidth
		{
			get { return mapNameWidth; }
			set
			{
				if (mapNameWidth == value) return;

				mapNameWidth = value;
				OnMapNameSizeChanged();
			}
		}

		public int MapNameHeight
		{
			get { return mapNameHeight; }
			set
			{
				if (mapNameHeight == value) return;

				mapNameHeight = value;
				OnMapNameSizeChanged();
			}
		}

		public Size MapNameSize
		{
			get { return new Size( mapNameWidth, mapNameHeight ); }
			set
			{
				if (value.Width == mapNameWidth && value.Height == mapNameHeight) return;

				mapNameWidth = value.Width;
				mapNameHeight = value.Height;
				OnMapNameSizeChanged();
			}
		}

		public int MapNameMargin
		{
			get { return mapNameMargin; }
			set
			{
				if (mapNameMargin == value) return;

				mapNameMargin = value;
				OnMapNameMarginChanged();
			}
		}

		public bool RenderDebuggingInfo { get; set; }

		public int MapMarginBottom
		{
			get { return mapMarginBottom; }
			set
			{
				if (mapMarginBottom == value) return;

				mapMarginBottom = value;
				OnMapMarginBottomChanged();
			}
		}

		public int MinMapPixelHeight
		{
			get { return minMapPixelheight; }
			set
			{
				if (minMapPixelheight == value) return;

				minMapPixelheight = value;
				OnMinMapixelHeightChanged();
			}
		}

		public IntervalD MapInterval
		{
			get { return mapInterval; }
			set
			{
				if (IntervalD.SafeEquals(mapInterval, value)) return;

				mapInterval = value;
				OnMapIntervalChanged();
			}
		}

		public IntervalD MapSetDisplayInterval
		{
			get { return mapSetDisplayInterval; }
			set
			{
				if (IntervalD.SafeEquals(mapSetDisplayInterval, value)) return;

				mapSetDisplayInterval = value;
				OnMapSetDisplayIntervalChanged();
			}
		}

		public IList<SearchHit> SelectedSearchHits
		{
			// Returns a copy, so callers cannot change the selection without going through the
			// setter.
			get { return selectedSearchHits.ToList();}
			set
			{
				// A null value clears the selection; each renderable is then re-flagged by whether
				// its hit is in the new list.
				selectedSearchHits.Clear();
				if (value != null)
				{
					selectedSearchHits.AddRange( value );
				}
				
				OnSelectedSearchHitsChanged();
			}
		}

		public IList<SearchHit> SearchHits
		{
			get
			{
				return searchHits.Select( shr => shr.SearchHit )
								 .ToList();
			}
			set
			{
				// New renderables start unplaced and unselected regardless of SelectedSearchHits,
				// then get positions if a valid display interval exists.
				searchHits.Clear();
				if (value != null)
				{
					searchHits.AddRange( value.Select( sh => new SearchHitRenderable( sh ) ) );
				}

				OnSearchHitsChanged();
			}
		}

		public SearchHitSummaryMap()
		{
			mapMarginBottom = DEFAULT_MAP_MARGIN_BOTTOM;
			mapNameHeight = DEFAULT_MAP_NAME_HEIGHT;
			mapNameMargin = DEFAULT_MAP_NAME_MARGIN;
			mapNameWidth = DEFAULT_MAP_NAME_WIDTH;

			font = DEFAULT_FONT;
			searchHits = new List<SearchHitRenderable>();
			selectedSearchHits = new List<SearchHit>();
		}

		internal void MouseDown( MouseEventArgs args )
		{
			Point location = args.Location;
			// Returns -1 when no hit line is within the tolerance.
			int hitIndex = FindSearchHitIndexUnderMouse( location );
			if (hitIndex == -1) return;
			SearchHitRenderable hit = searchHits[ hitIndex ];
			// Clicking an already selected hit raises no event.
			if (hit.IsSelected) return;
			searchHits[ hitIndex ] = new SearchHitRenderable( hit.SearchHit, hit.PixelYPosition, isSelected: true );
			OnSearchHitSelected( hit.SearchHit );
		}

		private void OnSearchHitSelected( SearchHit searchHit )
		{
			SearchHitSelected?.Invoke( this,
									   searchHit );
		}

		private int FindSearchHitIndexUnderMouse( Point mousePoint )
		{
			// Scans in list order and returns the first match, so of two lines within tolerance
			// the earlier entry wins.
			for (int i = 0; i < searchHits.Count; i++)
			{
				SearchHitRenderable hit = searchHits[ i ];
				if (Math.Abs( mousePoint.Y - hit.PixelYPosition ) <= HIT_TOLERANCE)
				{
					return i;
				}
			}

			return -1;
		}


		public void Render( PaintEventArgs args )
		{
			// Both checks mirror CalculateMapRectangle, so the cached rectangle is never drawn
			// before it has been computed from valid intervals.
			if (mapInterval == null || !mapInterval.IsValid)
				return;

			if (mapSetDisplayInterval == null || !mapSetDisplayInterval.IsValid)
				return;

			Graphics graphics = args.Graphics;

			SizeF mapNameSize = graphics.MeasureString( mapName,
														font );

			if (RenderDebuggingInfo)
				RenderDebugInfo( args );

			// Centres the name in the box of MapNameWidth by MapNameHeight at the top-left corner:
			// with width 5, height 10 and a measured text of 30 by 8, the text starts at left
			// minus 12.5 and top plus 1.
			graphics.DrawString( mapName,
								 font,
								 Brushes.Black,
								 left + mapNameWidth / 2 - mapNameSize.Width / 2,
								 top + mapNameHeight / 2 - mapNameSize.Height / 2 );

			graphics.FillRectangle( Brushes.Plum,
									displayRect );
			graphics.DrawRectangle( Pens.Black,
									displayRect );

			foreach (SearchHitRenderable shr in searchHits)
			{
				// Hits without a position (Y of -1) are not drawn.
				if (shr.PixelYPosition < 0)
					continue;

				// Lines run one pixel past the rectangle on each side so they stay visible over
				// its border.
				graphics.DrawLine( shr.IsSelected
									   ? Pens.Cyan
									   : Pens.Black,
								   left - 1,
								   shr.PixelYPosition,
								   left + width + 1,
								   shr.PixelYPosition );
			}
		}

		private void RenderDebugInfo( PaintEventArgs args )
		{}

		private void OnMapIntervalChanged()
		{
			CalculateMapRectangle();
			CalculateHitPositions();
		}

		private void OnPositionChanged()
		{
			CalculateMapRectangle();
			CalculateHitPositions();
		}

		private void OnHeightChanged()
		{
			CalculateMapRectangle();
			CalculateHitPositions();
		}

		/// <summary>
		/// Only the rectangle takes the width; hit positions are vertical and do not change.
		/// </summary>
		private void OnWidthChanged()
		{
			CalculateMapRectangle();
		}

		private void OnMapSetDisplayIntervalChanged()
		{
			CalculateMapRectangle();
			CalculateHitPositions();
		}

		private int CalculatePixels( double value )
		{
			// Pixels available for the map: total height minus the name box, its margin and the
			// bottom margin. With height 200, name height 10, margin 5 and bottom margin 5 this is
			// 180.
			int totalHeightForMap = height - mapNameHeight - mapNameMargin - mapMarginBottom;
			// The value is taken as a distance from zero and scaled by the display interval's
			// length alone: with length 100, a value of 50 gives 0.5 and, with 180 pixels, 90.
			double proportion = value / mapSetDisplayInterval.Length;
			// The cast truncates toward zero, so 0.333 of 180 (59.94) becomes 59.
			int pixels = (int)( totalHeightForMap * proportion );
			return pixels;
		}

		private void CalculateMapRectangle()
		{
			if (mapInterval == null || !mapInterval.IsValid)
				return;

			if (mapSetDisplayInterval == null || !mapSetDisplayInterval.IsValid)
				return;

			// With a map interval starting at 20 and 30 long, a display length of 100 and 180
			// usable pixels, the offset is 36 and the height 54.
			int offsetPixels = CalculatePixels( mapInterval.Start );
			int heightPixels = CalculatePixels( mapInterval.Length );

			// The rectangle starts below the name box and its margin; its height is raised to
			// MinMapPixelHeight when the scaled height is smaller.
			displayRect = new Rectangle( left,
										 top + mapNameHeight + mapNameMargin + offsetPixels,
										 width,
										 Math.Max( minMapPixelheight,
												   heightPixels ) );
		}

		private void OnMapNameSizeChanged()
		{
			CalculateMapRectangle();
			CalculateHitPositions();
		}

		private void OnMapNameChanged()
		{
		}

		private void OnFontChanged()
		{
		}

		private void OnMapNameMarginChanged()
		{
			CalculateMapRectangle();
			CalculateHitPositions();
		}

		private void OnMapMarginBottomChanged()
		{
			CalculateMapRectangle();
			CalculateHitPositions();
		}

		private void OnSearchHitsChanged()
		{
			CalculateHitPositions();
		}

		/// <summary>
		/// Positions use current sizes; with no valid display interval, hits keep their positions
		/// (new hits stay unplaced) until one is set.
		/// </summary>
		private void CalculateHitPositions()
		{
			if (mapSetDisplayInterval == null || !mapSetDisplayInterval.IsValid)
				return;

			for (int i = 0; i < searchHits.Count; i++)
			{
				SearchHitRenderable shr = searchHits[ i ];
				// A hit with neither Start nor End is reset to unplaced, which also clears its
				// selected flag.
				if (shr.SearchHit.Start == null && shr.SearchHit.End == null)
				{
					searchHits[ i ] = new SearchHitRenderable( shr.SearchHit );
					continue;
				}

				// Start is preferred, so a hit with both ends is placed at its start; End is used
				// only when Start is null.
				int offset = CalculatePixels( shr.SearchHit.Start ?? shr.SearchHit.End.Value );
				// The stored Y is an absolute pixel row, measured from Top plus the name box and
				// margin, so it can be compared directly with mouse coordinates.
				searchHits[ i ] = new SearchHitRenderable( shr.SearchHit,
															top + mapNameHeight + mapNameMargin + offset,
															shr.IsSelected );
			}
		}

		private void OnMinMapixelHeightChanged()
		{
			CalculateMapRectangle();
		}

		private void OnSelectedSearchHitsChanged()
		{
			// Positions are kept as they are; only the selected flag is recomputed from the new
			// list for every hit.
			for (int i = 0; i < searchHits.Count; i++)
			{
				SearchHitRenderable shr = searchHits[ i ];
				searchHits[ i ] = new SearchHitRenderable( shr.SearchHit,
															shr.PixelYPosition,
															selectedSearchHits.Contains( shr.SearchHit ) );
			}
		}
	}
}
