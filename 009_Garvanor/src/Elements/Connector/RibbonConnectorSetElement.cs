/*
 * Draws the band of connector ribbons between two plates' tracks, and handles hover, right-click
 * and highlight for them. Render rebuilds the on-screen geometry (one ScreenRibbon polygon plus
 * end rectangles per ribbon) only when plate rectangles, clip, the ribbon list or highlights
 * change. RenderScreenElements fills the polygons, and RenderPlateOverlays fills the end
 * rectangles over the tracks. When the raw list holds at least MAX_RAW_RIBBONS ribbons, zooming
 * out arms a one-shot timer. The timer runs clustering on a SingleTaskExecutor, and its merged
 * list replaces the raw list in the next Render. IsChildHit keeps focusedRibbon in step with the
 * mouse, and a right-click copies it into clickedRibbon for the menu actions.
 */
using Qualara;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Statistics.Clustering;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.Tree;
using TorleNex.GraphicsDX;
using LandaNor;
using LandaNor.EngineLib;
using Garvanor.Controls;
using Garvanor.Elements.Tracks;
using Garvanor.Forms;
using Garvanor.IoC;
using Garvanor.Tracks;

namespace Garvanor.Elements.Connector
{

	public class RibbonConnectorSetElement : ConnectorSetElement<RibbonConnectorSet, TrackConnectorRibbonElement>
	{
		/// <summary>
		/// Screen rectangles of both plates, captured at the start of each Render and read by
		/// RebuildScreenElements and ScreenRect.
		/// </summary>
		private PlateZoomState plateScreenRect;

		/// <summary>
		/// Inner facing edges of the two plates, set in RebuildScreenElements; ScreenRect spans
		/// between them.
		/// </summary>
		private int leftEdge;
		private int rightEdge;
		/// <summary>
		/// Horizontal extents of the end rectangles drawn over track 1 and track 2; also used for
		/// hit testing, and left1 &lt; right1 decides the gradient direction.
		/// </summary>
		private int left1;
		private int right1;
		private int left2;
		private int right2;

		/// <summary>
		/// X coordinates where each ribbon polygon meets side 1 and side 2.
		/// </summary>
		private int ribbonX1;
		private int ribbonX2;

		/// <summary>
		/// Track fill colors from GetColor, Color.Empty when a track has none; refreshed on every
		/// rebuild.
		/// </summary>
		private Color color1;
		private Color color2;

		private readonly ContextMenuStrip contextMenu;
		/// <summary>
		/// Brushes owned by this element, recreated in PrepareFixedAssets and disposed in Dispose;
		/// all other brushes are borrowed from the stage color set.
		/// </summary>
		private Brush ribbonBrush;
		private Brush clusterRibbonBrush;
		private Brush clusterSideBrush;
		private Brush brush1;
		private Brush brush2;

		/// <summary>
		/// Raw ribbon list given at construction; clustering reads it but never changes it.
		/// </summary>
		private readonly IList<TrackConnectorRibbon> ribbons;

		/// <summary>
		/// Output of the last finished clustering run; null means the raw list is drawn.
		/// </summary>
		private IList<TrackConnectorRibbon> clusteredRibbons;
		private readonly QualaraTimer clusterTimer;
		/// <summary>
		/// Geometry built by RebuildScreenElements and read by both render passes and IsChildHit;
		/// each entry owns a GraphicsPath that is disposed on rebuild.
		/// </summary>
		private readonly IList<ScreenRibbon> ribbonsOnScreen;

		/// <summary>
		/// Ribbon under the mouse, EMPTY when none; clickedRibbon below keeps the right-clicked one
		/// for the menu handlers.
		/// </summary>
		private TrackConnectorRibbon focusedRibbon;
		private TrackConnectorRibbon clickedRibbon;

		private readonly IDictionary<string, TrackConnectorRibbon> highlightedRibbons;

		/// <summary>
		/// Prepared builders keyed by ARGB color, made on the first clustering run and reused after
		/// it; allRibbonsByColor keeps the color groups too small to cluster, which pass through
		/// unchanged.
		/// </summary>
		private IDictionary<int, RibbonClusterBuilder> clusterBuildersByColor;
		private IDictionary<int, IList<TrackConnectorRibbon>> allRibbonsByColor;

		/// <summary>
		/// Created lazily on the first timer callback.
		/// </summary>
		private SingleTaskExecutor<ClusterRibbonsArgs, IList<TrackConnectorRibbon>> clusterExecutor;
		/// <summary>
		/// Reused for the four corners of every ribbon polygon so that no array is allocated per
		/// ribbon.
		/// </summary>
		private readonly Point[] pointsBuffer = new Point[ 4 ];

		/// <summary>
		/// One threshold with four uses: creating the timer, choosing which color groups get
		/// clustered, asking for clustering in Render, and drawing extreme ribbons when few are on
		/// screen.
		/// </summary>
		private const int MAX_RAW_RIBBONS = 1000;
		/// <summary>
		/// Largest pixel gap handed to RibbonClusterBuilder.Cluster.
		/// </summary>
		private const int MAX_RIBBON_GAP_PIX = 2;
		private const long CLUSTER_INTERVAL_MILLIS = 300;

		/// <summary>
		/// Id given to every ribbon produced by clustering; GetElementBrushes checks it to paint
		/// uncolored cluster output gray.
		/// </summary>
		private static readonly NumId CLUSTER_RIBBON_ID = new NumId( long.MinValue );
		private static readonly Color CLUSTER_COLOR = Color.Gray;

		/// <summary>
		/// When the larger visible model span of the two tracks is below this count, clustering is
		/// dropped and raw ribbons are drawn.
		/// </summary>
		private const int SMALL_NUC_REGION = 10000000;

		/// <summary>
		/// Connector ids currently highlighted by the highlight manager, refreshed only when
		/// highlightDirty is set.
		/// </summary>
		private readonly HashSet<NumId> ribbonHighlights = new HashSet<NumId>();

		/// <summary>
		/// Reference to the list used in the last rebuild; a new reference, such as an arriving
		/// cluster result, forces the next Render to rebuild.
		/// </summary>
		private IList<TrackConnectorRibbon> lastRibbons;

		public IItemHighlightManager ItemHighlightManager { get; set; }


		public const string CONNECTOR_PROPERTIES_LABEL = "Connector properties...";
		public const string CONNECTOR_PROPERTIES_NAME = "menuItemConnProperties";
		public const string CONNECTOR_DELETE_LABEL = "Delete all external file connectors...";
		public const string CONNECTOR_DELETE_NAME = "menuItemConnDelete";

