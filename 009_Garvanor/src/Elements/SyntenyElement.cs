/*
 * Draws one synteny ribbon end inside a synteny track and reports hover to the track. Its vertical
 * extent comes from TopY and BotY and its horizontal shift from LayerX, all set from outside,
 * rather than from the element's own rectangle. A ribbon whose two spans share a direction is
 * drawn as a plain bar; a reversed one is drawn as a bar notched at both ends. Hover sets the
 * track's element under the mouse and switches the shared ribbon highlight keyed by the connector
 * id on and off. Elements sort by the start of their source span.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Qualara;
using Qualara.Db;
using NorveRel.DataStore;
using NorveRel.Plate;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using Garvanor.Elements.Connector;
using Garvanor.Elements.Tracks;
using Garvanor.IoC;
using Garvanor.Tracks;

namespace Garvanor.Elements
{
    public class SyntenyElement : SimpleChildElement<SyntenyTrack>, IBalloonEnabled, ITrackFeature, IComparable<SyntenyElement>
    {
        /// <summary>
        /// Fixed screen width; the constructor overwrites the width of the passed rectangle with
        /// it.
        /// </summary>
        public const int WIDTH = 6;
		public static readonly Brush DEFAULT_BRUSH = new SolidBrush(Color.FromArgb(180, 200, 180));
		public static readonly Pen HIGHLIGHT_PEN = new Pen(Color.Gray);

        public readonly TrackConnectorRibbon Model;
        /// <summary>
        /// Screen Y bounds and horizontal layer shift used by Render in place of the element's own
        /// vertical position.
        /// </summary>
        public int TopY;
        public int BotY;
        public int LayerX;
	    public Color Color;
        public readonly NumId ToMapId;
        public readonly NumId ToTrackId;

		/// <summary>
		/// Both the number of polygon vertices and the smallest height drawn as a notched shape.
		/// </summary>
		public const int POINT_BUFFER_LENGTH = 6;

        //===============================================================================================
        //
        // Constructors
        //
        //===============================================================================================

        public SyntenyElement(RectangleF rect, TrackConnectorRibbon synteny, NumId toTrackId, NumId toMapId)
            : base(rect)
        {
	        // With an empty source span the element is left bare: Model stays at its default, no
	        // mouse handlers are attached and highlighting stays off. Name returns an empty string
	        // while Model is the default.
	        if (synteny.FromSpan.IsEmpty)
		        return;

            // Assigned only after the empty-span check.
            Model = synteny;
            IsHighlightAllowed = true;

            MouseEnters += SyntenyElement_MouseEnters;
            MouseLeaves += SyntenyElement_MouseLeaves;

            Width = WIDTH;
	        // Left empty here; nothing in this element reads it while drawing.
	        Color = Color.Empty;

	        ToTrackId = toTrackId;
	        ToMapId = toMapId;
        }        

        //===============================================================================================
        //
        // Properties
        //
        //===============================================================================================

        public override string Name
        {
            get
            {
                // Empty for a default Model or an empty source span, otherwise the ribbon's
                // display name.
                return Model.Equals(default(TrackConnectorRibbon)) || Model.FromSpan.IsEmpty
                    ? String.Empty
                    : Model.DisplayName;
            }

            set { }
        }

        //===============================================================================================
        //
        // Methods
        //
        //===============================================================================================

        private void SyntenyElement_MouseEnters(object sender, MouseEventArgs args)
        {
	        // The highlight goes through the track's highlight manager, so every element sharing
	        // the connector id is switched together.
	        var parent = Parent as SyntenyTrack;
	        if (parent != null)
	        {
				parent.ElementUnderMouse = this;
		        parent.ItemHighlightManager.SetHighlighted(CreateHighlight(), true);
	        }

			DrawingControl.Cursor = Cursors.Hand;

	        if((IsHighlightAllowed) && (! IsHighlighted))
            {
                IsHighlighted = true;
                InvalidateHighlight();
            }
        }

		private void SyntenyElement_MouseLeaves(object sender, EventArgs e)
		{
			DrawingControl.Cursor = Cursors.Arrow;

			var parent = Parent as SyntenyTrack;
			if (parent != null)
			{
				parent.ElementUnderMouse = null;
				// A new highlight with the same connector id is passed to switch that highlight
				// off.
				parent.ItemHighlightManager.SetHighlighted(CreateHighlight(), false);
			}

			if ((IsHighlightAllowed) && (IsHighlighted))
			{
				IsHighlighted = false;
				InvalidateHighlight();
			}
		}

	    private SyntenyRibbonHighlight CreateHighlight()
	    {
		    return new SyntenyRibbonHighlight(Model.TrackConnectorId);
	    }

	    private void InvalidateHighlight()
        {
            if (DrawingControl != null)
            {
                // Grown by 2 px so the highlight outline at the edge is repainted too.
                var rect = DirtyRectangle;
                rect.Inflate(2, 2);
                DrawingControl.Invalidate(rect);
            }
        }

        /// <summary>
        /// Only the element's Y is mirrored; TopY and BotY, which Render uses, are left for the
        /// caller.
        /// </summary>
        public void Invert(float trackHeight)
        {
            IsInverted = ! IsInverted;
            Y = trackHeight - Y - Height;
        }

        public override void Render(PaintEventArgs args)
	    {
			// Allocates a six-point buffer per call; the overload lets callers reuse one buffer
			// across many elements.
			Render(args, null, new Point[POINT_BUFFER_LENGTH]);
		}

	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Render(PaintEventArgs args, Brush customBrush, Point[] pointBuffer)
        {
            // With LayerX 4, TopY 100 and BotY 140 on a screen X of 10, the drawn rectangle is x
            // 14, y 100, width 6, height 40.
            var rect = new Rectangle(ScreenRect.X + LayerX, TopY, (int)Width, BotY - TopY);
            Graphics g = args.Graphics;

            // Below 6 px high the 3 px notches at top and bottom would cross, so short reversed
            // ribbons fall back to a plain bar.
            if (Model.FromSpan.IsDir == Model.ToSpan.IsDir || rect.Height < POINT_BUFFER_LENGTH)
            {
                g.FillRectangle((customBrush ?? DEFAULT_BRUSH), rect);

	            if (IsHighlighted)
	            {
		            g.DrawRectangle(HIGHLIGHT_PEN, rect);
	            }
            }
            else
            {
	            // The buffer must hold at least six points. For a rectangle at x 10, y 100, width
	            // 6, height 40 the outline is (10,100), (13,103), (16,100), (16,140), (13,137),
	            // (10,140): V notches at both ends.
	            int midPt = rect.Left + 3;
	            pointBuffer[0] = rect.Location;
	            pointBuffer[1] = new Point(midPt, rect.Top + 3);
	            pointBuffer[2] = new Point(rect.Right, rect.Top);
	            pointBuffer[3] = new Point(rect.Right, rect.Bottom);
	            pointBuffer[4] = new Point(midPt, rect.Bottom - 3);
	            pointBuffer[5] = new Point(rect.Left, rect.Bottom);

	            // Filled in alternate mode, with the custom brush preferred over the default one.
	            g.FillPolygon(customBrush ?? DEFAULT_BRUSH, pointBuffer, System.Drawing.Drawing2D.FillMode.Alternate);

	            if (IsHighlighted)
	            {
		            g.DrawPolygon(HIGHLIGHT_PEN, pointBuffer);
	            }
            }
        }

        public override bool ContainsPoint(Point p)
        {
            return base.ContainsPoint(p);
        }

        public override void Highlight()
        {
            IsHighlighted = true;
        }

        public override void UnHighlight()
        {
            IsHighlighted = false;
        }
        public LandaNor.Balloon.Balloon CreateBalloon(Point mouseLocation, LandaNor.Balloon.Balloon balloon = null)
        {
	        // A plain message balloon titled "Connect to:" whose body comes from the track's
	        // synteny model.
	        return BalloonExtensions.CreateMessageBalloon(mouseLocation, new MessageBalloonDto {Title = "Connect to:", Message = GetBalloonText()}, balloon);
        }

        private string GetBalloonText()
        {
	        var parent = this.Parent as SyntenyTrack;       
            if (parent !=null)
            {
                System.Text.StringBuilder textBuffer;
                // The model fills the builder for this element; when the parent is not a
                // SyntenyTrack the text is empty.
                parent.SyntenyModel.TrySetBalloonMessage(this, out textBuffer);
                
	            return textBuffer.ToString();
            }
            return "";
	        }

        public Qualara.Common.IntervalD Span
		{
			// The source span converted to a double interval for the track feature interface.
			get { return new Qualara.Common.IntervalD(FromSpan.Start, FromSpan.End); }
		}
		public Qualara.Common.DoubleLightInterval FromSpan
		{
			get { return Model.FromSpan; }
		}
        public Qualara.Common.DoubleLightInterval ToSpan
		{
			get { return Model.ToSpan; }
		}
		public string Label
		{
			get
			{
				var propStore = Hades.Get<PropertyStore>();
                // A fixed label when a PropertyStore is resolved, otherwise empty.
                return propStore != null ? "Synteny element" : "";
			}
		}

        public override void RaiseMouseEnters(object sender, MouseEventArgs args)
        {
            if (MouseEnters != null)
                MouseEnters(sender, args);
        }

        public override void RaiseMouseLeaves(object sender, EventArgs args)
        {
            if (MouseLeaves != null)
                MouseLeaves(sender, args);
        }

        public override void RaiseLeftClicks(object sender, MouseEventArgs args)
        {
            if (LeftClick != null)
                LeftClick(sender, args);
        }

        public event MouseEventHandler MouseEnters;
        public event EventHandler MouseLeaves;
	    public event MouseEventHandler LeftClick;

	    //===============================================================================================
	    //
	    // Sorting
	    //
	    //===============================================================================================

	    public int CompareTo(SyntenyElement other)
	    {
		    // Orders by the start of the source span only; equal starts compare as equal.
		    return Model.FromSpan.Start.CompareTo(other.Model.FromSpan.Start);
	    }
    }
}
