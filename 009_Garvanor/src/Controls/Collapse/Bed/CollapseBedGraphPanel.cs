/*
 * Draws one bedGraph track row inside a collapsible container, handing bar rendering to a
 * BedGraphTrackHelper and reading data through a tile viewport created from the track model's tile
 * provider. Each paint works out the nucleotide range to draw, picks a baseline and bar height
 * from which side of zero the data lies on, and updates the viewport so tiles are requested only
 * at finer zooms. The mouse handlers store the cursor position and hover state. Paint uses them to
 * draw a hairline selection box and to refresh the min/max values of any balloon made by
 * CreateBalloon. Tile batches for the viewed range repaint only their own screen strip, and
 * Dispose detaches both event handlers and frees the viewport.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;
using LandaNor.Balloon;
using Garvanor.Elements;
using Garvanor.Elements.Tiles;
using Garvanor.IoC;
using Garvanor.Properties;
using Garvanor.Tiles;
using Garvanor.Tiles.Bed;
using Garvanor.Tracks.Bed;
using Settings = Garvanor.Properties.Settings;

namespace Garvanor.Controls.Collapse.Bed
{
	[SupportedDisplayModes(DisplayMode.FLAT)]
	[HasOverlay(true)]
	[TrackType(TrackType.Unknown)]
	public class CollapseBedGraphPanel : CollapsePanel
	{
		#region Members
		/// <summary>
		/// Viewport owned by this panel; its NucRange is reassigned on every paint and it is
		/// disposed in Dispose.
		/// </summary>
		private readonly ITileViewPort tileViewPort;
		private readonly BedGraphTrackModel bedGraphTrackModel;
		private readonly BedGraphTileProvider tileProvider;

		private Point cursorLocation;
		private Boolean mousedOver;
		private readonly BedGraphTrackHelper helper;
		private LowLevelLog Log { get; set; }
		
		//we don't care about strand because none of the interation/drawing depends on the strand field
		public override Boolean IsStrandAgnostic => true;

		/// <summary>
		/// Set by CreateBalloon and handed to the balloon DTO; paint later updates its fields in
		/// place, so the open balloon shows current values.
		/// </summary>
		private QuantRectangle balloonValues;
		#endregion

		#region Constructors
		public CollapseBedGraphPanel( BedGraphTrackModel trackModel, CollapseContainerControl parentContainer ) : base( trackModel, parentContainer )
		{
			Log = Hades.Get<LowLevelLog>();
			Log.WriteLine( "Creating BedGraph panel {0}", trackModel.Name );

			tileViewPort = trackModel.TileProvider.CreateViewPort();

			bedGraphTrackModel = trackModel;
			if( this.bedGraphTrackModel != null )
			{
				// Seeds the viewport and the model with the container's current range, so the
				// first paint has a range before SeqRangeChangedHandler ever fires.
				tileViewPort.NucRange = ParentContainer.SeqRange;
				this.bedGraphTrackModel.UpdateNucRange( ParentContainer.SeqRange );
			}
			tileProvider = this.bedGraphTrackModel.TileProvider;
			tileProvider.AnyBatchReady += tileProvider_AnyBatchReady;
			helper = new BedGraphTrackHelper( this.bedGraphTrackModel );

			// Settings.Default outlives the panel, so this subscription must be undone in Dispose.
			Settings.Default.PropertyChanged += SettingsPropertyChanged;

			this.MouseOver += delegate( Object s, MouseEventArgs e )
			{
				this.cursorLocation = e.Location;
				mousedOver = true;
				Invalidate();
			};

			this.MouseOut += delegate( Object s, MouseEventArgs e )
			{
				// Only Y is reset; X keeps the last cursor column, which the next paint still uses
				// to build the selection interval.
				this.cursorLocation.Y = 0;
				mousedOver = false;
				ParentContainer.SetStatusText(null);
				Invalidate();
			};

			this.Name = trackModel.Name;

			Log.WriteLine( "BedGraph panel created" );
		}

		private void SettingsPropertyChanged( Object sender, PropertyChangedEventArgs e )
		{
			// Only a QuantTrackStyle change repaints; other settings are ignored.
			if( e.PropertyName != nameof ( Settings.Default.QuantTrackStyle ) ) return;
			OnDisplayModeChanged();
		}

		protected override void OnDisplayModeChanged()
		{
			Invalidate();
		}

		void tileProvider_AnyBatchReady( Object sender, BatchReadyEventArgs e )
		{
			// Overlap test between the batch and the viewport range; a batch 500–900 against a
			// view of 800–2000 passes because 500 ≤ 2000 and 900 ≥ 800.
			if( this.tileViewPort.NucRange != null && e.Start <= this.tileViewPort.NucRange.End && e.End >= this.tileViewPort.NucRange.Start )
			{
				var rect = ScreenRect;
				Int32 left = ParentContainer.FromModelToLocalX( e.Start );
				// The strip runs from the batch start to its end plus 45 pixels; if Start maps to
				// x=100 and End to x=300, width is 300 − 100 + 45 = 245.
				Int32 width = ParentContainer.FromModelToLocalX( e.End ) - left + 44 + 1;
				ParentContainer.Invalidate( new Rectangle( left, rect.Y, width, rect.Height ) );
			}
		}
		#endregion

		#region Overriden Methods
		public override void RenderContents( ColPanelPaintRequest e )
		{
			e.Graphics.DrawString( LabelText, Globals.FontRuler, Brushes.Gray, 0, 0 );
			var g = e.Graphics;

			// Brushes are built lazily from the current style whenever PositiveBrush has been
			// cleared.
			if( helper.PositiveBrush == null )
				helper.CreateBrushes( bedGraphTrackModel.Style ); //recreate brushes in case styles changed
			var displayRect = ScreenRect.SafeRectH();

			using( g.TemporarilySwitchTo( SmoothingMode.HighSpeed ) )
			{
				// Until the model is loaded only the placeholder fill is drawn, and no viewport
				// range is set in this paint.
				if( !bedGraphTrackModel.IsLoaded )
				{
					g.FillConstructionRectangle( displayRect );
					return;
				}

				var nucLeft = e.FirstVisibleNuc;
				var container = ParentContainer;
				// Clamps the clip area, converted to nucleotides, to the visible nucleotide range
				// so only the repainted part is rendered.
				var nucRange = new Interval( Math.Max( nucLeft, container.FromLocalXtoModel( e.ClipRectangle.Left - 44 ) ),
											 Math.Min( e.LastVisibleNuc, ParentContainer.FromLocalXtoModel( e.ClipRectangle.Right - 44 ) ) );

				// Default layout centres the baseline: for height 41, mid = 21 and drawWidth = 20,
				// leaving room for bars both above and below.
				Int32 mid = (displayRect.Height + 1) / 2;
				Int32 drawWidth = (displayRect.Height - 1) / 2;
				Int32 height = displayRect.Height;

				if( bedGraphTrackModel.DataSidePresent == BedGraphTrackDataSidePresent.POSITIVE_SIDE_DATA_PRESENT )
				{
					// With positive-only data the baseline drops to 90% of the height: height 41
					// gives mid = 36 and drawWidth = 34, so bars use nearly the full row.
					mid = (Int32)((height) * 0.9);
					drawWidth = (Int32)((height) * 0.9) - 2;
				}
				else if( bedGraphTrackModel.DataSidePresent == BedGraphTrackDataSidePresent.NEGATIVE_SIDE_DATA_PRESENT )
				{
					// Negative-only data mirrors this: height 41 gives mid = 41 − 36 = 5 and
					// drawWidth = 34, with bars hanging below.
					mid = height - (Int32)((height) * 0.9);
					drawWidth = (Int32)((height) * 0.9) - 2;
				}

				// draw the Mid Line
				g.FillRectangle( Brushes.Black, new Rectangle( 0, mid, displayRect.Width, 1 ) );

				// the chromeRange should be the view that is bufferd, so push the end out
				nucRange.End += tileProvider.TileSize;

				// Computed each paint but used only when the zoom test below passes.
				var nucRangeClipped = TrackLoadUtils.GetVisibleNucRange( this, e.FirstVisibleNuc, e.LastVisibleNuc, tileProvider.TileSize );

				// 1 / PixPerNuc is nucleotides per pixel; at PixPerNuc = 0.001 that is 1000 <
				// 8000, so tiles are requested, while more zoomed-out views clear the range.
				float pixPerToShowTile = 8000;//at what pixelperbase does this track call tiles to show?
				if( 1 / e.PixPerNuc < pixPerToShowTile )
				{
					// Must do TrackLoadUtils.Get... here because it needs PixPerNuc to decide whether to give a range or NULL
					tileViewPort.NucRange = nucRangeClipped;
				}
				else
				{
					tileViewPort.NucRange = null;
				}

				// init the map rendering BedGraphTrackHelper Style info and SelectionRectangle
				helper.ResetSelectionRectangle( mid );
				// Converts the horizontal scroll from pixels to nucleotides and subtracts it from
				// the nucleotide offset.
				var baseOffset = e.NucOffset - e.ScrollOffsetX / e.PixPerNuc;
				// Zero-width interval at the cursor column, passed to the helper as the selection.
				var selection = new Interval( cursorLocation.X, cursorLocation.X );
				var renderInfo = new MapRenderInfo
								 {
									 PixPerNuc = e.PixPerNuc,
									 NucRange = nucRange,
									 VisibleNucRange = new Interval( e.FirstVisibleNuc, e.LastVisibleNuc ),
									 ClipRegion = new Interval( (Int32) g.ClipBounds.Left, (Int32) g.ClipBounds.Right ),

									 BaseOffset = baseOffset, // used for rendering scaled genes -> horizontal track
									 Selection = selection,

									 DrawWidth = drawWidth,
									 Mid = mid,

									 MapMinCoord = (Int32) bedGraphTrackModel.MapModel.MinCoord,
									 ChromosomeScale = bedGraphTrackModel.ChromosomeScale,
									 IsVertical = false,
									 IsInverted = false,
									 IsDrawingInHighQuality = e.HighQualityMode,
									 DynamicallyScale = BedGraphTrack.DynamicallyScaleBedGraphValues
								 };

				// The selection rectangle and the values under the mouse are read from the helper
				// only after ResetSelectionRectangle and RenderMap have run in this paint.
				helper.RenderMap( g, renderInfo );

				if( mousedOver )
				{
					DrawSelection( g, e );
					var values = helper.GetValuesUnderMouse();
					// Null until CreateBalloon has run at least once.
					if( balloonValues != null )
					{
						balloonValues.MaxValue = values.MaxValue;
						balloonValues.MinValue = values.MinValue;
					}
				}
				else
				{
					if( balloonValues != null )
					{
						// NaN marks that nothing is under the mouse once it leaves the panel.
						balloonValues.MaxValue = Double.NaN;
						balloonValues.MinValue = Double.NaN;
					}
				}
			}
		}

		public override Balloon CreateBalloon( Point mouseLocation, Balloon balloon = null )
		{
			balloonValues = helper.GetValuesUnderMouse();
			// Model coordinate 49.5 pixels left of the mouse; the range below spans ±49.5 pixels
			// around it, truncated to whole nucleotides.
			var scrollOffsetNucs = ParentContainer.FromLocalXtoModelDouble( mouseLocation.X - 49.5 );
			var nucRange = new Interval( (Int32) ParentContainer.FromLocalXtoModelDouble( mouseLocation.X - 49.5 ),
												  (Int32) ParentContainer.FromLocalXtoModelDouble( mouseLocation.X + 49.5 ) );
			var dto = new QuantitativeBalloonDto
					  {
						  Title = this.Name,
						  Values = balloonValues,
						  MessageBrush = helper.PositiveBrush,
						  AltMessageBrush = helper.NegativeBrush,
						  IsInverted = false,
						  NucRange = nucRange,
						  PixPerNuc = ParentContainer.PixPerNuc,
						  IsVertical = false,
						  DrawingControl = ParentContainer,
						  ScrollOffSetNucs = scrollOffsetNucs,
						  StatusControl = ParentContainer
					  };
			// The model builds or reuses the balloon from the DTO; the existing balloon argument
			// is passed through unchanged.
			return bedGraphTrackModel.CreateBalloon( mouseLocation, dto, balloon );
		}

		#endregion

		#region Private Methods
		private void DrawSelection( Graphics g, ColPanelPaintRequest e )
		{
			// The helper's rectangle gives only the vertical extent; the horizontal position comes
			// from the hairline.
			var selectionRect = helper.GetSelectionRectangle();

			// if rect is not empty
			if( selectionRect.IsEmpty == false )
			{
				var localX = e.HairLinePoint.X;
				var chromeX = ParentContainer.FromLocalXtoModel( localX );
				// Round-tripping through model coordinates snaps the hairline to the left edge of
				// its nucleotide column.
				var screenX = ParentContainer.FromModelToLocalX( chromeX );
				// Width is at least 1 pixel or one nucleotide wide; height is inclusive, so
				// MinPixValue 10 and MaxPixValue 30 give 21 pixels.
				g.FillRectangle( helper.SelectionBrush, new Rectangle( screenX, selectionRect.MinPixValue, (Int32) Math.Max( 1, e.PixPerNuc ), Math.Max( 1, selectionRect.MaxPixValue - selectionRect.MinPixValue + 1 ) ) );
			}    
		}

		/// <summary>
		/// Sequence changes need no action here; only range changes reach the model.
		/// </summary>
		public override void SequenceChangedHandler( Object sender, EventArgs e )
		{
		}

		public override void SeqRangeChangedHandler( Object sender, EventArgs e )
		{
			bedGraphTrackModel.UpdateNucRange( ParentContainer.SeqRange );
		}

		/// <summary>
		/// Both unsubscriptions are needed, or the settings object and tile provider keep calling
		/// into a disposed panel.
		/// </summary>
		public override void Dispose()
		{
			Settings.Default.PropertyChanged -= SettingsPropertyChanged;
			tileProvider.AnyBatchReady -= tileProvider_AnyBatchReady;
			tileViewPort.Dispose();
			base.Dispose();
		}

		public override IEnumerable<TorleNex.Menu.ICrsMenuItem> GetMenuItems( Point mouseScreenPoint )
		{
			// Falls back to an empty list when the base call yields null, so AddRange below has a
			// list to add to.
			var items = base.GetMenuItems( mouseScreenPoint ).CastList<TorleNex.Menu.ICrsMenuItem>() ?? new List<TorleNex.Menu.ICrsMenuItem>();

			// The display-mode dropdown is added only when the container has a context menu.
			var hasMenu = ParentContainer != null && ParentContainer.CrsContextMenu != null;

			//style menu items
			if( hasMenu )
				items.AddRange( ParentContainer.CrsContextMenu.CreateDisplayModeDropdownMenu( Model,
					DisplayModeUtils.BEDGRAPH_DISPLAY_MODES ) );

			return items;
		}

		#endregion
	}
}
