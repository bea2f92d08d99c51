/*
 * Registers protobuf-net serialization metadata for the search DTOs (qualifier info, marker search
 * setup, queries, hits and error details) on a runtime type model, with no attributes on the types
 * themselves. Each type is added to the model, and each member is bound to a numeric field tag
 * with AddField. Inheritance is declared with AddSubType, so a value typed as a base class keeps
 * its concrete type on the wire. The tag numbers are the wire contract: both ends must build the
 * same model, so changing or reusing a number breaks exchange with any peer that still uses the
 * old numbering.
 */
using JetBrains.Annotations;
using ProtoBuf.Meta;

namespace EvtaTo.Search
{
    /// <summary>
    /// JetBrains annotation telling the analyzer the class is used even though no shown code
    /// constructs it, so it is not reported as unused.
    /// </summary>
    [UsedImplicitly]
    public class SearchProto : Util.ProtoConfigurator
    {
        /// <summary>
        /// Adds every type to the model the caller passes in. Subtypes can be named with AddSubType
        /// before their own Add call (QtlSearchHit is added before MarkerSearchHit lists it),
        /// because protobuf-net resolves the types when the model is used for serializing.
        /// </summary>
        public override void Configure(RuntimeTypeModel model) {
            // The second argument of RuntimeTypeModel.Add is applyDefaultBehaviour. True lets
            // protobuf-net also inspect the type for its usual attributes, while false, as for
            // OrganismQualifiersInfo below, uses only the fields added explicitly here.
            var qualifiersInfoMetaType = model.Add(typeof(NorveRel.Search.QualifiersInfo), true);
            // IsRequired = false makes the field optional: a default value may be left off the
            // wire, and reading a message that lacks the field keeps the member's default.
            qualifiersInfoMetaType.AddField(1, "GeneNameQualifiers").IsRequired = false;
            qualifiersInfoMetaType.AddField(2, "GeneFunctionQualifiers").IsRequired = false;

            var organismQualifiersInfoMetaType = model.Add(typeof(NorveRel.Search.OrganismQualifiersInfo), false);
            // OrganismId is the only field marked required in this model, so it is always written,
            // even when it equals its default value.
            organismQualifiersInfoMetaType.AddField(1, "OrganismId").IsRequired = true;
            organismQualifiersInfoMetaType.AddField(2, "OrganismName").IsRequired = false;
            organismQualifiersInfoMetaType.AddField(3, "GeneNameQualifiers").IsRequired = false;
            organismQualifiersInfoMetaType.AddField(4, "GeneFunctionQualifiers").IsRequired = false;
            
            var markerSearchInitResultMetaType = model.Add(typeof(NorveRel.Search.MarkerSearchInitResult), true);
            markerSearchInitResultMetaType.AddField(1, "Organisms").IsRequired = false;
            markerSearchInitResultMetaType.AddField(2, "MapTypes").IsRequired = false;
            markerSearchInitResultMetaType.AddField(3, "MarkerTypes").IsRequired = false;

            var searchQueryMetaType = model.Add(typeof(NorveRel.Search.SearchQuery), true);
            searchQueryMetaType.AddField(1, "Subject").IsRequired = false;
            searchQueryMetaType.AddField(2, "Topic").IsRequired = false;
            searchQueryMetaType.AddField(3, "Keywords").IsRequired = false;
            searchQueryMetaType.AddField(4, "KeywordsArray").IsRequired = false;
            searchQueryMetaType.AddField(5, "OrganismId").IsRequired = false;
            searchQueryMetaType.AddField(6, "IsValid").IsRequired = false;
            searchQueryMetaType.AddField(7, "ZoomRange").IsRequired = false;
            searchQueryMetaType.AddField(8, "MapSetAccession").IsRequired = false;
            searchQueryMetaType.AddField(9, "MapSetId").IsRequired = false;
            searchQueryMetaType.AddField(10, "MapName").IsRequired = false;
            searchQueryMetaType.AddField(11, "Message").IsRequired = false;
            searchQueryMetaType.AddField(12, "Ids").IsRequired = false;
            searchQueryMetaType.AddField(13, "IdThenKeywords").IsRequired = false;
            // Subtype tags share the tag space of the base type's fields. Tag 14 sits between
            // field 13 and field 15, so a new SearchQuery field must skip 14 as well as every
            // field number already taken.
            searchQueryMetaType.AddSubType(14, typeof(NorveRel.Search.MarkerSearchQuery));
            searchQueryMetaType.AddField(15, "OrganismName").IsRequired = false;
            searchQueryMetaType.AddField(16, "MapSetIds").IsRequired = false;

            var markerSearchQueryMetaType = model.Add(typeof(NorveRel.Search.MarkerSearchQuery), true);
            markerSearchQueryMetaType.AddField(1, "Organisms").IsRequired = false;
            markerSearchQueryMetaType.AddField(2, "MapTypes").IsRequired = false;
            markerSearchQueryMetaType.AddField(3, "MarkerTypes").IsRequired = false;
            markerSearchQueryMetaType.AddField(4, "SearchQualifiers").IsRequired = false;
            markerSearchQueryMetaType.AddField(5, "SearchDescriptions").IsRequired = false;

            var searchHitMetaType = model.Add(typeof(NorveRel.Search.SearchHit), false);
            searchHitMetaType.AddField(1, "Subject").IsRequired = false;
            searchHitMetaType.AddField(2, "OrganismName").IsRequired = false;
            searchHitMetaType.AddField(3, "MapSetName").IsRequired = false;
            searchHitMetaType.AddField(4, "Name").IsRequired = false;
            searchHitMetaType.AddField(5, "ChromosomeName").IsRequired = false;
            searchHitMetaType.AddField(6, "Id").IsRequired = false;
            searchHitMetaType.AddField(7, "Start").IsRequired = false;
            searchHitMetaType.AddField(8, "End").IsRequired = false;
            searchHitMetaType.AddField(9, "DistanceUnit").IsRequired = false;
            searchHitMetaType.AddField(10, "MapSetId").IsRequired = false;
            searchHitMetaType.AddField(11, "MapId").IsRequired = false;
            searchHitMetaType.AddField(12, "MapLength").IsRequired = false;
            searchHitMetaType.AddField(13, "Score").IsRequired = false;
            searchHitMetaType.AddField(14, "MapName").IsRequired = false;
            // SearchHit uses tags 1 to 14 for fields and 15 to 18 for its four direct subtypes. A
            // new SearchHit field therefore needs a tag from 19 up.
            searchHitMetaType.AddSubType(15, typeof(NorveRel.Search.AnnotSearchHit));
            searchHitMetaType.AddSubType(16, typeof(NorveRel.Search.MarkerSearchHit));
            searchHitMetaType.AddSubType(17, typeof(NorveRel.Search.MapSearchHit));
            searchHitMetaType.AddSubType(18, typeof(NorveRel.Search.MappingSearchHit));

            var annotSearchHitMetaType = model.Add(typeof(NorveRel.Search.AnnotSearchHit), false);
            annotSearchHitMetaType.AddField(1, "Method").IsRequired = false;
            annotSearchHitMetaType.AddField(2, "QualifierName").IsRequired = false;
            annotSearchHitMetaType.AddField(3, "QualifierValue").IsRequired = false;
            annotSearchHitMetaType.AddField(4, "OrganismId").IsRequired = false;

            var qtlSearchHitMetaType = model.Add(typeof(NorveRel.Search.QtlSearchHit), false);
            qtlSearchHitMetaType.AddField(1, "TraitName").IsRequired = false;
            qtlSearchHitMetaType.AddField(2, "StudyName").IsRequired = false;
            qtlSearchHitMetaType.AddField(3, "Description").IsRequired = false;

            var markerSearchHitMetaType = model.Add(typeof(NorveRel.Search.MarkerSearchHit), false);
            markerSearchHitMetaType.AddField(1, "Type").IsRequired = false;
            markerSearchHitMetaType.AddField(2, "Position").IsRequired = false;
            markerSearchHitMetaType.AddField(3, "TrackId").IsRequired = false;
            markerSearchHitMetaType.AddField(4, "TrackName").IsRequired = false;
            markerSearchHitMetaType.AddField(5, "TrackType").IsRequired = false;
            markerSearchHitMetaType.AddField(6, "MappingId").IsRequired = false;
            // QtlSearchHit is nested one level deeper. A QTL hit is written with subtype tag 16
            // inside SearchHit and then subtype tag 7 inside MarkerSearchHit, so both tags must
            // stay stable for QTL hits to deserialize.
            markerSearchHitMetaType.AddSubType(7, typeof(NorveRel.Search.QtlSearchHit));

            var mapSearchHitMetaType = model.Add(typeof(NorveRel.Search.MapSearchHit), false);
            mapSearchHitMetaType.AddField(1, "GdnaId").IsRequired = false;
            mapSearchHitMetaType.AddField(2, "GenomeDnaId").IsRequired = false;
            mapSearchHitMetaType.AddField(3, "MapSetAccession").IsRequired = false;

            var mappingSearchHitMetaType = model.Add(typeof(NorveRel.Search.MappingSearchHit), false);
            mappingSearchHitMetaType.AddField(1, "MarkerId").IsRequired = false;
            mappingSearchHitMetaType.AddField(2, "QtlId").IsRequired = false;
            mappingSearchHitMetaType.AddField(3, "TrackId").IsRequired = false;

            // ErrorDetails comes from the common namespace but is registered here too, so search
            // responses that carry an error can be serialized with this model.
            var errorDetailsMetaType = model.Add(typeof(NorveRel.Common.ErrorDetails), false);
            errorDetailsMetaType.AddField(1, "Message").IsRequired = false;
            errorDetailsMetaType.AddField(2, "StackTrace").IsRequired = false;
            errorDetailsMetaType.AddField(3, "FullMessage").IsRequired = false;
            errorDetailsMetaType.AddField(4, "FullStackTrace").IsRequired = false;
            errorDetailsMetaType.AddField(5, "ExceptionType").IsRequired = false;
        }
    }
}
