using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.SnpModels;
using JetBrains.Annotations;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Quant;
using static NorveRel.SnpModels.SnpModel;

namespace Garvanor.Controls.Collapse.DetailView
{
	/// <summary>
	/// One lane of the quantitative detail view: draws local and chromosome-wide bars, variant
	/// letters and phasing lines for a single lane, offset by ScreenOffset inside the parent view.
	/// </summary>
	public class QuantDetailRow : IDisposable

	{
		#region Constants

		public Point ScreenOffset { get; internal set; }
		private const int PHASED_LINE_HEIGHT = 4;
		private const int PHASED_LINE_WIDTH = 2;
		private const int NUC_LETTER_HEIGHT = 15;

		/// <summary>
		/// Phase A and B share a gray hue; only the alpha differs (130 vs 60), so adjacent phase
		/// blocks stay distinguishable.
		/// </summary>
		private readonly Brush BrushPhaseA = new SolidBrush( Color.FromArgb( 130, Color.Gray ) );
		private readonly Brush BrushPhaseB = new SolidBrush( Color.FromArgb( 60, Color.Gray ) );
		private readonly Brush BrushPhaseHighlight = Brushes.Pink;
		#endregion

		#region Members
		[NotNull]
		public QuantTrackModel TrackModel { get; private set; }
		[NotNull]
		public IQuantLaneModel Model { get; private set; }
		public Size Size { get; internal set; }
		internal SizeF LabelSize { get; set; }
		internal SizeF ValueSize { get; set; }
		private Color color;
		private Brush labelBrush;
		private Brush globalBarBrush;
		private Brush barBrush;
		private Brush axisBrush;
		private Brush nucBackBrush;
		[NotNull]
		internal QuantDetailView Parent { get; set; }
		internal bool IsHighlighted => Parent.HighlightedRow == this;
		#endregion

		#region Constructors
		public QuantDetailRow( QuantTrackModel trackModel, IQuantLaneModel model )
		{
			TrackModel = trackModel;
			Model = model;
			// Unsubscribed in Dispose; the model would otherwise keep this row alive through the
			// event.
			Model.ColorChanged += model_ColorChanged;
			SetColor();
		}

		private void model_ColorChanged( object sender, EventArgs e ) => SetColor();

		/// <summary>
		/// A lane without its own color is drawn in black.
		/// </summary>
		private void SetColor() => Color = !Model.Color.HasValue ? Color.Black : Model.Color.Value;

		#endregion

		#region Methods
		/// <summary>
		/// Bar and axis brushes alias labelBrush, so only labelBrush is disposed; disposing
		/// barBrush or axisBrush separately would dispose the label brush twice.
		/// </summary>
		private void CreateBrushes()
		{
			labelBrush?.Dispose();
			labelBrush = new SolidBrush( color );

			barBrush = labelBrush;
			axisBrush = labelBrush;

			nucBackBrush?.Dispose();
			nucBackBrush = new SolidBrush( Color.FromArgb( 200, Color.White ) );
			globalBarBrush?.Dispose();
			globalBarBrush = new SolidBrush( color.DarkerColor() );
		}

		public void MeasureStrings( Graphics g )
		{
			// Sizes are measured with the parent's fonts, so Parent must be set before this runs.
			LabelSize = g.MeasureString( Model.Name ?? "", Parent.LabelFont );
			if( TrackModel.ChromosomePeakScale != null )
				ValueSize = g.MeasureString( Model.FormatMagnitude( (byte)TrackModel.ChromosomePeakScale.FullScale ), Parent.ValueFont );
		}

		/// <summary>
		/// Zero out the strings sizes, to avoid the inactive track lanes from influencing the relative track sizes.
		///
		/// Not the best place; it would be better to change the overall model to use Elements rather than Panels.
		/// </summary>
		public void ClearMetrics()
		{
			LabelSize = Size.Empty;
			ValueSize = Size.Empty;
		}

