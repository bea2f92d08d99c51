using JetBrains.Annotations;
using ProtoBuf.Meta;

namespace EvtaTo.Search
{
    [UsedImplicitly]
    public class SearchProto : Util.ProtoConfigurator
    {
        /// <summary>
        /// Registers the search wire types with protobuf-net by hand. Field numbers are the wire
        /// identity, so renumbering or reusing one breaks data exchanged with peers that use the
        /// old numbers. Append new fields with fresh numbers.
        /// </summary>
        public override void Configure(RuntimeTypeModel model) {
            // The second argument to Add applies the model's default behaviour to the type. Types
            // added with false rely only on the fields listed here.
            var type1 = model.Add(typeof(NorveRel.Search.QualifiersInfo), true);
            type1.AddField(1, "GeneNameQualifiers").IsRequired = false;
            type1.AddField(2, "GeneFunctionQualifiers").IsRequired = false;

            var type2 = model.Add(typeof(NorveRel.Search.OrganismQualifiersInfo), false);
            // OrganismId is the only field marked required in this model. Serializing an instance
            // that lacks it fails instead of omitting the field.
            type2.AddField(1, "OrganismId").IsRequired = true;
            type2.AddField(2, "OrganismName").IsRequired = false;
            type2.AddField(3, "GeneNameQualifiers").IsRequired = false;
            type2.AddField(4, "GeneFunctionQualifiers").IsRequired = false;
            
            var type3 = model.Add(typeof(NorveRel.Search.MarkerSearchInitResult), true);
            type3.AddField(1, "Organisms").IsRequired = false;
            type3.AddField(2, "MapTypes").IsRequired = false;
            type3.AddField(3, "MarkerTypes").IsRequired = false;

            var type4 = model.Add(typeof(NorveRel.Search.SearchQuery), true);
            type4.AddField(1, "Subject").IsRequired = false;
            type4.AddField(2, "Topic").IsRequired = false;
            type4.AddField(3, "Keywords").IsRequired = false;
            type4.AddField(4, "KeywordsArray").IsRequired = false;
            type4.AddField(5, "OrganismId").IsRequired = false;
            type4.AddField(6, "IsValid").IsRequired = false;
            type4.AddField(7, "ZoomRange").IsRequired = false;
            type4.AddField(8, "MapSetAccession").IsRequired = false;
            type4.AddField(9, "MapSetId").IsRequired = false;
            type4.AddField(10, "MapName").IsRequired = false;
            type4.AddField(11, "Message").IsRequired = false;
            type4.AddField(12, "Ids").IsRequired = false;
            type4.AddField(13, "IdThenKeywords").IsRequired = false;
            // Subtype tag 14 shares the number space with SearchQuery's own fields, so 14 cannot
            // be used for a field. New fields must skip it, as 15 and 16 do.
            type4.AddSubType(14, typeof(NorveRel.Search.MarkerSearchQuery));
            type4.AddField(15, "OrganismName").IsRequired = false;
            type4.AddField(16, "MapSetIds").IsRequired = false;

            var type6 = model.Add(typeof(NorveRel.Search.MarkerSearchQuery), true);
            type6.AddField(1, "Organisms").IsRequired = false;
            type6.AddField(2, "MapTypes").IsRequired = false;
            type6.AddField(3, "MarkerTypes").IsRequired = false;
            type6.AddField(4, "SearchQualifiers").IsRequired = false;
            type6.AddField(5, "SearchDescriptions").IsRequired = false;

            var type7 = model.Add(typeof(NorveRel.Search.SearchHit), false);
            type7.AddField(1, "Subject").IsRequired = false;
            type7.AddField(2, "OrganismName").IsRequired = false;
            type7.AddField(3, "MapSetName").IsRequired = false;
            type7.AddField(4, "Name").IsRequired = false;
            type7.AddField(5, "ChromosomeName").IsRequired = false;
            type7.AddField(6, "Id").IsRequired = false;
            type7.AddField(7, "Start").IsRequired = false;
            type7.AddField(8, "End").IsRequired = false;
            type7.AddField(9, "DistanceUnit").IsRequired = false;
            type7.AddField(10, "MapSetId").IsRequired = false;
            type7.AddField(11, "MapId").IsRequired = false;
            type7.AddField(12, "MapLength").IsRequired = false;
            type7.AddField(13, "Score").IsRequired = false;
            type7.AddField(14, "MapName").IsRequired = false;
            // Tags 15 to 18 pick the concrete hit class on the wire. A hit type not registered
            // here cannot travel as a SearchHit.
            type7.AddSubType(15, typeof(NorveRel.Search.AnnotSearchHit));
            type7.AddSubType(16, typeof(NorveRel.Search.MarkerSearchHit));
            type7.AddSubType(17, typeof(NorveRel.Search.MapSearchHit));
            type7.AddSubType(18, typeof(NorveRel.Search.MappingSearchHit));

            var type8 = model.Add(typeof(NorveRel.Search.AnnotSearchHit), false);
            type8.AddField(1, "Method").IsRequired = false;
            type8.AddField(2, "QualifierName").IsRequired = false;
            type8.AddField(3, "QualifierValue").IsRequired = false;
            type8.AddField(4, "OrganismId").IsRequired = false;

            var type10 = model.Add(typeof(NorveRel.Search.QtlSearchHit), false);
            type10.AddField(1, "TraitName").IsRequired = false;
            type10.AddField(2, "StudyName").IsRequired = false;
            type10.AddField(3, "Description").IsRequired = false;

            var type11 = model.Add(typeof(NorveRel.Search.MarkerSearchHit), false);
            type11.AddField(1, "Type").IsRequired = false;
            type11.AddField(2, "Position").IsRequired = false;
            type11.AddField(3, "TrackId").IsRequired = false;
            type11.AddField(4, "TrackName").IsRequired = false;
            type11.AddField(5, "TrackType").IsRequired = false;
            type11.AddField(6, "MappingId").IsRequired = false;
            // QtlSearchHit travels as a subtype of MarkerSearchHit, nested under tag 16 of
            // SearchHit. It is not a direct subtype of SearchHit.
            type11.AddSubType(7, typeof(NorveRel.Search.QtlSearchHit));

            var type12 = model.Add(typeof(NorveRel.Search.MapSearchHit), false);
            type12.AddField(1, "GdnaId").IsRequired = false;
            type12.AddField(2, "GenomeDnaId").IsRequired = false;
            type12.AddField(3, "MapSetAccession").IsRequired = false;

            var type14 = model.Add(typeof(NorveRel.Search.MappingSearchHit), false);
            type14.AddField(1, "MarkerId").IsRequired = false;
            type14.AddField(2, "QtlId").IsRequired = false;
            type14.AddField(3, "TrackId").IsRequired = false;

            var type15 = model.Add(typeof(NorveRel.Common.ErrorDetails), false);
            type15.AddField(1, "Message").IsRequired = false;
            type15.AddField(2, "StackTrace").IsRequired = false;
            type15.AddField(3, "FullMessage").IsRequired = false;
            type15.AddField(4, "FullStackTrace").IsRequired = false;
            type15.AddField(5, "ExceptionType").IsRequired = false;
        }
    }
}
