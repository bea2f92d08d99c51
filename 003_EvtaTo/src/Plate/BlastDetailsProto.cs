/*
 * Registers BlastHitDetails and BlastHitInfo with a protobuf-net RuntimeTypeModel and binds each
 * named member to a fixed wire field number.
 */
using JetBrains.Annotations;
using NorveRel.Plate;
using ProtoBuf.Meta;

namespace EvtaTo.Plate {
    [UsedImplicitly]
    public class BlastDetailsProto : EvtaTo.Util.ProtoConfigurator {
        public override void Configure(RuntimeTypeModel model) {
            var mo = model.Add(typeof(BlastHitDetails), true);
            mo.AddField(1, "BlastRun");
            mo.AddField(2, "MapSetId");
            mo.AddField(3, "AlignedSequence");
            // The field numbers identify the data on the wire, so renumbering or reusing one
            // breaks data that was written with the old layout. Fields 4 to 7 are not required.
            mo.AddField(4, "AlignedSequenceText").IsRequired = false;
            mo.AddField(5, "AlignedSequenceQualifiers").IsRequired = false;
            mo.AddField(6, "Hits").IsRequired = false;
            mo.AddField(7, "CompressedHspAlignments").IsRequired = false;

            mo = model.Add(typeof(BlastHitInfo), true);
            mo.AddField(1, "MapGridViewItem");
            mo.AddField(2, "Hits");
        }
    }
}
