/*
 * Draws one annotated gene inside an annotation map track and handles its hover, highlight and
 * balloon behaviour. When the host renders directions, the gene is drawn as its exon elements
 * joined by a vertical line, and only a narrow strip answers the mouse; otherwise it is one scaled
 * box. A coding-span bar is overlaid when the parent is an AnnotMapTrack, the gene has a coding
 * span and the shared ORF setting, hover or sticky highlight asks for it, and an optional quality
 * marker is added beside the gene. Enter and leave handlers are wired in the constructor and fired
 * through the Raise methods; they update the track's gene under the mouse, the cursor, the status
 * text and the highlight.
 */
using System.Windows.Forms;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.DataStore;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using Garvanor.Elements.Tracks;
using Garvanor.IoC;
using Garvanor.Properties;
using Garvanor.Tracks;
using Garvanor.Tracks.Annot;

namespace Garvanor.Elements
{
    public class AnnotElement : SimpleChildElement<AnnotMapTrack>, IBalloonEnabled, ITrackFeature
    {
		/// <summary>
		/// Shared by every instance for the outer highlight outline of boxes and lines.
		/// </summary>
		public static readonly Pen HIGHLIGHT_PEN = Pens.Orange;

        /// <summary>
        /// With of the box for an ORF (coding sequence)
        /// </summary>
        public const int ORF_WIDTH = 3;

        /// <summary>
        /// Horizontal offset of the quality marker; with the marker width of 5 it puts the marker 2
        /// px left of the right edge on top-up genes, or 4 px left of the box otherwise.
        /// </summary>
        public const int QUALITY_RECT_DX = -4;
        /// <summary>
        /// Vertical gap used to lift the exon-mode quality marker above the top of a top-up gene.
        /// </summary>
        public const int QUALITY_RECT_DY = 1;


	    // internal(private) members
	    private static bool _alwaysShowOrf;
	    private static bool _alwaysShowOrfSet;

	    // members
        public readonly GeneCoords Gene;

	    /// <summary>
	    /// Static, so one value drives ORF drawing for all annotation elements.
	    /// </summary>
	    public static bool AlwaysShowOrf
	    {
		    get
		    {
			    // The user setting is read once, on the first get; later gets and any set skip it.
			    if (!_alwaysShowOrfSet)
			    {
				    _alwaysShowOrf = Settings.Default.AlwaysShowOrf;
				    _alwaysShowOrfSet = true;
			    }

			    return _alwaysShowOrf;
		    }
		    // Setting marks the value as loaded, so the stored user setting is no longer
		    // consulted; it is not written back to the settings.
		    set { _alwaysShowOrf = value; _alwaysShowOrfSet = true; }
	    }

	    public bool ShowExons
	    {
		    // False while the element has no host, so an unhosted element uses the scaled-box
		    // path.
		    get { return parentHost != null && parentHost.IsRenderingDirections; }
	    }
	    
	    public event MouseEventHandler MouseEnters;
        public event EventHandler MouseLeaves;
	    public event MouseEventHandler LeftClick;

	    /// <summary>
	    /// Order matters: Render takes the first or last entry as the exon the connecting line runs
	    /// to.
	    /// </summary>
	    private readonly IList<ExonElement> exonElements = new List<ExonElement>();

        /// <summary>
        /// Create an annotation
        /// </summary>
        public AnnotElement(RectangleF rect, [NotNull] GeneCoords gene) : base(rect)
        {
            // With a null gene the element stays bare: Gene is null, no mouse handlers are
            // attached and highlighting stays off, and Name returns an empty string.
            if (gene == null) return;

            this.Gene = gene;
            IsHighlightAllowed = true;

            this.MouseEnters += AnnotElement_MouseEnters;
            this.MouseLeaves += AnnotElement_MouseLeaves;
        }

	    /// <summary>
	    /// Render's exon path reads ParentScaleY and parentOffset to place each exon, so this must
	    /// be called before rendering with exons shown.
	    /// </summary>
	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	    public void SetParentScaleYAndOffset(float parentScale, PointF parentLoc)
	    {
		    ParentScaleY = parentScale;
		    parentOffset = parentLoc;
	    }        

        private Brush Brush
        {
            // Picks the host's brush by strand: direct genes get DirAnnotBrush, opposite ones
            // OppAnnotBrush.
            get { return (Gene.Span.IsDir) ? parentHost.DirAnnotBrush : parentHost.OppAnnotBrush; }
        }

