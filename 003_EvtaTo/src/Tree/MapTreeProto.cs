/*
 * Registers protobuf-net wire contracts on a RuntimeTypeModel for map, map set, chromosome, track,
 * external-map, matching and point types, so they can be sent in binary form. Configure turns on
 * two model options, then adds each type and assigns every listed member a fixed numeric tag,
 * marking some members required. The tags, not the member names, identify values on the wire.
 * Renumbering or reusing a tag therefore makes data already written read into the wrong member or
 * be skipped.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using NorveRel.Bed;
using NorveRel.CommonModels;
using NorveRel.Match;
using NorveRel.Plate;
using NorveRel.Search;
using NorveRel.Tree;
using System.Drawing;

namespace EvtaTo.Tree
{
    /// <summary>
    /// Configure overrides the ProtoConfigurator base method and receives the model to fill in.
    /// </summary>
    public class MapTreeProto : EvtaTo.Util.ProtoConfigurator
    {
        /// <summary>
        /// Each model.Add call passes true, which applies protobuf-net's default attribute-driven
        /// behaviour before the explicit AddField calls list the members and their tags.
        /// </summary>
        public override void Configure(RuntimeTypeModel model)
        {
            // With this set, a type that is met during serialization but not registered here is
            // added to the model automatically instead of failing, such as the types behind
            // members like MapSet or Chromosome.
            model.AutoAddMissingTypes = true;
            // Lets types that offer a static Parse(string) and ToString be written as their string
            // form.
            model.AllowParseableTypes = true;

            MetaType MapItem = model.Add(typeof(MapItem), true);
            // IsRequired makes protobuf-net write the value even when it equals the type default,
            // so a MapId of 0 still appears on the wire. Optional members at their default are
            // omitted and read back as the default.
            MapItem.AddField(1, "MapId").IsRequired = true;
            MapItem.AddField(2, "MapName").IsRequired = false;
            MapItem.AddField(3, "GenomeDnaId").IsRequired = false;
            MapItem.AddField(4, "OriginalId").IsRequired = false;
            MapItem.AddField(5, "MapAccession").IsRequired = false;
            MapItem.AddField(6, "Start").IsRequired = false;
            MapItem.AddField(7, "End").IsRequired = false;
            MapItem.AddField(8, "MapDescription").IsRequired = false;
            MapItem.AddField(9, "MapSet").IsRequired = false;
            MapItem.AddField(10, "Chromosome").IsRequired = false;
            MapItem.AddField(11, "GenomeVersion").IsRequired = false;
            MapItem.AddField(12, "OrderNo").IsRequired = false;
            // SequenceInfo is a nested object, and its own tag layout is registered further down.
            MapItem.AddField(13, "SequenceInfo").IsRequired = false;
            MapItem.AddField(14, "MapTranslationCode").IsRequired = false;

            MetaType mapSetItem = model.Add(typeof(MapSetItem), true);
            mapSetItem.AddField(1, "MapSetId").IsRequired = true;
            mapSetItem.AddField(2, "DisplayName").IsRequired = false;
            mapSetItem.AddField(3, "DistanceUnit").IsRequired = false;
            mapSetItem.AddField(4, "Accession").IsRequired = false;
            mapSetItem.AddField(5, "OrganismId").IsRequired = false;
            mapSetItem.AddField(6, "OrganismName").IsRequired = false;
            mapSetItem.AddField(7, "ChromVersion").IsRequired = false;
            mapSetItem.AddField(8, "Description").IsRequired = false;
            mapSetItem.AddField(9, "MapType").IsRequired = false;


            MetaType typeChromosomeItem = model.Add(typeof(ChromosomeItem), true);
            typeChromosomeItem.AddField(1, "ChromosomeId").IsRequired = true;
            typeChromosomeItem.AddField(2, "Name").IsRequired = false;
            typeChromosomeItem.AddField(3, "GenomeDnaId").IsRequired = false;
            typeChromosomeItem.AddField(4, "MapId").IsRequired = false;
            typeChromosomeItem.AddField(5, "CentroPos").IsRequired = false;

            MetaType sequenceInfoType = model.Add(typeof(SequenceInfo), true);
            // StorageType is the only required member of SequenceInfo, so it is written even at
            // its default value.
            sequenceInfoType.AddField(1, "StorageType").IsRequired = true;
            sequenceInfoType.AddField(2, "StorageConfig").IsRequired = false;
            sequenceInfoType.AddField(3, "SequenceLength").IsRequired = false;

            // Tags 1 to 12 match MapItem, but IsPinned and Length take 13 and 14. That puts
            // SequenceInfo at 15 and MapTranslationCode at 16, where MapItem has them at 13 and
            // 14. Bytes written for one type therefore cannot be read as the other beyond tag 12.
            MetaType MapGridViewItem = model.Add(typeof(MapGridViewItem), true);
            MapGridViewItem.AddField(1, "MapId").IsRequired = true;
            MapGridViewItem.AddField(2, "MapName").IsRequired = false;
            MapGridViewItem.AddField(3, "GenomeDnaId").IsRequired = false;
            MapGridViewItem.AddField(4, "OriginalId").IsRequired = false;
            MapGridViewItem.AddField(5, "MapAccession").IsRequired = false;
            MapGridViewItem.AddField(6, "Start").IsRequired = false;
            MapGridViewItem.AddField(7, "End").IsRequired = false;
            MapGridViewItem.AddField(8, "MapDescription").IsRequired = false;
            MapGridViewItem.AddField(9, "MapSet").IsRequired = false;
            MapGridViewItem.AddField(10, "Chromosome").IsRequired = false;
            MapGridViewItem.AddField(11, "GenomeVersion").IsRequired = false;
            MapGridViewItem.AddField(12, "OrderNo").IsRequired = false;
            MapGridViewItem.AddField(13, "IsPinned").IsRequired = false;
            MapGridViewItem.AddField(14, "Length").IsRequired = false;
            MapGridViewItem.AddField(15, "SequenceInfo").IsRequired = false;
            MapGridViewItem.AddField(16, "MapTranslationCode").IsRequired = false;

            MetaType mapSetTreeItem = model.Add(typeof(MapSetTreeItem), true);
            // Unlike the other types, MapSetId, the required key, sits at tag 3 after the two
            // organism members.
            mapSetTreeItem.AddField(1, "Organism").IsRequired = false;
            mapSetTreeItem.AddField(2, "OrganismId").IsRequired = false;
            mapSetTreeItem.AddField(3, "MapSetId").IsRequired = true;
            mapSetTreeItem.AddField(4, "MapSetName").IsRequired = false;
            mapSetTreeItem.AddField(5, "MapType").IsRequired = false;
            mapSetTreeItem.AddField(6, "GenomeDnaRunId").IsRequired = false;
            mapSetTreeItem.AddField(7, "RunId").IsRequired = false;
            mapSetTreeItem.AddField(8, "Description").IsRequired = false;
            mapSetTreeItem.AddField(9, "SourceId").IsRequired = false;
            mapSetTreeItem.AddField(10, "GenomeVersion").IsRequired = false;

            // Tag 4 is not assigned, since tags need not be contiguous. NodeId and DisplayName are
            // both required, so each is written even when empty or zero.
            MetaType mapSetNode = model.Add(typeof(MapSetTreeNode), true);
            mapSetNode.AddField(1, "MapSet").IsRequired = false;
            mapSetNode.AddField(2, "NodeId").IsRequired = true;
            mapSetNode.AddField(3, "DisplayName").IsRequired = true;
            mapSetNode.AddField(5, "ParentId").IsRequired = false;
            mapSetNode.AddField(6, "OrderNo").IsRequired = false;
            mapSetNode.AddField(7, "Description").IsRequired = false;
            mapSetNode.AddField(8, "Quality").IsRequired = false;

            MetaType MapIdentifier = model.Add(typeof(MapIdentifier), true);
            MapIdentifier.AddField(1, "MapSetId").IsRequired = false;
            MapIdentifier.AddField(2, "MapName").IsRequired = false;

            MetaType MapItemList = model.Add(typeof(MapItemList), true);
            // Maps carries the list of MapItem entries, and TotalCount sits beside it at tag 2.
            MapItemList.AddField(1, "Maps").IsRequired = true;
            MapItemList.AddField(2, "TotalCount").IsRequired = false;

            MetaType GroupInfo = model.Add(typeof(GroupInfo), true);
            GroupInfo.AddField(1, "Name").IsRequired = false;
            // TrackMapPairs holds TrackMapPair entries, whose two tags are registered next.
            GroupInfo.AddField(2, "TrackMapPairs").IsRequired = false;
            GroupInfo.AddField(3, "OrderNo").IsRequired = false;
            GroupInfo.AddField(4, "NodeId").IsRequired = false;
            GroupInfo.AddField(5, "ParentNodeId").IsRequired = false;
            GroupInfo.AddField(6, "IsShownFirst").IsRequired = false;
            GroupInfo.AddField(7, "TrackType").IsRequired = false;

            MetaType TrackMapPair = model.Add(typeof(TrackMapPair), true);
            // No IsRequired is set here or for MapSetPropertiesDb, so these members use
            // protobuf-net's default of optional and are omitted when they hold their default
            // value.
            TrackMapPair.AddField(1, "TrackId");
            TrackMapPair.AddField(2, "MapId");

            MetaType mapSetProperties = model.Add(typeof(MapSetPropertiesDb), true);
            mapSetProperties.AddField(1, "MapSetName");
            mapSetProperties.AddField(2, "Source");
            mapSetProperties.AddField(3, "Accession");
            mapSetProperties.AddField(4, "Organism");
            mapSetProperties.AddField(5, "AlternativeOrganismId");
            mapSetProperties.AddField(6, "Cultivar");
            mapSetProperties.AddField(7, "MapSetDescription");
            mapSetProperties.AddField(8, "MapType");
            mapSetProperties.AddField(9, "RunDescription");
            mapSetProperties.AddField(10, "RunDate");
            mapSetProperties.AddField(11, "RunId");
            mapSetProperties.AddField(12, "DistanceUnit");
            mapSetProperties.AddField(13, "MapsCount");
            mapSetProperties.AddField(14, "MapsLength");
            mapSetProperties.AddField(15, "ChromosomeMapsCount");
            mapSetProperties.AddField(16, "ChromosomeMapsLength");

            // MapId is the only required member, at tag 2 rather than 1.
            MetaType mapPropertiesType = model.Add(typeof(MapPropertiesInfo), true);
            mapPropertiesType.AddField(1, "MapSetName").IsRequired = false;
            mapPropertiesType.AddField(2, "MapId").IsRequired = true;
            mapPropertiesType.AddField(3, "MapSetId").IsRequired = false;
            mapPropertiesType.AddField(4, "MapName").IsRequired = false;
            mapPropertiesType.AddField(5, "Accession").IsRequired = false;
            mapPropertiesType.AddField(6, "MapStart").IsRequired = false;
            mapPropertiesType.AddField(7, "MapEnd").IsRequired = false;
            mapPropertiesType.AddField(8, "GenomeDnaId").IsRequired = false;
            mapPropertiesType.AddField(9, "DistanceUnit").IsRequired = false;
            mapPropertiesType.AddField(10, "DateUpdated").IsRequired = false;
            mapPropertiesType.AddField(11, "MapDescription").IsRequired = false;
            mapPropertiesType.AddField(12, "TrackDescriptions").IsRequired = false;
            mapPropertiesType.AddField(13, "MapTranslationCode").IsRequired = false;

            // All six members of PlateTrackInfo are optional.
            MetaType trackPropertiesType = model.Add(typeof(PlateTrackInfo), true);
            trackPropertiesType.AddField(1, "TrackId").IsRequired = false;
            trackPropertiesType.AddField(2, "Name").IsRequired = false;
            trackPropertiesType.AddField(3, "DateUpdated").IsRequired = false;
            trackPropertiesType.AddField(4, "IsShown").IsRequired = false;
            trackPropertiesType.AddField(5, "Description").IsRequired = false;
            trackPropertiesType.AddField(6, "Method").IsRequired = false;

            // The subtype tags 7 to 10 share one number space with the base field tags 1 to 6. A
            // new ExternalMapInfo member must not reuse 1 to 10, or it will collide with a field
            // or a subtype. protobuf-net writes the derived part of each subtype as a nested
            // message under its subtype tag.
            MetaType ExternalMapInfo = model.Add(typeof(ExternalMapInfo), true);
            ExternalMapInfo.AddField(1, "MapId").IsRequired = true;
            ExternalMapInfo.AddField(2, "StartPos").IsRequired = true;
            ExternalMapInfo.AddField(3, "EndPos").IsRequired = true;
            ExternalMapInfo.AddField(4, "MapName").IsRequired = false;
            ExternalMapInfo.AddField(5, "StartPosTolerance").IsRequired = false;
            ExternalMapInfo.AddField(6, "EndPosTolerance").IsRequired = false;
            ExternalMapInfo.AddSubType(7, typeof(ExternalMarkerMapInfo));
            ExternalMapInfo.AddSubType(8, typeof(BedGraphMap));
            ExternalMapInfo.AddSubType(9, typeof(ExternalQtlMapInfo));
            ExternalMapInfo.AddSubType(10, typeof(ExternalBedMapInfo));

            // The derived type numbers its own members independently of the base. Tag 5 is
            // skipped, and StartPosTolerance and EndPosTolerance use 7 and 8 here, where the base
            // uses 5 and 6.
            MetaType ExternalMarkerMapInfo = model.Add(typeof(ExternalMarkerMapInfo), true);
            ExternalMarkerMapInfo.AddField(1, "MapId").IsRequired = true;
            ExternalMarkerMapInfo.AddField(2, "StartPos").IsRequired = true;
            ExternalMarkerMapInfo.AddField(3, "EndPos").IsRequired = true;
            ExternalMarkerMapInfo.AddField(4, "MapName").IsRequired = false;
            // Mappings holds Mapping entries, whose layout is registered further down.
            ExternalMarkerMapInfo.AddField(6, "Mappings").IsRequired = false;
            ExternalMarkerMapInfo.AddField(7, "StartPosTolerance").IsRequired = false;
            ExternalMarkerMapInfo.AddField(8, "EndPosTolerance").IsRequired = false;

            MetaType ExternalQtlMapInfo = model.Add(typeof(ExternalQtlMapInfo), true);
            ExternalQtlMapInfo.AddField(1, "MapId").IsRequired = true;
            ExternalQtlMapInfo.AddField(2, "StartPos").IsRequired = true;
            ExternalQtlMapInfo.AddField(3, "EndPos").IsRequired = true;
            ExternalQtlMapInfo.AddField(4, "MapName").IsRequired = false;
            ExternalQtlMapInfo.AddField(5, "StartPosTolerance").IsRequired = false;
            ExternalQtlMapInfo.AddField(6, "EndPosTolerance").IsRequired = false;
            // TrackName at tag 7 is the only member ExternalQtlMapInfo lists beyond the base set.
            ExternalQtlMapInfo.AddField(7, "TrackName").IsRequired = false;

            // Here MapName takes tag 2 and StartPos and EndPos take 3 and 4, an order that differs
            // from ExternalMapInfo's tags 2, 3 and 4.
            MetaType ExternalBedMapInfo = model.Add(typeof(ExternalBedMapInfo), true);
            ExternalBedMapInfo.AddField(1, "MapId").IsRequired = true;
            ExternalBedMapInfo.AddField(2, "MapName").IsRequired = false;
            ExternalBedMapInfo.AddField(3, "StartPos").IsRequired = true;
            ExternalBedMapInfo.AddField(4, "EndPos").IsRequired = true;
            ExternalBedMapInfo.AddField(5, "StartPosTolerance").IsRequired = false;
            ExternalBedMapInfo.AddField(6, "EndPosTolerance").IsRequired = false;

            MetaType Mapping = model.Add(typeof(Mapping), true);
            // Four of the seven Mapping members are required, LineNo among them, so a zero
            // position or line number is still written.
            Mapping.AddField(1, "MapId").IsRequired = true;
            Mapping.AddField(2, "StartPos").IsRequired = true;
            Mapping.AddField(3, "EndPos").IsRequired = true;
            Mapping.AddField(4, "LineNo").IsRequired = true;
            Mapping.AddField(5, "MapName").IsRequired = false;
            Mapping.AddField(6, "MappingName").IsRequired = false;
            Mapping.AddField(7, "TrackName").IsRequired = false;

            MetaType ChromosomeInfo = model.Add(typeof(ChromosomeInfo), true);
            ChromosomeInfo.AddField(1, "Name").IsRequired = false;
            ChromosomeInfo.AddField(2, "Length").IsRequired = true;
            ChromosomeInfo.AddField(3, "ShortName").IsRequired = false;

            MetaType overrideType = model.Add(typeof(MapMatchOverride), true);
            // OriginalMapName and MapId are required, while MapAccessionNo is optional.
            overrideType.AddField(1, "OriginalMapName").IsRequired = true;
            overrideType.AddField(2, "MapId").IsRequired = true;
            overrideType.AddField(3, "MapAccessionNo").IsRequired = false;

            MetaType criteriaMapMatch = model.Add(typeof(CriteriaMapMatchRequest), true);
            // SelectedCriteria, UsePrefixOnly, ExternalContigs and MapSetId are required. The
            // three prefixes, MapSetAccession and the Overrides list are optional.
            criteriaMapMatch.AddField(1, "SelectedCriteria").IsRequired = true;
            criteriaMapMatch.AddField(2, "ContigPrefix").IsRequired = false;
            criteriaMapMatch.AddField(3, "MapNamePrefix").IsRequired = false;
            criteriaMapMatch.AddField(4, "MapAccessionPrefix").IsRequired = false;
            criteriaMapMatch.AddField(5, "UsePrefixOnly").IsRequired = true;
            criteriaMapMatch.AddField(6, "ExternalContigs").IsRequired = true;
            criteriaMapMatch.AddField(7, "MapSetId").IsRequired = true;
            criteriaMapMatch.AddField(8, "MapSetAccession").IsRequired = false;
            criteriaMapMatch.AddField(9, "Overrides").IsRequired = false;

            MetaType gridCell = model.Add(typeof(MatchGridCell), true);
            gridCell.AddField(1, "Map").IsRequired = false;
            // Reason is required, so a cell always carries it even when Map and ErrorMessage are
            // omitted.
            gridCell.AddField(2, "Reason").IsRequired = true;
            gridCell.AddField(3, "ErrorMessage").IsRequired = false;

            // System.Drawing.PointF is mapped by its X and Y properties. X is required and Y is
            // not. For the point (0, 0), X is written as 0 but Y is left out, and Y reads back as
            // 0 from the default.
            MetaType pointType = model.Add(typeof(PointF), true);
            pointType.AddField(1, "X").IsRequired = true;
            pointType.AddField(2, "Y").IsRequired = false;
        }
}
}
