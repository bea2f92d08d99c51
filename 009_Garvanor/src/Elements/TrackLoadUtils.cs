/*
 * Builds tracks and track models from types found by reflection, and helps render them. A static
 * constructor scans the executing assembly for Track, TrackModel and CollapsePanel subclasses and
 * fills three lookup tables, keyed by track type, by model class and by map type. CreateTrackModel
 * and the CreateTrack overloads read these tables to pick a constructor and invoke it. Track width
 * comes from a [DefaultWidth] attribute or from a static width function that attribute names. The
 * remaining helpers compute visible nucleotide ranges and tile placements, queue or run bitmap
 * rendering off the UI thread, turn track styles into brushes and pens, and paint histograms into
 * bitmaps.
 */
using Qualara.Common;
using Qualara.Exceptions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;
using EvvoLia.Annotation;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.Annot;
using Garvanor.Controls;
using Garvanor.Controls.Collapse;
using JetBrains.Annotations;
using Garvanor.Elements.Bitmaps;
using Garvanor.Elements.Tiles;
using Garvanor.Elements.Tracks;
using Garvanor.IoC;
using Garvanor.Tracks;
using Garvanor.Tracks.Annot;
using Garvanor.Tiles;
using LandaNor.EngineLib;
using MapType = NorveRel.CommonModels.Maps.MapType;
using TrackType = NorveRel.CommonModels.Maps.TrackType;
using Interval = Qualara.Common.Interval;
using RectangleF = System.Drawing.RectangleF;
using CollapsePanel = Garvanor.Controls.Collapse.CollapsePanel;

namespace Garvanor.Elements
{
    public static class TrackLoadUtils
    {
        /// <summary>
        /// Bundles the arguments of RenderBitmapLanesAsync into one value, because
        /// BackgroundWorker.RunWorkerAsync passes a single argument; LoadLanesAsync unboxes it from
        /// DoWorkEventArgs.Argument.
        /// </summary>
        private struct RenderBitmapLanesInfo<T> where T : BitmapTrackLane
        {
            public readonly IEnumerable<T> Lanes;
            public readonly int NumLanes;
            /// <summary>
            /// NumLanes and NumLayers are the caller's counts, not counted from Lanes.
            /// LoadLanesAsync uses NumLayers as its bound over bitmap levels and NumLayers *
            /// NumLanes as its progress denominator.
            /// </summary>
            public readonly int NumLayers;

            public RenderBitmapLanesInfo(IEnumerable<T> lanes, int numLanes, int numLayers)
            {
                Lanes = lanes;
                NumLanes = numLanes;
                NumLayers = numLayers;
            }
        }

#region Private static data---------------------

        /// <summary>
        /// C# runs static field initializers before the static constructor body, so the
        /// dictionaries declared below already exist when InitializeTrackTypes fills them. All of
        /// this happens once, before any member of the class is first used.
        /// </summary>
        static TrackLoadUtils()
        {
            InitializeTrackTypes();
        }

        /// <summary>
        /// Keyed by track type. Entries come from track classes whose [TrackType] attribute names
        /// no model class, and from model classes carrying [TrackType]; both can end up on the same
        /// TrackTypeInfo. After initialization it always holds an Unknown entry.
        /// </summary>
        private static readonly IDictionary<TrackType, TrackTypeInfo> TRACK_TYPE_INFOS = new Dictionary<TrackType, TrackTypeInfo>();
        /// <summary>
        /// Keyed by the ModelClass named in a track's [TrackType] attribute. CreateTrack(plate,
        /// model, override) looks here before TRACK_TYPE_INFOS, so a model class registered here
        /// decides the track even when a type override is passed.
        /// </summary>
        private static readonly IDictionary<Type, TrackTypeInfo> TRACK_TYPE_INFOS_BY_MODEL = new Dictionary<Type, TrackTypeInfo>();
        /// <summary>
        /// Filled only from [MapType] attributes on track classes; if two tracks name the same map
        /// type, the one registered later replaces the earlier one.
        /// </summary>
        private static readonly IDictionary<MapType, TrackTypeInfo> MAP_TYPE_INFOS = new Dictionary<MapType, TrackTypeInfo>();

        /// <summary>
        /// Sentinel meaning "take the maximum from the histogram itself". A caller who passes
        /// int.MinValue explicitly as maxValue therefore also gets the computed maximum.
        /// </summary>
        private const int UNDEFINED_MAX_VALUE = int.MinValue;

        /// <summary>
        /// Exact parameter list a track model class must declare in a public constructor; otherwise
        /// CreateTrackModel cannot build it.
        /// </summary>
        private static readonly Type[] MODEL_CTOR_ARGS = { typeof(TrackInfo), typeof(MapModel) };
#endregion

#region Methods---------------------

        public static IntervalD AddMarkerSpanPadding(IntervalD span, TrackModel model)
        {
            // Padding is added only for cM and bp maps: 25 units for cM and 1e+06 for bp.
            // Example: [100, 200] on a cM map becomes [75, 225]. Any other unit, or a missing
            // model, returns the span unchanged.
            if (span.IsValid && model != null && model.MapModel != null)
            {
                double padding;
                if (model.MapModel.DistanceUnitType == DistanceUnitTypes.CM_DU)
                    padding = 25d;
                else if (model.MapModel.DistanceUnitType == DistanceUnitTypes.BP_DU)
                    padding = 1e+06;
                else
                    return span;
                return new IntervalD(span.Left - padding, span.Right + padding);
            }
            // Also reached for an invalid span, which is returned as is, without padding.
            return span;
        }

