using System;
using ProtoBuf.Meta;
using NorveRel.QtlModels;
using NorveRel.Qualifier;

namespace EvtaTo.Qtl
{
	/// <summary>
	/// Registers the Qtl model types with protobuf-net. Field numbers are the wire contract, so
	/// they must never be renumbered or reused across releases.
	/// </summary>
	public class QtlProto : Util.ProtoConfigurator
	{
		public override void Configure(ProtoBuf.Meta.RuntimeTypeModel model)
		{
			// The Start and End fields describe the extent of the map.
			var metaType1 = model.Add(typeof(QtlMapModel), true);
			metaType1.AddField(1, "Qtls").IsRequired = false;
			metaType1.AddField(2, "Start").IsRequired = false;
			metaType1.AddField(3, "End").IsRequired = false;
			metaType1.AddField(4, "MapName").IsRequired = false;
			metaType1.AddField(5, "MapId").IsRequired = false;
			metaType1.AddField(6, "TrackId").IsRequired = false;
			metaType1.AddField(7, "MapSetId").IsRequired = false;
			metaType1.AddField(8, "Description").IsRequired = false;
			metaType1.AddField(9, "OrderNo").IsRequired = false;
			metaType1.AddField(10, "DistanceUnit").IsRequired = false;


			// Field number 4 is not used in this type. Leave it unassigned rather than giving it
			// to a new field.
			var metaType2 = model.Add(typeof(QtlLocation), true);
			metaType2.AddField(1, "Organism").IsRequired = false;
			metaType2.AddField(2, "MapSetName").IsRequired = false;
			metaType2.AddField(3, "MapName").IsRequired = false;
			metaType2.AddField(5, "MapId").IsRequired = false;
			metaType2.AddField(6, "MapSetId").IsRequired = false;
			metaType2.AddField(7, "DistanceUnit").IsRequired = false;
			metaType2.AddField(8, "StartPos").IsRequired = false;
			metaType2.AddField(9, "EndPos").IsRequired = false;
			metaType2.AddField(10, "MapLength").IsRequired = false;
			metaType2.AddField(11, "MappingId").IsRequired = false;
			metaType2.AddField(12, "OrganismId").IsRequired = false;
			metaType2.AddField(13, "GenomeVersion").IsRequired = false;

			var metaType3 = model.Add(typeof(QtlQualifier), true);
			metaType3.AddField(1, "DisplayText").IsRequired = false;
			metaType3.AddField(2, "Value").IsRequired = false;
			metaType3.AddField(3, "Name").IsRequired = false;

			var metaType4 = model.Add(typeof(QtlLocationInfo), true);
			metaType4.AddField(1, "Locations").IsRequired = false;
			metaType4.AddField(2, "MappingQualifiers").IsRequired = false;

			// QtlDetails requires only QtlId. Every other field may be absent, so readers must
			// allow for missing values.
			var metaType6 = model.Add(typeof(QtlDetails), true);
			metaType6.AddField(1, "QtlId").IsRequired = true;
			metaType6.AddField(2, "QtlDescription").IsRequired = false;
			metaType6.AddField(3, "Location").IsRequired = false;
			metaType6.AddField(4, "LeftMarker").IsRequired = false;
			metaType6.AddField(5, "RightMarker").IsRequired = false;
			metaType6.AddField(6, "MapOrganism").IsRequired = false;
			metaType6.AddField(7, "MapSetName").IsRequired = false;
			metaType6.AddField(8, "MapName").IsRequired = false;
			metaType6.AddField(9, "StudyName").IsRequired = false;
			metaType6.AddField(10, "StudyDescription").IsRequired = false;
			metaType6.AddField(11, "Source").IsRequired = false;
			metaType6.AddField(12, "Treatment").IsRequired = false;
			metaType6.AddField(13, "Genotype").IsRequired = false;
			metaType6.AddField(14, "MaleParent").IsRequired = false;
			metaType6.AddField(15, "FemaleParent").IsRequired = false;
			metaType6.AddField(16, "Lod").IsRequired = false;
			metaType6.AddField(17, "TraitId").IsRequired = false;
			metaType6.AddField(18, "QtlName").IsRequired = false;
			metaType6.AddField(19, "AccessionNo").IsRequired = false;
			metaType6.AddField(20, "PeakPos").IsRequired = false;
			metaType6.AddField(21, "ExtStartPos").IsRequired = false;
			metaType6.AddField(22, "ExtEndPos").IsRequired = false;
			metaType6.AddField(23, "DistanceUnit").IsRequired = false;
			metaType6.AddField(24, "MapId").IsRequired = false;
			metaType6.AddField(25, "StartPos").IsRequired = false;
			metaType6.AddField(26, "EndPos").IsRequired = false;
			metaType6.AddField(27, "LeftMarkerId").IsRequired = false;
			metaType6.AddField(28, "RightMarkerId").IsRequired = false;
			metaType6.AddField(29, "StudyId").IsRequired = false;
			// PrecisePeakPos is numbered 30, after PeakPos at 20. New fields continue from 31.
			metaType6.AddField(30, "PrecisePeakPos").IsRequired = false;

			var metaType7 = model.Add(typeof(QtlMappingModel), true);
			// Span, Qtl and MappingId are all required. A mapping that lacks any of them fails to
			// serialize.
			metaType7.AddField(1, "Span").IsRequired = true;
			metaType7.AddField(2, "Qtl").IsRequired = true;
			metaType7.AddField(3, "MappingId").IsRequired = true;
			metaType7.AddField(4, "ExtensionSpan").IsRequired = false;
			metaType7.AddField(5, "PrecisePeakPos").IsRequired = false;
			metaType7.AddField(6, "Lod").IsRequired = false;
			metaType7.AddField(7, "LodCode").IsRequired = false;

			var metaType8 = model.Add(typeof(QtlModel), true);
			metaType8.AddField(1, "QtlId").IsRequired = true;
			metaType8.AddField(2, "QtlName").IsRequired = false;
			metaType8.AddField(3, "Trait").IsRequired = false;
			metaType8.AddField(4, "Description").IsRequired = false;
			metaType8.AddField(5, "StudyId").IsRequired = false;
			metaType8.AddField(6, "LeftMarkerId").IsRequired = false;
			metaType8.AddField(7, "RightMarkerId").IsRequired = false;
			metaType8.AddField(8, "LeftMarkerName").IsRequired = false;
			metaType8.AddField(9, "RightMarkerName").IsRequired = false;
			metaType8.AddField(10, "PeakPos").IsRequired = false;
			metaType8.AddField(11, "AvgLod").IsRequired = false;
			metaType8.AddField(12, "AccessionNo").IsRequired = false;
			metaType8.AddField(13, "Qualifiers").IsRequired = false;
			metaType8.AddField(14, "Locations").IsRequired = false;
			metaType8.AddField(15, "OpenEnded").IsRequired = false;


			// The flag here is false, unlike the other types, so default behaviour is not applied.
			// Only the listed fields make up the contract.
			var metaType9 = model.Add(typeof(QtlMapInfo), false);
			metaType9.AddField(1, "Organism").IsRequired = false;
			metaType9.AddField(2, "MapType").IsRequired = false;

			// OrganismItem is registered with false and with the fields listed explicitly, in the
			// same way as QtlMapInfo.
			var metaEnum9 = model.Add(typeof(OrganismItem), false);
			metaEnum9.AddField(1, "OrganismName").IsRequired = false;
			metaEnum9.AddField(2, "OrganismId").IsRequired = false;

			// GenotypeId is required. The parents appear both as ids (fields 4 and 5) and as
			// values (fields 8 and 9).
			var metaType11 = model.Add(typeof(GenotypeModel), true);
			metaType11.AddField(1, "GenotypeId").IsRequired = true;
			metaType11.AddField(2, "GenotypeName").IsRequired = false;
			metaType11.AddField(3, "OrganismId").IsRequired = false;
			metaType11.AddField(4, "MaleParentId").IsRequired = false;
			metaType11.AddField(5, "FemaleParentId").IsRequired = false;
			metaType11.AddField(6, "Description").IsRequired = false;
			metaType11.AddField(7, "OrganismName").IsRequired = false;
			metaType11.AddField(8, "FemaleParent").IsRequired = false;
			metaType11.AddField(9, "MaleParent").IsRequired = false;

			
			// Only StudyId is required. The collection fields may be absent and arrive empty or
			// null.
			var metaType12 = model.Add(typeof(StudyModel), true);
			metaType12.AddField(1, "StudyId").IsRequired = true;
			metaType12.AddField(2, "StudyName").IsRequired = false;
			metaType12.AddField(3, "Description").IsRequired = false;
			metaType12.AddField(4, "TreatmentId").IsRequired = false;
			metaType12.AddField(5, "GenotypeId").IsRequired = false;
			metaType12.AddField(6, "Source").IsRequired = false;
			metaType12.AddField(7, "OrganismIds").IsRequired = false;
			metaType12.AddField(8, "TraitIds").IsRequired = false;
			metaType12.AddField(9, "TreatmentIds").IsRequired = false;
			metaType12.AddField(10, "MapSets").IsRequired = false;
			metaType12.AddField(11, "QtlCountByTrait").IsRequired = false;

			var metaType13 = model.Add(typeof(StudyTraitModel), true);
			metaType13.AddField(1, "StudyId").IsRequired = true;
			metaType13.AddField(2, "TraitId").IsRequired = false;
			metaType13.AddField(3, "QtlCount").IsRequired = false;

			var metaType14 = model.Add(typeof(TreatmentModel), true);
			metaType14.AddField(1, "TreatmentId").IsRequired = true;
			metaType14.AddField(2, "TreatmentName").IsRequired = false;
			metaType14.AddField(3, "Description").IsRequired = false;

			// GenotypesFromStudies is required, so an init payload without it fails. The other
			// sections are optional.
			var metaType15 = model.Add(typeof(QtlTabDataModel), true);
			metaType15.AddField(1, "GenotypesFromStudies").IsRequired = true;
			metaType15.AddField(2, "AllStudies").IsRequired = false;
			metaType15.AddField(3, "AllStudyTraits").IsRequired = false;
			metaType15.AddField(4, "TreatmentsFromStudies").IsRequired = false;
			metaType15.AddField(5, "AllQualifierNames").IsRequired = false;

		}
	}
}