        public override string Name
        {
            // The gene number as text; the setter ignores any assigned value.
            get { return (Gene != null) ? Gene.GeneNo.ToString() : string.Empty; }
            set { }
        }

		public void AddExonElement(ExonElement exon)
		{
			exonElements.Add(exon);
		}

        /// <summary>
        /// Hover handler: publishes the gene to the track, switches to a hand cursor and writes the
        /// gene status text.
        /// </summary>
        private void AnnotElement_MouseEnters(object sender, MouseEventArgs args)
        {
	        var annotTrack = this.Parent as AnnotMapTrack;
	        if (annotTrack != null)
	        {
		        annotTrack.GeneUnderMouse = Gene;
	        }

            this.DrawingControl.Cursor = Cursors.Hand;
            TrackLoadUtils.SetGeneStatusText(MainForm.MainFormInstance, Gene, (annotTrack != null) ? annotTrack.Model as AnnotTrackModel : null);
                    
            // Repaints only on the transition to highlighted, so repeated enter events do not
            // invalidate again.
            if((IsHighlightAllowed) && (! IsHighlighted))
            {
                IsHighlighted = true;
                InvalidateHighlight();
            }
        }

        private void AnnotElement_MouseLeaves(object sender, EventArgs e)
        {
	        var annotTrack = this.Parent as AnnotMapTrack;
	        if (annotTrack != null)
	        {
		        annotTrack.GeneUnderMouse = null;
	        }

            this.DrawingControl.Cursor = Cursors.Arrow;
            // Clears the status line that the enter handler filled.
            MainForm.SetStatusText("");
                    
            if((IsHighlightAllowed) && (IsHighlighted))
            {
                IsHighlighted = false;
                InvalidateHighlight();
            }
        }

        /// <summary>
        /// The highlight outline is drawn 1 px outside the element, so the dirty rectangle is grown
        /// by 2 px on each side before invalidating.
        /// </summary>
        private void InvalidateHighlight()
        {
            if (DrawingControl != null)
            {
                Rectangle rect = this.DirtyRectangle;
                rect.Inflate(2, 2);
                DrawingControl.Invalidate(rect);
            }
        }

        /// <summary>
        /// Mirrors the element vertically within the track: with trackHeight 100, Y 10 and Height
        /// 20, Y becomes 70. The strand used for X is flipped while inverted, and exons already
        /// added are mirrored the same way.
        /// </summary>
        public void Invert(float trackHeight)
        {
            IsInverted = ! IsInverted;
            Y = trackHeight - Y - Height;
            X = IsInverted ? AnnotMapTrack.GetXforStrand(!Gene.Span.IsDir) : AnnotMapTrack.GetXforStrand(Gene.Span.IsDir);

			InvertExonElements(trackHeight);
        }

		private void InvertExonElements(float trackHeight)
		{
			foreach (var exonElement in exonElements)
			{
				exonElement.Y = trackHeight - exonElement.Y - exonElement.Height;
				exonElement.X = IsInverted ? ExonElement.GetXforStrand(!Gene.Span.IsDir) : ExonElement.GetXforStrand(Gene.Span.IsDir);
			}
		}

        public override void Render(PaintEventArgs args)
        {
            // Plain rendering: default pens and brushes, no quality marker.
            Render(args, null, null, null);
        }

