/*
 * Registers protobuf-net serialization layouts for the QTL model types on a RuntimeTypeModel
 * handed in by the caller. Each type is added to the model, then each of its members is bound by
 * name to a fixed field number and marked required or optional. The numbers, not the member names,
 * are what travel on the wire, so both ends must share this exact table for payloads to decode.
 * Configure holds no state of its own; everything it does lands in the model it receives.
 */
using System;
using ProtoBuf.Meta;
using NorveRel.QtlModels;
using NorveRel.Qualifier;

namespace EvtaTo.Qtl
{
	public class QtlProto : Util.ProtoConfigurator
	{
		/// <summary>
		/// Runs straight through with no branching, registering fourteen types; nothing depends on
		/// input, so the resulting layout is the same on every call. The string passed to each
		/// AddField must match a member name of that type, since the member is looked up by name.
		/// </summary>
		public override void Configure(ProtoBuf.Meta.RuntimeTypeModel model)
		{
			// Passing true asks protobuf-net to apply its default attribute-driven setup to the
			// type as well as the fields added explicitly here. QtlMapModel's members 1 to 10 are
			// all optional, so any of them may be absent from a payload.
			var qtlMapModelMetaType = model.Add(typeof(QtlMapModel), true);
			qtlMapModelMetaType.AddField(1, "Qtls").IsRequired = false;
			qtlMapModelMetaType.AddField(2, "Start").IsRequired = false;
			qtlMapModelMetaType.AddField(3, "End").IsRequired = false;
			qtlMapModelMetaType.AddField(4, "MapName").IsRequired = false;
			qtlMapModelMetaType.AddField(5, "MapId").IsRequired = false;
			qtlMapModelMetaType.AddField(6, "TrackId").IsRequired = false;
			qtlMapModelMetaType.AddField(7, "MapSetId").IsRequired = false;
			qtlMapModelMetaType.AddField(8, "Description").IsRequired = false;
			qtlMapModelMetaType.AddField(9, "OrderNo").IsRequired = false;
			qtlMapModelMetaType.AddField(10, "DistanceUnit").IsRequired = false;


			// QtlLocation skips field number 4: numbers run 1 to 3 and then 5 to 13. Gaps are
			// legal in protobuf; a new member here needs a number not already listed, because
			// reusing an assigned one changes how existing payloads decode.
			var qtlLocationMetaType = model.Add(typeof(QtlLocation), true);
			qtlLocationMetaType.AddField(1, "Organism").IsRequired = false;
			qtlLocationMetaType.AddField(2, "MapSetName").IsRequired = false;
			qtlLocationMetaType.AddField(3, "MapName").IsRequired = false;
			qtlLocationMetaType.AddField(5, "MapId").IsRequired = false;
			qtlLocationMetaType.AddField(6, "MapSetId").IsRequired = false;
			qtlLocationMetaType.AddField(7, "DistanceUnit").IsRequired = false;
			qtlLocationMetaType.AddField(8, "StartPos").IsRequired = false;
			qtlLocationMetaType.AddField(9, "EndPos").IsRequired = false;
			qtlLocationMetaType.AddField(10, "MapLength").IsRequired = false;
			qtlLocationMetaType.AddField(11, "MappingId").IsRequired = false;
			qtlLocationMetaType.AddField(12, "OrganismId").IsRequired = false;
			qtlLocationMetaType.AddField(13, "GenomeVersion").IsRequired = false;

			// QtlQualifier puts DisplayText, Value and Name under numbers 1, 2 and 3, while
			// QualifierProto gives QualifierContent the same three names with Name at 1 and
			// DisplayText at 3, so the two types do not share a wire layout.
			var qtlQualifierMetaType = model.Add(typeof(QtlQualifier), true);
			qtlQualifierMetaType.AddField(1, "DisplayText").IsRequired = false;
			qtlQualifierMetaType.AddField(2, "Value").IsRequired = false;
			qtlQualifierMetaType.AddField(3, "Name").IsRequired = false;

			// QtlLocationInfo is the Results type of FetchQtlLocationDetailsResponse; both of its
			// members are optional, so either may be absent from a payload.
			var qtlLocationInfoMetaType = model.Add(typeof(QtlLocationInfo), true);
			qtlLocationInfoMetaType.AddField(1, "Locations").IsRequired = false;
			qtlLocationInfoMetaType.AddField(2, "MappingQualifiers").IsRequired = false;

			// QtlDetails is the Results type of FetchQtlDetailsResponse and has the longest table
			// here, numbers 1 through 30 with no gaps.
			var qtlDetailsMetaType = model.Add(typeof(QtlDetails), true);
			// QtlId is the only required member of QtlDetails, so it is written even when it holds
			// its default value; the other 29 may be omitted.
			qtlDetailsMetaType.AddField(1, "QtlId").IsRequired = true;
			qtlDetailsMetaType.AddField(2, "QtlDescription").IsRequired = false;
			qtlDetailsMetaType.AddField(3, "Location").IsRequired = false;
			qtlDetailsMetaType.AddField(4, "LeftMarker").IsRequired = false;
			qtlDetailsMetaType.AddField(5, "RightMarker").IsRequired = false;
			qtlDetailsMetaType.AddField(6, "MapOrganism").IsRequired = false;
			qtlDetailsMetaType.AddField(7, "MapSetName").IsRequired = false;
			qtlDetailsMetaType.AddField(8, "MapName").IsRequired = false;
			qtlDetailsMetaType.AddField(9, "StudyName").IsRequired = false;
			qtlDetailsMetaType.AddField(10, "StudyDescription").IsRequired = false;
			qtlDetailsMetaType.AddField(11, "Source").IsRequired = false;
			qtlDetailsMetaType.AddField(12, "Treatment").IsRequired = false;
			qtlDetailsMetaType.AddField(13, "Genotype").IsRequired = false;
			qtlDetailsMetaType.AddField(14, "MaleParent").IsRequired = false;
			qtlDetailsMetaType.AddField(15, "FemaleParent").IsRequired = false;
			qtlDetailsMetaType.AddField(16, "Lod").IsRequired = false;
			qtlDetailsMetaType.AddField(17, "TraitId").IsRequired = false;
			qtlDetailsMetaType.AddField(18, "QtlName").IsRequired = false;
			qtlDetailsMetaType.AddField(19, "AccessionNo").IsRequired = false;
			qtlDetailsMetaType.AddField(20, "PeakPos").IsRequired = false;
			qtlDetailsMetaType.AddField(21, "ExtStartPos").IsRequired = false;
			qtlDetailsMetaType.AddField(22, "ExtEndPos").IsRequired = false;
			qtlDetailsMetaType.AddField(23, "DistanceUnit").IsRequired = false;
			qtlDetailsMetaType.AddField(24, "MapId").IsRequired = false;
			qtlDetailsMetaType.AddField(25, "StartPos").IsRequired = false;
			qtlDetailsMetaType.AddField(26, "EndPos").IsRequired = false;
			qtlDetailsMetaType.AddField(27, "LeftMarkerId").IsRequired = false;
			qtlDetailsMetaType.AddField(28, "RightMarkerId").IsRequired = false;
			qtlDetailsMetaType.AddField(29, "StudyId").IsRequired = false;
			qtlDetailsMetaType.AddField(30, "PrecisePeakPos").IsRequired = false;

			// Three of the seven members are required here, the most of any type in this method;
			// ExtensionSpan, PrecisePeakPos, Lod and LodCode may be left out.
			var qtlMappingModelMetaType = model.Add(typeof(QtlMappingModel), true);
			qtlMappingModelMetaType.AddField(1, "Span").IsRequired = true;
			qtlMappingModelMetaType.AddField(2, "Qtl").IsRequired = true;
			qtlMappingModelMetaType.AddField(3, "MappingId").IsRequired = true;
			qtlMappingModelMetaType.AddField(4, "ExtensionSpan").IsRequired = false;
			qtlMappingModelMetaType.AddField(5, "PrecisePeakPos").IsRequired = false;
			qtlMappingModelMetaType.AddField(6, "Lod").IsRequired = false;
			qtlMappingModelMetaType.AddField(7, "LodCode").IsRequired = false;

			// QtlModel shares several member names with QtlDetails (QtlId, QtlName, StudyId,
			// LeftMarkerId, RightMarkerId, PeakPos, AccessionNo) but numbers them independently;
			// each type's numbers apply only within that type, e.g. QtlName is 2 here and 18
			// there.
			var qtlModelMetaType = model.Add(typeof(QtlModel), true);
			qtlModelMetaType.AddField(1, "QtlId").IsRequired = true;
			qtlModelMetaType.AddField(2, "QtlName").IsRequired = false;
			qtlModelMetaType.AddField(3, "Trait").IsRequired = false;
			qtlModelMetaType.AddField(4, "Description").IsRequired = false;
			qtlModelMetaType.AddField(5, "StudyId").IsRequired = false;
			qtlModelMetaType.AddField(6, "LeftMarkerId").IsRequired = false;
			qtlModelMetaType.AddField(7, "RightMarkerId").IsRequired = false;
			qtlModelMetaType.AddField(8, "LeftMarkerName").IsRequired = false;
			qtlModelMetaType.AddField(9, "RightMarkerName").IsRequired = false;
			qtlModelMetaType.AddField(10, "PeakPos").IsRequired = false;
			qtlModelMetaType.AddField(11, "AvgLod").IsRequired = false;
			qtlModelMetaType.AddField(12, "AccessionNo").IsRequired = false;
			qtlModelMetaType.AddField(13, "Qualifiers").IsRequired = false;
			qtlModelMetaType.AddField(14, "Locations").IsRequired = false;
			qtlModelMetaType.AddField(15, "OpenEnded").IsRequired = false;


			// Unlike the other types here, QtlMapInfo and OrganismItem are added with false, so
			// protobuf-net applies no default setup and only the fields listed below make up their
			// layout.
			var qtlMapInfoMetaType = model.Add(typeof(QtlMapInfo), false);
			qtlMapInfoMetaType.AddField(1, "Organism").IsRequired = false;
			qtlMapInfoMetaType.AddField(2, "MapType").IsRequired = false;

			var organismItemMetaType = model.Add(typeof(OrganismItem), false);
			organismItemMetaType.AddField(1, "OrganismName").IsRequired = false;
			organismItemMetaType.AddField(2, "OrganismId").IsRequired = false;

			// GenotypeModel is the element type of FetchGenotypesFromStudiesResponse.Results;
			// GenotypeId is its only required member.
			var genotypeModelMetaType = model.Add(typeof(GenotypeModel), true);
			genotypeModelMetaType.AddField(1, "GenotypeId").IsRequired = true;
			genotypeModelMetaType.AddField(2, "GenotypeName").IsRequired = false;
			genotypeModelMetaType.AddField(3, "OrganismId").IsRequired = false;
			genotypeModelMetaType.AddField(4, "MaleParentId").IsRequired = false;
			genotypeModelMetaType.AddField(5, "FemaleParentId").IsRequired = false;
			genotypeModelMetaType.AddField(6, "Description").IsRequired = false;
			genotypeModelMetaType.AddField(7, "OrganismName").IsRequired = false;
			genotypeModelMetaType.AddField(8, "FemaleParent").IsRequired = false;
			genotypeModelMetaType.AddField(9, "MaleParent").IsRequired = false;

			
			// StudyModel is the element type returned for /qtl/studies; StudyId must be written,
			// while the plural-named members such as OrganismIds, TraitIds, TreatmentIds and
			// MapSets are optional.
			var studyModelMetaType = model.Add(typeof(StudyModel), true);
			studyModelMetaType.AddField(1, "StudyId").IsRequired = true;
			studyModelMetaType.AddField(2, "StudyName").IsRequired = false;
			studyModelMetaType.AddField(3, "Description").IsRequired = false;
			studyModelMetaType.AddField(4, "TreatmentId").IsRequired = false;
			studyModelMetaType.AddField(5, "GenotypeId").IsRequired = false;
			studyModelMetaType.AddField(6, "Source").IsRequired = false;
			studyModelMetaType.AddField(7, "OrganismIds").IsRequired = false;
			studyModelMetaType.AddField(8, "TraitIds").IsRequired = false;
			studyModelMetaType.AddField(9, "TreatmentIds").IsRequired = false;
			studyModelMetaType.AddField(10, "MapSets").IsRequired = false;
			studyModelMetaType.AddField(11, "QtlCountByTrait").IsRequired = false;

			// StudyTraitModel, returned for /qtl/traits, pairs a required StudyId with an optional
			// TraitId and QtlCount.
			var studyTraitModelMetaType = model.Add(typeof(StudyTraitModel), true);
			studyTraitModelMetaType.AddField(1, "StudyId").IsRequired = true;
			studyTraitModelMetaType.AddField(2, "TraitId").IsRequired = false;
			studyTraitModelMetaType.AddField(3, "QtlCount").IsRequired = false;

			// TreatmentModel, returned for /qtl/treatments, requires only TreatmentId.
			var treatmentModelMetaType = model.Add(typeof(TreatmentModel), true);
			treatmentModelMetaType.AddField(1, "TreatmentId").IsRequired = true;
			treatmentModelMetaType.AddField(2, "TreatmentName").IsRequired = false;
			treatmentModelMetaType.AddField(3, "Description").IsRequired = false;

			// QtlTabDataModel is the Results type of FetchInitialQtlTabDataResponse; its first
			// four members are named after the genotype, study, trait and treatment fetches, and
			// GenotypesFromStudies is the one required member.
			var qtlTabDataModelMetaType = model.Add(typeof(QtlTabDataModel), true);
			qtlTabDataModelMetaType.AddField(1, "GenotypesFromStudies").IsRequired = true;
			qtlTabDataModelMetaType.AddField(2, "AllStudies").IsRequired = false;
			qtlTabDataModelMetaType.AddField(3, "AllStudyTraits").IsRequired = false;
			qtlTabDataModelMetaType.AddField(4, "TreatmentsFromStudies").IsRequired = false;
			qtlTabDataModelMetaType.AddField(5, "AllQualifierNames").IsRequired = false;

		}
	}
}
