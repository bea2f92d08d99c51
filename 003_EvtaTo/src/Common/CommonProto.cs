using EvvoLia.Annotation;
using EvvoLia.Sequence;
using Qualara.Common;
using EvtaTo.Util;
using JetBrains.Annotations;
using ProtoBuf.Meta;

namespace EvtaTo.Common
{
    /// <summary>
    /// Found by reflection rather than referenced directly, so the attribute keeps the class from
    /// being reported as unused.
    /// </summary>
    [UsedImplicitly]
    public class CommonProto : ProtoConfigurator
    {
        /// <summary>
        /// Field numbers are the wire identity of each member; renumbering or reusing one breaks
        /// data already serialized with this model.
        /// </summary>
        public override void Configure(RuntimeTypeModel model)
        {
            // Members are named as strings, so a rename on the type only fails when the model is
            // built or used, not at compile time.
            var metaType = model.Add(typeof(GeneCoords), true);
            metaType.AddField(1, "exons").IsRequired = false;
            metaType.AddField(2, "span").IsRequired = false;
            metaType.AddField(3, "geneNo").IsRequired = false;
            metaType.AddField(4, "gdna").IsRequired = false;
            metaType.AddField(5, "method").IsRequired = false;
            var metaType1 = model.Add(typeof(Exon), true);
            metaType1.AddField(1, "Start").IsRequired = false;
            metaType1.AddField(2, "End").IsRequired = false;
            metaType1.AddField(3, "Name").IsRequired = false;

            // The three interval types share one field layout (Start=1, End=2, Name=3), as Exon
            // does.
            var metaType2 = model.Add(typeof(Interval), true);
            metaType2.AddField(1, "Start").IsRequired = false;
            metaType2.AddField(2, "End").IsRequired = false;
            metaType2.AddField(3, "Name").IsRequired = false;
            var metaType3 = model.Add(typeof(IntervalF), true);
            metaType3.AddField(1, "Start").IsRequired = false;
            metaType3.AddField(2, "End").IsRequired = false;
            metaType3.AddField(3, "Name").IsRequired = false;
            var metaType4 = model.Add(typeof(IntervalD), true);
            metaType4.AddField(1, "Start").IsRequired = false;
            metaType4.AddField(2, "End").IsRequired = false;
            metaType4.AddField(3, "Name").IsRequired = false;

            // Protein and Dna share one layout: Name is field 1 and the sequence buffer is field
            // 2.
            var metaType6 = model.Add(typeof(Protein), true);
            metaType6.AddField(1, "Name").IsRequired = false;
            metaType6.AddField(2, "SeqBuf").IsRequired = false;
            var metaType8 = model.Add(typeof(Dna), true);
            metaType8.AddField(1, "Name").IsRequired = false;
            metaType8.AddField(2, "SeqBuf").IsRequired = false;

            // Point is registered here so types holding one can be serialized through this model.
            var metaType10 = model.Add(typeof(System.Drawing.Point), true);
            metaType10.AddField(1, "X").IsRequired = false;
            metaType10.AddField(2, "Y").IsRequired = false;
        }
    }
}
