/*
 * Implements IMultiMapDao over the DAOs held by the ChainedDao base. Every member except
 * CanLoadRawConnectors wraps its call in a lambda over one IMultiMapDao, capturing the arguments,
 * and hands it to the base Execute, which decides which chained DAO runs. This class returns
 * Execute's result as-is. Nothing is cached or converted here, so argument and result behaviour is
 * that of whichever DAO Execute uses.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Orth;

namespace NorveRel.MultiMap
{
public class ChainedMultiMapDao : ChainedDao<IMultiMapDao>,
    IMultiMapDao
{
    /// <summary>
    /// No DAOs are passed to the base, so what the chain holds is up to ChainedDao's parameterless
    /// constructor.
    /// </summary>
    public ChainedMultiMapDao()
    {
    }

    /// <summary>
    /// params lets callers list the DAOs inline; the array goes straight to the base constructor in
    /// the order given.
    /// </summary>
    public ChainedMultiMapDao(params IMultiMapDao[] daos)
        : base(daos)
    {
    }

    /// <summary>
    /// trackIds is only an IEnumerable and the lambda captures it. A lazy sequence is therefore
    /// enumerated afresh each time Execute invokes the lambda on a DAO.
    /// </summary>
    public IList<IVarietyLine> LoadLineInfo(IEnumerable<NumId> trackIds)
    {
        return Execute(d => d.LoadLineInfo(trackIds));
    }

    public IDictionary<NumId, NumId> LoadMarkerIdsForMappings(ICollection<NumId> mappingIds)
    {
        return Execute(d => d.LoadMarkerIdsForMappings(mappingIds));
    }

    public IDictionary<NumId, AnnotInfo> LoadAnnotsForGroups(
        ICollection<NumId> groupIds)
    {
        return Execute(d => d.LoadAnnotsForGroups(groupIds));
    }

    public IDictionary<NumId, AnnotGroupInfo> LoadGroupsForAnnots(
        ICollection<NumId> annotIds)
    {
        return Execute(d => d.LoadGroupsForAnnots(annotIds));
    }

    public IMultiMapControllerConfig LoadMultiMapConfig()
    {
        return Execute(d => d.LoadMultiMapConfig());
    }

    /// <summary>
    /// Answered here with a constant false instead of being forwarded. The chain therefore reports
    /// no raw connector loading even when a chained DAO would say true.
    /// </summary>
    public bool CanLoadRawConnectors
    {
        get { return false; }
    }

    public AnnotGroupItem LoadAnnotGroup(NumId annotId)
    {
        return Execute(d => d.LoadAnnotGroup(annotId));
    }

    public MultiConnectedTrackNameInfo LoadConnectedTrackMetadata(
        ICollection<NumId> mapSetIds, 
        ICollection<NumId> mapIds, 
        ICollection<NumId> trackIds)
    {
        return Execute(d => d.LoadConnectedTrackMetadata(mapSetIds,mapIds,trackIds));
    }

    public MultiConnectedTrackInfo GetConnectorCountByMapSet(
        TrackInfo trackInfo, 
        bool enableMultiMap)
    {
        return Execute(d => d.GetConnectorCountByMapSet(trackInfo, enableMultiMap));
    }

    public IList<System.Drawing.Point> GetLegacyLinkedAnnotCoords(
        NumId trackIdX, NumId trackIdY)
    {
        return Execute(d => d.GetLegacyLinkedAnnotCoords(trackIdX, trackIdY));
    }

    /// <summary>
    /// These optional defaults apply only when the call is compiled against ChainedMultiMapDao.
    /// Through IMultiMapDao the interface's defaults are used, because C# fills in optional
    /// arguments from the static type. Either way the values are then passed explicitly to the
    /// chained DAO, so its own defaults play no part.
    /// </summary>
    public LoadLineFeaturesResult LoadMarkerLineFeatures(
        VarietyLineKey line, 
        DistanceUnitTypes distanceUnit, 
        IntervalD mapRange = null, 
        bool allowLegacy = true, 
        bool isMultiMap = true)
    {
        return Execute(d => d.LoadMarkerLineFeatures(
            line, distanceUnit, mapRange, allowLegacy, isMultiMap));
    }

    /// <summary>
    /// The defaults differ from the single-line method: LoadMarkerLineFeatures(line, unit) sends
    /// allowLegacy true, while LoadMarkerLineFeaturesBatch(lines, unit, range) sends false.
    /// mapRange has no default here, so callers must supply it, even if only as null.
    /// </summary>
    public ICollection<LoadLineFeaturesResult> LoadMarkerLineFeaturesBatch(
            ICollection<VarietyLineKey> lines, 
            DistanceUnitTypes distanceUnit, 
            IntervalD mapRange, 
            bool allowLegacy = false, 
            bool loadFeatureNames = true,
            bool isMultiMap = true)
    {
        return Execute(d => d.LoadMarkerLineFeaturesBatch(
            lines, distanceUnit, mapRange, allowLegacy, loadFeatureNames, isMultiMap));
    }

    /// <summary>
    /// featuresInMapRange and mapRange travel together to the DAO; no filtering against the range
    /// happens here.
    /// </summary>
    public ICollection<NumId> LoadFilteredAnnotFeatureIdsOnTrack(
        NumId referenceLineId,
        ICollection<IItemHighlight> featuresInMapRange, 
        IntervalD mapRange)
    {
        return Execute(d => d.LoadFilteredAnnotFeatureIdsOnTrack(
            referenceLineId, featuresInMapRange, mapRange));
    }

    public IList<ILineFeature> LoadMarkerLineFeaturesByGlobalId(
        ICollection<NumId> ids)
    {
        return Execute(d => d.LoadMarkerLineFeaturesByGlobalId(ids));
    }

    /// <summary>
    /// allowLegacy defaults to false here, unlike LoadMarkerLineFeatures and LoadAnnotLineFeatures.
    /// </summary>
    public ICollection<IVarietyLine> LoadAvailableMarkerLines(
         NumId mapSetId, 
        ICollection<string> trackNames, 
        bool allowLegacy = false
    )
    {
        return Execute(d => d.LoadAvailableMarkerLines(
            mapSetId, trackNames, allowLegacy));
    }

    public IDictionary<NumId, int> LoadMarkerLineFeatureCount(
        ICollection<VarietyLineKey> lines)
    {
        return Execute(d => d.LoadMarkerLineFeatureCount(lines));
    }

    public IDictionary<NumId, int> CountDistinctMarkerConnectors(
        NumId referenceTrackId, 
        ICollection<NumId> subTrackIds)
    {
        return Execute(d => d.CountDistinctMarkerConnectors(
            referenceTrackId, subTrackIds));
    }

    public IList<MapSetTreeNode> GetMarkerTreeHierarchy(
        ICollection<string> includedOrganismNames, 
        ICollection<string> includedTrackNames)
    {
        return Execute(d => d.GetMarkerTreeHierarchy(
            includedOrganismNames, includedTrackNames));
    }

    public ICollection<TrackConnectorCountInfo> CountAllMarkerTrackConnectors(
        NumId trackId,
        ICollection<NumId> mapSetIds, 
        bool allowLegacy = false)
    {
        return Execute(d => d.CountAllMarkerTrackConnectors(
            trackId, mapSetIds, allowLegacy));
    }

    /// <summary>
    /// This is the marker counterpart of LoadRelatedAnnotLines, and only it carries
    /// referenceDistanceUnit. mapRange and featuresInMapRange default to null and are forwarded as
    /// null when omitted.
    /// </summary>
    public ICollection<RelatedLineResult> LoadRelatedMarkerLines(
        VarietyLineKey referenceLine, 
        DistanceUnitTypes referenceDistanceUnit, 
        ICollection<string> organismNames, 
        ICollection<string> trackNames, 
        IntervalD mapRange = null, 
        ICollection<IItemHighlight> featuresInMapRange = null)
    {
        return Execute(d => d.LoadRelatedMarkerLines(
            referenceLine, referenceDistanceUnit, organismNames, trackNames, 
            mapRange, 
            featuresInMapRange));
    }

    public IList<ILineFeature> LoadAnnotLineFeatures(
        VarietyLineKey line, 
        IntervalD mapRange = null, 
        bool allowLegacy = true, 
        bool isMultiMap = true)
    {
        return Execute(d => d.LoadAnnotLineFeatures(
            line, mapRange, allowLegacy, isMultiMap));
    }

    public ICollection<MultiMapRelationResult> LoadMapSetRelatedLines(
        MultiMapLoadRelationArguments args)
    {
        return Execute(d => d.LoadMapSetRelatedLines(args));
    }

    /// <summary>
    /// This overload is chosen when a single NumId is passed; a MultiMapLoadRelationArguments
    /// selects the other. Both forward to the matching overload on the chained DAO.
    /// </summary>
    public ICollection<MultiMapRelationResult> LoadMapSetRelatedLines(NumId annotId)
    {
        return Execute(d => d.LoadMapSetRelatedLines(annotId));
    }

    public ICollection<LoadLineFeaturesResult> LoadAnnotLineFeaturesBatch(
        ICollection<VarietyLineKey> lines, 
        IntervalD mapRange, 
        bool allowLegacy = false, 
        bool loadFeatureNames = true,
        bool isMultiMap = true)
    {
        return Execute(d => d.LoadAnnotLineFeaturesBatch(
            lines, mapRange, allowLegacy, loadFeatureNames, isMultiMap));
    }

    public IList<ILineFeature> LoadAnnotLineFeaturesByGlobalId(ICollection<NumId> ids)
    {
        return Execute(d => d.LoadAnnotLineFeaturesByGlobalId(ids));
    }

    public ICollection<IVarietyLine> LoadAvailableAnnotLines(
        NumId mapSetId, 
        ICollection<string> trackNames, 
        bool allowLegacy = false)
    {
        return Execute(d => d.LoadAvailableAnnotLines(
            mapSetId, trackNames, allowLegacy));
    }

    public IDictionary<NumId, int> LoadAnnotLineFeatureCount(
        ICollection<VarietyLineKey> lines)
    {
        return Execute(d => d.LoadAnnotLineFeatureCount(lines));
    }

    public IDictionary<NumId, int> CountDistinctAnnotConnectors(
        NumId referenceTrackId, ICollection<NumId> subTrackIds)
    {
        return Execute(d => d.CountDistinctAnnotConnectors(
            referenceTrackId, subTrackIds));
    }

    public IList<MapSetTreeNode> GetAnnotTreeHierarchy(
        ICollection<string> includedOrganismNames,
        ICollection<string> includedTrackNames)
    {
        return Execute(d => d.GetAnnotTreeHierarchy(
            includedOrganismNames, includedTrackNames));
    }

    public ICollection<TrackConnectorCountInfo> CountAllAnnotTrackConnectors(
            NumId trackId, 
            ICollection<NumId> mapSetIds, 
            bool allowLegacy = false)
    {
        return Execute(d => d.CountAllAnnotTrackConnectors(
            trackId, mapSetIds, allowLegacy));
    }

    /// <summary>
    /// Forwards a mixed pair without converting either part: a NumId for the source line and a
    /// VarietyLineKey for the target.
    /// </summary>
    public ITrackRelationSet LoadAnnotLineConnectors(NumId fromLineId, VarietyLineKey toLine)
    {
        return Execute(d => d.LoadAnnotLineConnectors(fromLineId, toLine));
    }

    /// <summary>
    /// Works like LoadRelatedMarkerLines but has no distance unit; omitted filters reach the DAO as
    /// null.
    /// </summary>
    public ICollection<RelatedLineResult> LoadRelatedAnnotLines(
            VarietyLineKey referenceLine, 
            ICollection<string> organismNames, 
            ICollection<string> trackNames, 
            IntervalD mapRange = null, 
            ICollection<IItemHighlight> featuresInMapRange = null)
    {
        return Execute(d => d.LoadRelatedAnnotLines(referenceLine, organismNames, 
            trackNames,
            mapRange, 
            featuresInMapRange));
    }
}
}