		public RibbonConnectorSetElement( RibbonConnectorSet connectorSet, IList<TrackConnectorRibbon> ribbons )
			: base( connectorSet )
		{
			// Item names are set so that HandleRightClick can find the delete item again.
			contextMenu = new ContextMenuStrip();
			contextMenu.Items.Add( CONNECTOR_PROPERTIES_LABEL, null,
				( s, e ) => { ShowDetailsForm(); } ).Name = CONNECTOR_PROPERTIES_NAME;
			contextMenu.Items.Add( CONNECTOR_DELETE_LABEL, null,
				( s, e ) => { ShowDeleteForm(); } ).Name = CONNECTOR_DELETE_NAME;

			highlightedRibbons = new Dictionary<string, TrackConnectorRibbon>();

			// Unsubscribed in Dispose.
			ItemHighlightManager = Hades.Get<IItemHighlightManager>();
			ItemHighlightManager.ItemHighlightChanged += highlight_Changed;

			HitType = HitTypes.MouseOver | HitTypes.LeftClick | HitTypes.RightClick;
			this.ribbons = ribbons;
			ribbonsOnScreen = new List<ScreenRibbon>();
			focusedRibbon = TrackConnectorRibbon.EMPTY;
			clickedRibbon = TrackConnectorRibbon.EMPTY;
			clusterBuildersByColor = null;

			// Only large ribbon sets get a timer. With clusterTimer null, the ?. calls in Render
			// do nothing and clustering never starts. AutoReset is false, so the timer fires once
			// per arming.
			if (ribbons.Count >= MAX_RAW_RIBBONS)
			{
				clusterTimer = new QualaraTimer( CLUSTER_INTERVAL_MILLIS ) { AutoReset = false };
				clusterTimer.Elapsed += clusterTimer_Elapsed;
			}
			else
			{
				clusterExecutor = null;
				clusterTimer = null;
			}

			// Mouse-over and left-click arrive through IsChildHit; these two need their own
			// handlers.
			RightClick += ( s, e ) => { HandleRightClick( e ); };
			MouseLeaves += ( s, e ) => { HandleMouseLeave( e ); };
		}


		/// <summary>
		/// Called on the UI thread from the timer handler. Returns without clustering unless the
		/// control, ribbons and both plates' map items with start and end are present. It then
		/// submits the ribbons, both model intervals and each track's model-units-per-pixel scale
		/// to the executor.
		/// </summary>
		private void ClusterRibbonsAsync()
		{
			IMapItem m1 = ConnectorSet.Plate1.MapItem;
			IMapItem m2 = ConnectorSet.Plate2.MapItem;
			if ( DrawingControl == null || ribbons == null || m1 == null || m2 == null || !m1.Start.HasValue || !m1.End.HasValue || !m2.Start.HasValue || !m2.End.HasValue )
				return;

			DoubleLightInterval map1 = new DoubleLightInterval( m1.Start.Value, m1.End.Value );
			DoubleLightInterval map2 = new DoubleLightInterval( m2.Start.Value, m2.End.Value );

			if ( clusterExecutor == null )
			{
				clusterExecutor = new SingleTaskExecutor<ClusterRibbonsArgs, IList<TrackConnectorRibbon>>(
					clusterRibbons_Work,
					clusterRibbons_Complete,
					clusterRibbons_Error,
					null,
					DrawingControl
				);
			}
			clusterExecutor?.Execute( new ClusterRibbonsArgs( ribbons, map1, map2, GetNucsPerPix( ConnectorSet.Track1, map1 ),GetNucsPerPix( ConnectorSet.Track2, map2 ) ));
		}

		/// <summary>
		/// Example: span 1..1000 drawn from screen y 100 to 199 gives (1000 - 1 + 1) / (199 - 100 +
		/// 1) = 10 units per pixel; Abs covers a track drawn upside down.
		/// </summary>
		private static double GetNucsPerPix( Track track, DoubleLightInterval span )
		{
			double a = track.FromModelToScreenYd( span.Left );
			double b = track.FromModelToScreenYd( span.Right );
			return Math.Abs( ( span.Right - span.Left + 1 ) / ( b - a + 1 ) );
		}

		/// <summary>
		/// Runs on the timer's thread, so the work is marshalled to the UI thread; a missing
		/// control skips the run.
		/// </summary>
		private void clusterTimer_Elapsed( object sender, ElapsedEventArgs e )
		{
			Control c = DrawingControl;
			if ( c == null )
				return;
			c.UIThread( ClusterRibbonsAsync );
		}

		/// <summary>
		/// A null result means the run was cancelled, and the previous clusters stay in place. A
		/// new list reference makes the next Render rebuild.
		/// </summary>
		private void clusterRibbons_Complete( ClusterRibbonsArgs a, IList<TrackConnectorRibbon> r )
		{
			if ( r == null )
				return;
			clusteredRibbons = r;
			DrawingControl.RequestRefresh();
		}

