/*
 * Registers the protobuf-net wire layout for the SNP, genotype, contig, tile, coverage and score
 * model types that the SNP endpoints return. Configure receives a RuntimeTypeModel and, for each
 * type in turn, adds it to the model and maps named members to fixed field numbers, so both ends
 * of a proto connection must agree on those numbers. Types reached during serialization that are
 * not listed here are added on demand because AutoAddMissingTypes is set.
 */
using NorveRel.CommonModels;
using NorveRel.QuantModels;
using NorveRel.SnpModels;
using EvtaTo.Util;
using ProtoBuf.Meta;

namespace EvtaTo.SnpModels
{
    /// <summary>For http/json format, everything is encoded as usual - byte arrays are base-64 strings,
    /// BitVectorAPs are encoded as described in the comment to <see cref="BitArrayConverter"/>.
    /// For http/proto format, every field must be preceded by a number. In addition, byte[] still go through
    /// the Base64Stream.</summary>
    public class SnpModelsProto : ProtoConfigurator
    {
        public override void Configure(RuntimeTypeModel model)
        {
            model.AutoAddMissingTypes = true;
            // AllowParseableTypes lets protobuf-net write a type that has a static Parse method as
            // its ToString text, and read it back through Parse.
            model.AllowParseableTypes = true;

            // Passing true applies protobuf-net's default behaviour, so attributes on the type are
            // still read alongside the fields added here.
            MetaType origType = model.Add(typeof(Origin), true);
            origType.AddField(1, "OriginKey").IsRequired = false;
            origType.AddField(2, "OriginName").IsRequired = false;

            MetaType ms = model.Add(typeof(NgsMapSet), true);
            // IsRequired = true makes protobuf-net write the member even when it holds its default
            // value, so an Id of 0 still appears on the wire.
            ms.AddField(1, "Id").IsRequired = true;
            ms.AddField(2, "Name").IsRequired = true;

            MetaType gt = model.Add(typeof(GenotypeItem), true);
            gt.AddField(1, "Id").IsRequired = true;
            gt.AddField(2, "Name").IsRequired = true;
            gt.AddField(3, "Count").IsRequired = false;
            gt.AddField(4, "Description").IsRequired = false;
            gt.AddField(5, "Qualifiers").IsRequired = false;
            gt.AddField(6, "OriginId").IsRequired = false;

            MetaType contig = model.Add(typeof(NgsBaseChromModel), true);
            contig.AddField(1, "Name").IsRequired = false;
            contig.AddField(2, "GenomeDnaId").IsRequired = true;
            contig.AddField(3, "MapId").IsRequired = true;
            contig.AddField(4, "Length").IsRequired = true;
            contig.AddField(5, "OrderNo").IsRequired = false;

            // This grid type is registered alongside FieldTree, which FetchGenotypesResult carries
            // in field 4, so the whole field tree can travel in the genotype result.
            MetaType field = model.Add(typeof (Qualara.GUI.QuickSearchGrid.FieldNode), true);
            field.AddField(1, "NodeId").IsRequired = true;
            field.AddField(2, "ParentId").IsRequired = false;
            field.AddField(3, "FieldName").IsRequired = false;
            field.AddField(4, "NodeLabel").IsRequired = false;

            MetaType fieldTree = model.Add(typeof(Qualara.GUI.QuickSearchGrid.FieldTree), true);
            fieldTree.AddField(1, "Nodes").IsRequired = false;

            MetaType resp = model.Add(typeof(FetchGenotypesResult), true);
            resp.AddField(1, "MapSetId").IsRequired = true;
            resp.AddField(2, "Genotypes").IsRequired = false;
            resp.AddField(3, "Chromosomes").IsRequired = false;
            resp.AddField(4, "FieldTree").IsRequired = false;
            resp.AddField(5, "LongestGenotypeNames").IsRequired = false;

            MetaType tile = model.Add(typeof(SnpTile), true);
            // Field numbers are the wire tags; renumbering or reusing one, such as moving Pos off
            // 1, would make existing peers read data into the wrong member.
            tile.AddField(1, "Pos").IsRequired = true;
            tile.AddField(2, "GenomeDnaId").IsRequired = true;
            tile.AddField(3, "DnaLibraryId").IsRequired = true;
            tile.AddField(4, "MemoryBlock").IsRequired = false;
            tile.AddField(5, "SnpCount").IsRequired = false;
            tile.AddField(6, "PloidFormat").IsRequired = true;
            tile.AddField(7, "IsHighRes").IsRequired = true;
            tile.AddField(8, "HeadMemoryBlock").IsRequired = false;
            tile.AddField(9, "UsingNewVcfTileCodec").IsRequired = true;

            MetaType snpModel = model.Add(typeof(LowResSnpModel), true);
            // No IsRequired is set here, so Tiles keeps the default of not required.
            snpModel.AddField(1, "Tiles");
            snpModel.AddField(2, "IsHighRes").IsRequired = false;

            MetaType sumMaxBin = model.Add (typeof (SumMaxBin), true);
            sumMaxBin.AddField (1, "Sum").IsRequired = true;
            sumMaxBin.AddField (2, "Max").IsRequired = true;

            MetaType sumMaxBinF = model.Add (typeof (SumMaxBinF), true);
            sumMaxBinF.AddField (1, "Sum").IsRequired = true;
            sumMaxBinF.AddField (2, "Max").IsRequired = true;

            // Added with false, unlike every other type here, so default behaviour is not applied
            // and only the four fields listed below are mapped.
            MetaType cov = model.Add(typeof(LowResCoverageModel), false);
            cov.AddField(1, "Bins");
            cov.AddField(2, "BinSizeNucs").IsRequired = false;
            cov.AddField(3, "MaxBin").IsRequired = false;
            cov.AddField(4, "DnaLibraryId").IsRequired = false;

            // The two loaded flags are not required, so when they are false protobuf-net leaves
            // them off the wire and the reader sees the default false.
            MetaType ltr = model.Add (typeof (LoadTilesResult), true);
            ltr.AddField (1, "LowResTiles").IsRequired = false;
            ltr.AddField (2, "LowResCoverage").IsRequired = false;
            ltr.AddField (3, "SnpTilesLoaded").IsRequired = false;
            ltr.AddField (4, "CoverageLoaded").IsRequired = false;

            MetaType s = model.Add (typeof (NormScale), true);
            s.AddField (1, "Min").IsRequired = true;
            s.AddField (2, "Max").IsRequired = true;

            MetaType res = model.Add (typeof (LoadScoresResult), true);
            res.AddField (1, "Scale").IsRequired = false;
            res.AddField (2, "Scores").IsRequired = false;
            res.AddField (3, "IsQualitative").IsRequired = false;

            MetaType qi = model.Add (typeof (QualifierInfo), true);
            qi.AddField (1, "Name").IsRequired = false;
            qi.AddField (2, "Label").IsRequired = false;
            qi.AddField (3, "IsVisible").IsRequired = false;
            qi.AddField (4, "DataType").IsRequired = false;
            qi.AddField (5, "ValueFormat").IsRequired = false;
            qi.AddField (6, "IsShownFirst").IsRequired = false;
        }
    }
}
