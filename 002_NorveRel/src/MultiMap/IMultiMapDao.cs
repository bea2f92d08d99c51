using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Orth;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Drawing;

namespace NorveRel.MultiMap {
    /// <summary>
    /// Most members come in pairs, one for marker lines and one for annotation lines. A change to
    /// one side usually needs the matching change on the other.
    /// </summary>
    public interface IMultiMapDao : IDao {
        /// <summary>
        /// Returns an IMultiMapControllerConfig that can be passed to
        /// IMultiMapConnectorDao.LoadCompressedLineConnectors.
        /// </summary>
        IMultiMapControllerConfig LoadMultiMapConfig();

        /// <summary>
        /// Gets all track info formatted as a VarietyLine - why?  Because this is 
        /// used by groups to fetch information about a given track
        /// </summary>
        /// <param name="trackIds"></param>
        /// <returns></returns>
        IList<IVarietyLine> LoadLineInfo(IEnumerable<NumId> trackIds);

        /// <summary>
        /// Returns whether this database is capable of returning the raw data to compute connectors.
        /// </summary>
        bool CanLoadRawConnectors { get; }

        /// <summary>
        /// Counts how many connectors exist between map sets on the same track
        /// </summary>
        /// <param name="trackInfo"></param>
        /// <param name="enableMultiMap">
        /// True - if includeing multimap marker tracks
        /// False - if only counting line tracks
        /// </param>
        /// <returns></returns>
        MultiConnectedTrackInfo GetConnectorCountByMapSet(TrackInfo trackInfo, bool enableMultiMap);

        /// <summary>
        /// allowLegacy defaults to true here but to false in the batch overload, so the two calls
        /// can return different results for the same line.
        /// </summary>
        LoadLineFeaturesResult LoadMarkerLineFeatures(VarietyLineKey line, DistanceUnitTypes distanceUnit,
            IntervalD mapRange = null, bool allowLegacy = true, bool isMultiMap = true);
        /// <summary>
        /// mapRange has no default here and must be passed explicitly, though it may be null.
        /// loadFeatureNames defaults to true.
        /// </summary>
        ICollection<LoadLineFeaturesResult> LoadMarkerLineFeaturesBatch(ICollection<VarietyLineKey> lines, DistanceUnitTypes distanceUnit,
            IntervalD mapRange, bool allowLegacy = false, bool loadFeatureNames = true, bool isMultiMap = true);
        /// <summary>
        /// Looks features up by GlobalId, not by the per-line Id.
        /// </summary>
        IList<ILineFeature> LoadMarkerLineFeaturesByGlobalId(ICollection<NumId> ids);
        ICollection<IVarietyLine> LoadAvailableMarkerLines(NumId mapSetId, ICollection<string> trackNames, bool allowLegacy = false);
        /// <summary>
        /// The result is keyed by NumId, and each value is the count for that line.
        /// </summary>
        IDictionary<NumId, int> LoadMarkerLineFeatureCount(ICollection<VarietyLineKey> lines);
        /// <summary>
        /// Counts distinct connectors from the reference track to each track in subTrackIds, keyed
        /// by the sub-track id.
        /// </summary>
        IDictionary<NumId, int> CountDistinctMarkerConnectors(NumId referenceTrackId, ICollection<NumId> subTrackIds);
        IList<MapSetTreeNode> GetMarkerTreeHierarchy(ICollection<string> includedOrganismNames, ICollection<string> includedTrackNames);
        ICollection<TrackConnectorCountInfo> CountAllMarkerTrackConnectors(NumId trackId, ICollection<NumId> mapSetIds, bool allowLegacy = false);
        /// <summary>
        /// Maps each mapping id to a marker id. Ids with no match may be missing from the result.
        /// </summary>
        IDictionary<NumId, NumId> LoadMarkerIdsForMappings(ICollection<NumId> mappingIds);
        /// <summary>
        /// Narrows the annotation features on the reference line to those in mapRange and
        /// featuresInMapRange.
        /// </summary>
        ICollection<NumId> LoadFilteredAnnotFeatureIdsOnTrack(NumId referenceLineId, ICollection<IItemHighlight> featuresInMapRange,
            IntervalD mapRange);
        /// <summary>
        /// mapRange and featuresInMapRange are optional and default to null.
        /// </summary>
        ICollection<RelatedLineResult> LoadRelatedMarkerLines(VarietyLineKey referenceLine, DistanceUnitTypes referenceDistanceUnit,
            ICollection<string> organismNames, ICollection<string> trackNames, IntervalD mapRange = null, ICollection<IItemHighlight> featuresInMapRange = null);
        /// <summary>
        /// The key sets are mirrored: LoadAnnotsForGroups is keyed by group id, and
        /// LoadGroupsForAnnots is keyed by annotation id.
        /// </summary>
        IDictionary<NumId, AnnotInfo> LoadAnnotsForGroups(ICollection<NumId> groupIds);
        IDictionary<NumId, AnnotGroupInfo> LoadGroupsForAnnots(ICollection<NumId> annotIds);
        AnnotGroupItem LoadAnnotGroup(NumId annotId);