		/// <summary>
		/// On the first run the ribbons are grouped by ColorArgb. Groups of MAX_RAW_RIBBONS or more
		/// get a prepared builder and leave byColor, and the rest pass through unclustered. For
		/// example, 1500 red and 200 blue ribbons give one red builder and 200 blue ribbons copied
		/// as they are. Later runs reuse the cached builders and only call Cluster with the new
		/// scales.
		/// </summary>
		private IList<TrackConnectorRibbon> clusterRibbons_Work( ClusterRibbonsArgs a )
		{
			IDictionary<int, RibbonClusterBuilder> builders = clusterBuildersByColor;
			if ( builders == null )
			{
				builders = new SafeDictionary<int, RibbonClusterBuilder>();
				MultiDictionary<int, TrackConnectorRibbon> byColor = new MultiDictionary<int, TrackConnectorRibbon>();

				foreach ( TrackConnectorRibbon r in a.Ribbons )
				{
					byColor.Add( r.ColorArgb, r );
				}

				// ToList takes a snapshot because byColor loses entries inside the loop.
				foreach ( KeyValuePair<int, IList<TrackConnectorRibbon>> pair in byColor.ToList() )
				{
					int color = pair.Key;
					IList<TrackConnectorRibbon> raw = pair.Value;

					if ( raw.Count < MAX_RAW_RIBBONS )
						continue;

					byColor.Remove( color );

					RibbonClusterBuilder builder = new RibbonClusterBuilder();
					builders[ color ] = builder;
					builder.Prepare( raw.Select( r => new RibbonCoords( r.FromSpan.Start, r.ToSpan.Start, r.FromSpan.End, r.ToSpan.End ) ), a.Map1, a.Map2 );
					// Cancelling here returns before anything is cached, so the next run repeats
					// the preparation.
					if ( clusterExecutor.IsCancelled() )
						return null;
				}

				clusterBuildersByColor = builders;
				allRibbonsByColor = byColor;
			}

			// Pass-through groups go into the result first, then the output of each builder.
			List<TrackConnectorRibbon> result = new List<TrackConnectorRibbon>();
			foreach ( KeyValuePair<int, IList<TrackConnectorRibbon>> pair in allRibbonsByColor )
			{
				result.AddRange( pair.Value );
			}

			if ( clusterExecutor.IsCancelled() )
				return null;

			foreach ( KeyValuePair<int, RibbonClusterBuilder> pair in builders )
			{
				int color = pair.Key;
				RibbonClusterBuilder b = pair.Value;

				foreach ( RibbonCluster cl in b.Cluster( a.NucsPerPix1, a.NucsPerPix2, MAX_RIBBON_GAP_PIX, clusterExecutor ) )
				{
					if ( clusterExecutor.IsCancelled() )
						return null;

					// ClusterNo -1 yields the cluster's sub-ribbons one by one; any other number
					// yields one merged ribbon for the whole cluster.
					if ( cl.ClusterNo == -1 )
					{
						result.AddRange( cl.SubRibbons.Select( r => ConvertRibbon( r, color ) ) );
					}
					else
					{
						result.Add( ConvertRibbon( cl.ClusteredRibbon, color ) );
					}
				}
			}
			return result;
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private TrackConnectorRibbon ConvertRibbon( RibbonCoords r, int color )
		{
			return new TrackConnectorRibbon( CLUSTER_RIBBON_ID, "Cluster", new DoubleLightInterval( r.XStart, r.XEnd ), new DoubleLightInterval( r.YStart, r.YEnd ), color );
		}

		private void clusterRibbons_Error( ClusterRibbonsArgs a, Exception ex )
		{
			// Errors are only traced; clusteredRibbons keeps its previous value.
			Trace.TraceError( "Error clustering ribbons: " + ex.FullMessage() + "\n" + ex.FullStackTrace() );
		}

		public override void Render( PaintEventArgs args )
		{
			plateScreenRect = new PlateZoomState( ConnectorSet.Plate1.ScreenRect, ConnectorSet.Plate2.ScreenRect );
			IList<TrackConnectorRibbon> ribbonsToDraw = clusteredRibbons ?? ribbons;
			Rectangle clipBounds = DrawingControl.Bounds;


			// Geometry is rebuilt only when something it depends on changed; otherwise the cached
			// ScreenRibbons are drawn again.
			if ( !Equals( plateScreenRect, lastPlateRect ) || !Equals( clipBounds, lastClip ) || !ReferenceEquals( lastRibbons, ribbonsToDraw ) || highlightDirty )
			{
				bool needClusters = false;

				// With 5% tolerance, both results <= 0 means neither plate grew, which covers
				// zoom-out and unchanged size. That case asks for clustering when more than
				// MAX_RAW_RIBBONS ribbons would be drawn. A plate growing more than 10% beyond its
				// height at the last clustering request also re-clusters. Growth below that keeps
				// the current list.
				int h1Comp = CompareHeight( plateScreenRect.Plate1.Height, lastPlateRect.Plate1.Height );
				int h2Comp = CompareHeight( plateScreenRect.Plate2.Height, lastPlateRect.Plate2.Height );
				if ( h1Comp <= 0 && h2Comp <= 0 )
				{
					needClusters = ribbonsToDraw.Count > MAX_RAW_RIBBONS;
				}
				else if ( ( h1Comp != 0 || h2Comp != 0 ) && ( CompareHeight( plateScreenRect.Plate1.Height, lastClusterSetPoint.Plate1.Height, HEIGHT_TOLERANCE_PERCENT_LOOSE ) > 0 || CompareHeight( plateScreenRect.Plate2.Height, lastClusterSetPoint.Plate2.Height, HEIGHT_TOLERANCE_PERCENT_LOOSE ) > 0 ) )
				{
					needClusters = true;
				}

				lastPlateRect = plateScreenRect;
				lastClip = clipBounds;

				if ( needClusters )
				{
					// The larger of the two tracks' visible model spans decides whether the view
					// is close enough to show raw ribbons.
					int nucsOnScreen = Math.Max( GetNucsOnScreen( ConnectorSet.Track1, plateScreenRect.Plate1, clipBounds ), GetNucsOnScreen( ConnectorSet.Track2, plateScreenRect.Plate2, clipBounds ) );
					if ( nucsOnScreen < SMALL_NUC_REGION )
					{
						// Close view: stop any pending run, drop the clusters and draw the raw
						// ribbons now.
						clusterTimer?.Stop();
						ribbonsToDraw = ribbons;
						clusteredRibbons = null;
						needClusters = false;
					}
				}

				// Stored before the rebuild so that the next comparison sees the list actually
				// drawn.
				lastRibbons = ribbonsToDraw;
				RebuildScreenElements( clipBounds, ribbonsToDraw );

				if ( needClusters )
				{
					// Records the plate heights for the next 10% check and resets the one-shot
					// timer so that its handler can start clustering for this zoom.
					lastClusterSetPoint = plateScreenRect;
					clusterTimer?.Reset();
				}
			}

			// Runs on every paint, whether or not a rebuild happened.
			RenderScreenElements( args );
		}

		private const int HEIGHT_TOLERANCE_PERCENT = 5;
		private const int HEIGHT_TOLERANCE_PERCENT_LOOSE = 10;

		/// <summary>
		/// Returns 0 when the difference is within tolerance percent of the mean, else the sign of
		/// a - b. Example: 100 vs 104 gives 4 / 102 ≈ 0.039 &lt;= 0.05, so 0; 100 vs 120 gives 20 /
		/// 110 ≈ 0.18, so -1. Two zero heights return 0 before any division.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private int CompareHeight( int a, int b, int tolerance = HEIGHT_TOLERANCE_PERCENT )
		{
			int sum = a + b;
			if ( sum == 0 )
				return 0;

			double avg = sum / 2.0;
			if ( Math.Abs( ( b - a ) / avg ) <= tolerance / 100.0 )
				return 0;
			return a.CompareTo( b );
		}

		/// <summary>
		/// Converts the vertical overlap of plate and clip to model coordinates and counts it
		/// inclusively; the result is truncated to int.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private static int GetNucsOnScreen( Track track, Rectangle plateSr, Rectangle clip )
		{
			double vb = track.FromScreenToModelYd( Math.Min( plateSr.Bottom, clip.Bottom ) );
			double vt = track.FromScreenToModelYd( Math.Max( clip.Top, plateSr.Top ) );
			return ( int ) Math.Abs( vb - vt ) + 1;
		}

		/// <summary>
		/// Draws only on a MapStage. Smoothing follows draft mode. The borrowed assets and the
		/// smoothing switch are released in finally, even on the early return for an empty
		/// rectangle. A ribbon polygon is filled when it is marked to draw or is highlighted, and
		/// the yellow highlight is painted over the normal fill.
		/// </summary>
		private void RenderScreenElements( PaintEventArgs e )
		{
			Graphics g = e.Graphics;
			MapStage stage = DrawingControl as MapStage;
			ColorSetGdi mapColors = null;
			IDisposable assets = null;
			IDisposable smoothingScope = null;
			
			if ( stage == null )
				return;


			smoothingScope = g.TemporarilySwitchTo( stage.IsDraft ? SmoothingMode.HighSpeed : SmoothingMode.HighQuality );
			mapColors = stage.MarkerColorSet;
			assets = mapColors.BorrowAssets();
			try
			{
				// Stored for GetElementBrushes, which sizes gradient brushes to it.
				safeScreenRect = ScreenRect.SafeRectV();
				if ( safeScreenRect.Width <= 0 || safeScreenRect.Height <= 0 )
					return;

				PrepareFixedAssets();

				Brush hb = GetHighlightBrush( mapColors, assets );
				foreach ( ScreenRibbon el in ribbonsOnScreen )
				{
					ElementBrushes b = GetElementBrushes( el, mapColors, assets, hb );
					if ( b.ElHighlightBrush != null || el.DrawRibbon )
					{
						g.FillPath( b.MidBrush, el.Path );
						if ( b.ElHighlightBrush != null )
							g.FillPath( b.ElHighlightBrush, el.Path );
					}
				}
			}
			finally
			{
				smoothingScope?.Dispose();
				assets?.Dispose();
			}
		}

		/// <summary>
		/// Builds the owned brushes used for fully opaque ribbons. Example: Alpha 50 gives min(220,
		/// 150) * 2 / 3 = 100, so baseAlpha is 100 and the side alpha is 20. Alpha 100 is capped at
		/// 220 and gives 146 and 28. Ribbon and cluster brushes are recreated when alpha or the
		/// screen rectangle changes; brush1 and brush2 only when alpha changes or on first use.
		/// </summary>
		private void PrepareFixedAssets()
		{
			int rAlpha = TrackConnectorRibbonElement.Alpha;
			int alpha = Math.Min( 220, rAlpha * 3 ) * 2 / 3;
			baseAlpha = QuantizeAlpha( alpha );
			int embAlpha = QuantizeAlpha( alpha / 5 );

			bool same = lastRibbonAlpha == rAlpha;

			if ( !same || lastLinearBrushRect != safeScreenRect || clusterSideBrush == null )
			{
				lastLinearBrushRect = safeScreenRect;

				ribbonBrush?.Dispose();
				clusterRibbonBrush?.Dispose();
				clusterSideBrush?.Dispose();

				// With equal track colors a solid brush is enough; otherwise a horizontal gradient
				// across the element, with color order flipped by comparing left1 and right1.
				Color c1 = System.Drawing.Color.FromArgb( baseAlpha, color1 );
				if ( Equals( color1, color2 ) )
				{
					ribbonBrush = new SolidBrush( c1 );
				}
				else if ( left1 < right1 )
				{
					ribbonBrush = new LinearGradientBrush( safeScreenRect, c1, System.Drawing.Color.FromArgb( baseAlpha, color2 ), LinearGradientMode.Horizontal );
				}
				else
				{
					ribbonBrush = new LinearGradientBrush( safeScreenRect, System.Drawing.Color.FromArgb( baseAlpha, color2 ), c1, LinearGradientMode.Horizontal );
				}

				clusterRibbonBrush = new SolidBrush( Color.FromArgb( baseAlpha, CLUSTER_COLOR ) );
				clusterSideBrush = new SolidBrush( Color.FromArgb( embAlpha, CLUSTER_COLOR ) );
			}

			if ( brush1 == null || !same )
			{
				brush1?.Dispose();
				brush1 = new SolidBrush( System.Drawing.Color.FromArgb( embAlpha, color1 ) );
				brush2?.Dispose();
				brush2 = new SolidBrush( System.Drawing.Color.FromArgb( embAlpha, color2 ) );

				lastRibbonAlpha = rAlpha;
			}
		}

		/// <summary>
		/// Fills the end rectangles over the tracks for ribbons whose ends are in view, using the
		/// geometry from the last rebuild. When RenderScreenElements has not yet prepared the owned
		/// brushes, they are prepared here first, and an empty rectangle skips drawing.
		/// </summary>
		public void RenderPlateOverlays( PaintEventArgs e )
		{
			Graphics g = e.Graphics;
			MapStage stage = DrawingControl as MapStage;
			ColorSetGdi mapColors = null;
			IDisposable assets = null;
			IDisposable smoothingScope = null;
			
			if ( stage == null )
				return;


			smoothingScope = g.TemporarilySwitchTo( stage.IsDraft ? SmoothingMode.HighSpeed : SmoothingMode.HighQuality );
			mapColors = stage.MarkerColorSet;
			assets = mapColors.BorrowAssets();
			try
			{
				if ( clusterRibbonBrush == null )
				{
					safeScreenRect = ScreenRect.SafeRectV();
					if ( safeScreenRect.Width <= 0 || safeScreenRect.Height <= 0 )
						return;

					PrepareFixedAssets();
				}
					
				Brush hb = GetHighlightBrush( mapColors, assets );
				foreach ( ScreenRibbon el in ribbonsOnScreen )
				{
					if ( el.DrawRect1 || el.DrawRect2 )
					{
						ElementBrushes b = GetElementBrushes( el, mapColors, assets, hb );
						if ( el.DrawRect1 )
							FillTrackPiece( g, left1, right1, el.Start1, el.End1, b.B1, b.ElHighlightBrush );
						if ( el.DrawRect2 )
							FillTrackPiece( g, left2, right2, el.Start2, el.End2, b.B2, b.ElHighlightBrush );
					}
				}
			}
			finally
			{
				smoothingScope?.Dispose();
				assets?.Dispose();
			}
		}

		/// <summary>
		/// A ribbon counts as highlighted when it is focused or its connector id is in the
		/// highlight set; the Count test skips hashing when the set is empty.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private bool IsRibbonHiglighted( ScreenRibbon el )
		{
			return RibbonEquals( focusedRibbon, el.Ribbon ) || ( ribbonHighlights.Count > 0 && ribbonHighlights.Contains( el.Ribbon.TrackConnectorId ) );
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private Brush GetHighlightBrush( ColorSetGdi colorSet, IDisposable assets )
		{
			// Uses the baseAlpha field from the latest PrepareFixedAssets call, not the per-ribbon
			// alpha.
			return colorSet.GetSolidBrush( assets, Color.FromArgb( baseAlpha, Color.Yellow ) );
		}

		/// <summary>
		/// Alpha scales with AlphaRatio. Example: ratio 0.5 and Alpha 50 give 75, then 50 for the
		/// fill and 10 for the sides; the local baseAlpha hides the field. A ribbon with its own
		/// color gets pooled solid brushes. A fully opaque ribbon reuses the owned brushes, gray
		/// for cluster output. A faded ribbon gets pooled brushes at its reduced alpha, with a
		/// gradient when the track colors differ.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private ElementBrushes GetElementBrushes( ScreenRibbon el, ColorSetGdi colorSet, IDisposable assets, Brush highlightBrush )
		{
			int rAlpha = ( int ) ( el.AlphaRatio * TrackConnectorRibbonElement.Alpha * 3 );
			int alpha = Math.Min( 220, rAlpha ) * 2 / 3;
			int baseAlpha = QuantizeAlpha( alpha );
			int embAlpha = QuantizeAlpha( alpha / 5 );

			bool isHighlighted = IsRibbonHiglighted( el );

			Brush b1 = null;
			Brush b2 = null;
			Brush midBrush = null;

			Color to = System.Drawing.Color.FromArgb( el.Ribbon.ColorArgb );
			if ( el.Ribbon.HasColor )
			{
				SolidBrush sb = colorSet.GetSolidBrush( assets, Color.FromArgb( embAlpha, to ) );
				b2 = b1 = sb;
				midBrush = colorSet.GetSolidBrush( assets, Color.FromArgb( baseAlpha, to ) );
			}
			else
			{
				bool cluster = Equals( CLUSTER_RIBBON_ID, el.Ribbon.TrackConnectorId );

				if ( el.AlphaRatio >= 1 )
				{
					if ( cluster )
					{
						// Sides get the faint cluster brush and the fill gets the stronger one;
						// the chained assignment to midBrush is overwritten on the next line.
						b1 = b2 = midBrush = clusterSideBrush;
						midBrush = clusterRibbonBrush;
					}
					else
					{
						b1 = brush1;
						midBrush = ribbonBrush;
						b2 = brush2;
					}
				}
				else
				{
					if ( cluster )
					{
						SolidBrush sb = colorSet.GetSolidBrush( assets, Color.FromArgb( embAlpha, CLUSTER_COLOR ) );
						b2 = b1 = sb;
						midBrush = colorSet.GetSolidBrush( assets, Color.FromArgb( baseAlpha, CLUSTER_COLOR ) );
					}
					else
					{
						b1 = colorSet.GetSolidBrush( assets, Color.FromArgb( embAlpha, color1 ) );
						if ( Equals( color1, color2 ) )
						{
							// Equal track colors: both sides share one faint brush, and the fill
							// is a solid brush of the same color at base alpha.
							b2 = midBrush = b1;
							midBrush = colorSet.GetSolidBrush( assets, Color.FromArgb( baseAlpha, color1 ) );
						}
						else
						{
							b2 = colorSet.GetSolidBrush( assets, Color.FromArgb( embAlpha, color2 ) );
							Color c1, c2;
							if ( left1 < right1 )
							{
								c1 = Color.FromArgb( baseAlpha, color1 );
								c2 = Color.FromArgb( baseAlpha, color2 );
							}
							else
							{
								c1 = Color.FromArgb( baseAlpha, color2 );
								c2 = Color.FromArgb( baseAlpha, color1 );
							}

							midBrush = colorSet.GetLinearGradientBrush( assets, safeScreenRect, c1, c2, LinearGradientMode.Horizontal );
						}
					}
				}
			}
			Brush elHighlightBrush = isHighlighted ? highlightBrush : null;

			return new ElementBrushes( b1, b2, midBrush, elHighlightBrush );
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private int QuantizeAlpha( int alpha )
		{
			// Example: 147 and 146 both become 146, so nearby alphas share one pooled brush.
			return alpha / 2 * 2; // Quantize brush colors to reduce count
		}

		/// <summary>
		/// Empty equals only empty. Ribbons with valid ids compare by id, and ribbons without one
		/// compare by both spans and display name.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private static bool RibbonEquals( TrackConnectorRibbon a, TrackConnectorRibbon b )
		{
			if ( a.IsEmpty )
			{
				return b.IsEmpty;
			}
			if ( b.IsEmpty )
				return false;

			if ( a.TrackConnectorId.IsValid )
			{
				return b.TrackConnectorId.IsValid && Equals( a.TrackConnectorId, b.TrackConnectorId );
			}
			else
			{
				return !b.TrackConnectorId.IsValid && Equals( a.FromSpan, b.FromSpan ) && Equals( a.ToSpan, b.ToSpan ) && Equals( a.DisplayName, b.DisplayName );
			}
		}

		/// <summary>
		/// Reversed spans map to reversed screen y, so start and end are swapped into top-to-bottom
		/// order before filling.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private static void FillTrackPiece( Graphics g, int left, int right, int start, int end, Brush brush, Brush highlightBrush )
		{
			Rectangle rect;
			if ( start < end )
				rect = Rectangle.FromLTRB( left, start, right, end );
			else
				rect = Rectangle.FromLTRB( left, end, right, start );

			g.FillRectangle( brush, rect );
			if ( highlightBrush != null )
				g.FillRectangle( highlightBrush, rect );
		}

		/// <summary>
		/// Edges are inclusive on all four sides, and start/end order is handled as in
		/// FillTrackPiece.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private static bool TrackPieceContainsPoint( int left, int right, int start, int end, Point p )
		{
			if ( p.X < left )
				return false;
			if ( p.X > right )
				return false;

			if ( start < end )
			{
				if ( p.Y < start )
					return false;
				if ( p.Y > end )
					return false;
			}
			else
			{
				if ( p.Y < end )
					return false;
				if ( p.Y > start )
					return false;
			}
			return true;
		}

		/// <summary>
		/// Replaces all screen geometry and clears focus, since the old focused ribbon may no
		/// longer be on screen. The vertical window is the clip extended by half its height above
		/// and below. Example: clip Top 0, Bottom 600 gives botTop 601, a window of -300..900, and
		/// an overhang limit of 2404 pixels.
		/// </summary>
		private void RebuildScreenElements( Rectangle clipBounds, IEnumerable<TrackConnectorRibbon> ribbonsToDraw )
		{
			foreach ( ScreenRibbon el in ribbonsOnScreen )
			{
				el.Dispose();
			}
			ribbonsOnScreen.Clear();

			focusedRibbon = TrackConnectorRibbon.EMPTY;

			Track track1 = ConnectorSet.Track1;
			Track track2 = ConnectorSet.Track2;

			color1 = GetColor( ConnectorSet.Track1 );
			color2 = GetColor( ConnectorSet.Track2 );

			// Plate 1 wholly left of plate 2: ribbons run from plate 1's right edge to plate 2's
			// left edge; otherwise the layout is mirrored.
			if ( plateScreenRect.Plate1.Right < plateScreenRect.Plate2.Left )
			{
				left1 = track1.ScreenRect.Left;
				right1 = leftEdge = plateScreenRect.Plate1.Right;
				left2 = rightEdge = plateScreenRect.Plate2.Left;
				right2 = track2.ScreenRect.Right;
				ribbonX1 = right1;
				ribbonX2 = left2;
			}
			else
			{
				left1 = rightEdge = plateScreenRect.Plate1.Left;
				right1 = track1.ScreenRect.Right;
				left2 = track2.ScreenRect.Left;
				right2 = leftEdge = plateScreenRect.Plate2.Right;
				ribbonX1 = left1;
				ribbonX2 = right2;
			}

			int top = clipBounds.Top;
			int bot = clipBounds.Bottom;

			int botTop = clipBounds.Bottom - top + 1;
			int heightLimit = botTop / 2;
			top -= heightLimit;
			bot += heightLimit;
			int overhangLimit = botTop * 4;

			bool hasExtremes = false;

			// The highlight set is refreshed only after a highlight event.
			if ( highlightDirty )
			{
				ribbonHighlights.Clear();
				ribbonHighlights.AddRange( ItemHighlightManager.GetHighlightedItems<SyntenyRibbonHighlight>().Select( h => h.TrackConnectorRibbonId ) );
			}
				
			foreach ( TrackConnectorRibbon r in ribbonsToDraw )
			{
				bool extreme = BuildScreenRibbon( track1, track2, top, bot, overhangLimit, r );
				hasExtremes |= extreme;
			}

			// While clusters are drawn, highlighted raw ribbons are added too, so each highlighted
			// connector stays visible on its own.
			if ( ribbonHighlights.Count > 0 && !ReferenceEquals( ribbonsToDraw, ribbons ) )
			{
				foreach ( TrackConnectorRibbon r in ribbons.Where( r => ribbonHighlights.Contains( r.TrackConnectorId ) ) )
				{
					bool extreme = BuildScreenRibbon( track1, track2, top, bot, overhangLimit, r );
					hasExtremes |= extreme;
				}
			}

			// When few ribbons are on screen, extreme ones are drawn after all. Copies are made
			// with DrawRibbon true and the same path and alpha.
			if ( hasExtremes && ribbonsOnScreen.Count < MAX_RAW_RIBBONS )
			{

				for ( int i = 0; i < ribbonsOnScreen.Count; i++ )
				{
					ScreenRibbon el = ribbonsOnScreen[ i ];
					if ( !el.DrawRibbon )
					{
						ribbonsOnScreen[ i ] = new ScreenRibbon( el.Ribbon, el.Path, el.AlphaRatio, el.Start1, el.End1, el.Start2, el.End2, el.DrawRect1, el.DrawRect2, true );
					}
				}
			}
			// Cleared only after the highlight set has been read above.
			highlightDirty = false;
		}

		/// <summary>
		/// Maps both spans to screen y, shifted by one before conversion, and widens a zero-height
		/// end to one pixel. An end lying wholly above top gets a negative overhang, and one wholly
		/// below bot a positive overhang. A ribbon with both ends off the same side is dropped and
		/// returns false. Example with window -300..900: end 1 at 1000..1100 has overhang 100 and
		/// end 2 is in view, so alphaRatio = (2404 - 100) / 2404 ≈ 0.96. Returns true only for a
		/// ribbon whose overhang exceeds the limit.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private bool BuildScreenRibbon( Track track1, Track track2, int top, int bot, int overhangLimit, TrackConnectorRibbon ribbon )
		{
			bool hasExtremes = false;
			int v1s = ( int ) track1.FromModelToScreenY( ( float ) ribbon.FromSpan.Start - 1 );
			int v1e = ( int ) track1.FromModelToScreenY( ( float ) ribbon.FromSpan.End - 1 );
			if ( v1s == v1e )
				v1e++;

			int v2s = ( int ) track2.FromModelToScreenY( ( float ) ribbon.ToSpan.Start - 1 );
			int v2e = ( int ) track2.FromModelToScreenY( ( float ) ribbon.ToSpan.End - 1 );
			if ( v2s == v2e )
				v2e++;

			int overhangA1 = 0;
			int overhangB1 = 0;

			if ( top != bot )
			{
				if ( v1s < top && v1e < top )
				{
					overhangA1 = Math.Max( v1s, v1e ) - top;
				}
				else if ( v1s > bot && v1e > bot )
				{
					overhangA1 = Math.Min( v1s, v1e ) - bot;
				}

				if ( v2s < top && v2e < top )
				{
					if ( overhangA1 < 0 )
						return false;
					overhangB1 = Math.Max( v2s, v2e ) - top;
				}
				else if ( v2s > bot && v2e > bot )
				{
					if ( overhangA1 > 0 )
						return false;
					overhangB1 = Math.Min( v2s, v2e ) - bot;
				}
			}

			overhangA1 = Math.Abs( overhangA1 );
			overhangB1 = Math.Abs( overhangB1 );

			int overhang = Math.Max( overhangA1, overhangB1 );
			// Extreme ribbons get alpha ratio 0.01 and are marked not to draw their polygon.
			bool isExtreme = overhang > overhangLimit;

			if ( isExtreme )
				hasExtremes = true;

			// An end rectangle is drawn only for an end that lies within the extended window.
			bool drawRect1 = overhangA1 == 0;
			bool drawRect2 = overhangB1 == 0;

			pointsBuffer[ 0 ] = new Point( ribbonX1, v1s );
			pointsBuffer[ 1 ] = new Point( ribbonX2, v2s );
			pointsBuffer[ 2 ] = new Point( ribbonX2, v2e );
			pointsBuffer[ 3 ] = new Point( ribbonX1, v1e );
			// The path is owned by the ScreenRibbon and disposed in the next rebuild or in
			// Dispose.
			GraphicsPath polygon = new GraphicsPath( FillMode.Winding );
			polygon.Reset();
			polygon.AddPolygon( pointsBuffer );

			double alphaRatio;
			if ( drawRect1 && drawRect2 )
				alphaRatio = 1.0;
			else
			{
				int hl = overhangLimit;
				alphaRatio = overhang > hl ? 0.01d : ( hl - ( double ) overhang ) / hl;
			}

			ScreenRibbon screenRibbon = new ScreenRibbon( ribbon, polygon, alphaRatio, v1s, v1e, v2s, v2e, drawRect1, drawRect2, !isExtreme );
			ribbonsOnScreen.Add( screenRibbon );

			return hasExtremes;
		}

		/// <summary>
		/// Returns the track model's render fill color, or Color.Empty when the track, model or
		/// info is missing or the color is empty.
		/// </summary>
		private Color GetColor( Track track )
		{
			if ( track != null && track.Model != null )
			{
				TrackRenderInfo info = TrackLoadUtils.GetTrackRenderInfo( track.Model, true );
				if ( info != null && !info.FillColor.IsEmpty )
					return info.FillColor;
			}
			return Color.Empty;
		}

		/// <summary>
		/// Horizontally between the inner plate edges, vertically the union of both plates.
		/// </summary>
		public override Rectangle ScreenRect
		{
			get
			{
				int top = Math.Min( plateScreenRect.Plate1.Y, plateScreenRect.Plate2.Y );
				int bot = Math.Max( plateScreenRect.Plate1.Bottom, plateScreenRect.Plate2.Bottom );
				return Rectangle.FromLTRB( leftEdge, top, rightEdge, bot );
			}
		}

		/// <summary>
		/// Handles mouse-over and clicks. Among the ribbons containing the point, the best one by
		/// CompareRibbon becomes focused. A refresh is requested only when focus actually changes,
		/// and focus is cleared when nothing is hit.
		/// </summary>
		public override bool IsChildHit( Point p, ChildHitArgs args )
		{
			bool testIndirect = ( args.HitType & HitTypes.MouseOver ) > 0;
			bool testDirect = ( args.HitType & ( HitTypes.LeftClick | HitTypes.RightClick ) ) > 0;
			if ( !testIndirect && !testDirect )
				return false;

			if ( !ConnectorSet.IsVisible )
				return false;

			if ( ScreenRect.Contains( p ) )
			{
				// Sentinel holding an EMPTY ribbon; CompareRibbon ranks it below any real ribbon,
				// so the first hit replaces it.
				ScreenRibbon focusTest = new ScreenRibbon( TrackConnectorRibbon.EMPTY, null, 0, 0, 0, 0, 0, false, false, false );
				foreach ( ScreenRibbon el in ribbonsOnScreen )
				{
					if ( !VerticalRibbonContainsPoint( el, p ) )
						continue;
					if ( CompareRibbon( focusTest, el ) < 0 )
					{
						focusTest = el;
					}
				}
				if ( !focusTest.Ribbon.IsEmpty )
				{
					if ( !RibbonEquals( focusTest.Ribbon, focusedRibbon ) )
					{
						focusedRibbon = focusTest.Ribbon;
						DrawingControl.RequestRefresh();
					}
					return true;
				}
			}
			if ( !focusedRibbon.IsEmpty )
			{
				focusedRibbon = TrackConnectorRibbon.EMPTY;
				DrawingControl.RequestRefresh();
			}
			return false;
		}

		/// <summary>
		/// Orders by alpha ratio, then by count of visible pieces, then by smaller pseudo-area, so
		/// the most opaque and narrowest ribbon wins the hit.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private int CompareRibbon( ScreenRibbon a, ScreenRibbon b )
		{
			if ( a.Ribbon.IsEmpty )
				return b.Ribbon.IsEmpty ? 0 : -1;
			if ( b.Ribbon.IsEmpty )
				return 1;

			int result = a.AlphaRatio.CompareTo( b.AlphaRatio );

			if ( result != 0 )
				return result;

			result = a.CountVisiblePieces().CompareTo( b.CountVisiblePieces() );

			if ( result != 0 )
				return result;

			return b.GetPseudoArea().CompareTo( a.GetPseudoArea() );
		}

		/// <summary>
		/// Tests the visible end rectangles first, then the polygon as two triangles. When both
		/// ends run the same direction, the quad is split along a diagonal. When the ribbon is
		/// twisted, the crossing point q of its two edges splits it into two triangles meeting at
		/// q. If the edges give no crossing point, the polygon test fails.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private bool VerticalRibbonContainsPoint( ScreenRibbon r, Point p )
		{
			if ( r.DrawRect1 )
			{
				if ( TrackPieceContainsPoint( left1, right1, r.Start1, r.End1, p ) )
					return true;
			}

			if ( r.DrawRect2 )
			{
				if ( TrackPieceContainsPoint( left2, right2, r.Start2, r.End2, p ) )
					return true;
			}

			if ( ( r.Start1 < r.End1 ) == ( r.Start2 < r.End2 ) )
			{
				return TriangleContainsPoint( p, new Point( ribbonX1, r.Start1 ), new Point( ribbonX2, r.Start2 ), new Point( ribbonX1, r.End1 ) )
					|| TriangleContainsPoint( p, new Point( ribbonX1, r.End1 ), new Point( ribbonX2, r.Start2 ), new Point( ribbonX2, r.End2 ) );
			}
			else
			{
				Point q = GetLineIntersection( ribbonX1, r.Start1, ribbonX2, r.Start2, ribbonX1, r.End1, ribbonX2, r.End2 );
				if ( q.IsEmpty )
					return false;
				if ( TriangleContainsPoint( p, new Point( ribbonX1, r.Start1 ), q, new Point( ribbonX1, r.End1 ) )
					|| TriangleContainsPoint( p, q, new Point( ribbonX2, r.Start2 ), new Point( ribbonX2, r.End2 ) ) )
					return true;
				return false;
			}
		}

		/// <summary>
		/// Sign test with integer cross products. A is twice the signed triangle area, and the two
		/// branches handle either winding. Points on an edge count as inside.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private static bool TriangleContainsPoint( Point p, Point p0, Point p1, Point p2 )
		{
			int dX = p.X - p0.X;
			int dY = p.Y - p0.Y;
			int dX20 = p2.X - p0.X;
			int dY20 = p2.Y - p0.Y;
			int dX10 = p1.X - p0.X;
			int dY10 = p1.Y - p0.Y;

			int s_p = dY20 * dX - dX20 * dY;
			int t_p = dX10 * dY - dY10 * dX;
			if ( ( s_p < 0 ) != ( t_p < 0 ) )
				return false;

			int A = -dY10 * dX20 + dX10 * dY20;
			if ( A >= 0 )
				return ( s_p >= 0 ) && ( s_p + t_p <= A );
			else
				return ( s_p <= 0 ) && ( s_p + t_p >= A );
		}

		/// <summary>
		/// Intersects segment p0-p1 with segment p2-p3 and returns Point.Empty when they are
		/// parallel or the crossing lies outside either segment. The range checks compare against
		/// the unnormalized determinant d, with its sign held in pos, before t is divided by d.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private static Point GetLineIntersection( int p0_x, int p0_y, int p1_x, int p1_y,
			int p2_x, int p2_y, int p3_x, int p3_y )
		{
			double s1_x, s1_y, s2_x, s2_y;
			s1_x = p1_x - p0_x;
			s1_y = p1_y - p0_y;
			s2_x = p3_x - p2_x;
			s2_y = p3_y - p2_y;

			double s, t;
			double d = s1_x * s2_y - s2_x * s1_y;
			if ( d == 0 )
				return Point.Empty;

			bool pos = d > 0;

			double dX20 = p0_x - p2_x;
			double dY20 = p0_y - p2_y;

			s = s1_x * dY20 - s1_y * dX20;
			if ( ( s < 0 ) == pos )
				return Point.Empty;

			t = s2_x * dY20 - s2_y * dX20;
			if ( ( t < 0 ) == pos )
				return Point.Empty;

			if ( ( s > d ) == pos || ( t > d ) == pos )
				return Point.Empty;

			t = t / d;

			double ix = p0_x + ( t * s1_x );
			double iy = p0_y + ( t * s1_y );

			return new Point( ( int ) ix, ( int ) iy );
		}

		/// <summary>
		/// Repeats the hit test as a right-click so that focusedRibbon names the ribbon under the
		/// cursor, then keeps it in clickedRibbon. The delete item is shown only when that ribbon
		/// has no valid connector id. Focus is cleared in finally even if showing the menu throws.
		/// </summary>
		private void HandleRightClick( MouseEventArgs e )
		{
			ChildHitArgs args = new ChildHitArgs( HitTypes.RightClick, false, true );
			if ( IsChildHit( e.Location, args ) )
			{
				try
				{
					clickedRibbon = focusedRibbon;
					ToolStripItem it = contextMenu.Items.OfType<ToolStripItem>().FirstOrDefault( item => Equals( CONNECTOR_DELETE_NAME, item.Name ) );
					if ( it != null )
					{
						if ( clickedRibbon.TrackConnectorId.IsValid )
						{
							it.Visible = false;
						}
						else
						{
							it.Visible = true;
						}
					}
					contextMenu.Show( DrawingControl, e.X, e.Y );
				}
				finally
				{
					focusedRibbon = TrackConnectorRibbon.EMPTY;
				}
			}
		}

		/// <summary>
		/// Drops hover focus and repaints so the highlight does not stay after the mouse leaves.
		/// </summary>
		private void HandleMouseLeave( EventArgs e )
		{
			if ( !focusedRibbon.IsEmpty )
			{
				focusedRibbon = TrackConnectorRibbon.EMPTY;
				DrawingControl.RequestRefresh();
			}
		}

		/// <summary>
		/// Ignored when no ribbon was right-clicked. Both fields are cleared in finally so that a
		/// later menu action does not reuse the ribbon.
		/// </summary>
		private void ShowDetailsForm()
		{
			if ( clickedRibbon.IsEmpty )
				return;

			try
			{
				TrackConnectorDetailsForm.ShowForm( DrawingControl as MapStage, clickedRibbon, GetMapItem( ConnectorSet.Track1 ), GetMapItem( ConnectorSet.Track2 ) );
			}
			finally
			{
				focusedRibbon = TrackConnectorRibbon.EMPTY;
				clickedRibbon = TrackConnectorRibbon.EMPTY;
			}
			DrawingControl?.RequestRefresh();
		}

		private void ShowDeleteForm()
		{
		}

		/// <summary>
		/// Null when the track's parent is not a Plate or its map item is not a MapGridViewItem.
		/// </summary>
		private MapGridViewItem GetMapItem( Track track )
		{
			Plate p = track.Parent as Plate;
			if ( p == null )
				return null;
			return p.MapItem as MapGridViewItem;
		}

		/// <summary>
		/// Child elements are ignored; this element draws its ribbons itself.
		/// </summary>
		public override void AddChild( AbstractBaseElement child, int zIndex )
		{
		}

		public override void RemoveChild( AbstractBaseElement childToRemove )
		{
		}

		/// <summary>
		/// Reacts only to synteny ribbon highlights. The dirty flag forces the next Render to
		/// rebuild and reload the highlight set, and the invalidate is marshalled to the UI thread.
		/// </summary>
		private void highlight_Changed(
			object sender, HighlightEventArgs e )
		{
			if ( e.Item is SyntenyRibbonHighlight )
			{
				highlightDirty = true;
				DrawingControl.UIThread( () => DrawingControl.Invalidate() );
			}
		}

		/// <summary>
		/// Pair of plate rectangles compared by value, so Render can detect a plate change. EMPTY
		/// is the starting value for the comparison fields.
		/// </summary>
		internal struct PlateZoomState : IEquatable<PlateZoomState>
		{
			public static readonly PlateZoomState EMPTY = new PlateZoomState( Rectangle.Empty, Rectangle.Empty );

			public readonly Rectangle Plate1;
			public readonly Rectangle Plate2;

			public PlateZoomState( Rectangle plate1Rect, Rectangle plate2Rect )
			{
				Plate1 = plate1Rect;
				Plate2 = plate2Rect;
			}

			public bool Equals( PlateZoomState other )
			{
				return Plate1.Equals( other.Plate1 ) && Plate2.Equals( other.Plate2 );
			}

			public override bool Equals( object obj )
			{
				return obj is PlateZoomState && Equals( ( PlateZoomState ) obj );
			}

			public override int GetHashCode()
			{
				unchecked
				{
					return ( Plate1.GetHashCode() * 397 ) ^ Plate2.GetHashCode();
				}
			}
		}

		/// <summary>
		/// Snapshot handed to the clustering worker; equality and hash consider only the two scale
		/// values.
		/// </summary>
		private struct ClusterRibbonsArgs : IEquatable<ClusterRibbonsArgs>
		{
			public readonly IList<TrackConnectorRibbon> Ribbons;
			public readonly DoubleLightInterval Map1;
			public readonly DoubleLightInterval Map2;
			public readonly double NucsPerPix1;
			public readonly double NucsPerPix2;

			public ClusterRibbonsArgs( IList<TrackConnectorRibbon> ribbons, DoubleLightInterval map1, DoubleLightInterval map2, double nucsPerPix1, double nucsPerPix2 )
			{
				Ribbons = ribbons;
				Map1 = map1;
				Map2 = map2;
				NucsPerPix1 = nucsPerPix1;
				NucsPerPix2 = nucsPerPix2;
			}

			public bool Equals( ClusterRibbonsArgs other )
			{
				return NucsPerPix1.Equals( other.NucsPerPix1 ) && NucsPerPix2.Equals( other.NucsPerPix2 );
			}

			public override bool Equals( object obj )
			{
				return obj is ClusterRibbonsArgs && Equals( ( ClusterRibbonsArgs ) obj );
			}

			public override int GetHashCode()
			{
				unchecked
				{
					return ( NucsPerPix1.GetHashCode() * 397 ) ^ NucsPerPix2.GetHashCode();
				}
			}
		}

		/// <summary>
		/// Per-ribbon brushes for side 1, side 2, the polygon fill and an optional highlight
		/// overlay.
		/// </summary>
		private struct ElementBrushes
		{
			public readonly Brush B1;
			public readonly Brush B2;
			public readonly Brush MidBrush;
			public readonly Brush ElHighlightBrush;

			public ElementBrushes( Brush b1, Brush b2, Brush midBrush, Brush elHighlightBrush )
			{
				B1 = b1;
				B2 = b2;
				MidBrush = midBrush;
				ElHighlightBrush = elHighlightBrush;
			}
		}

		/// <summary>
		/// Releases the timer, the executor, the owned brushes, every screen path and the menu, and
		/// unsubscribes from highlight events; brushes borrowed from the color set are not disposed
		/// here.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			clusterTimer?.Dispose();
			clusterExecutor?.Dispose();
			ribbonBrush?.Dispose(); ribbonBrush = null;
			brush1?.Dispose(); brush1 = null;
			brush2?.Dispose(); brush2 = null;
			clusterSideBrush?.Dispose(); clusterSideBrush = null;
			clusterRibbonBrush?.Dispose(); clusterRibbonBrush = null;

			foreach ( ScreenRibbon r in ribbonsOnScreen )
			{
				r.Dispose();
			}
			ribbonsOnScreen.Clear();
			contextMenu?.Dispose();

			ItemHighlightManager.ItemHighlightChanged -= highlight_Changed;
		}

		/// <summary>
		/// Values from the last brush build and the last rebuild, used by PrepareFixedAssets and
		/// Render to detect changes.
		/// </summary>
		private Rectangle lastLinearBrushRect = Rectangle.Empty;
		private int lastRibbonAlpha = -1;
		private PlateZoomState lastPlateRect = PlateZoomState.EMPTY;
		private PlateZoomState lastClusterSetPoint = PlateZoomState.EMPTY;
		private Rectangle lastClip = Rectangle.Empty;

		private const int MAX_HIT_TIME_MILLIS = 1000;

		/// <summary>
		/// Set on each paint before PrepareFixedAssets runs; baseAlpha is the quantized alpha of
		/// the owned brushes.
		/// </summary>
		private Rectangle safeScreenRect;
		private int baseAlpha;

		/// <summary>
		/// Set by highlight_Changed and cleared at the end of RebuildScreenElements.
		/// </summary>
		private bool highlightDirty;
	}
}
