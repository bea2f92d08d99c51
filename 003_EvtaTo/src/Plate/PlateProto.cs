/*
 * Registers the plate, track, BLAST, histogram, cytoband, scaffold, quant and link model types
 * with a protobuf-net RuntimeTypeModel and gives each listed member a fixed field number.
 * Configure adds each type with default behaviour applied and then maps member names to tags one
 * at a time. These numbers are the wire format, so renumbering or reusing a tag changes how
 * existing payloads are read. A new member needs a number not yet used by its type. Most members
 * are optional, and a few per type are marked required.
 */
using NorveRel;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.QuantModels;
using EvtaTo.Util;
using JetBrains.Annotations;
using ProtoBuf.Meta;

namespace EvtaTo.Plate
{
	/// <summary>
	/// The JetBrains UsedImplicitly attribute tells code analysis that this class is reached
	/// without a direct reference, so it is not flagged as unused.
	/// </summary>
	[UsedImplicitly]
	public class PlateProto : ProtoConfigurator
	{
		/// <summary>
		/// AddField takes the tag first and the member name second. The name is looked up on the
		/// type as a string, so renaming a property on the model class must be matched here.
		/// Setting IsRequired to true makes protobuf-net write that member even when it holds its
		/// default value.
		/// </summary>
		public override void Configure(RuntimeTypeModel model)
		{
			// TrackInfo uses tags 1 to 15 with no gaps, and all of them are optional.
			MetaType metaType = model.Add(typeof (TrackInfo), true);
			metaType.AddField(1, "TrackId").IsRequired = false;
			metaType.AddField(2, "MapId").IsRequired = false;
			metaType.AddField(3, "OrderNo").IsRequired = false;
			metaType.AddField(4, "IsShownFirst").IsRequired = false;
			metaType.AddField(5, "TrackType").IsRequired = false;
			metaType.AddField(6, "Name").IsRequired = false;
			metaType.AddField(7, "Style").IsRequired = false;
			metaType.AddField(8, "Method").IsRequired = false;
			metaType.AddField(9, "Description").IsRequired = false;
			metaType.AddField(10, "DescrId").IsRequired = false;
			metaType.AddField(11, "ParentNodeId").IsRequired = false;
			metaType.AddField(12, "DateUpdated").IsRequired = false;
			metaType.AddField(13, "ElementCount").IsRequired = false;
			metaType.AddField(14, "MapSetId").IsRequired = false;
			metaType.AddField(15, "MapName").IsRequired = false;

			// TrackStyle uses tags 1 to 5, all optional.
			MetaType trackStyle = model.Add(typeof (TrackStyle), true);
			trackStyle.AddField(1, "BackColorArgb").IsRequired = false;
			trackStyle.AddField(2, "ElementColorArgb").IsRequired = false;
			trackStyle.AddField(3, "AltElementColorArgb").IsRequired = false;
			trackStyle.AddField(4, "ShowLabels").IsRequired = false;
			trackStyle.AddField(5, "Width").IsRequired = false;

			// Tags run 1 to 3 and then 5 to 8, so tag 4 is unassigned for AnnotTrackData.
			MetaType annotTrackData = model.Add(typeof (AnnotTrackData), true);
			annotTrackData.AddField(1, "NucRange").IsRequired = false;
			annotTrackData.AddField(2, "Histogram").IsRequired = false;
			annotTrackData.AddField(3, "CompressedAnnots").IsRequired = false;
			annotTrackData.AddField(5, "IsCdsMethod").IsRequired = false;
			annotTrackData.AddField(6, "CacheCategory").IsRequired = false;
			annotTrackData.AddField(7, "IsWrong").IsRequired = false;
			annotTrackData.AddField(8, "IncludesOrfs").IsRequired = false;

			// BlastRunTrackData carries both plain collections (Hits, AlignedSequencesMap) and
			// compressed members under tags 1 to 6. All of them are optional, so a payload may
			// hold any subset.
			MetaType blastRunTrackData = model.Add(typeof (BlastRunTrackData), true);
			blastRunTrackData.AddField(1, "NucRange").IsRequired = false;
			blastRunTrackData.AddField(2, "BlastRun").IsRequired = false;
			blastRunTrackData.AddField(3, "AlignedSequencesMap").IsRequired = false;
			blastRunTrackData.AddField(4, "Hits").IsRequired = false;
			blastRunTrackData.AddField(5, "CompressedHistogram").IsRequired = false;
			blastRunTrackData.AddField(6, "CompressedBlastRunData").IsRequired = false;

			// All seven BlastRun tags are optional, so even Id may be absent and then keeps its
			// default after reading.
			MetaType blastRunModel = model.Add(typeof (BlastRun), true);
			blastRunModel.AddField(1, "Id").IsRequired = false;
			blastRunModel.AddField(2, "Name").IsRequired = false;
			blastRunModel.AddField(3, "Description").IsRequired = false;
			blastRunModel.AddField(4, "SequenceType").IsRequired = false;
			blastRunModel.AddField(5, "IsPartitioned").IsRequired = false;
			blastRunModel.AddField(6, "AlignedSeqUrl").IsRequired = false;
			blastRunModel.AddField(7, "AlignedSeqViewName").IsRequired = false;

			// BlastHit refers to its aligned sequence and its run through AlignedSequenceId (3)
			// and RunId (4), and its Hsps use tag 5.
			MetaType blastHit = model.Add(typeof (BlastHit), true);
			blastHit.AddField(1, "Id").IsRequired = false;
			blastHit.AddField(2, "Name").IsRequired = false;
			blastHit.AddField(3, "AlignedSequenceId").IsRequired = false;
			blastHit.AddField(4, "RunId").IsRequired = false;
			blastHit.AddField(5, "Hsps").IsRequired = false;

			// NucHistogram serializes only BinSize (1) and Bins (2).
			MetaType nucHistogram = model.Add(typeof (NucHistogram), true);
			nucHistogram.AddField(1, "BinSize").IsRequired = false;
			nucHistogram.AddField(2, "Bins").IsRequired = false;
			// UncompressedBins not included intentionally - should be able to retrieve things more lazily

			MetaType blastAlignedSequence = model.Add(typeof (BlastAlignedSequence), true);
			// BlastAlignedSequence uses tags 1 to 5, all optional.
			blastAlignedSequence.AddField(1, "Id").IsRequired = false;
			blastAlignedSequence.AddField(2, "Name").IsRequired = false;
			blastAlignedSequence.AddField(3, "Accession").IsRequired = false;
			blastAlignedSequence.AddField(4, "Description").IsRequired = false;
			blastAlignedSequence.AddField(5, "Length").IsRequired = false;

			MetaType annotHistogram = model.Add(typeof (AnnotHistogram), true);
			// AnnotHistogram numbering starts at 2, so tag 1 is unassigned for this type.
			annotHistogram.AddField(2, "BinSize").IsRequired = false;
			annotHistogram.AddField(3, "HistogramPlus").IsRequired = false;
			annotHistogram.AddField(4, "HistogramMinus").IsRequired = false;
			// Plus and Minus bins intentionally left out, should be obtainable on a more lazy basis

			MetaType cytobandTrackData = model.Add(typeof (CytobandTrackData), true);
			// CytobandTrackData puts NucRange at tag 1, like the other track data types, and
			// Cytobands at tag 2.
			cytobandTrackData.AddField(1, "NucRange").IsRequired = false;
			cytobandTrackData.AddField(2, "Cytobands").IsRequired = false;

			// Cytoband has five required members: Start, End, MarkerId, MarkerName and GieStain.
			// Name, OrganismName and MappingId are optional, and tag 3 is unassigned.
			MetaType cytoband = model.Add(typeof (Cytoband), true);
			cytoband.AddField(1, "Start").IsRequired = true;
			cytoband.AddField(2, "End").IsRequired = true;
			cytoband.AddField(4, "MarkerId").IsRequired = true;
			cytoband.AddField(5, "MarkerName").IsRequired = true;
			cytoband.AddField(6, "Name").IsRequired = false;
			cytoband.AddField(7, "GieStain").IsRequired = true;
			cytoband.AddField(8, "OrganismName").IsRequired = false;
			cytoband.AddField(9, "MappingId").IsRequired = false;

			// Numbers are per type even where member names repeat. For example, DuplicateMarkerIds
			// is tag 7 here but tag 8 in DenseBpMarkerTrackData and tag 4 in MarkerTrackData.
			MetaType genericBpTrackData = model.Add(typeof (GenericBpTrackData), true);
			genericBpTrackData.AddField(1, "NucRange").IsRequired = false;
			genericBpTrackData.AddField(2, "Histogram").IsRequired = false;
			genericBpTrackData.AddField(3, "Intervals").IsRequired = false;
			genericBpTrackData.AddField(4, "CompressedIntervals").IsRequired = false;
			genericBpTrackData.AddField(5, "CompressedHistogram").IsRequired = false;
			genericBpTrackData.AddField(6, "CacheCategory").IsRequired = false;
			genericBpTrackData.AddField(7, "DuplicateMarkerIds").IsRequired = false;
			genericBpTrackData.AddField(8, "CompressedMappingsBlockType").IsRequired = false;
			genericBpTrackData.AddField(9, "CompressedMappingsBlockBytes").IsRequired = false;

			// DenseBpMarkerTrackData holds plain and compressed forms of both the normal and the
			// high-resolution histogram (tags 2 to 5), followed by the compressed mappings block
			// (6 and 7).
			MetaType denseBpMarkerTrackData = model.Add(typeof (DenseBpMarkerTrackData), true);
			denseBpMarkerTrackData.AddField(1, "NucRange").IsRequired = false;
			denseBpMarkerTrackData.AddField(2, "Histogram").IsRequired = false;
			denseBpMarkerTrackData.AddField(3, "HighResHistogram").IsRequired = false;
			denseBpMarkerTrackData.AddField(4, "CompressedHistogram").IsRequired = false;
			denseBpMarkerTrackData.AddField(5, "CompressedHighResHistogram").IsRequired = false;
			denseBpMarkerTrackData.AddField(6, "CompressedMappingsBlockType").IsRequired = false;
			denseBpMarkerTrackData.AddField(7, "CompressedMappingsBlockBytes").IsRequired = false;
			denseBpMarkerTrackData.AddField(8, "DuplicateMarkerIds").IsRequired = false;

			// In MarkerIntervalModel only Start and End are required. Name, MarkerId, Score and
			// MappingId may be omitted.
			MetaType markerInterval = model.Add(typeof (MarkerIntervalModel), true);
			markerInterval.AddField(1, "Start").IsRequired = true;
			markerInterval.AddField(2, "End").IsRequired = true;
			markerInterval.AddField(3, "Name").IsRequired = false;
			markerInterval.AddField(4, "MarkerId").IsRequired = false;
			markerInterval.AddField(5, "Score").IsRequired = false;
			markerInterval.AddField(6, "MappingId").IsRequired = false;

			// HeatTrackData repeats tags 1 to 7 of GenericBpTrackData with the same names and
			// numbers, but it has no CompressedMappingsBlock members at 8 and 9.
			MetaType heatMapTrackData = model.Add(typeof(HeatTrackData), true);
			heatMapTrackData.AddField(1, "NucRange").IsRequired = false;
			heatMapTrackData.AddField(2, "Histogram").IsRequired = false;
			heatMapTrackData.AddField(3, "Intervals").IsRequired = false;
			heatMapTrackData.AddField(4, "CompressedIntervals").IsRequired = false;
			heatMapTrackData.AddField(5, "CompressedHistogram").IsRequired = false;
			heatMapTrackData.AddField(6, "CacheCategory").IsRequired = false;
			heatMapTrackData.AddField(7, "DuplicateMarkerIds").IsRequired = false;

			// MarkerTrackData puts CacheCategory at tag 5, while GenericBpTrackData and
			// HeatTrackData put it at 6.
			MetaType markerTrackData = model.Add(typeof (MarkerTrackData), true);
			markerTrackData.AddField(1, "NucRange").IsRequired = false;
			markerTrackData.AddField(2, "Markers").IsRequired = false;
			markerTrackData.AddField(3, "CompressedMarkers").IsRequired = false;
			markerTrackData.AddField(4, "DuplicateMarkerIds").IsRequired = false;
			markerTrackData.AddField(5, "CacheCategory").IsRequired = false;

			// QtlTrackData has only NucRange (1) and QtlMapModel (2).
			MetaType qtlTrackData = model.Add(typeof (QtlTrackData), true);
			qtlTrackData.AddField(1, "NucRange").IsRequired = false;
			qtlTrackData.AddField(2, "QtlMapModel").IsRequired = false;

			// ScaffoldBpTrackData has NucRange (1) and the ScaffoldMappings collection (2).
			MetaType scaffoldBpTrackData = model.Add(typeof (ScaffoldBpTrackData), true);
			scaffoldBpTrackData.AddField(1, "NucRange").IsRequired = false;
			scaffoldBpTrackData.AddField(2, "ScaffoldMappings").IsRequired = false;

			// In ScaffoldBpMapping only Start is required, and End, at tag 4, is optional.
			MetaType scaffoldBpMapping = model.Add(typeof (ScaffoldBpMapping), true);
			scaffoldBpMapping.AddField(1, "TrackId").IsRequired = false;
			scaffoldBpMapping.AddField(2, "MappingId").IsRequired = false;
			scaffoldBpMapping.AddField(3, "Start").IsRequired = true;
			scaffoldBpMapping.AddField(4, "End").IsRequired = false;
			scaffoldBpMapping.AddField(5, "Name").IsRequired = false;

			// ScaffoldTrackData has NucRange (1) and Scaffolds (2).
			MetaType scaffoldTrackData = model.Add(typeof (ScaffoldTrackData), true);
			scaffoldTrackData.AddField(1, "NucRange").IsRequired = false;
			scaffoldTrackData.AddField(2, "Scaffolds").IsRequired = false;

			// ScaffoldMapping uses tags 1 to 5, all optional.
			MetaType scaffoldModel = model.Add(typeof (ScaffoldMapping), true);
			scaffoldModel.AddField(1, "MappingId").IsRequired = false;
			scaffoldModel.AddField(2, "GenAnchor").IsRequired = false;
			scaffoldModel.AddField(3, "DistToStart").IsRequired = false;
			scaffoldModel.AddField(4, "DistToEnd").IsRequired = false;
			scaffoldModel.AddField(5, "Name").IsRequired = false;

			// SyntenyTrackData serializes its synteny data only in compressed form, at tag 2.
			MetaType syntenyTrackData = model.Add(typeof (SyntenyTrackData), true);
			syntenyTrackData.AddField(1, "NucRange").IsRequired = false;
			syntenyTrackData.AddField(2, "CompressedSyntenys").IsRequired = false;

			// QuantRunTrackData is the one track data type here without a NucRange member.
			MetaType quantRunTrackData = model.Add(typeof (QuantRunTrackData), true);
			quantRunTrackData.AddField(1, "QuantRun").IsRequired = false;
			quantRunTrackData.AddField(2, "QuantRunPair").IsRequired = false;
			quantRunTrackData.AddField(3, "MinLowResRectangles").IsRequired = false;
			quantRunTrackData.AddField(4, "MaxLowResRectangles").IsRequired = false;

			// QuantRunId is required at tag 1, tag 2 is unassigned, and LogBase and LogBaseDouble
			// are separate members at 5 and 6.
			MetaType quantModel = model.Add(typeof (QuantRun), true);
			quantModel.AddField(1, "QuantRunId").IsRequired = true;
			quantModel.AddField(3, "RunId").IsRequired = false;
			quantModel.AddField(4, "RenderType").IsRequired = false;
			quantModel.AddField(5, "LogBase").IsRequired = false;
			quantModel.AddField(6, "LogBaseDouble").IsRequired = false;
			quantModel.AddField(7, "DisplayName").IsRequired = false;
			quantModel.AddField(8, "DecrId").IsRequired = false;
			quantModel.AddField(9, "Description").IsRequired = false;
			quantModel.AddField(10, "DateModified").IsRequired = false;
			quantModel.AddField(11, "Qualifiers").IsRequired = false;
			quantModel.AddField(12, "TrackStyle").IsRequired = false;

			// In QuantRunPair only QuantPairId is required.
			MetaType quantMappingModel = model.Add(typeof (QuantRunPair), true);
			quantMappingModel.AddField(1, "QuantPairId").IsRequired = true;
			quantMappingModel.AddField(2, "TrackId").IsRequired = false;
			quantMappingModel.AddField(3, "OriginalMapName").IsRequired = false;

			// QuantRunLowResolutionTile uses tags 1 to 5, all optional.
			MetaType quantRunMapScaleRect = model.Add(typeof (QuantRunLowResolutionTile), true);
			quantRunMapScaleRect.AddField(1, "Start").IsRequired = false;
			quantRunMapScaleRect.AddField(2, "End").IsRequired = false;
			quantRunMapScaleRect.AddField(3, "MinValue").IsRequired = false;
			quantRunMapScaleRect.AddField(4, "MaxValue").IsRequired = false;
			quantRunMapScaleRect.AddField(5, "LineCount").IsRequired = false;

			// AnnotAnnotLink requires both annotation ids. Rank sits at tag 4, and tag 3 is
			// unassigned.
			MetaType annotPair = model.Add(typeof (AnnotAnnotLink), true);
			annotPair.AddField(1, "AnnotId1").IsRequired = true;
			annotPair.AddField(2, "AnnotId2").IsRequired = true;
			annotPair.AddField(4, "Rank").IsRequired = false;

			// AnnotAnnotLinkResult requires FromTrackId and ToTrackId, while LinkedAnnots may be
			// absent from a payload.
			MetaType annotPairSet = model.Add(typeof (AnnotAnnotLinkResult), true);
			annotPairSet.AddField(1, "FromTrackId").IsRequired = true;
			annotPairSet.AddField(2, "ToTrackId").IsRequired = true;
			annotPairSet.AddField(3, "LinkedAnnots").IsRequired = false;

			// MarkerAnnotLink requires MarkerId and AnnotId, and LogPvalue is optional.
			MetaType markerAnnotPair = model.Add(typeof (MarkerAnnotLink), true);
			markerAnnotPair.AddField(1, "MarkerId").IsRequired = true;
			markerAnnotPair.AddField(2, "AnnotId").IsRequired = true;
			markerAnnotPair.AddField(3, "LogPvalue").IsRequired = false;

			// In TrackConnectorRibbon only TrackConnectorId is required.
			MetaType conRibbon = model.Add(typeof (TrackConnectorRibbon), true);
			conRibbon.AddField(1, "TrackConnectorId").IsRequired = true;
			conRibbon.AddField(2, "DisplayName").IsRequired = false;
			conRibbon.AddField(3, "FromSpan").IsRequired = false;
			conRibbon.AddField(4, "ToSpan").IsRequired = false;
			conRibbon.AddField(5, "ColorArgb").IsRequired = false;

			// TrackRibbonList requires both track ids, and ToMapId at tag 4 is optional.
			MetaType ribbonList = model.Add(typeof (TrackRibbonList), true);
			ribbonList.AddField(1, "FromTrackId").IsRequired = true;
			ribbonList.AddField(2, "ToTrackId").IsRequired = true;
			ribbonList.AddField(3, "Ribbons").IsRequired = false;
			ribbonList.AddField(4, "ToMapId").IsRequired = false;

			// TrackConnectorRibbonDetails is the type that UpdateTrackConnectorDetails sends and
			// returns. Only its id is required, so FromMap, ToMap and Connector may be missing.
			MetaType connectorDetails = model.Add(typeof (TrackConnectorRibbonDetails), true);
			connectorDetails.AddField(1, "TrackConnectorId").IsRequired = true;
			connectorDetails.AddField(2, "FromMap").IsRequired = false;
			connectorDetails.AddField(3, "ToMap").IsRequired = false;
			connectorDetails.AddField(4, "Connector").IsRequired = false;

			// In TrackConnectorMapDetails only MapId is required.
			MetaType connMapInfo = model.Add(typeof(TrackConnectorMapDetails), true);
			connMapInfo.AddField(1, "MapId").IsRequired = true;
			connMapInfo.AddField(2, "MapSetName").IsRequired = false;
			connMapInfo.AddField(3, "MapName").IsRequired = false;
			connMapInfo.AddField(4, "DistanceUnit").IsRequired = false;
		}
	}
}