        /// <summary>
        /// Unlike the marker version, this returns ILineFeature items directly rather than a
        /// LoadLineFeaturesResult, and takes no distance unit.
        /// </summary>
        IList<ILineFeature> LoadAnnotLineFeatures(VarietyLineKey line, IntervalD mapRange = null, bool allowLegacy = true, bool isMultiMap = true);
        ICollection<LoadLineFeaturesResult> LoadAnnotLineFeaturesBatch(ICollection<VarietyLineKey> lines, IntervalD mapRange, bool allowLegacy = false, bool loadFeatureNames = true, bool isMultiMap = true);
        IList<ILineFeature> LoadAnnotLineFeaturesByGlobalId(ICollection<NumId> ids);
        ICollection<IVarietyLine> LoadAvailableAnnotLines(NumId mapSetId, ICollection<string> trackNames, bool allowLegacy = false);
        IDictionary<NumId, int> LoadAnnotLineFeatureCount(ICollection<VarietyLineKey> lines);
        IDictionary<NumId, int> CountDistinctAnnotConnectors(NumId referenceTrackId, ICollection<NumId> subTrackIds);
        IList<MapSetTreeNode> GetAnnotTreeHierarchy(ICollection<string> includedOrganismNames, ICollection<string> includedTrackNames);
        /// <summary>
        /// mapSetIds is marked CanBeNull, so implementations must accept null.
        /// </summary>
        ICollection<TrackConnectorCountInfo> CountAllAnnotTrackConnectors(NumId trackId, [CanBeNull] ICollection<NumId> mapSetIds, bool allowLegacy = false);
        //takes the map set Ids, and track names, and checks whether at least one annot connector exists between the tracks
        MultiConnectedTrackNameInfo LoadConnectedTrackMetadata(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds);
        /// <summary>
        /// Loads the annotation connectors from the line fromLineId to toLine.
        /// </summary>
        ITrackRelationSet LoadAnnotLineConnectors(NumId fromLineId, VarietyLineKey toLine);
        ICollection<RelatedLineResult> LoadRelatedAnnotLines(VarietyLineKey referenceLine, ICollection<string> organismNames, ICollection<string> trackNames,
            IntervalD mapRange = null, ICollection<IItemHighlight> featuresInMapRange = null);
        /// <summary>
        /// Returns linked annotation coordinates as Points, with trackIdX supplying one axis and
        /// trackIdY the other.
        /// </summary>
        IList<Point> GetLegacyLinkedAnnotCoords(NumId trackIdX, NumId trackIdY);
        //Loads all of the meta data related to each of the related tracks (tracks that have annot connectors)
        ICollection<MultiMapRelationResult> LoadMapSetRelatedLines(MultiMapLoadRelationArguments args);
        /// <summary>
        /// This overload starts from a single annotation id instead of a set of arguments.
        /// </summary>
        ICollection<MultiMapRelationResult> LoadMapSetRelatedLines(NumId annotId);
    }

}
