/*
 * Holds the data behind the multi-map view: a line's position and display state, ribbon and
 * connector options, and VarietyLine, a track shown as one line with its map set, map and feature
 * lists. MultiMapOptions extends the clustering options with connector settings, so both share
 * Version and the ribbon fields. Extension methods add single-line wrappers and display checks to
 * the controller and its config. Further extensions give lines a zoom region, a loaded test,
 * comparisons by name and by connector count, and a feature midpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Orth;
using Utf8Json;

namespace NorveRel.MultiMap {
    public class VarietyLineState {
        public double X { get; set; }
        public double Y { get; set; }
        public float Level { get; set; }
        public double Zoom { get; set; }
        public bool IsInverted { get; set; }
        public NumId LineId { get; set; }
        public bool ConnectToReference { get; set; }
        public bool ConnectToNeighbour { get; set; }
    }

    public class MultiMapClusteringOptions {
        public const int LATEST_VERSION = 1;

        public bool EnableRibbons { get; set; }
        public IDictionary<TrackType, double> RibbonDensity { get; set; }
        public int Version { get; set; }
    }

    public class MultiMapOptions : MultiMapClusteringOptions {
        public double ConnectorAlphaFactor { get; set; }
        public double RedBlueRatio { get; set; }
        public double ConnectorSlopeSensitivity { get; set; }
    }

    public static class MultiMapControllerExtensions {
        public static void LoadLineMetadata(this IMultiMapController controller,
                Action<IEnumerable<IVarietyLine>> completionHandler, params NumId[] lineIds) {
            controller.LoadLineMetadata(completionHandler, lineIds);
        }

        /// <summary>
        /// Wraps the single line in a one-element array for the batch method.
        /// </summary>
        public static void AddLine(this IMultiMapController controller, IVarietyLine line) {
            controller.AddLines(new[] { line });
        }

        public static void RemoveLine(this IMultiMapController controller, IVarietyLine line) {
            controller.RemoveLines(new[] { line });
        }

        /// <summary>
        /// A null config displays nothing; otherwise the track name and the organism name must both
        /// be listed.
        /// </summary>
        public static bool CanDisplay(this IMultiMapControllerConfig config, string organismName, string trackName) {
            if (config == null) return false;
            return config.LineTrackNames.Contains(trackName) && config.LineOrganismNames.Contains(organismName);
        }

        public static bool CanDisplay(this IMultiMapControllerConfig config, IVarietyLine line) {
            // A null line is never displayable.
            return line != null && CanDisplay(config, line.OrganismName, line.TrackName);
        }
    }

    /// <summary>
    /// A track shown as one line of the multi-map view, with its map set, map and extent. Lines are
    /// equal when their LineId (track id) is equal.
    /// </summary>
    public class VarietyLine : IVarietyLine {
        public VarietyLine() {
        }

        public VarietyLine(NumId lineId) {
            LineId = lineId;
        }

        public VarietyLine(NumId lineId, NumId mapSetId, string mapSetName, string organismName, string mapName,
                string trackName, double minCoord, double length) {
            LineId = lineId;
            MapSetId = mapSetId;
            MapSetName = mapSetName;
            OrganismName = organismName;
            MapName = mapName;
            TrackName = trackName;
            MinCoord = minCoord;
            Length = length;
        }

        /// <summary>
        /// Null arguments fall back to placeholders: with no map, the map set is INVALID_ID,
        /// MinCoord is 0 and Length is 1. MapId and DistanceUnit are set only from a non-null map,
        /// and TrackType, TrackMethod and OrderNo only from a non-null track.
        /// </summary>
        public VarietyLine(NumId lineId, IMapItem map, TrackInfo track)
            : this(lineId, map?.MapSetId ?? NumId.INVALID_ID, map?.MapSetName, map?.MapSet?.OrganismName, map?.MapName,
                track?.Name, map?.Start ?? 0, map?.End ?? 1) {
            if (map != null) {
                MapId = map.MapId;
                DistanceUnit = DistanceUnitFromDbString(map.DistanceUnit);
            }
            if (track != null) {
                TrackType = TrackTypeFromString(track.TrackType);
                TrackMethod = track.Method;
                OrderNo = track.OrderNo;
            }
        }

        public NumId LineId { get; set; }
        public NumId MapSetId { get; set; }
        public NumId? MapId { get; set; }
        public string MapSetName { get; set; }
        public string OrganismName { get; set; }
        public string MapName { get; set; }
        public string TrackName { get; set; }
        public TrackType TrackType { get; set; }
        public string TrackMethod { get; set; }
        public bool ShowTrackName { get; set; }
        /// <summary>
        /// Stays UNKNOWN_DU unless the map constructor sets it from the map's stored unit string.
        /// </summary>
        public DistanceUnitTypes DistanceUnit { get; set; } = DistanceUnitTypes.UNKNOWN_DU;
        public int? FeatureCount { get; set; }
        public double Length { get; set; }
        public double MinCoord { get; set; }
        public int? CommonFeatureCount { get; set; }
        public IList<ILineFeature> Features { get; set; }
        public IList<ILineFeature> MissingFeatures { get; set; }
        public IDictionary<NumId, IEnumerable<ILineFeature>> FeaturesByGlobalId { get; set; }
        public bool EnableConnectors { get; set; }
        public bool EnableNeighborConnectors { get; set; }
        public bool Inverted { get; set; }
        public bool IsLegacy { get; set; }
        public int? OrderNo { get; set; }

        /// <summary>
        /// The features as a list, under the name that the serialized form uses.
        /// </summary>
        public IList<ILineFeature> LineFeatures {
            get => Features;
            set => Features = value;
        }

        /// <summary>
        /// The organism and map, followed by the track name when ShowTrackName is set.
        /// </summary>
        public string DisplayName {
            get {
                // The organism name is preferred over the map set name: with no organism, map set
                // "A", map "1", track "t" and ShowTrackName set, the result is "A 1 (t)"; with
                // every name empty it is an empty string.
                string name = string.IsNullOrEmpty(OrganismName) ? (MapSetName ?? "") : OrganismName;
                if (!string.IsNullOrEmpty(MapName)) name = name.Length > 0 ? name + " " + MapName : MapName;
                return ShowTrackName && !string.IsNullOrEmpty(TrackName) ? name + " (" + TrackName + ")" : name;
            }
        }

        /// <summary>
        /// Only LineId decides equality, in step with GetHashCode, so two lines with one ID but
        /// different names or features count as the same key in sets and dictionaries.
        /// </summary>
        public bool Equals(IVarietyLine other) {
            return other != null && LineId.Equals(other.LineId);
        }

        public override bool Equals(object obj) {
            return Equals(obj as IVarietyLine);
        }

        public override int GetHashCode() {
            return LineId.GetHashCode();
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the Features, MissingFeatures and
        /// FeaturesByGlobalId collections with the original.
        /// </summary>
        public object Clone() {
            return MemberwiseClone();
        }

        public override string ToString() {
            return DisplayName;
        }
    }

    public static class VarietyLineExtensions {
        /// <summary>
        /// The region that a click at the position opens: 10% of the line's length on each side,
        /// trimmed to the line's extent.
        /// </summary>
        public static IntervalD GetZoomRegionAroundPoint(this IVarietyLine line, double position) {
            // With Length 200, MinCoord 100 and a click at 110, area is 20, so the region is
            // 90..130 before it is trimmed to the line's extent of 100..300.
            var area = line.Length * 0.1;
            var region = new IntervalD(position - area, position + area);
            region.TrimWithin(line.MinCoord, line.MinCoord + line.Length);
            return region;
        }

        public static bool IsLoaded(this IVarietyLine line) {
            // An empty feature list still counts as loaded; only null means not loaded.
            return line.Features != null;
        }

        public static int CompareByName(this IVarietyLine line, IVarietyLine otherLine) {
            // A null line sorts before any non-null one, and two nulls compare equal.
            if (line == null) return otherLine == null ? 0 : -1;
            if (otherLine == null) return 1;
            return QualaraUtil.NaturalCompare(line.DisplayName, otherLine.DisplayName, true);
        }

        public static int CompareByLineName(this RelatedLinePair line, RelatedLinePair otherLine) {
            if (line == null) return otherLine == null ? 0 : -1;
            if (otherLine == null) return 1;
            // Compares pairs by their Line's display name, with the same null ordering as
            // CompareByName.
            return QualaraUtil.NaturalCompare(line.Line.DisplayName, otherLine.Line.DisplayName, true);
        }

        public static int CompareByConnectorCount(this RelatedLinePair line, RelatedLinePair otherLine) {
            if (line == null) return otherLine == null ? 0 : -1;
            if (otherLine == null) return 1;
            // Pairs with a related count come before pairs without one, larger counts first, so 7
            // sorts before 3. Pairs without one fall back to Line.FeatureCount, smaller first,
            // with a missing count last.
            if (line.RelatedFeatureCount == null) {
                if (otherLine.RelatedFeatureCount == null) {
                    if (line.Line.FeatureCount == null) {
                        return otherLine.Line.FeatureCount == null ? 0 : 1;
                    }
                    return otherLine.Line.FeatureCount != null
                            ? line.Line.FeatureCount.Value.CompareTo(otherLine.Line.FeatureCount.Value) : -1;
                }
                return 1;
            } else if (otherLine.RelatedFeatureCount == null) {
                return -1;
            } else {
                return otherLine.RelatedFeatureCount.Value.CompareTo(line.RelatedFeatureCount.Value);
            }
        }

        public static double GetCenter(this ILineFeature feature) {
            return (feature.Left + feature.Right) / 2;
        }
    }
}