        /// <summary>
        /// Render the virtual outline/colored box with the optional other elements.
        /// This may be called by a derived class't render.
        /// </summary>
        /// <param name="args">The args.</param>
        /// <param name="customPen">The custom pen for the rendering outline.</param>
        /// <param name="customBrush">The custom brush for the main rendering.</param>
        /// <param name="qualityColorAssets"></param>
        public void Render(PaintEventArgs args, Pen customPen, Brush customBrush, QualityColorAssets qualityColorAssets)
        {
            // Nothing is drawn until the element has a host to supply brushes and pens.
            if (parentHost == null) return;
            Graphics g = args.Graphics;
            var track = Parent as AnnotMapTrack;

            Rectangle rect = new Rectangle(ScreenRect.X, ScreenRect.Y, ScreenRect.Width, ScreenRect.Height);                
            Interval orfPosition = Gene.CdsSpan;

            var renderOrf = (track != null && orfPosition != null
                && (AlwaysShowOrf || IsHighlighted || IsStickyHighlighted));

            // Parsed as (IsDir == IsInverted) == false, so true when a direct gene is not inverted
            // or an opposite gene is inverted.
            bool isTopUp = (Gene.Span.IsDir == IsInverted == false);
            Interval orfScreen = null;
            if (renderOrf)
            {
                // Converts the coding span's model start and end to screen Y, so it can be clipped
                // against each exon or the box below.
                orfScreen = new Interval((int)track.FromModelToScreenY(orfPosition.Start), (int)track.FromModelToScreenY(orfPosition.End));
            }

            if (ShowExons) // exons
			{
				// With rect.X at 100 the connecting line runs at x = 105.
				int lineX = rect.X + 7 - 2; // EXON_WIDTH == 7
				// Needs at least one exon; First and Last throw on an empty list. Top-up genes run
				// the line to the last exon, others to the first.
				ExonElement turningExon = isTopUp ? exonElements.Last() : exonElements.First();
				// Scales the turning exon's top into screen Y the same way each exon's position is
				// scaled below.
				int turningY = (int) (parentOffset.Y + (turningExon.RectInParent.Top * ParentScaleY));
				RenderHighlightedLine(g, lineX, rect.Y, lineX, turningY, customPen);
				
				foreach (ExonElement exonElement in exonElements)
				{
					// Exons of 2 px or less on screen are drawn as a single horizontal line
					// instead of a box.
					int exonLength = (int) (exonElement.Height*ParentScaleY);
					Rectangle exonRect = new Rectangle(
						(int)(parentOffset.X + exonElement.RectInParent.Left),
						(int)(parentOffset.Y + (exonElement.Y*ParentScaleY)),
						(int) exonElement.Width,
						exonLength);

					if (exonLength <= 2)
					{
						RenderHighlightedLine(g, exonRect.X, exonRect.Y, exonRect.Right - 1, exonRect.Y, customPen);
					} else {
						// A custom brush wins over the exon's own; only texture brushes fill, any
						// other brush type leaves the exon unfilled but still outlined.
						var textureBrush = ((customBrush ?? exonElement.BackBrush) as TextureBrush);
						if (textureBrush != null)
						{
							// TranslateTransform composes with the current transform, so it is
							// reset first or the texture offset would pile up over repaints.
							textureBrush.ResetTransform();
                            // Anchors the texture pattern 9 px above the bottom of the exon for
                            // top-up genes, or 6 px above its top otherwise.
                            textureBrush.TranslateTransform(exonRect.X, isTopUp ? (exonRect.Y + (exonRect.Height - 7 - 2)) : (exonRect.Y - 6));
							g.FillRectangle(textureBrush, exonRect);
						}

						RenderHighlightedBox(g, exonRect, customPen);
					}

					// The coding bar is clipped to this exon's vertical extent; exons outside the
					// coding span get nothing because the top then exceeds the bottom.
					if (renderOrf)
						RenderOrfRectangle(g, Math.Max(orfScreen.Left, exonRect.Top), Math.Min(orfScreen.Right, exonRect.Bottom), exonRect.X);
				}				
			}
			else // Scaled gene
			{
				// A box under 2 px high collapses to a line; otherwise it is filled with the
				// host's method brush and outlined.
				if (rect.Height < 2)
				{
					RenderHighlightedLine(g, rect.X, rect.Y, rect.Right - 1, rect.Y, customPen);
				}
				else
				{
					g.FillRectangle(parentHost.MethodBrush, rect);
					RenderHighlightedBox(g, rect, customPen);
				}

				if (renderOrf)
				{
					RenderOrfRectangle(g, Math.Max(orfScreen.Left, rect.Top), Math.Min(orfScreen.Right, rect.Bottom), rect.X);
				}
			}

            if (qualityColorAssets != null)
            {
                // The marker goes by the right edge for top-up genes and to the left of the box
                // otherwise.
                var x = isTopUp
                    ? (rect.Right - 6 - QUALITY_RECT_DX)
                    : (rect.X + QUALITY_RECT_DX);
                var width = ORF_WIDTH + 2;

                if (ShowExons)
                {
                    // At most 5 px high: with a 20 px gene, min(6, 20) − 1 = 5.
                    var height = Math.Min(6, rect.Height) - 1;
                    var y = isTopUp ? rect.Top - QUALITY_RECT_DY - 1 : rect.Bottom - height + 1;
                    var qualityRect = new Rectangle(x, y, width, height);
                    g.DrawFilledRectangle(qualityColorAssets.DarkPen, qualityColorAssets.Brush, qualityRect);
                }
                else
                {
                    if (rect.Height < 2)
                    {
                        g.DrawLine(qualityColorAssets.Pen, x, rect.Y, x + width, rect.Y);
                    }
                    else
                    {
                        g.FillRectangle(qualityColorAssets.Brush, new Rectangle(x, rect.Y, width, rect.Height - 1));
                    }
                }
            }
        }
	    