        /// <summary>
        /// Returns the insertion index for a new track: the position of the first existing track
        /// whose OrderNo is strictly greater. Tracks without OrderNo are passed over. Example:
        /// existing order numbers [1, null, 5, 7] and trackOrderNo 5 give indices 0, 1 and 2
        /// passing (5 is not greater than 5) and a result of 3. Equal numbers therefore place the
        /// new track after the existing ones. With no order number, or with no greater track, the
        /// result is the count, which appends.
        /// </summary>
        public static int FindTrackPlacement(IEnumerable<TrackModel> existingTracks, int? trackOrderNo)
        {
            if (trackOrderNo.HasValue)
            {
                int placement = 0;
                foreach (TrackModel foundTrack in existingTracks)
                {
                    int? foundTrackOrderNo = foundTrack.OrderNo;
                    if (placement >= 0 && foundTrackOrderNo.HasValue && foundTrackOrderNo.Value > trackOrderNo.Value)
                        return placement;

                    placement++;
                }
                return placement;
            }
            else
                return existingTracks.Count();
        }

        /// <summary>
        /// Chooses the MapModel subclass from the item's map type. Physical and ScaffoldBpMap both
        /// use AnnotMapModel and differ only in IsScaffold. Any other enum value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static MapModel CreateEmptyMapModel(IMapItem mapItem)
        {
            MapModel res;
            switch (mapItem.MapType)
            {
                case NorveRel.CommonModels.Maps.MapType.Unknown:
                    res = new UnknownMapModel();
                    break;
                case NorveRel.CommonModels.Maps.MapType.Physical:
                    res = new AnnotMapModel();
                    break;
                case NorveRel.CommonModels.Maps.MapType.ScaffoldBpMap:
                    res = new AnnotMapModel { IsScaffold = true };
                    break;
                case NorveRel.CommonModels.Maps.MapType.Genetic:
                    res = new GeneticMapModel();
                    break;
                case NorveRel.CommonModels.Maps.MapType.Scaffold:
                    res = new ScaffoldMapModel();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("mapId", "Unknown map type: " + mapItem.MapType);
            }

            res.MapItem = mapItem;
            // A missing Start or End falls back to the range [0, 1], so the model always has a
            // non-empty coordinate span.
            res.MinCoord = mapItem.Start != null ? mapItem.Start.Value : 0;
            res.MaxCoord = mapItem.End != null ?  mapItem.End.Value : 1;
            res.DistanceUnitType = NorveRel.CommonModels.Maps.DistanceUnitFromDbString(mapItem.DistanceUnit); 

            return res;
        }

        /// <summary>
        /// Returns null instead of throwing in four cases: the parsed type is Unknown, it has no
        /// entry, its entry has no (TrackInfo, MapModel) model constructor, or that constructor
        /// throws. Only the last case is traced, as a warning that includes the exception.
        /// </summary>
        [CanBeNull]
        public static TrackModel CreateTrackModel(TrackInfo trackInfo, MapModel mapModel)
        {
            TrackType trackType = NorveRel.CommonModels.Maps.TrackTypeFromString(trackInfo.TrackType);
            if (trackType == TrackType.Unknown)
                return null;

            TrackTypeInfo trackTypeInfo;
            if (!TRACK_TYPE_INFOS.TryGetValue(trackType, out trackTypeInfo))
                return null;
            if (trackTypeInfo.TrackModelCtor == null)
                return null;

            try
            {
                var trackModel = (TrackModel)trackTypeInfo.TrackModelCtor.Invoke(new object[] { trackInfo, mapModel });
                // The map model is assigned again after construction, so the model carries it
                // whatever its constructor did with the argument.
                trackModel.MapModel = mapModel;
                return trackModel;
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Error creating track model {0} for track type {1}: {2}", trackTypeInfo.TrackModelSubclass, trackInfo.TrackType, e);
                return null;
            }
        }

        /// <summary>
        /// Lookup order is model class first, then track type. The type is the override when given,
        /// else the model's own. Two checks follow, and each throws a programmer exception.
        /// </summary>
        public static Track CreateTrack(Plate plate, TrackModel trackModel, TrackType? trackTypeOverride = null)
        {
            TrackType trackType = trackTypeOverride == null ? trackModel.TrackType : trackTypeOverride.Value;
            string className = trackModel.GetType().Name;
            
            TrackTypeInfo info ;
            // try model-based track first
            if (!TRACK_TYPE_INFOS_BY_MODEL.TryGetValue(trackModel.GetType(), out info))
                // fallback - maybe was called with explicit track type
                TRACK_TYPE_INFOS.TryGetValue(trackType, out info);

            if (info == null)
                throw new QualaraProgrammerException(
                    $"Unknown track type {trackType}; have you forgotten to place the [TrackType] attribute on the {className} class ?");
            // An entry can exist without a track constructor because
            // DiscoverTrackModelConstructors creates TRACK_TYPE_INFOS entries for model classes
            // alone.
            if (info.TrackCtor == null)
                throw new QualaraProgrammerException(
                    $"Track type {trackType} was not initialized with its proper constructor; have you forgotten to place the [TrackType] attribute on the {className} class ?");

            return CreateTrack(plate, trackModel, info);
        }

        /// <summary>
        /// Uses only the map-type table, with no fallback to track type or model class.
        /// </summary>
        public static Track CreateTrack(Plate plate, TrackModel trackModel, MapType mapType)
        {
            TrackTypeInfo info;
            if (!MAP_TYPE_INFOS.TryGetValue(mapType, out info))
                throw new QualaraProgrammerException(
                    $"Unknown map type {mapType}; have you forgotten to place the [MapType] attribute on the {trackModel.GetType().Name} class ?");

            return CreateTrack(plate, trackModel, info);
        }

