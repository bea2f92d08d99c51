/*
 * Registers the shown interval, sequence and point types with a protobuf-net runtime model, giving
 * each named member an explicit field number. Every field is optional, and numbering restarts at 1
 * for each type, since protobuf field numbers are scoped to their message. Interval, IntervalF and
 * IntervalD share the same Start, End, Name layout, and Protein and Dna share Name and SeqBuf.
 */
using EvvoLia.Annotation;
using EvvoLia.Sequence;
using Qualara.Common;
using EvtaTo.Util;
using JetBrains.Annotations;
using ProtoBuf.Meta;

namespace EvtaTo.Common
{
    /// <summary>
    /// Tells JetBrains code analysis not to flag the class as unused when it has no direct
    /// references.
    /// </summary>
    [UsedImplicitly]
    public class CommonProto : ProtoConfigurator
    {
        public override void Configure(RuntimeTypeModel model)
        {
            var geneCoordsMetaType = model.Add(typeof(GeneCoords), true);
            // Each string must match a member of GeneCoords exactly as spelled here, in this
            // lowercase form. Renaming the member without updating the string breaks the mapping.
            geneCoordsMetaType.AddField(1, "exons").IsRequired = false;
            geneCoordsMetaType.AddField(2, "span").IsRequired = false;
            geneCoordsMetaType.AddField(3, "geneNo").IsRequired = false;
            geneCoordsMetaType.AddField(4, "gdna").IsRequired = false;
            geneCoordsMetaType.AddField(5, "method").IsRequired = false;
            var exonMetaType = model.Add(typeof(Exon), true);
            exonMetaType.AddField(1, "Start").IsRequired = false;
            exonMetaType.AddField(2, "End").IsRequired = false;
            exonMetaType.AddField(3, "Name").IsRequired = false;

            var intervalMetaType = model.Add(typeof(Interval), true);
            intervalMetaType.AddField(1, "Start").IsRequired = false;
            intervalMetaType.AddField(2, "End").IsRequired = false;
            intervalMetaType.AddField(3, "Name").IsRequired = false;
            var intervalFMetaType = model.Add(typeof(IntervalF), true);
            intervalFMetaType.AddField(1, "Start").IsRequired = false;
            intervalFMetaType.AddField(2, "End").IsRequired = false;
            intervalFMetaType.AddField(3, "Name").IsRequired = false;
            var intervalDMetaType = model.Add(typeof(IntervalD), true);
            intervalDMetaType.AddField(1, "Start").IsRequired = false;
            intervalDMetaType.AddField(2, "End").IsRequired = false;
            intervalDMetaType.AddField(3, "Name").IsRequired = false;

            var proteinMetaType = model.Add(typeof(Protein), true);
            proteinMetaType.AddField(1, "Name").IsRequired = false;
            proteinMetaType.AddField(2, "SeqBuf").IsRequired = false;
            var dnaMetaType = model.Add(typeof(Dna), true);
            dnaMetaType.AddField(1, "Name").IsRequired = false;
            dnaMetaType.AddField(2, "SeqBuf").IsRequired = false;

            // System.Drawing.Point is mapped by its X and Y members, so the type needs no
            // serialization attributes of its own.
            var pointMetaType = model.Add(typeof(System.Drawing.Point), true);
            pointMetaType.AddField(1, "X").IsRequired = false;
            pointMetaType.AddField(2, "Y").IsRequired = false;
        }
    }
}