		public void RenderContents( PaintEventArgs e, HighResRenderArgs args )
		{
			var g = e.Graphics;
			// The caller's transform is restored at the end so later painting is not shifted by
			// ScreenOffset.
			var originalTransform = g.Transform;
			g.ResetTransform();
			g.TranslateTransform( ScreenOffset.X, ScreenOffset.Y );

			//track layout: label, values, graph
			var xGraphStart = Parent.GraphRect.Left;
			var graphWidth = Parent.GraphRect.Width;
			var xLabelStart = Parent.GraphRect.Right + 3;

			// Draw the highlight for the current track lane.
			if( IsHighlighted )
				g.FillRectangle( QuantDetailView.HIGHLIGHTED_LANE_BRUSH, 0, 0, Size.Width, Size.Height );

			var visibleRangeNucs = Parent.VisibleRangeNucs;
			// Variants are fetched over five times the visible width (two widths each side) so
			// phasing blocks that start or end off screen can still be joined into lines. Example:
			// visible 1000..1100 gives 800..1300.
			var chromRange = visibleRangeNucs == null ? null : new Interval( visibleRangeNucs.Left - 2 * visibleRangeNucs.Length,
										   visibleRangeNucs.Right + 2 * visibleRangeNucs.Length );

			//draw the contents of the graph, if data has been received
			if( visibleRangeNucs != null && args.LocalScale != null && args.ChromosomeScale != null )
			{
				Int32 leftOffset = visibleRangeNucs.Left;

				//draw the horizontal axis
				g.FillRectangle( axisBrush, xGraphStart, Size.Height, graphWidth, 1 );

				float localMin = args.LocalScale.Min;
				float localFullScale = args.LocalScale.FullScale;

				//draw first hairline position localy if exist
				float globalMin = args.ChromosomeScale.Min;
				float globalFullScale = args.ChromosomeScale.FullScale;
				INucQuantLookup quantLookup = args.QuantData;
				//draw bars as per every pixel
				var hairlineValue = -1;
				// Bars are drawn at BarWidth pixels per position, starting from the visible left
				// edge; e.g. position Left+3 with BarWidth 4 lands at x=12.
				foreach( var nucQuantPair in quantLookup.GetCoverage<byte>( visibleRangeNucs ) )
				{
					Int32 xPos = (nucQuantPair.Key - leftOffset) * Parent.BarWidth;
					byte quant = nucQuantPair.Value;
					// Height is at least 1 pixel so a value at the scale minimum still shows a
					// bar.
					Int32 height = Math.Max( 1, (Int32)((quant - localMin) * Size.Height / localFullScale) );
					g.FillRectangle( barBrush, xPos, Size.Height - height, Parent.BarWidth, height );

					// A zero chromosome-wide scale would divide by zero, so global bars are
					// skipped then.
					if( globalFullScale > 0 )
					{
						var height2 = Math.Max( 1, (Int32)((quant - globalMin) * Size.Height / globalFullScale) );
						g.FillRectangle( globalBarBrush, xPos, Size.Height - height2, Parent.BarWidth, height2 );
					}

					if( nucQuantPair.Key == Parent.HairLineNucs )
						hairlineValue = quant;
				}

				//draw snp positions
				var startX = -1;
				var endX = -1;
				var phase = PhaseType.NotPhased;
				var notPhasedSnps = new List<int>();
				var paintEndLineBorder = true;
				var highlightLine = false;
				if( Parent.SnpTileProvider != null )
					foreach( var tile in Parent.SnpTileProvider.GetTiles( visibleRangeNucs ).Where( t => t.IsReady ) )
					{
						var lane = (SnpTileLane)tile.GetLane( Model.LaneId );
						if( lane == null ) continue;
						foreach( var snp in lane.GetSnps( chromRange ) )
						{
							var xPos = (snp.Pos - leftOffset) * Parent.BarWidth;
							// Left of the view: only phased variants are kept, to find where the
							// block that crosses the left edge begins; nothing is drawn.
							if( snp.Pos < visibleRangeNucs.Left )
							{
								if( !snp.IsPhased )
									continue;
								if( phase == PhaseType.NotPhased )
								{
									phase = snp.Phase;
									startX = xPos;
									endX = xPos;
								}
								else if( snp.Phase == phase )
									endX = xPos;
								else
								{
									startX = xPos;
									endX = xPos;
									phase = snp.Phase;
								}
							}
							else if( snp.Pos > visibleRangeNucs.Right )
							{
								if( phase == PhaseType.NotPhased )
									break;
								if( snp.IsPhased )
								{
									if( snp.Phase != phase )
										break;
									endX = visibleRangeNucs.Right > xPos
										? (visibleRangeNucs.Right - leftOffset) * Parent.BarWidth
										: xPos;

									paintEndLineBorder = false;
								}
							}
							else
							{
								var snpInfo = SnpRenderInfo.GetSnpInfo( snp );
								// draw the background WHITE transparent rectangle for the NUC that will be written on, to see the NUC clearly even if the graph is tall
								Brush textBrush = SnpRenderInfo.RenderTextBrushes[(Byte)snpInfo.RenderIndex];
								Single snpWidth = Parent.NucLetterSize.Width;
								Int32 snpHeight = NUC_LETTER_HEIGHT;

								// Letters sit NucGlyphOffset in from the bar edge, one pixel left,
								// on a half-white backdrop so they stay readable over tall bars.
								Int32 x = xPos + Parent.NucGlyphOffset - 1;
								Int32 y = Size.Height - snpHeight;
								Single width = snpWidth + (Parent.NucGlyphOffset * 2); // add small rectangle size margin: 1 to left and 1 to right
								g.FillRectangle( nucBackBrush, xPos, y, width, snpHeight );
								if( snp.PloidFormat > 1 ) //indel
								{
									if( snp.IsIndel )
									{
										var letterReferenceNuc = snp.WildNuc.ToString();
										Font boldFont = snp.IsReference ? Globals.FontSeq : Globals.FontSnpIndel;
										var y1 = y + (snp.IsReference
											? 0f
											: (float)(0.05 * Globals.FontSeq.Height));
										var xadj = -(snp.IsReference
											? 0
											: (float)(0.25 * Parent.BarWidth));

										g.DrawString( letterReferenceNuc, boldFont, textBrush, x + xadj, y1 );
										if( snp.IsPhased && snp.Var2 != 'n' ) //draw htz indel alleles
										{
											g.FillRectangle( nucBackBrush, xPos, y - snpHeight, width, snpHeight ); //first allele
											g.DrawString( letterReferenceNuc, boldFont, textBrush, x + xadj, y - snpHeight );
											// Extra alleles stack upward, one letter height each,
											// above the base letter.
											if( snp.PloidFormat > 2 ) //trizomy, draw second and third allele
											{
												g.FillRectangle( nucBackBrush, xPos, y - 3 * snpHeight, width, 2 * snpHeight ); //second allele
												g.DrawString( letterReferenceNuc, boldFont, textBrush, x + xadj, y - 2 * snpHeight );
												g.DrawString( letterReferenceNuc, boldFont, textBrush, x + xadj, y - 3 * snpHeight );
											}
										}
									}
									else
									{
										g.DrawString( snp.Var1.ToString().ToLower(), Globals.FontSeq, textBrush, x, y );
										if( (snp.IsPhased || snp.Dosage == DosageType.Mix)
											&& snp.Var2 != 'n' ) //draw htz variant allele
										{
											g.FillRectangle( nucBackBrush, xPos, y - snpHeight, width, snpHeight ); //first allele
											g.DrawString( snp.Var2.ToString().ToLower(), Globals.FontSeq, textBrush, x, y - snpHeight );
											if( snp.PloidFormat > 2 ) //trizomy, draw second and third allele
											{
												g.FillRectangle( nucBackBrush, xPos, y - 3 * snpHeight, width, 2 * snpHeight ); //second allele
												g.DrawString( snp.Var3.ToString().ToLower(), Globals.FontSeq, textBrush, x, y - 2 * snpHeight );
												g.DrawString( snp.Var4.ToString().ToLower(), Globals.FontSeq, textBrush, x, y - 3 * snpHeight );
											}
										}
									}
								}
								else //draw haploid allele
									g.DrawString( snpInfo.LetterString, Globals.FontSeq, textBrush, x, y );
								// Unphased variants inside an open block are remembered so the
								// phase line breaks around their letters.
								if( !snp.IsPhased )
								{
									if( endX != -1 )
										notPhasedSnps.Add( xPos );
									continue; //ignore not phased snps
								}
								if( phase == PhaseType.NotPhased )
								{
									phase = snp.Phase;
									startX = xPos;
									endX = xPos;
								}
								else if( snp.Phase == phase )
									endX = xPos;
								else
								{
									// end of phased chromosomal area - draw the line indicating that it is phased
									PaintPhasedSnpLine( e, startX, endX, phase, notPhasedSnps, true, highlightLine );
									highlightLine = false;
									startX = xPos;
									endX = xPos;
									phase = snp.Phase;
									notPhasedSnps.Clear();
								}

								// The highlight flag applies to the block containing the
								// highlighted variant and resets when that block is painted.
								if( lane.LaneId == Parent.HighlightedPhasedSnpPosAtLane.Item1
									&& snp.Pos == Parent.HighlightedPhasedSnpPosAtLane.Item2
								) highlightLine = true;
							}
						}
					}

				// Closes the last open block; if no phased variant was seen, startX is still -1
				// and nothing is drawn.
				PaintPhasedSnpLine( e, startX, endX, phase, notPhasedSnps, paintEndLineBorder, highlightLine );

				//draw the label for this lane
				if( Model.Name != null )
					g.DrawString( Model.Name, Parent.LabelFont, labelBrush, xLabelStart, Size.Height - LabelSize.Height );

				// Draw the data value for the "first hairline" position, which is the plotted nucleotide
				if( hairlineValue > 0 )
				{
					var valueString = Model.FormatMagnitude( hairlineValue );
					g.DrawString( valueString, Parent.ValueFont, labelBrush, xLabelStart, Size.Height - LabelSize.Height * 2.3f );
				}
			}

			g.Transform = originalTransform;
		}

