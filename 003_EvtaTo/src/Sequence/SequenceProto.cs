/*
 * Registers protobuf-net contracts for the sequence model types on a RuntimeTypeModel, giving each
 * member name a fixed field tag. The tags define the wire format, so both ends must agree on them.
 * Renumbering or reordering fields would make existing data decode into the wrong members. Every
 * field is registered as optional.
 */
using NorveRel.Sequence;
using NorveRel.CommonModels;
using ProtoBuf.Meta;

namespace EvtaTo.Sequence
{
    public class SequenceProto : Util.ProtoConfigurator
    {
        public override void Configure(RuntimeTypeModel model)
        {
            // Types reached through these members but not registered here are added to the model
            // automatically when first seen.
            model.AutoAddMissingTypes = true;
            // Lets protobuf-net handle types that have a static Parse method and ToString by
            // sending them as strings.
            model.AllowParseableTypes = true;
            {
                // The second argument applies protobuf-net's default behaviour to the type before
                // the explicit fields below are added.
                MetaType metaType = model.Add(typeof(SequenceStorageConfig), true);
                // Fields marked as not required are omitted from the output when unset, and decode
                // fine when absent.
                metaType.AddField(1, "StorageId").IsRequired = false;
                metaType.AddField(2, "StorageType").IsRequired = false;
                metaType.AddField(3, "ConfigValue").IsRequired = false;
                metaType.AddField(4, "Priority").IsRequired = false;
            }
            {
                MetaType metaType = model.Add(typeof(SequenceMetadata), true);
                metaType.AddField(1, "GenomeDnaId").IsRequired = false;
                metaType.AddField(2, "OrganismId").IsRequired = false;
                metaType.AddField(3, "SequenceLength").IsRequired = false;
                metaType.AddField(4, "AccessionNo").IsRequired = false;
                metaType.AddField(5, "ChromosomeId").IsRequired = false;
                metaType.AddField(6, "Description").IsRequired = false;
                metaType.AddField(7, "RunId").IsRequired = false;
                metaType.AddField(8, "SourceId").IsRequired = false;
                metaType.AddField(9, "VersionNo").IsRequired = false;
                metaType.AddField(10, "StorageConfig").IsRequired = false;
            }
            // The counter is shared across the next two types. GcHistogram takes tags 1 through 6,
            // and GcHistogramWithIds continues at 7, 8 and 9. Adding a field to GcHistogram would
            // therefore shift every tag in GcHistogramWithIds.
            int i = 1;
            {
                MetaType metaType = model.Add(typeof(GcHistogram), true);
                metaType.AddField(i++, "Histogram").IsRequired = false;
                metaType.AddField(i++, "MapLength").IsRequired = false;
                metaType.AddField(i++, "MapStart").IsRequired = false;
                metaType.AddField(i++, "PolyNPercentage").IsRequired = false;
                metaType.AddField(i++, "Step").IsRequired = false;
                metaType.AddField(i++, "TotalNCount").IsRequired = false;
            }
            {
                MetaType metaType = model.Add(typeof(GcHistogramWithIds), true);
                metaType.AddField(i++, "GenomeDnaId").IsRequired = false;
                metaType.AddField(i++, "MapId").IsRequired = false;
                metaType.AddField(i++, "Histogram").IsRequired = false;
            }
        }
    }
}