        /// <summary>
        /// Shared final step of both CreateTrack overloads: work out the width, build the initial
        /// rectangle, then invoke whichever constructor shape was registered.
        /// </summary>
        private static Track CreateTrack(Plate plate, TrackModel trackModel, TrackTypeInfo info)
        {
            int width;
            // Inherited attributes count, so a subclass without its own [DefaultWidth] uses its
            // base class's.
            object[] objs = info.TrackSubclass.GetCustomAttributes(typeof(DefaultWidthAttribute), true);
            if (objs.Length < 1)
            {
                Trace.TraceWarning("Could not find a [DefaultWidth] attribute on class {0}; assuming {1}",
                   info.TrackSubclass.Name, Track.DEFAULT_TRACK_WIDTH);
                width = Track.DEFAULT_TRACK_WIDTH;
            }
            else
            {
                DefaultWidthAttribute attr = (DefaultWidthAttribute)objs[0];

                // A width function lets the width depend on the model and the plate. It is invoked
                // with a null target, so it must be a public static method, and
                // Type.GetMethod(name) throws AmbiguousMatchException if the name is overloaded.
                if (attr.WidthFunctionName != null)
                {
                    var fn = info.TrackSubclass.GetMethod(attr.WidthFunctionName);
                    if (fn == null)
                    {
                        throw new QualaraProgrammerException(
                            $"The [DefaultWidth] attribute on class {info.TrackSubclass.Name} specifies a nonexistent function {attr.WidthFunctionName}");
                    }
                    var fnParams = fn.GetParameters();
                    // Accepts a function returning int whose two parameters are TrackModel and
                    // Plate, or types derived from them; any other shape throws before the call.
                    if (!typeof(int).IsAssignableFrom(fn.ReturnType) || fnParams.Length != 2 ||
                        !typeof(TrackModel).IsAssignableFrom(fnParams[0].ParameterType) ||
                        !typeof(Plate).IsAssignableFrom(fnParams[1].ParameterType))
                    {
                        throw new QualaraProgrammerException(
                            $"The method {info.TrackSubclass.Name}.{attr.WidthFunctionName} has an invalid signature; expected int {attr.WidthFunctionName}(TrackModel, Plate)");
                    }

                    width = (int)fn.Invoke(null, new object[] { trackModel, plate });
                }
                else
                    width = attr.DefaultWidth;
            }

            // The rectangle starts at the origin, has the chosen width, and is 20 units shorter
            // than the plate's rectangle.
            RectangleF initialRect = new RectangleF(0, 0,
                width,
                plate.RectInParent.Height - 20f);

            // If the track ctor takes an extra parameter, it gets the plate's map model as well

            var ctorParams = info.TrackCtor.GetParameters();
            // GetTrackConstructor only registers two shapes: (RectangleF, model), which has two
            // parameters, and (RectangleF, model, MapModel), which gets plate.Model as its third
            // argument.
            if (ctorParams.Length == 2)
            {
                var ctorArgs = new object[] { initialRect, trackModel };
                return (Track)info.TrackCtor.Invoke(ctorArgs);
            }
            else
            {
                var ctorArgs = new object[] {initialRect, trackModel, plate.Model};
                return (Track)info.TrackCtor.Invoke(ctorArgs);
            }
        }

        /// <summary>
        /// Returns at once; the lanes are rendered on a BackgroundWorker thread by LoadLanesAsync.
        /// BackgroundWorker raises ProgressChanged through the synchronization context captured
        /// when RunWorkerAsync is called, so if this is called from the UI thread, each report
        /// invalidates the parent there. No completion handler is attached, and cancellation is
        /// disabled.
        /// </summary>
        public static void RenderBitmapLanesAsync<T>([CanBeNull]Track parent, IEnumerable<T> lanes, int numLanes, int numLayers)
            where T: BitmapTrackLane
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = false;
            worker.WorkerReportsProgress = true;
            worker.DoWork += LoadLanesAsync<T>;
            if (parent != null)
                worker.ProgressChanged += (s, e) =>
                    {
                        parent.Invalidate();
                    };

            ProgressTracker pt = Hades.Get<ProgressTracker>();
            if (pt != null)
            {
                // The registration key joins the prefix with the parent's name and hash code; with
                // a null parent both parts are null and concatenate as empty, leaving only the
                // prefix.
                pt.RegisterBackgroundWorker("RenderBitmapLanesAsync" + parent?.Name + parent?.GetHashCode(),
                    "Render bitmap lanes", worker);
            }
            var args = new RenderBitmapLanesInfo<T>(lanes, numLanes, numLayers);
            worker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Returns false without queueing in two cases: the level has no bitmap, is busy or is
        /// already ready, or no task queue is registered. Otherwise it returns whether the queue
        /// handed back a task. The completion wrapper ignores the task result and passes the level
        /// and this call's inBackground flag to completeHandler.
        /// </summary>
        public static bool QueueRenderBitmap(Object parent, BitmapStack stack, int level, bool inBackground, BitmapRenderedHandler completeHandler = null)
        {
            BitmapInfo bInfo = stack.GetBitmapAt(level);
            if (bInfo == null || bInfo.IsBusy || bInfo.IsReady)
                return false;

            QualaraTaskQueue queue = Hades.Get<QualaraTaskQueue>();
            Action<RenderBitmapArgs, bool> on_complete = completeHandler == null
                ? null
                : ((RenderBitmapArgs a, bool r) => { completeHandler(a.Level, inBackground); });
            if (queue != null)
                return queue.EnqueueUiTask(
                    (RenderBitmapArgs a, ITaskStatus s) =>
                        {
                            // The task renders through the stack carried in its arguments. The
                            // arguments also carry the parent, which CancelBitmapRendering matches
                            // on.
                            a.Stack.RenderBitmap(a.Level);
                            return true;
                        },
                    null,
                    on_complete,
                    new RenderBitmapArgs(parent, stack, level),
                    null, false, inBackground) != null;
            else
                return false;
        }

        /// <summary>
        /// Both sides are typed object, so == compares references. Only tasks queued with this
        /// exact parent instance are cancelled.
        /// </summary>
        public static void CancelBitmapRendering(Object parent)
        {
            QualaraTaskQueue queue = Hades.Get<QualaraTaskQueue>();
            if (queue != null)
            {
                queue.CancelByArgs<RenderBitmapArgs>(a => parent == a.Parent);
            }
        }