		/// <summary>
		/// Draws a phase block: a full-height border at each end and a thin line at the top joining
		/// them, with gaps where unphased variant letters sit.
		/// </summary>
		private void PaintPhasedSnpLine( PaintEventArgs e, Int32 xStart, Int32 xEnd, PhaseType phase, List<int> notPhasedSnps, Boolean paintEndBorder = true, Boolean highlightLine = false )
		{
			var g = e.Graphics;
			var nucWidth = (Int32)Parent.NucLetterSize.Width;
			var lineWidhtPx = PHASED_LINE_WIDTH;
			var lineHeightPx = PHASED_LINE_HEIGHT;
			Brush brush = highlightLine
				? BrushPhaseHighlight
				: phase == PhaseType.PhaseA
					? BrushPhaseA
					: BrushPhaseB;

			var tempX = xStart;
			// The 3 px margin keeps the end border clear of a neighbouring letter.
			var tempX2 = xEnd + nucWidth + 3; // Add 3px margin to remove black scale when last snp is one before another start.
			//Don't paint over not phased snps
			if( notPhasedSnps.Any() )
			{
				g.FillRectangle( brush, new Rectangle( tempX, 0, lineWidhtPx, Size.Height ) ); //draw border line
				if( xEnd > notPhasedSnps.First() ) //skip painting when first phased snp is after first not phased snp (there start line is already painted)
					foreach( var xBorder in notPhasedSnps )
					{
						tempX2 = xBorder;
						// Segments narrower than a letter are skipped so they do not paint over
						// letters.
						if( (tempX2 - tempX) >= nucWidth ) //avoid painting over letters
							g.FillRectangle( brush, new Rectangle( tempX + lineWidhtPx, 0, tempX2 - tempX, lineHeightPx ) ); //draw continous phased line
						tempX = xBorder + nucWidth;
					}
				tempX2 = xEnd + nucWidth + 3;
				if( !paintEndBorder && xEnd == notPhasedSnps.Last() ) // No 3px margin when no border follows the last snp.
					tempX2 = xEnd;
				g.FillRectangle( brush, new Rectangle( tempX + lineWidhtPx, 0, tempX2 - tempX - (2 * lineWidhtPx), lineHeightPx ) ); //draw last line
				if( paintEndBorder )
					g.FillRectangle( brush, new Rectangle( tempX2 - lineWidhtPx, 0, lineWidhtPx, Size.Height ) ); //draw border line
			}
			else if( tempX != -1 ) // only when phased
			{
				g.FillRectangle( brush, new Rectangle( tempX, 0, lineWidhtPx, Size.Height ) ); //draw border line
				g.FillRectangle( brush, new Rectangle( tempX + lineWidhtPx, 0, tempX2 - tempX - (2 * lineWidhtPx), lineHeightPx ) ); //draw last line
				if( paintEndBorder )
					g.FillRectangle( brush, new Rectangle( tempX2 - lineWidhtPx, 0, lineWidhtPx, Size.Height ) ); //draw border line
			}
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			if( Model != null )
				Model.ColorChanged -= model_ColorChanged;
		}

		/// <summary>
		/// Setting an equal color is ignored so brushes are rebuilt only on a real change.
		/// </summary>
		public Color Color
		{
			get { return color; }
			private set
			{
				if( color == value )
					return;

				color = value;
				CreateBrushes();
			}
		}
		#endregion
	}
}
