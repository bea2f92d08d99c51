/*
 * Registers the export-engine web wrappers with a protobuf-net RuntimeTypeModel so that export
 * requests can be serialized. Each interface is mapped to a single wrapper subtype, and each
 * wrapper's properties get numeric field tags by name. The polymorphic column wrappers and row
 * keys are declared as subtypes of their base types. These numbers form the wire contract, so
 * changing or reusing a tag breaks reading of data written with the old numbers.
 */
using Qualara.Db;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export;
using EvtaTo.DnaSequenceCache;
using EvtaTo.Util;
using ProtoBuf.Meta;

namespace EvtaTo.ExportEngine.Web
{
    /// <summary>
    /// Protobuf type model configurator for the export engine.
    /// </summary>
    public class ExportProto : ProtoConfigurator
    {
        #region Public Methods
        #endregion

        #region ProtoConfigurator Implementations

        public override void Configure(RuntimeTypeModel model)
        {
            // Mapping the interface to subtype 1 lets a member typed as IExportRequest be written
            // and read back as ExportRequestWebWrapper.
            model.Add(typeof(IExportRequest), true)
                .AddSubType(1, typeof(ExportRequestWebWrapper));

            MetaType exportRequestWrapper = model.Add(typeof(ExportRequestWebWrapper), true);
            exportRequestWrapper.AddField(1, "StartId");
            exportRequestWrapper.AddField(2, "EndId");
            exportRequestWrapper.AddField(3, "IsStartIdInclusive");
            exportRequestWrapper.AddField(4, "IsEndIdInclusive");
            exportRequestWrapper.AddField(5, "ExportSourceInfo");
            // The Columns setter clears the list and rewraps each column through
            // CreateColumnWrapper, so assigned columns become the typed wrapper subclasses
            // registered below.
            exportRequestWrapper.AddField(6, "Columns");
            exportRequestWrapper.AddField(7, "MaxStringColumnValueLength");

            model.Add(typeof(IExportSourceInfo), true)
                .AddSubType(1, typeof(ExportSourceInfoWebWrapper));
            
            MetaType exportSourceInfoWrapper = model.Add(typeof(ExportSourceInfoWebWrapper), true);
            exportSourceInfoWrapper.AddField(1, "SourceType");
            exportSourceInfoWrapper.AddField(2, "MapSetId");
            exportSourceInfoWrapper.AddField(3, "TrackName");
            exportSourceInfoWrapper.AddField(4, "TrackId");
            exportSourceInfoWrapper.AddField(5, "MapId");
            exportSourceInfoWrapper.AddField(6, "Method");
            exportSourceInfoWrapper.AddField(7, "MapRegion");
            // The two typed identifier properties are views over one shared IdentifierList, and
            // their setters append to it.
            exportSourceInfoWrapper.AddField(8, "NumIdIdentifiers");
            exportSourceInfoWrapper.AddField(9, "StringIdentifiers");

            model.Add(typeof(IExportDataColumn), true)
                .AddSubType(1, typeof(ExportDataColumnWrapper));

            MetaType exportDataColumnWrapperType = model.Add(typeof(ExportDataColumnWrapper), true);
            exportDataColumnWrapperType.AddField(1, "SupportsParameters");
            exportDataColumnWrapperType.AddField(2, "Name");
            exportDataColumnWrapperType.AddField(3, "DisplayName");
            exportDataColumnWrapperType.AddField(4, "ValueType");
            exportDataColumnWrapperType.AddField(5, "Category");
            exportDataColumnWrapperType.AddField(6, "CompressionMethod");
            exportDataColumnWrapperType.AddField(7, "TestDistinct");
            exportDataColumnWrapperType.AddField(8, "IsMappingColumn");
            // Field tags and subtype tags share one number space within a type, so the subtypes
            // start at 9 after fields 1 to 8. CreateColumnWrapper decides which subtype an
            // instance is by its parameter type.
            exportDataColumnWrapperType.AddSubType(9, typeof(ExportDataColumnWrapperBool));
            exportDataColumnWrapperType.AddSubType(10, typeof(ExportDataColumnWrapperDouble));
            exportDataColumnWrapperType.AddSubType(11, typeof(ExportDataColumnWrapperInt));
            exportDataColumnWrapperType.AddSubType(12, typeof(ExportDataColumnWrapperNumId));
            exportDataColumnWrapperType.AddSubType(13, typeof(ExportDataColumnWrapperString));

            // Each subtype is its own nested message, so its single parameter property can reuse
            // tag 1.
            model.Add(typeof(ExportDataColumnWrapperBool), true)
                .AddField(1, "BoolParameters");
            model.Add(typeof(ExportDataColumnWrapperDouble), true)
                .AddField(1, "DoubleParameters");
            model.Add(typeof(ExportDataColumnWrapperInt), true)
                .AddField(1, "IntParameters");
            model.Add(typeof(ExportDataColumnWrapperNumId), true)
                .AddField(1, "NumIdParameters");
            model.Add(typeof(ExportDataColumnWrapperString), true)
                .AddField(1, "StringParameters");

            // Row keys form a two-level hierarchy. The base has fields 1 and 2 and subtypes from
            // tag 3, and TwoColumnExportRowKey has subtypes of its own.
            MetaType rowKeyType = model.Add(typeof(CompositeExportRowKey), true);
            rowKeyType.AddField(1, "NumberOfKeys");
            rowKeyType.AddField(2, "ObjectId");
            rowKeyType.AddSubType(3, typeof(AnnotExportRowKey));
            rowKeyType.AddSubType(4, typeof(TwoColumnExportRowKey));
            rowKeyType.AddSubType(5, typeof(ScaffoldExportRowKey));

            MetaType annotRowKeyType = model.Add(typeof(AnnotExportRowKey), true);
            annotRowKeyType.AddField(1, "GenomeDnaId");
            annotRowKeyType.AddField(2, "Left");
            annotRowKeyType.AddField(3, "AnnotId");

            MetaType twoColumnRowKeyType = model.Add(typeof(TwoColumnExportRowKey), true);
            twoColumnRowKeyType.AddField(1, "Key1");
            twoColumnRowKeyType.AddField(2, "Key2");
            twoColumnRowKeyType.AddSubType(3, typeof(MarkerExportRowKey));
            twoColumnRowKeyType.AddSubType(4, typeof(QtlExportRowKey));

            model.Add(typeof(MarkerExportRowKey), true);
            model.Add(typeof(QtlExportRowKey), true);
            
            MetaType scaffoldRowKeyType = model.Add(typeof(ScaffoldExportRowKey), true);
            scaffoldRowKeyType.AddField(1, "ScaffoldMappingId");
        }

        #endregion
    }
}