        /// <summary>
        /// Defaults are no background, the marker bar colour, a red highlight and width 0;
        /// ApplyTrackStyle reads width 0 as "keep the current width". A style element colour
        /// replaces the colour and sets the highlight to a lighter shade of it. The fill is the
        /// colour at alpha 150, and the outline is a darker shade.
        /// </summary>
        public static TrackRenderInfo GetTrackRenderInfo(TrackModel trackModel, bool colorsOnly = false)
        {
            Color backColor = Color.Empty;
            Color color = Globals.MARKER_BAR_COLOR;
            Color highlightColor = Color.Red;
            int width = 0;

            if (trackModel != null && trackModel.Style != null)
            {
                TrackStyle tStyle = trackModel.Style;
                if (!tStyle.BackColor.IsEmpty)
                    backColor = tStyle.BackColor;
                if (!tStyle.ElementColor.IsEmpty)
                {
                    color = tStyle.ElementColor;
                    highlightColor = color.LighterColor();
                }
                else if (trackModel is AnnotTrackModel)
                {
                    var annTrackModel = (AnnotTrackModel)trackModel;
                    if (!annTrackModel.Style.ElementColor.IsEmpty)
                    {
                        color = annTrackModel.Style.ElementColor;
                        highlightColor = color.LighterColor();
                    }
                }

                width = tStyle.Width;
            }

            TrackRenderInfo res = new TrackRenderInfo
            {
                BackColor = backColor,
                FillColor = Color.FromArgb(150, color),
                OutlineColor = color.DarkerColor(),
                HighlightColor = highlightColor,
                TrackWidth = width
            };

            // With colorsOnly no GDI objects are created. Otherwise the caller receives new
            // brushes and a pen to own, and BackgroundBrush stays null when there is no back
            // colour.
            if (!colorsOnly)
            {
                res.BackgroundBrush = backColor.IsEmpty ? null : new SolidBrush(backColor);
                res.FillBrush = new SolidBrush(res.FillColor);
                res.HighlightBrush = new SolidBrush(res.HighlightColor);
                res.OutlinePen = new Pen(res.OutlineColor);
            }
            return res;
        }

        /// <summary>
        /// Copies the style's brushes and pen onto the track. The background brush is replaced only
        /// when the style defines a back colour, and the width only when it is positive.
        /// </summary>
        public static void ApplyTrackStyle(Track track)
        {
            if (track == null)
                return;

            TrackRenderInfo ri = GetTrackRenderInfo(track.Model);

            if (ri.BackgroundBrush != null)
                track.BackBrush = ri.BackgroundBrush;
            track.HighlightBrush = ri.HighlightBrush;
            track.BrushElementFill = ri.FillBrush;
            track.PenElementEdge = ri.OutlinePen;

            if (ri.TrackWidth > 0)
                track.Width = ri.TrackWidth;
        }

        /// <summary>
        /// Inflating the clip vertically widens the model range fetched past the visible area: by
        /// 50 on each side for inverted tracks, 10 otherwise. Example: clip top 0, height 200 on an
        /// inverted track becomes -50 to 250.
        /// </summary>
        public static TileRenderArgs CreateTileRenderArgs(PaintEventArgs e, Track track, ITileProvider tileProvider)
        {
            // Examine Graphics
            RectangleF clipRect = e.Graphics.ClipBounds;

            if (track.IsInverted)
                clipRect.Inflate(0, 50f);
            else
                clipRect.Inflate(0, 10f);

            // An empty clip yields null, so callers must check the result before populating tiles.
            if (!clipRect.IsEmpty)
            {
                // Compute nucleotide range to be rendered

                double start, end;
                track.GetModelNucRange(clipRect, out start, out end, padding: 0);
                
                var tArgs = new TileRenderArgs();

                // Ensure that the range doesn't go outside of the map
                IntervalD nucRange = new IntervalD(
                    Math.Max(track.Model.MapModel.MinCoord, start),
                    Math.Min(track.Model.MapModel.MaxCoord, end));

                // NucOffset keeps the unclamped start, while NucRange is clamped to the map and
                // truncated to int. Example: map 0..1000 and model range -20..300 give NucOffset
                // -20 and NucRange [0, 300].
                tArgs.NucOffset = start;
                tArgs.NucRange = new Interval((int)nucRange.Start, (int)nucRange.End);
                // PixRange is the inflated clip in pixels, truncated to int; PopulateTiles uses
                // its right end as the x origin on inverted tracks.
                var pixRange = new Interval((int)clipRect.Top, (int)clipRect.Bottom);
                tArgs.PixRange = pixRange;

                return tArgs;
            }

            return null;
        }

        /// <summary>
        /// Converts the two screen edges to model coordinates. On inverted tracks the edges are
        /// swapped, so start comes from the bottom of the control and end from the top. Padding and
        /// clamping are then applied by AddPadding.
        /// </summary>
        public static Interval GetVisibleNucRange([NotNull] Track track, int padding)
        {
            int start, end;

            if (track.IsInverted)
            {
                start = (int)track.FromScreenToModelY(track.DrawingControl.Height);
                end = (int)track.FromScreenToModelY(0);
            }
            else
            {
                start = (int)track.FromScreenToModelY(0);
                end = (int)track.FromScreenToModelY(track.DrawingControl.Height);
            }

            return AddPadding(new Interval(start, end), padding, track.Model.MapModel);
        }

        /// <summary>
        /// Uses the container's current sequence range as the visible range.
        /// </summary>
        public static Interval GetVisibleNucRange([NotNull] CollapsePanel panel, int padding)
        {
            return AddPadding(panel.ParentContainer.SeqRange, padding, panel.ParentContainer.MapModel);
        }

        public static Interval GetVisibleNucRange([NotNull] CollapsePanel panel, int first, int last, int padding)
        {
            return AddPadding(new Interval(first, last), padding, panel.ParentContainer.MapModel);
        }

        /// <summary>
        /// Pads both ends, then clamps to [0, MaxCoord]; the lower clamp is 0, not MinCoord.
        /// Example: [10, 990] with padding 50 and MaxCoord 1000 gives [0, 1000].
        /// </summary>
        private static Interval AddPadding(Interval nucRange, int padding, MapModel model)
        {
            return new Interval(Math.Max(0, nucRange.Left - padding),
                Math.Min((int)model.MaxCoord, nucRange.Right + padding));

        }

