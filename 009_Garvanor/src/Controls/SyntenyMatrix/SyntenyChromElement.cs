using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Qualara.GUI;
using NorveRel.CommonModels;
using LandaNor.EngineLib.PanZoom;

namespace Garvanor.Controls.SyntenyMatrix
{
	/// <summary>
	/// An element that draws a dot at each point.
	/// </summary>
	public class SyntenyChromElement : PanZoomElement
	{
        /// <summary>
        /// Coordinates of the points to draw, in nucleotides of each map.
        /// </summary>
		private readonly IList<PointF> points;
		public float PixPerNucX;
		public float PixPerNucY;

		public readonly IMapItem MapX;
		public readonly IMapItem MapY;

		private readonly IList<Point> links;

        /// <summary>
        /// Row and Column give the cell's place in the matrix; they are set once, in the
        /// constructor.
        /// </summary>
        public readonly int Row;
        public readonly int Column;

        public bool IsHighlighted { get; set; }

        /// <summary>Each dot is a rectangle this size in pixels.</summary>
		private int DOT_W = 1;

        public SyntenyChromElement( RectangleF rip, IMapItem chromX, IMapItem chromY, int col, int row, IList<PointF> links)
		{
			RectInParent = rip;
			MapX = chromX;
			MapY = chromY;
			// A null list becomes an empty one, so points is never null and the map-name branch in
			// Render is not reached.
			points = links ?? new List<PointF>();
			Name = chromX.MapName + ":" + chromY.MapName;
			Column = col;
			Row = row;
		}

		public override Rectangle ScreenRect
		{
			get
			{
				// The element is typically rendered by a PanZoomContainer,
				// which may in turn rendered by another PanZoomContainer.
				// So multiply by ParentScaleXY to get offset at our level,
				// which might be multiplied again in the child.
				return new Rectangle(
				    (int) ((ParentOffset.X + 50) + RectInParent.Left * ParentScaleX),
				    (int) ((ParentOffset.Y + 50) + RectInParent.Top * ParentScaleY),
				    (int)(RectInParent.Width  * ScaleX * ParentScaleX),
				    (int)(RectInParent.Height * ScaleY * ParentScaleY) );
			}
		}

		/// <summary>
		/// Draw a filled border around the element and a dot at each point.
		/// Without points, draw the map names inside the element.
		/// </summary>
		public override void Render(PaintEventArgs e)
		{
            SyntenyMatrixDrawControl matrix = DrawingControl as SyntenyMatrixDrawControl;
            // Falls back to the default colour when the element is drawn by a control other than a
            // synteny matrix.
            Color dotColor = matrix?.DotColor ?? DEFAULT_DOT_COLOR;
			using ( SolidBrush dotBrush = new SolidBrush(dotColor) )
			{
				Graphics dc = e.Graphics;
				Rectangle area = ScreenRect;
				// Dot size follows the cell width: a 600-pixel cell gives 3-pixel dots, and
				// anything under 400 pixels gives the 2-pixel minimum.
				DOT_W = (int) ( area.Width/200.0f );
				if ( DOT_W < 2 ) DOT_W = 2; // even at high zoom, at lease 2-pixel dots for contrast.
				if ( dc.ClipBounds.IntersectsWith(area) )
				{
					if ( e.ClipRectangle.IntersectsWith(area) )
					{
						dc.DrawFilledRectangle(IsHighlighted? Pens.DodgerBlue : Pens.DimGray,
						                       IsHighlighted? Brushes.White :Brushes.WhiteSmoke, 
											 area);
						if ( points != null )
						{
							// Scales nucleotide positions to pixels: a 300-pixel cell over a
							// 1,500,000-nucleotide map gives 0.0002 pixels per nucleotide.
							PixPerNucX = area.Width / (float) MapX.GetLength();
							PixPerNucY = area.Height / (float) MapY.GetLength();
							foreach ( PointF p in points )
							{
								dc.FillRectangle(dotBrush, p.X * PixPerNucX + area.X, p.Y * PixPerNucY + area.Y, DOT_W, DOT_W );
							}
						}
						else
						{
							dc.DrawString( MapX.MapName+"-"+MapY.MapName, Globals.FontSeq, Brushes.Gray, area.X+2, area.Y+2 );
						}
					}
				}
			}
		}

        /// <summary>
        /// Alpha 250 leaves the dots almost opaque.
        /// </summary>
        public static readonly  Color DEFAULT_DOT_COLOR =  Color.FromArgb(250, Color.DodgerBlue);
	}
}
