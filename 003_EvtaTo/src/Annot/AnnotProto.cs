/*
 * Registers protobuf-net field numbers for the annotation model types on a runtime type model, so
 * these types can be serialized without tags on their own declarations. Configure adds each type
 * once and then maps each named member to a numeric tag. Only the tags, not the member names, go
 * on the wire, so a tag already in use must keep its member, or data written earlier is read into
 * the wrong member. Several of these types are the Results of the annot request contracts, so
 * their wire format is the one those responses use.
 */
using NorveRel.Annot;
using NorveRel.Expression;
using NorveRel.CommonModels;
using EvvoLia.Sequence;
using Qualara.Blast;
using Qualara.Db;
using EvtaTo.Util;
using NorveRel.Qualifier;

namespace EvtaTo.Annot
{
	public class AnnotProto: ProtoConfigurator
	{
		public override void Configure(ProtoBuf.Meta.RuntimeTypeModel model)
		{
			// Passing true lets protobuf-net apply its default handling of the type before the
			// explicit fields below are added; every Add call here does the same.
			var annotDetailsMetaType = model.Add(typeof(AnnotDetails), true);
			annotDetailsMetaType.AddField(1, "OrganismId");
			annotDetailsMetaType.AddField(2, "Method");
			annotDetailsMetaType.AddField(3, "gDnaId");
			// IsRequired makes protobuf-net write AnnotId even when it holds its default value, so
			// an ID of zero still appears in the message; the other members marked required below
			// behave the same way.
			annotDetailsMetaType.AddField(4, "AnnotId").IsRequired = true;
			annotDetailsMetaType.AddField(5, "MapId");
			annotDetailsMetaType.AddField(6, "Strand");
			annotDetailsMetaType.AddField(7, "StartPos");
			annotDetailsMetaType.AddField(8, "EndPos");
			annotDetailsMetaType.AddField(9, "CdsStart");
			annotDetailsMetaType.AddField(10, "CdsEnd");
			annotDetailsMetaType.AddField(11, "Organism");
			annotDetailsMetaType.AddField(12, "GenomeVersion");
			annotDetailsMetaType.AddField(13, "CdnaFlag");
			annotDetailsMetaType.AddField(14, "MapSetName");
			annotDetailsMetaType.AddField(15, "MapSetAccession");
			annotDetailsMetaType.AddField(16, "MapName");
			annotDetailsMetaType.AddField(17, "MapSetId");
			annotDetailsMetaType.AddField(18, "GroupId");
			annotDetailsMetaType.AddField(19, "TrackId");
			annotDetailsMetaType.AddField(20, "TrackName");
			annotDetailsMetaType.AddField(21, "Name");
			annotDetailsMetaType.AddField(22, "ColorArgb");
			annotDetailsMetaType.AddField(23, "MapTranslationCode");

			// AnnotProperties is the Results type of the single-annotation properties request and
			// the element type of the basic info list. Its tags run 1 to 18 in member order, so a
			// new member takes 19 rather than renumbering any existing member.
			var annotPropertiesMetaType = model.Add(typeof(AnnotProperties), true);
			annotPropertiesMetaType.AddField(1, "AnnotDetails");
			annotPropertiesMetaType.AddField(2, "AnnotQualifiers");
			annotPropertiesMetaType.AddField(3, "Orthologs");
			annotPropertiesMetaType.AddField(4, "RelatedMarkers");
			annotPropertiesMetaType.AddField(5, "ExpressionData");
			annotPropertiesMetaType.AddField(6, "GeneName");
			annotPropertiesMetaType.AddField(7, "SplicedSeq");
			annotPropertiesMetaType.AddField(8, "OcdnaInfo");
			annotPropertiesMetaType.AddField(9, "AnnotParentVarietyLine");
			annotPropertiesMetaType.AddField(10, "MultiMapOrthologs");
			annotPropertiesMetaType.AddField(11, "Exons");
			annotPropertiesMetaType.AddField(12, "UnsplicedSequence");
			annotPropertiesMetaType.AddField(13, "Protein");
			annotPropertiesMetaType.AddField(14, "AnnotTrackNames");
			annotPropertiesMetaType.AddField(15, "OverlappingGenes");
			annotPropertiesMetaType.AddField(16, "RawCdsSpan");
			annotPropertiesMetaType.AddField(17, "RawMethod");
			annotPropertiesMetaType.AddField(18, "RawGenomeDnaId");

			var expressionDataMetaType = model.Add(typeof(ExpressionData), true);
			expressionDataMetaType.AddField(1, "LinkedDictionary");

			// Ortholog is the element type of the orthologs response list. Its Rank and
			// ReverseRank use tags 9 and 10, while VarietyLineOrtholog below maps members with the
			// same names at 4 and 5. Tags are per type, so the two mappings do not clash.
			var orthologMetaType = model.Add(typeof(Ortholog), true);
			orthologMetaType.AddField(1, "Organism");
			orthologMetaType.AddField(2, "MapName");
			orthologMetaType.AddField(3, "AnnotId").IsRequired = true;
			orthologMetaType.AddField(4, "MapSetId");
			orthologMetaType.AddField(5, "MapId");
			orthologMetaType.AddField(6, "StartPos");
			orthologMetaType.AddField(7, "EndPos");
			orthologMetaType.AddField(8, "PValue");
			orthologMetaType.AddField(9, "Rank");
			orthologMetaType.AddField(10, "ReverseRank");
			orthologMetaType.AddField(11, "MapLength");
			orthologMetaType.AddField(12, "Method");
			orthologMetaType.AddField(13, "Analysis");
			orthologMetaType.AddField(14, "MapSetName");
			orthologMetaType.AddField(15, "GeneName");


			var varietyOrthologMetaType = model.Add(typeof(VarietyLineOrtholog), true);
			// Both Pair and Annot are required, so both are written even at their default values.
			varietyOrthologMetaType.AddField(1, "Pair").IsRequired = true;
			varietyOrthologMetaType.AddField(2, "Annot").IsRequired = true;
			varietyOrthologMetaType.AddField(3, "PValue");
			varietyOrthologMetaType.AddField(4, "Rank");
			varietyOrthologMetaType.AddField(5, "ReverseRank");


			// The two AddSubType numbers are fields of the IOrtholog message that record which
			// concrete class a value holds. This lets a member typed as the interface round-trip
			// as either an Ortholog or a VarietyLineOrtholog; the numbers must stay fixed for data
			// already written.
			var iOrthologMetaType = model.Add(typeof(IOrtholog), true);
			iOrthologMetaType.AddSubType(1, typeof(Ortholog));
			iOrthologMetaType.AddSubType(2, typeof(VarietyLineOrtholog));


			// RelatedMarker is the element type of the related markers response. Its required
			// member is MarkerId at tag 11, not the first tag; which members are required is set
			// per member and is independent of tag order.
			var relatedMarkerMetaType = model.Add(typeof(RelatedMarker), true);
			relatedMarkerMetaType.AddField(1, "Organism");
			relatedMarkerMetaType.AddField(2, "MapSetName");
			relatedMarkerMetaType.AddField(3, "MapName");
			relatedMarkerMetaType.AddField(4, "DisplayName");
			relatedMarkerMetaType.AddField(5, "Position");
			relatedMarkerMetaType.AddField(6, "PValue");
			relatedMarkerMetaType.AddField(7, "StartPos");
			relatedMarkerMetaType.AddField(8, "EndPos");
			relatedMarkerMetaType.AddField(9, "MapId");
			relatedMarkerMetaType.AddField(10, "MapSetId");
			relatedMarkerMetaType.AddField(11, "MarkerId").IsRequired = true;
			relatedMarkerMetaType.AddField(12, "MapLength");
			relatedMarkerMetaType.AddField(13, "Score");
			relatedMarkerMetaType.AddField(14, "MappingId");
			relatedMarkerMetaType.AddField(15, "TrackId");


			var unsplicedSeqDetailsMetaType = model.Add(typeof(UnsplicedSeqDetails), true);
			unsplicedSeqDetailsMetaType.AddField(1, "Extra5");
			unsplicedSeqDetailsMetaType.AddField(2, "Extra3");
			unsplicedSeqDetailsMetaType.AddField(3, "UnsplicedDna");
			unsplicedSeqDetailsMetaType.AddField(4, "UnsplicedCds");
			unsplicedSeqDetailsMetaType.AddField(5, "ExceptionMessage");
			unsplicedSeqDetailsMetaType.AddField(6, "ExceptionStackTrace");


			// SplicedSeq is the Results type of the spliced sequence request.
			var splicedSeqDetailsMetaType = model.Add(typeof(SplicedSeq), true);
			splicedSeqDetailsMetaType.AddField(1, "Name");
			splicedSeqDetailsMetaType.AddField(2, "SeqBuf");
			splicedSeqDetailsMetaType.AddField(3, "SplicedCdsStart");
			splicedSeqDetailsMetaType.AddField(4, "SplicedCdsEnd");


			// OcdnaInfo is the Results type of the ocdna request. It and OcdnaAlignment both carry
			// TranscriptId and IsTranscriptComplement, at tags 2 and 4 here and 6 and 7 there,
			// each independent of the other.
			var ocdnaInfoMetaType = model.Add(typeof(OcdnaInfo), true);
			ocdnaInfoMetaType.AddField(1, "Identity");
			ocdnaInfoMetaType.AddField(2, "TranscriptId");
			ocdnaInfoMetaType.AddField(3, "TranscriptType");
			ocdnaInfoMetaType.AddField(4, "IsTranscriptComplement");
			ocdnaInfoMetaType.AddField(5, "OcdnaAlignment");
			ocdnaInfoMetaType.AddField(6, "SamRecordBinary");
			ocdnaInfoMetaType.AddField(7, "ReferenceSeq");


			var ocdnaAlignmentMetaType = model.Add(typeof(OcdnaAlignment), true);
			ocdnaAlignmentMetaType.AddField(1, "RawIdentity");
			ocdnaAlignmentMetaType.AddField(2, "ComputedIdentity");
			ocdnaAlignmentMetaType.AddField(3, "Code");
			// As with the IDs above, GenomeDnaId is written even when it holds its default value.
			ocdnaAlignmentMetaType.AddField(4, "GenomeDnaId").IsRequired = true;
			ocdnaAlignmentMetaType.AddField(5, "TopName");
			ocdnaAlignmentMetaType.AddField(6, "TranscriptId");
			ocdnaAlignmentMetaType.AddField(7, "IsTranscriptComplement");
			ocdnaAlignmentMetaType.AddField(8, "RawAlignment");
			ocdnaAlignmentMetaType.AddField(9, "GeneCoords");
			ocdnaAlignmentMetaType.AddField(10, "TopAlign");
			ocdnaAlignmentMetaType.AddField(11, "BottomAlign");
			ocdnaAlignmentMetaType.AddField(12, "AlignmentLine");
			ocdnaAlignmentMetaType.AddField(13, "TopSpan");
			ocdnaAlignmentMetaType.AddField(14, "BottomSpan");
			ocdnaAlignmentMetaType.AddField(15, "IdentityPct");

			var gDnaMetaType = model.Add(typeof(Gdna), true);
			gDnaMetaType.AddField(1, "GlobalLocation");
			gDnaMetaType.AddField(2, "GdnaId").IsRequired = true;
			gDnaMetaType.AddField(3, "OrganismId");
			gDnaMetaType.AddField(4, "SourceId");
			gDnaMetaType.AddField(5, "CoordinateOffset");

			// AnnotLabelDetails is the Results type of the gene label request.
			var annotLabelDetailsMetaType = model.Add(typeof(AnnotLabelDetails), true);
			annotLabelDetailsMetaType.AddField(1, "AnnotId").IsRequired = true;
			annotLabelDetailsMetaType.AddField(2, "GeneName");
			annotLabelDetailsMetaType.AddField(3, "GeneFunction");

			// SelectedAnnotInfo lives in a namespace that the usings do not import, so it is named
			// in full here.
			var searchMetaType = model.Add(typeof(NorveRel.Search.SelectedAnnotInfo), true);
			searchMetaType.AddField(1, "AnnotId").IsRequired = true;
			searchMetaType.AddField(2, "MapId");
			searchMetaType.AddField(3, "MapSetId");
			searchMetaType.AddField(4, "Span");
			searchMetaType.AddField(5, "Name");
			searchMetaType.AddField(6, "Function");
			searchMetaType.AddField(7, "ChromName");
			searchMetaType.AddField(8, "Method");

			var annotOverlapMetaType = model.Add(typeof(AnnotOverlapDto), true);
			annotOverlapMetaType.AddField(1, "TrackName");
			annotOverlapMetaType.AddField(2, "AnnotOverlaps");

			var annotQualifierValuesMetaType = model.Add(typeof(AnnotQualifierValues), true);
			annotQualifierValuesMetaType.AddField(1, "QualifierValues");
			annotQualifierValuesMetaType.AddField(2, "CompressedDictionary");


			var counts = model.Add(typeof(AnnotTrackOrthologCount), true);
			counts.AddField(1, "AnnotOrthologCount");

			// CompressedOrthologCount requires both of its members, so TrackId and CompressedBytes
			// are written even at their defaults.
			var compMetaType = model.Add(typeof(CompressedOrthologCount), true);
			compMetaType.AddField(1, "TrackId").IsRequired = true;
			compMetaType.AddField(2, "CompressedBytes").IsRequired = true;
		}
	}
}