        /// <summary>
        /// Fills tArgs.TilesInRange with only the ready tiles. A tile that is not ready clears
        /// AllTilesReady and is skipped. If the provider yields no tiles at all, AllTilesReady also
        /// ends up false.
        /// </summary>
        public static void PopulateTiles(TileRenderArgs tArgs, Track track, ITileProvider tileProvider)
        {
            List<TileInfo> tileInfos = new List<TileInfo>();
            tArgs.TilesInRange = tileInfos;

            // Populate the list of tiles to render

            Interval nucRange = tArgs.NucRange, pixRange = tArgs.PixRange;
            tArgs.AllTilesReady = true;

            bool somethingRendered = false;
            foreach (TrackTile tile in tileProvider.GetTiles(nucRange))
            {
                somethingRendered = true;
                // IsReady is read under the tile's SyncRoot lock; once a tile is seen ready, its
                // range is read outside the lock.
                lock (tile.SyncRoot)
                {
                    if (!tile.IsReady)
                    {
                        tArgs.AllTilesReady = false;
                        continue;
                    }
                }

                int top, bottom, left;

                // Each tile end is clamped to the requested range, so partly visible tiles are cut
                // to it. On inverted tracks the tile's right end gives the top pixel and its left
                // end the bottom, and the x origin is the right end of the pixel range; otherwise
                // the left end gives the top and x starts at 0.
                if (track.IsInverted)
                {
                    left = pixRange.Right;
                    top = (int)track.FromModelToScreenY(Math.Max(nucRange.Start, tile.NucRange.Right));
                    bottom = (int)track.FromModelToScreenY(Math.Min(nucRange.End, tile.NucRange.Left));
                }
                else
                {
                    left = 0;
                    top = (int)track.FromModelToScreenY(Math.Max(nucRange.Start, tile.NucRange.Left));
                    bottom = (int)track.FromModelToScreenY(Math.Min(nucRange.End, tile.NucRange.Right));
                }
                TileInfo tileInfo = new TileInfo(tile, new Interval(top, bottom), left);
                tileInfos.Add(tileInfo);
            }
            tArgs.AllTilesReady &= somethingRendered;
        }