        private void RenderHighlightedBox(Graphics gr, Rectangle rect, Pen customPen)
		{
			// DrawRectangle covers width + 1 pixels, so the outline is shrunk by one to stay
			// inside the box.
			var fillRect = new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 1);

			if ((IsHighlighted) || IsStickyHighlighted) {
				// The orange outline sits one pixel outside the black one on every side.
				var highlightRect = new Rectangle(rect.X - 1, rect.Y - 1, rect.Width + 1, rect.Height + 1);
				gr.DrawRectangle(HIGHLIGHT_PEN, highlightRect);
				gr.DrawRectangle(Pens.Black, fillRect);
			} else {
				gr.DrawRectangle(customPen ?? parentHost.PenElementEdge, fillRect);
			}
		}

        private void RenderHighlightedLine(Graphics gr, int x1, int y1, int x2, int y2, Pen customPen)
        {
			if ((IsHighlighted) || IsStickyHighlighted)
			{
				// Wraps the line in an orange rectangle with a 1 px margin before drawing the line
				// in black.
				var highlightRect = new Rectangle(x1 - 1, y1 - 1, x2 - x1 + 2, y2 - y1 + 2);
				gr.DrawRectangle(HIGHLIGHT_PEN, highlightRect);
				gr.DrawLine(Pens.Black, x1, y1, x2, y2);
			}
			else
			{
				gr.DrawLine(customPen ?? parentHost.PenElementEdge, x1, y1, x2, y2);
			}
        }

		private void RenderOrfRectangle(Graphics g, int top, int bottom, int x)
		{
			// Returns when the clipped span is empty or inverted, or when the host has no ORF
			// brush.
			if (top > bottom || parentHost.OrfBrush == null)
				return;

			// rectangle includes lines top and bottom
			var height = bottom - top - 1;
			// Spans too short for a visible box become a 3 px line: top 50 and bottom 52 give
			// height 1, so only a line at y = 50 is drawn.
			if (height < 2)
			{
				g.DrawLine(Pens.Black, x, top, x + ORF_WIDTH-1, top);
				return;
			}

			g.DrawFilledRectangle(Pens.Black, parentHost.OrfBrush, new Rectangle(x, top, ORF_WIDTH, height));
		}

        /// <summary>
		/// Contains point.  May be overridden as necessary.
		/// </summary>
		/// <param name="p">Point is in screen coordinates.</param>
		/// <returns>Result of Rectangle.Contains.</returns>
		public override bool ContainsPoint(Point p)
		{
			// In exon mode only a 15 px wide strip answers the mouse: the left one for direct
			// genes, the right one for opposite genes.
			if (ShowExons)
			{
				var rect = ScreenRect;
				var mouseZone = new RectangleF(rect.X + (Gene.Span.IsDir ? 0 : Width - 15), rect.Y, 15, rect.Height);
				return mouseZone.Contains(p);
			}
			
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
		    // No balloon unless the parent is an AnnotMapTrack with a model; the track builds it
		    // for this gene.
		    var track = this.Parent as AnnotMapTrack;
		    if (track == null || track.Model == null)
                return null;

			return track.CreateBalloon(Gene, mouseLocation, balloon);
		}

		#region ITrackFeature

		public IntervalD Span
		{
			get { return new IntervalD(Gene.Span); }
		}
		public string Label
		{
			get
			{
				// Empty when no PropertyStore is resolved; otherwise the store builds the gene's
				// label.
				var propStore = Hades.Get<PropertyStore>();
				return propStore != null ? propStore.BuildCachedGeneLabel(Gene) : "";
			}
		}

		#endregion

		#region event raising
		/// <summary>
		/// These forward mouse input to the events; the constructor's subscriptions make them drive
		/// the hover behaviour.
		/// </summary>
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

        #endregion

        /// <summary>
        /// Colours for the quality marker: Brush fills its box, Pen draws it when the gene is a
        /// line, and DarkPen outlines it in exon mode.
        /// </summary>
        public class QualityColorAssets
        {
            /// <summary>
            /// Fill brush
            /// </summary>
            public Brush Brush { get; set; }

            /// <summary>
            /// Border pen
            /// </summary>
            public Pen Pen { get; set; }

            public Pen DarkPen { get; set; }
        }
    }
}
