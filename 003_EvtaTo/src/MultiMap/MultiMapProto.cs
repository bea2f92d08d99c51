/*
 * Registers protobuf-net serialization contracts for the multi-map data types on a
 * RuntimeTypeModel, giving each listed member a fixed field number. Configure makes one pass over
 * the model it is given. It first switches on two model-wide options, then adds each type and
 * lists its members in numbered order. For two interfaces and for LineFeature it also declares
 * which concrete subtypes may stand in for them. The model is the only state it changes.
 */
using System;
using NorveRel.MultiMap;
using NorveRel.Orth;
using EvtaTo.Util;
using JetBrains.Annotations;
using ProtoBuf.Meta;

namespace EvtaTo.MultiMap
{
    /// <summary>
    /// Marks the class as used even though code analysis sees no direct reference to it.
    /// </summary>
    [UsedImplicitly]
    public class MultiMapProto : ProtoConfigurator
    {
        /// <summary>
        /// Each block below is independent and scoped in its own braces, so the metaType variable
        /// can be reused. Each model.Add call passes true, which lets protobuf-net apply its
        /// default attribute-based behaviour before the explicit fields are added.
        /// </summary>
        public override void Configure(RuntimeTypeModel model)
        {
            // Types reached during serialization but not listed below are added to the model on
            // demand instead of causing a failure.
            model.AutoAddMissingTypes = true;
            // Lets types that have a static Parse(string) and a matching ToString be written as
            // strings.
            model.AllowParseableTypes = true;

            {
                // Field numbers are the wire identity of each member. Renumbering or reusing one
                // makes data written earlier read into the wrong member or be skipped. Adding a
                // new member under an unused number keeps old data readable.
                var metaType = model.Add(typeof(VarietyLine), true);
                // IsRequired makes the value be written even when it equals its default. So a
                // LineId of 0 still appears in the output.
                metaType.AddField(1, nameof(VarietyLine.LineId)).IsRequired = true;
                metaType.AddField(2, nameof(VarietyLine.MapSetId));
                metaType.AddField(3, nameof(VarietyLine.MapSetName));
                metaType.AddField(4, nameof(VarietyLine.OrganismName));
                metaType.AddField(5, nameof(VarietyLine.MapName));
                metaType.AddField(6, nameof(VarietyLine.TrackName));
                metaType.AddField(7, nameof(VarietyLine.FeatureCount));
                metaType.AddField(8, nameof(VarietyLine.Length));
                metaType.AddField(9, nameof(VarietyLine.CommonFeatureCount));
                metaType.AddField(10, nameof(VarietyLine.LineFeatures));
                metaType.AddField(11, nameof(VarietyLine.DistanceUnit));
                metaType.AddField(12, nameof(VarietyLine.MapId));
                metaType.AddField(13, nameof(VarietyLine.MinCoord));
                metaType.AddField(14, nameof(VarietyLine.ShowTrackName));
                metaType.AddField(15, nameof(VarietyLine.TrackType));
                metaType.AddField(16, nameof(VarietyLine.IsLegacy));
                metaType.AddField(17, nameof(VarietyLine.OrderNo));
            }

            {
                // Only LineId and TrackType are marked required, so DistanceUnit and IsLegacy are
                // left out of the output when they hold their default values.
                var metaType = model.Add(typeof(VarietyLineKey), true);
                metaType.AddField(1, nameof(VarietyLineKey.LineId)).IsRequired = true;
                metaType.AddField(2, nameof(VarietyLineKey.TrackType)).IsRequired = true;
                metaType.AddField(3, nameof(VarietyLineKey.DistanceUnit));
                metaType.AddField(4, nameof(VarietyLineKey.IsLegacy));
            }

            {
                // Both ends of the pair are required members, so each serialized pair carries a
                // FromLine and a ToLine entry.
                var metaType = model.Add(typeof(VarietyLinePair), true);
                metaType.AddField(1, nameof(VarietyLinePair.FromLine)).IsRequired = true;
                metaType.AddField(2, nameof(VarietyLinePair.ToLine)).IsRequired = true;
            }

            {
                // The two track ids and Count are required. The compressed block, the two hashes
                // and Analysis are optional and are omitted when they hold defaults.
                var metaType = model.Add(typeof(CompressedTrackRelationSet), true);
                metaType.AddField(1, nameof(CompressedTrackRelationSet.FromTrackId)).IsRequired = true;
                metaType.AddField(2, nameof(CompressedTrackRelationSet.ToTrackId)).IsRequired = true;
                metaType.AddField(3, nameof(CompressedTrackRelationSet.Count)).IsRequired = true;
                metaType.AddField(4, nameof(CompressedTrackRelationSet.CompressedBlock));
                metaType.AddField(5, nameof(CompressedTrackRelationSet.HashFrom));
                metaType.AddField(6, nameof(CompressedTrackRelationSet.HashTo));
                metaType.AddField(7, nameof(CompressedTrackRelationSet.Analysis));
            }

            {
                // Declaring VarietyLine as subtype 1 lets a member typed as IVarietyLine
                // round-trip as a VarietyLine. On the wire the concrete object is nested under
                // field 1 of the interface's message.
                var baseItemType = model.Add(typeof(IVarietyLine), true);
                baseItemType.AddSubType(1, typeof(VarietyLine));
            }
            {
                // Same pattern as IVarietyLine: a member typed as ILineFeature is written as a
                // LineFeature nested under field 1.
                var baseItemType = model.Add(typeof(ILineFeature), true);
                baseItemType.AddSubType(1, typeof(LineFeature));
            }

            {
                // LineFeature is both a subtype of ILineFeature and a base for two further
                // subtypes. This means an object can be nested twice on the wire.
                var metaType = model.Add(typeof(LineFeature), true);
                metaType.AddField(1, nameof(LineFeature.Id)).IsRequired = true;
                metaType.AddField(2, nameof(LineFeature.DisplayName));
                metaType.AddField(3, nameof(LineFeature.Left));
                metaType.AddField(4, nameof(LineFeature.Right));
                metaType.AddField(5, nameof(LineFeature.GlobalId));
                metaType.AddField(6, nameof(LineFeature.Flags));
                // Subtype numbers share one number space with the type's own fields, which is why
                // they start at 7 after the fields 1 to 6. For example, a MarkerLineFeature held
                // as ILineFeature is written as interface field 1, then LineFeature field 7, then
                // its own members.
                metaType.AddSubType(7, typeof(MarkerLineFeature));
                metaType.AddSubType(8, typeof(AnnotLineFeature));
            }

            {
                // Line is required. The feature count and Analysis are optional.
                var metaType = model.Add(typeof(RelatedLinePair), true);
                metaType.AddField(1, nameof(RelatedLinePair.Line)).IsRequired = true;
                metaType.AddField(2, nameof(RelatedLinePair.RelatedFeatureCount));
                metaType.AddField(3, nameof(RelatedLinePair.Analysis));
            }

            {
                // Pair is required. The relation set, Filtered and NeedLinkedFeatureIds are
                // optional.
                var metaType = model.Add(typeof(RelatedLineResult), true);
                metaType.AddField(1, nameof(RelatedLineResult.Pair)).IsRequired = true;
                metaType.AddField(2, nameof(RelatedLineResult.RelationSet));
                metaType.AddField(3, nameof(RelatedLineResult.Filtered));
                metaType.AddField(4, nameof(RelatedLineResult.NeedLinkedFeatureIds));
            }

            {
                // No member of MultiMapConfig is required, so a config with only default values is
                // written with no fields.
                var metaType = model.Add(typeof(MultiMapConfig), true);
                metaType.AddField(1, nameof(MultiMapConfig.LineOrganismNames));
                metaType.AddField(2, nameof(MultiMapConfig.LineTrackNames));
                metaType.AddField(3, nameof(MultiMapConfig.OnlyLegacyOrthologs));
                metaType.AddField(4, nameof(MultiMapConfig.OnlyLegacyOrthLobs));
                metaType.AddField(5, nameof(MultiMapConfig.AnyLegacyOrthologs));
            }

            {
                // All seven members are required, so every AnnotGroupItem writes each one even
                // when it is zero or at its default.
                var metaType = model.Add(typeof(AnnotGroupItem), true);
                metaType.AddField(1, nameof(AnnotGroupItem.TrackId)).IsRequired = true;
                metaType.AddField(2, nameof(AnnotGroupItem.TrackType)).IsRequired = true;
                metaType.AddField(3, nameof(AnnotGroupItem.TrackName)).IsRequired = true;
                metaType.AddField(4, nameof(AnnotGroupItem.OrganismName)).IsRequired = true;
                metaType.AddField(5, nameof(AnnotGroupItem.MapId)).IsRequired = true;
                metaType.AddField(6, nameof(AnnotGroupItem.MapSetId)).IsRequired = true;
                metaType.AddField(7, nameof(AnnotGroupItem.PrimaryAnnotId)).IsRequired = true;
            }
            
            {
                // Features and CompressedBytes are both optional members, so a result may carry
                // either, both or neither.
                var metaType = model.Add(typeof(LoadLineFeaturesResult), true);
                metaType.AddField(1, nameof(LoadLineFeaturesResult.Features));
                metaType.AddField(2, nameof(LoadLineFeaturesResult.CompressedBytes));
                metaType.AddField(3, nameof(LoadLineFeaturesResult.CacheCategory));
                metaType.AddField(4, nameof(LoadLineFeaturesResult.Line));
            }

            {
                // All four members, including ConnectorCount, are required, so a count of 0 is
                // still written.
                var metaType = model.Add(typeof(TrackConnectorCountInfo), true);
                metaType.AddField(1, nameof(TrackConnectorCountInfo.MapSetId)).IsRequired = true;
                metaType.AddField(2, nameof(TrackConnectorCountInfo.MapId)).IsRequired = true;
                metaType.AddField(3, nameof(TrackConnectorCountInfo.TrackId)).IsRequired = true;
                metaType.AddField(4, nameof(TrackConnectorCountInfo.ConnectorCount)).IsRequired = true;
            }

            {
                // Both the id and the name are required for each map entry.
                var metaType = model.Add(typeof(LightMapItem), true);
                metaType.AddField(1, nameof(LightMapItem.MapId)).IsRequired = true;
                metaType.AddField(2, nameof(LightMapItem.MapName)).IsRequired = true;
            }

            {
                // The three collections are optional.
                var metaType = model.Add(typeof(MultiConnectedTrackNameInfo), true);
                metaType.AddField(1, nameof(MultiConnectedTrackNameInfo.MapSets));
                metaType.AddField(2, nameof(MultiConnectedTrackNameInfo.Maps));
                metaType.AddField(3, nameof(MultiConnectedTrackNameInfo.Tracks));
            }

            {
                // MultiConnectedTrackInfo nests the name info registered just above through its
                // Names member.
                var metaType = model.Add(typeof(MultiConnectedTrackInfo), true);
                metaType.AddField(1, nameof(MultiConnectedTrackInfo.ConnectedTracks));
                metaType.AddField(2, nameof(MultiConnectedTrackInfo.Names));
            }

            {
                // Holds a header and the sets as separate byte members. Both are optional.
                var metaType = model.Add(typeof(OrthMultiRelationSetCompressedContainer), true);
                metaType.AddField(1, nameof(OrthMultiRelationSetCompressedContainer.HeaderBytes));
                metaType.AddField(2, nameof(OrthMultiRelationSetCompressedContainer.SetsBytes));
            }

            {
                // Both track ids are required, so a key with either id at 0 still writes both
                // fields.
                var metaType = model.Add(typeof(TrackRelationKey), true);
                metaType.AddField(1, nameof(TrackRelationKey.FromTrackId)).IsRequired = true;
                metaType.AddField(2, nameof(TrackRelationKey.ToTrackId)).IsRequired = true;
            }

            {
                // A map set id together with a track name forms this key. Both are required.
                var metaType = model.Add(typeof(MapSetTrackKey), true);
                metaType.AddField(1, nameof(MapSetTrackKey.MapSetId)).IsRequired = true;
                metaType.AddField(2, nameof(MapSetTrackKey.TrackName)).IsRequired = true;
            }

            {
                // The From and To members are themselves MapSetTrackKey values registered just
                // above. Both are required.
                var metaType = model.Add(typeof(MapSetTrackToMapSetTrackKey), true);
                metaType.AddField(1, nameof(MapSetTrackToMapSetTrackKey.From)).IsRequired = true;
                metaType.AddField(2, nameof(MapSetTrackToMapSetTrackKey.To)).IsRequired = true;
            }

            {
                // All seven members are required. These are the ortholog id, the two map set track
                // keys, and the min and max track id bounds for each side.
                var metaType = model.Add(typeof(MultiMapOrthologRecordKey), true);
                metaType.AddField(1, nameof(MultiMapOrthologRecordKey.MultiMapOrthologId)).IsRequired = true;
                metaType.AddField(2, nameof(MultiMapOrthologRecordKey.FromMapSetTrack)).IsRequired = true;
                metaType.AddField(3, nameof(MultiMapOrthologRecordKey.ToMapSetTrack)).IsRequired = true;
                metaType.AddField(4, nameof(MultiMapOrthologRecordKey.FromTrackIdMin)).IsRequired = true;
                metaType.AddField(5, nameof(MultiMapOrthologRecordKey.FromTrackIdMax)).IsRequired = true;
                metaType.AddField(6, nameof(MultiMapOrthologRecordKey.ToTrackIdMin)).IsRequired = true;
                metaType.AddField(7, nameof(MultiMapOrthologRecordKey.ToTrackIdMax)).IsRequired = true;
            }

            {
                // Only FromMapSetTrack is required. Every other argument, from the target filters
                // to the feature id hashes and flags, is optional and dropped from the output when
                // it holds its default.
                var metaType = model.Add(typeof(MultiMapLoadRelationArguments), true);
                metaType.AddField(1, nameof(MultiMapLoadRelationArguments.FromMapSetTrack)).IsRequired = true;
                // ToMapSetTrack is optional, unlike FromMapSetTrack, so an argument set may name a
                // source track with no single target.
                metaType.AddField(2, nameof(MultiMapLoadRelationArguments.ToMapSetTrack));
                metaType.AddField(3, nameof(MultiMapLoadRelationArguments.TrackPairs));
                metaType.AddField(4, nameof(MultiMapLoadRelationArguments.FromTrackId));
                metaType.AddField(5, nameof(MultiMapLoadRelationArguments.ToTrackIds));
                metaType.AddField(6, nameof(MultiMapLoadRelationArguments.ToMapSetIds));
                metaType.AddField(7, nameof(MultiMapLoadRelationArguments.ToOrganisms));
                metaType.AddField(8, nameof(MultiMapLoadRelationArguments.ToTrackNames));
                metaType.AddField(9, nameof(MultiMapLoadRelationArguments.ExcludeMultiMapOrthologIds));
                metaType.AddField(10, nameof(MultiMapLoadRelationArguments.SkipLoadingPairs));
                metaType.AddField(11, nameof(MultiMapLoadRelationArguments.LoadTrackAndMapsetMetaData));
                metaType.AddField(12, nameof(MultiMapLoadRelationArguments.FromFeatureIdHash));
                metaType.AddField(13, nameof(MultiMapLoadRelationArguments.ToFeatureIdHash));
                metaType.AddField(14, nameof(MultiMapLoadRelationArguments.OnlyNewLobs));
            }

            {
                // Key is required. A result may carry a single set, a multi-set container or only
                // counts and details, since all of these are optional. The closing block here is
                // the last type Configure adds to the model.
                var metaType = model.Add(typeof(MultiMapRelationResult), true);
                metaType.AddField(1, nameof(MultiMapRelationResult.Key)).IsRequired = true;
                metaType.AddField(2, nameof(MultiMapRelationResult.SingleSet));
                metaType.AddField(3, nameof(MultiMapRelationResult.MultiSetContainer));
                metaType.AddField(4, nameof(MultiMapRelationResult.Count));
                metaType.AddField(5, nameof(MultiMapRelationResult.Analysis));
                metaType.AddField(6, nameof(MultiMapRelationResult.HasRelationInfoOnly));
                metaType.AddField(7, nameof(MultiMapRelationResult.FromMapSet));
                metaType.AddField(8, nameof(MultiMapRelationResult.ToMapSet));
                metaType.AddField(9, nameof(MultiMapRelationResult.TrackDetails));
            }
        }
    }
}