        /// <summary>
        /// Lays lanes side by side in the given order, adding each width, truncated to int, to the
        /// running X offset and alternating the gray shading. Ids missing from the dictionary are
        /// skipped without affecting either offset or shading. Example: widths 10.5 and 20 give X
        /// values 0 and 10, with shading off then on.
        /// </summary>
        public static void ArrangeLanes<T>(IDictionary<NumId, T> lanes, IList<NumId> orderedLaneIds)
            where T : BitmapTrackLane
        {
            int nextXOffset = 0;
            bool shadeCurrent = false;
            foreach (var orderedId in orderedLaneIds)
            {
                T lane;
                if (lanes.TryGetValue(orderedId, out lane))
                {
                    lane.X = nextXOffset;
                    nextXOffset += (int)lane.Width;
                    lane.IsGray = shadeCurrent;
                    shadeCurrent = !shadeCurrent;
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread at lowest priority. Layers form the outer loop, so every lane
        /// gets level 0 before any lane gets level 1, and Lanes is enumerated once per layer.
        /// Progress is laneCount * 100 / numRenders and is reported only after an actual render.
        /// Example: 2 layers and 4 lanes give numRenders 8, and the third lane (laneCount 2)
        /// reports 25.
        /// </summary>
        private static void LoadLanesAsync<T>(object sender, DoWorkEventArgs args) where T : BitmapTrackLane
        {
            var renderInfo = (RenderBitmapLanesInfo<T>)args.Argument;

            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            int numRenders = renderInfo.NumLayers * renderInfo.NumLanes;
            for (int i = 0; i < renderInfo.NumLayers; i++)
            {
                int laneCount = 0;
                foreach (BitmapTrackLane lane in renderInfo.Lanes)
                {
                    BitmapInfo bInfo = lane.BitmapStack.GetBitmapAt(i);
                    if (bInfo != null && !bInfo.IsReady)
                    {
                        lane.BitmapStack.RenderBitmap(i);
                        ((BackgroundWorker)sender).ReportProgress(laneCount*100/numRenders);
                    }
                    laneCount++;
                }
            }
        }

        /// <summary>
        /// The model is removed by copying TrackModels to a list and assigning it back, so the
        /// property setter sees the new list. Returns true only when a track showing that model is
        /// also found and removed. If the model is removed but no track is found, it returns false.
        /// </summary>
        public static bool RemoveTrackAndModel(Plate plate, Type modelType, string name)
        {
            var oldModel = plate.FindModel(modelType, name);
            if (oldModel == null)
                return false;

            // remove model
            var list = plate.Model.TrackModels.ToList();
            list.Remove(oldModel);
            plate.Model.TrackModels = list;

            // find track
            var oldTrack = plate.TrackList.FirstOrDefault(t => t.Model == oldModel);
            // if found - remove track too
            if (oldTrack != null)
            {
                plate.RemoveTrack(oldTrack);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds tile arguments for a collapse panel. NucRange runs from the smaller of the first
        /// and last lanes' values at the dirty rectangle's left edge to the larger of their values
        /// at its right edge. Tiles are requested for nucRange and then kept only if they touch
        /// that NucRange, each with a horizontal pixel interval from the container. With no lanes
        /// or no provider the arguments come back with TilesInRange unset.
        /// </summary>
        public static TileRenderArgs RequestTiles<T>(CollapseLanePanel<T> panel, ITileProvider tileProvider, Interval nucRange, Interval seqRange, ColPanelPaintRequest e, int firstLaneIndex, int lastLaneIndex)
            where T: CollapseLane
        {
            TileRenderArgs ta = new TileRenderArgs();
            var lanes = panel.Lanes;
            if (lanes == null || lanes.Count < 1 || tileProvider == null)
                return ta;

            var clipRect = e.DirtyRectangle;

            int nucLeft = lanes[firstLaneIndex].PixToNuc(e, clipRect.Left);
            int nucRight = lanes[lastLaneIndex].PixToNuc(e, clipRect.Left);
            int secondNucLeft = lanes[firstLaneIndex].PixToNuc(e, clipRect.Right);
            int secondNucRight = lanes[lastLaneIndex].PixToNuc(e, clipRect.Right);
            ta.NucRange = new Interval(Math.Min(nucLeft, nucRight), Math.Max(secondNucLeft, secondNucRight));

            List<TileInfo> tileInfos = new List<TileInfo>();
            ta.TilesInRange = tileInfos;
            Interval nuc = nucRange;
            if (Interval.IsNullOrEmpty(nuc))
            {
                // An empty requested range becomes a two-unit window around the sequence centre.
                // Example: a centre of 500 gives [499, 501].
                int center = seqRange.Center;
                nuc = new Interval(center - 1, center + 1);
            }
           
            var container = panel.ParentContainer;
            // select those tiles from provider that are within needed range and convert them to tile infos
            tileInfos.AddRange(tileProvider.GetTiles(nuc).Cast<TrackTile>().Where(t => t.NucRange.Touches(ta.NucRange)).Select(
                    tile => new TileInfo(tile, 
                        new Interval(container.FromModelToLocalX(tile.NucRange.Left), container.FromModelToLocalX(tile.NucRange.Right)), 0))
                );

            return ta;
        }

        /// <summary>
        /// Get just that part of track nucs that is visible on screen (let the use see at least the hexagonal part of markers)
        /// </summary>
        public static Interval GetNucsOnScreen(this Track track)
        {
            // Returns null while the track has no drawing control. Otherwise the track's screen
            // rectangle is clamped to the control's height before its edges are converted to model
            // coordinates.
            if (track.DrawingControl == null)
                return null;
            var sr = track.ScreenRect;
            var start = (int)track.FromScreenToModelY(Math.Max(0, sr.Top));
            var end =
                (int)track.FromScreenToModelY(Math.Min(track.DrawingControl.Height, sr.Bottom));
            return new Interval(start, end);
            
        }

        /// <summary> Needs to be run in a non-UI thread because it could be slow on large bitmaps.
        /// Fills bitmap provided with a histogram using binSize as a histogram resolution</summary>
        public static Bitmap CreateHistogramBitmap(ICollection<KeyValuePair<int, int>> histogram, int width, int height, double mapLength, 
            Color? backColor = null, int binSize = 1, bool grayScale = false, Color? negativeValuesColor = null, int maxValue = UNDEFINED_MAX_VALUE)
        {
            // The new bitmap belongs to the caller, who must dispose it.
            Bitmap result = new Bitmap(width, height);
            RenderHistogramBitmap(result, histogram, mapLength, backColor, binSize, grayScale, negativeValuesColor, maxValue);
            return result;
        }

        /// <summary>
        /// Each entry paints a full-width band. Its top is key * height / mapLength, and its height
        /// is binSize * height / mapLength, at least 1 pixel. The shade index is 255 - 255 * value
        /// / max, clamped to 0..255, so higher values are darker. Example: max 100 and value 40
        /// give index 153, which is gray (153,153,153) or, in colour mode, (255,203,153). Brushes
        /// are cached per index and disposed at the end.
        /// </summary>
        public static void RenderHistogramBitmap(Bitmap bmp, ICollection<KeyValuePair<int, int>> histogram, double mapLength,
            Color? backColor = null, int binSize = 1, bool grayScale = false, Color? negativeValuesColor = null, int maxValue = UNDEFINED_MAX_VALUE)
        {
            int width = bmp.Width;
            int height = bmp.Height;

            Brush[] brushes = new Brush[256];
            Brush negativeValueBrush = negativeValuesColor == null ? null : new SolidBrush(negativeValuesColor.Value);
            using (Graphics gr = Graphics.FromImage(bmp))
            {
                gr.Clear(backColor ?? Color.White);

                if (histogram != null && histogram.Count > 0)
                {
                    double pixelsPerNucleotide = height/mapLength;
                    float binHeight = (float)Math.Max(1, (double)binSize*height/mapLength);
                    // An explicit maxValue is used as is; values above it clamp to index 0. When
                    // max is not positive, only the background is drawn.
                    int max = maxValue != UNDEFINED_MAX_VALUE ? maxValue 
                        : histogram.Select(bin => bin.Value).Max();
                    if (max > 0)
                    {
                        foreach (var pair in histogram)
                        {
                            float top = (float)(pair.Key*pixelsPerNucleotide);
                            Brush currentBrush = null;
                            // A negative value uses the dedicated brush only when a colour was
                            // given. Otherwise its index comes out above 255 and clamps to the
                            // lightest shade.
                            if (pair.Value < 0 && negativeValueBrush != null)
                                currentBrush = negativeValueBrush;
                            else
                            {
                                int brIndex = 255 - 255 * pair.Value / max;
                                if (brIndex < 0) brIndex = 0; else if (brIndex >= brushes.Length) brIndex = brushes.Length - 1;
                                currentBrush = brushes[brIndex];
                                if (currentBrush == null)
                                {
                                    currentBrush = brushes[brIndex] =  grayScale 
                                        ? new SolidBrush(Color.FromArgb(brIndex, brIndex, brIndex))
                                        : new SolidBrush(Color.FromArgb(255, brIndex/2 + 127, brIndex)
                                        );
                                }
                            }
                            gr.FillRectangle(currentBrush, 0, top, width, binHeight);
                        }
                    }
                }
            }
            foreach (Brush disp in brushes.Where(p => p != null))
            {
                disp.Dispose();
            }
            if (negativeValueBrush != null)
                negativeValueBrush.Dispose();
        }

        /// <summary>
        /// Externally loaded models describe the gene by its span name and coordinates, using the
        /// map's distance unit or an empty string. Other models take the gene's label from the
        /// label tile provider. The control is updated only when text was produced, and a null
        /// model returns null without touching it.
        /// </summary>
        public static string SetGeneStatusText(IHasStatusText control, GeneCoords gene, AnnotTrackModel model)
        {
            if (model == null)
                return null;
            string s = null;
            if (model.IsExternallyLoaded)
            {
                var distUnit = model.MapModel?.MapItem?.DistanceUnit ?? string.Empty;
                s = MarkerElement.GetStatusText(gene.Span.Name, gene.Span.Start, gene.Span.End, distUnit);
            }
            else
            {
                AnnotLabelDetails label = model.LabelTileProvider.GetGeneLabel(gene);
                if (label != null)
                    s = label.ToString();
            }
            if (s != null)
                control.SetStatusText(s);
            return s;
        }

        /// <summary>
        /// Returns the union of the modes from the track class and from the collapse panel, without
        /// duplicates. An unregistered type gives null, while a registered type with no modes gives
        /// an empty set.
        /// </summary>
        public static IEnumerable<DisplayMode> GetDisplayModesForTrackType(TrackType trackType)
        {
            TrackTypeInfo trackTypeInfo;
            if (!TRACK_TYPE_INFOS.TryGetValue(trackType, out trackTypeInfo))
                return null;

            var result = new HashSet<DisplayMode>();
            if (trackTypeInfo.SupportedDisplayModes != null)
                result.AddRange(trackTypeInfo.SupportedDisplayModes);
            if (trackTypeInfo.SupportedDisplayModesHorizontal != null)
                result.AddRange(trackTypeInfo.SupportedDisplayModesHorizontal);

            return result;
        }

        #endregion

        /// <summary>
        /// Order matters here. Track discovery creates the first entries; model discovery then
        /// attaches model constructors to them or adds new entries; the panel pass only extends
        /// entries already in TRACK_TYPE_INFOS. Only the executing assembly is scanned, and only
        /// model classes are required to carry [TrackType].
        /// </summary>
        private static void InitializeTrackTypes()
        {
            // find all classes that extend Track, TrackModel and CollapseTrackPanel and populate a 2-way lookup table
            HashSet<Type> trackTypes = new HashSet<Type>();
            HashSet<Type> trackModelTypes = new HashSet<Type>();
            HashSet<Type> collapseTrackPanelTypes = new HashSet<Type>();
            PopulateTypes(typeof(Track), trackTypes, Assembly.GetExecutingAssembly());
            PopulateTypes(typeof(TrackModel), trackModelTypes, Assembly.GetExecutingAssembly(), typeof(TrackTypeAttribute));
            PopulateTypes(typeof(CollapsePanel), collapseTrackPanelTypes, Assembly.GetExecutingAssembly());


            DiscoverTrackConstructors(trackTypes, trackModelTypes);
            DiscoverTrackModelConstructors(trackModelTypes);
            ExtendTrackTypeInfoByCollapsedPanel(collapseTrackPanelTypes);
        }

        /// <summary>
        /// Panels without [TrackType] are traced and skipped. Track types not present in
        /// TRACK_TYPE_INFOS are ignored, so tracks registered only by model class get no horizontal
        /// modes here.
        /// </summary>
        private static void ExtendTrackTypeInfoByCollapsedPanel(HashSet<Type> trackTypes)
        {
            foreach (Type type in trackTypes)
            {
                var trackTypeAttribute = GetFirstAttribute<TrackTypeAttribute>(type);
                if (trackTypeAttribute == null)
                {
                    Trace.TraceWarning("Could not determine TrackTypeAttribute for track {0}; ", type);
                    continue;
                }
                foreach(var trackType in trackTypeAttribute.TrackTypes)
                {
                    TrackTypeInfo trackTypeInfo;
                    if (TRACK_TYPE_INFOS.TryGetValue(trackType, out trackTypeInfo))
                    {
                        var supportedDisplayModesAttribute = GetFirstAttribute<SupportedDisplayModesAttribute>(type);
                        if (supportedDisplayModesAttribute != null)
                            trackTypeInfo.SupportedDisplayModesHorizontal = supportedDisplayModesAttribute.Modes;
                    }
                }
            }
        }

        /// <summary>
        /// For each track class, finds a usable constructor and reads [TrackType] from the track
        /// class, or failing that from the model class that constructor takes. One TrackTypeInfo is
        /// made per listed track type. Only tracks whose attribute names no model class go into
        /// TRACK_TYPE_INFOS.
        /// </summary>
        private static void DiscoverTrackConstructors(HashSet<Type> trackTypes, HashSet<Type> modelTypes)
        {
            foreach (Type trkType in trackTypes)
            {
                ConstructorInfo ci = null;
                Type trkModelType;
                ci = GetTrackConstructor(trkType, modelTypes, out trkModelType);
                if (ci == null)
                {
                    Trace.TraceInformation("Track type {0} needs a constructor of the form {0}(RectangleF, ChildClassOfTrackModel),  but does not have one; skipping it for auto-creation.", trkType.Name);
                    continue;
                }

                TrackTypeAttribute trkAttr = GetFirstAttribute<TrackTypeAttribute>(trkType) ?? GetFirstAttribute<TrackTypeAttribute>(trkModelType);
                if (trkAttr == null)
                {
                    Trace.TraceWarning("Could not determine TrackType for track {0}; neither it nor its model {1} have the [TrackType] attribute", trkType, trkModelType);
                    continue;
                }

                foreach (var trackType in trkAttr.TrackTypes)
                {
                    var trkInfo = new TrackTypeInfo
                    {
                        TrackSubclass = trkType, TrackCtor = ci, TrackType = trackType
                    };

                    var displayModesAttribute = GetFirstAttribute<SupportedDisplayModesAttribute>(trkType);
                    if (displayModesAttribute != null)
                        trkInfo.SupportedDisplayModes = displayModesAttribute.Modes;
                    else
                        Trace.TraceInformation("TrackLoadUtils:Could not determine SupportedDisplayModesAttribute for track {0}; ", trkType);

                    // put by track type in dictionary anyway
                    if (trkAttr.ModelClass == null)
                        TRACK_TYPE_INFOS[trackType] = trkInfo;
                    // if has registered model, put it in another dictionary
                    else
                    {
                        // On a duplicate model class the error is logged and the newer track still
                        // replaces the older one. Which one ends up last depends on HashSet
                        // enumeration order, which is not guaranteed.
                        if (TRACK_TYPE_INFOS_BY_MODEL.ContainsKey(trkAttr.ModelClass))
                            Trace.TraceError(
                                "A model of type {0} has already been assigned to track {1}, but track {2} points to it as well",
                                trkAttr.ModelClass.FullName, TRACK_TYPE_INFOS_BY_MODEL[trkAttr.ModelClass].TrackSubclass.FullName, trkType.FullName);
                        TRACK_TYPE_INFOS_BY_MODEL[trkAttr.ModelClass] = trkInfo;
                    }

                    // it also can map by map type, too (optional)
                    var mapTypeAttribute = GetFirstAttribute<MapTypeAttribute>(trkType);
                    if (mapTypeAttribute != null)
                        MAP_TYPE_INFOS[mapTypeAttribute.MapType] = trkInfo;
                }
            }
        }

        // Given a track class, lets find a constructor of the expected form Ctor(RectangleF, ClassThatExtendsTrackModel);
        // there might be several constructors with a different ClassThatExtendsTrackModel, so we fo exhaustive search
        private static ConstructorInfo GetTrackConstructor(Type trackType, HashSet<Type> modelTypes, out Type trackModelType)
        {
            // Tries the three-parameter form before the two-parameter one for each model type. The
            // first model type, in set enumeration order, for which Type.GetConstructor finds a
            // public constructor with exactly those parameter types wins, and it is returned
            // through trackModelType.
            foreach (Type mtype in modelTypes)
            {
                trackModelType = mtype;
                var ctorParamTypes = new[] { typeof(RectangleF), mtype, typeof(MapModel) };
                ConstructorInfo ci = trackType.GetConstructor(ctorParamTypes);
                if (ci != null)
                    return ci;

                ctorParamTypes = new[] { typeof(RectangleF), mtype };
                ci = trackType.GetConstructor(ctorParamTypes);
                if (ci != null)
                    return ci;
            }
            trackModelType = null;
            return null;
        }

        /// <summary>
        /// For each model class with [TrackType] and each type it lists, an entry is created if
        /// missing. It is skipped if it already has a model constructor, so the first model found
        /// wins. Otherwise the class and its (TrackInfo, MapModel) constructor are attached, and
        /// that constructor is null when the class lacks one.
        /// </summary>
        private static void DiscoverTrackModelConstructors(IEnumerable<Type> modelTypes)
// Create a lookup from track type --> (model subclass, model ctor)
        {
            foreach (Type type in modelTypes)
            {
                TrackTypeAttribute attr = GetFirstAttribute<TrackTypeAttribute>(type);
                if (attr == null)
                    continue;

                foreach (var trackType in attr.TrackTypes)
                {
                    TrackTypeInfo trkInfo;
                    if (!TRACK_TYPE_INFOS.TryGetValue(trackType, out trkInfo))
                    {
                        trkInfo = new TrackTypeInfo { TrackType = trackType, TrackModelSubclass = type };
                        TRACK_TYPE_INFOS[trackType] = trkInfo;
                    }
                    else if (trkInfo.TrackModelCtor != null)
                        continue;

                    trkInfo.TrackModelSubclass = type;
                    trkInfo.TrackModelCtor = type.GetConstructor(MODEL_CTOR_ARGS);
                }
            }

            // in case we haven't found unkonwn track handler so far - specify the most primitive one: accept any model;
            // we really shouldn't have this kind of track, but every application has its mysteries...
            TrackTypeInfo trkTypeInfo;
            // Ensures an Unknown entry exists, then always sets its model constructor to
            // TrackModel's own (TrackInfo, MapModel) constructor, even when a model class had
            // registered one for Unknown.
            if (!TRACK_TYPE_INFOS.TryGetValue(TrackType.Unknown, out trkTypeInfo))
            {
                trkTypeInfo = new TrackTypeInfo { TrackType = TrackType.Unknown, TrackModelSubclass = typeof(TrackModel) };
                TRACK_TYPE_INFOS[TrackType.Unknown] = trkTypeInfo;
            }
            trkTypeInfo.TrackModelCtor = typeof(TrackModel).GetConstructor(MODEL_CTOR_ARGS);
        }

        /// <summary>
        /// Adds every concrete type assignable to srcType, including srcType itself when it is
        /// concrete. When withAttr is given, only types carrying that attribute, inherited ones
        /// included, are added; the others are traced.
        /// </summary>
        private static void PopulateTypes(Type srcType, HashSet<Type> destHash, Assembly asm, Type withAttr = null)
        {
            foreach (var typ in asm.GetTypes())
            {
                if (!typ.IsAbstract && !typ.IsInterface && srcType.IsAssignableFrom(typ))
                {
                    if (withAttr == null)
                        destHash.Add(typ);
                    else if (typ.GetCustomAttributes(withAttr, true).Length >= 1)
                        destHash.Add(typ);
                    else
                        Trace.TraceInformation("TrackLoadUtils:Class {0} is missing the [{1}] attribute; skipping it", srcType, withAttr);
                }
            }
        }

        /// <summary>
        /// Returns the first matching attribute, inherited ones included, or null when the type has
        /// none.
        /// </summary>
        private static T GetFirstAttribute<T>(Type type) where T: Attribute
        {
            object[] objs = type.GetCustomAttributes(typeof(T), true);
            if (objs.Length >= 1)
                return (T)objs[0];
            return null;
        }
    }
}
