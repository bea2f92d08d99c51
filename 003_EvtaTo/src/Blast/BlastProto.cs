/*
 * Builds the protobuf-net contract for the BLAST data types on a RuntimeTypeModel. Each type is
 * added with default behaviour enabled, and each member is then bound by name to a numeric field
 * tag. Two inheritance links are declared. BlastHsp is carried inside BlastHspBase under tag 5,
 * and BlastMapItem inside WwwMapItem under tag 13. The tags are the wire identity of each field.
 * Changing or reusing one breaks data already written and any peer still using the old numbering.
 * New members need a fresh tag within their own type.
 */
using NorveRel.Blast;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.Tree;
using Qualara.Blast;
using Qualara.Collections.Generic;
using Qualara.DataStore;
using Qualara.Db;
using EvtaTo.Util;
using ProtoBuf.Meta;
using WwwShared.Blast;
using WwwShared.Dao;
using WwwShared.Map;

namespace EvtaTo.Blast {
	using BlastHsp = NorveRel.Plate.BlastHsp;

	/// <summary>
	/// Configure only mutates the model it is given. It should run before that model serializes any
	/// of these types, so the field layout below is in place.
	/// </summary>
	public class BlastProto : ProtoConfigurator {
		public override void Configure(RuntimeTypeModel model) {

			// With AutoAddMissingTypes, types reached through these members but not registered
			// here are added on first use. AllowParseableTypes lets types that expose a
			// Parse/ToString pair travel as strings.
			model.AutoAddMissingTypes = true;
			model.AllowParseableTypes = true;

			// common models
			MetaType mbg = model.Add(typeof(BlastGenome), true);
			// Members are looked up by these strings, so renaming a property means renaming it
			// here too. IsRequired = true makes protobuf-net write OrganismId even when it holds
			// its default value.
			mbg.AddField(1, "OrganismId").IsRequired = true;
			mbg.AddField(2, "ChromosomeVersion").IsRequired = false;
			mbg.AddField(3, "AnnotMethod").IsRequired = false;
			mbg.AddField(4, "SequenceType").IsRequired = false;
			mbg.AddField(5, "DisplayText").IsRequired = false;
			mbg.AddField(6, "GenomeDnaRunId").IsRequired = false;
			mbg.AddField(7, "MapSetId").IsRequired = false;
			mbg.AddField(8, "MapSetAccession").IsRequired = false;

			// BlastGenomes holds the per-genome records registered just above. The flag beside it
			// is the value that BlastStore caches separately.
			MetaType mbgi = model.Add(typeof(BlastGenomeInfo), true);
			mbgi.AddField(1, "BlastDbNameContainsMapSetAccession").IsRequired = false;
			mbgi.AddField(2, "BlastGenomes").IsRequired = false;

			// Per-DNA map details. The first four tags follow the same order as
			// BlastAnnotationInfo below, but each type has its own tag space.
			MetaType mbgdi = model.Add(typeof(BlastGenomeDnaInfo), true);
			mbgdi.AddField(1, "MapSetId").IsRequired = false;
			mbgdi.AddField(2, "MapId").IsRequired = false;
			mbgdi.AddField(3, "MapName").IsRequired = false;
			mbgdi.AddField(4, "MapLength").IsRequired = false;
			mbgdi.AddField(5, "GenomeDnaNumId").IsRequired = false;

			// Annotation position record. StartPos and EndPos are optional here, unlike the
			// required GenomeDnaStart and GenomeDnaEnd in BlastAnnotInfo.
			MetaType mbai = model.Add(typeof(BlastAnnotationInfo), true);
			mbai.AddField(1, "MapSetId").IsRequired = false;
			mbai.AddField(2, "MapId").IsRequired = false;
			mbai.AddField(3, "MapName").IsRequired = false;
			mbai.AddField(4, "MapLength").IsRequired = false;
			mbai.AddField(5, "StartPos").IsRequired = false;
			mbai.AddField(6, "EndPos").IsRequired = false;
			mbai.AddField(7, "Method").IsRequired = false;
			mbai.AddField(8, "GeneName").IsRequired = false;
			mbai.AddField(9, "AnnotId").IsRequired = false;

			// Dao
			MetaType mbasu = model.Add(typeof(BlastAlignedSequenceUpdate), true);
			// SequenceId is the only member this type forces onto the wire.
			mbasu.AddField(1, "SequenceId").IsRequired = true;
			mbasu.AddField(2, "AlignedSeq").IsRequired = false;
			mbasu.AddField(3, "Qualifiers").IsRequired = false;

			MetaType mbasi = model.Add(typeof(BlastAlignedSeqInfo), true);
			mbasi.AddField(1, "Metadata").IsRequired = false;
			mbasi.AddField(2, "SeqText").IsRequired = false;

			// BlastAnnotInfo is a separate type from BlastAnnotationInfo, registered with its own
			// tags. Five of its six fields are required.
			MetaType mbai2 = model.Add(typeof(BlastAnnotInfo), true);
			mbai2.AddField(1, "AnnotId").IsRequired = true;
			mbai2.AddField(2, "AnnotMethod").IsRequired = true;
			mbai2.AddField(3, "GeneName").IsRequired = false;
			mbai2.AddField(4, "GenomeDnaStart").IsRequired = true;
			mbai2.AddField(5, "GenomeDnaEnd").IsRequired = true;
			mbai2.AddField(6, "MapId").IsRequired = true;

			// Base of the HSP hierarchy. Its own fields use tags 1–4, so the subtype marker needs
			// a tag outside that range.
			MetaType mbhb = model.Add(typeof(BlastHspBase), true);
			mbhb.AddField(1, "Id").IsRequired = false;
			mbhb.AddField(2, "GenomeSpan").IsRequired = false;
			mbhb.AddField(3, "AlignedSequenceSpan").IsRequired = false;
			mbhb.AddField(4, "PercentIdentity").IsRequired = false;
			// The subtype is written as a nested message under tag 5 of the base. Renumbering it
			// makes stored BlastHsp data unreadable as the derived type. BlastHsp is the
			// NorveRel.Plate type chosen by the alias at the top of the namespace.
			mbhb.AddSubType(5, typeof(BlastHsp));

			// Derived members are numbered from 1 again because they sit in their own nested
			// message, not beside the base fields.
			MetaType mbh = model.Add(typeof(BlastHsp), true);
			mbh.AddField(1, "Score").IsRequired = false;
			mbh.AddField(2, "EValue").IsRequired = false;
			mbh.AddField(3, "Log10EValue").IsRequired = false;
			mbh.AddField(4, "PValue").IsRequired = false;
			mbh.AddField(5, "Log10PValue").IsRequired = false;
			mbh.AddField(6, "Alignment").IsRequired = false;
			mbh.AddField(7, "Frame").IsRequired = false;

			// Items is the flag set that BlastStore.LoadBlastDetails narrows before passing a copy
			// of the request on. The id lists are optional and may be absent.
			MetaType mbdr = model.Add(typeof(BlastDetailsRequest), true);
			mbdr.AddField(1, "Items").IsRequired = false;
			mbdr.AddField(2, "AlignedSeqIds").IsRequired = false;
			mbdr.AddField(3, "MapIds").IsRequired = false;
			mbdr.AddField(4, "AnnotIds").IsRequired = false;
			mbdr.AddField(5, "GenomeDnaIds").IsRequired = false;
			mbdr.AddField(6, "MapSetId").IsRequired = false;
			mbdr.AddField(7, "SelectedMapId").IsRequired = false;
			mbdr.AddField(8, "BlastFilePath").IsRequired = false;

			// Every part of the update is optional, since LoadBlastDetails can fill only some of
			// them.
			MetaType mbdu = model.Add(typeof(BlastDetailsUpdate), true);
			mbdu.AddField(1, "BlastRun").IsRequired = false;
			mbdu.AddField(2, "Sequences").IsRequired = false;
			mbdu.AddField(3, "MapList").IsRequired = false;
			mbdu.AddField(4, "Annots").IsRequired = false;
			mbdu.AddField(5, "HitResults").IsRequired = false;
			mbdu.AddField(6, "MapSetMapList").IsRequired = false;

			// The map set item is the only required member. Its type is the WwwMapSetItem
			// registered next.
			MetaType mdbi = model.Add(typeof(BlastDbItem), true);
			mdbi.AddField(1, "WebMapSetItem").IsRequired = true;
			mdbi.AddField(2, "MapItems").IsRequired = false;
			mdbi.AddField(3, "CreationTime").IsRequired = false;
			mdbi.AddField(4, "MapsCount").IsRequired = false;
			mdbi.AddField(5, "DnaLength").IsRequired = false;
			mdbi.AddField(6, "Method").IsRequired = false;

			MetaType mwmsi = model.Add(typeof(WwwMapSetItem), true);
			mwmsi.AddField(1, "MapSetId").IsRequired = true;
			mwmsi.AddField(2, "OrganismId").IsRequired = false;
			mwmsi.AddField(3, "MapSetName").IsRequired = false;
			mwmsi.AddField(4, "OrganismName").IsRequired = false;
			mwmsi.AddField(5, "MapSetAccession").IsRequired = false;
			mwmsi.AddField(6, "Description").IsRequired = false;
			mwmsi.AddField(7, "MapsCount").IsRequired = false;
			mwmsi.AddField(8, "MapsLength").IsRequired = false;
			mwmsi.AddField(9, "DistanceUnit").IsRequired = false;
			mwmsi.AddField(10, "ChromosomeMapsCount").IsRequired = false;
			mwmsi.AddField(11, "ChromosomeMapsLength").IsRequired = false;

			// MapId is required. Tags 1–12 are fields, and tag 13 is kept for the BlastMapItem
			// subtype.
			MetaType mwmi = model.Add(typeof(WwwMapItem), true);
			mwmi.AddField(1, "MapId").IsRequired = true;
			mwmi.AddField(2, "GenomeDnaId").IsRequired = false;
			mwmi.AddField(3, "MapName").IsRequired = false;
			mwmi.AddField(4, "Length").IsRequired = false;
			mwmi.AddField(5, "DistanceUnit").IsRequired = false;
			mwmi.AddField(6, "MapSetId").IsRequired = false;
			mwmi.AddField(7, "Start").IsRequired = false;
			mwmi.AddField(8, "End").IsRequired = false;
			mwmi.AddField(9, "MapAccession").IsRequired = false;
			mwmi.AddField(10, "Description").IsRequired = false;
			mwmi.AddField(11, "IsChromosome").IsRequired = false;
			mwmi.AddField(12, "OrderNo").IsRequired = false;
			// Same pattern as the HSP pair: BlastMapItem travels nested under tag 13 of a
			// WwwMapItem.
			mwmi.AddSubType(13, typeof(BlastMapItem));

			MetaType mbmi = model.Add(typeof(BlastMapItem), true);
			mbmi.AddField(1, "IsNonChromosomeCollective").IsRequired = false;
			mbmi.AddField(2, "CollectiveLength").IsRequired = false;

			// GenomeDnaIds may be extended after deserialization by BlastStore when
			// IncludeAllNonChromosomeMaps is set.
			MetaType mbri = model.Add(typeof(BlastRequestItem), true);
			mbri.AddField(1, "MapSetId").IsRequired = true;
			mbri.AddField(2, "GenomeDnaIds").IsRequired = false;
			mbri.AddField(3, "IncludeAllNonChromosomeMaps").IsRequired = false;
			mbri.AddField(4, "Methods").IsRequired = false;

			// Holds the outcome of a BLAST run, with all members optional.
			MetaType mbrr = model.Add(typeof(BlastRunResult), true);
			mbrr.AddField(1, "BlastTextResult").IsRequired = false;
			mbrr.AddField(2, "ConsoleOutput").IsRequired = false;
			mbrr.AddField(3, "ExitCode").IsRequired = false;
			mbrr.AddField(4, "BlastOutputFilePath").IsRequired = false;
		}
	}
}
