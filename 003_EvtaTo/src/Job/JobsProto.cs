/*
 * Registers the Job type with a protobuf-net runtime model under fixed field numbers 1 to 10, of
 * which only JobId is required.
 */
using EvtaTo.Util;
using ProtoBuf.Meta;

namespace EvtaTo.Job {

	public class JobsProto: ProtoConfigurator {

		public override void Configure(RuntimeTypeModel model) {
			var job = model.Add(typeof(Qualara.Threading.Job.Job), true);
			// Field numbers form the wire format, so renumbering breaks reading data serialized
			// earlier.
			job.AddField(1, "JobId").IsRequired = true;
			job.AddField(2, "DisplayName").IsRequired = false;
			job.AddField(3, "Status").IsRequired = false;
			job.AddField(4, "Comment").IsRequired = false;
			job.AddField(5, "Message").IsRequired = false;
			job.AddField(6, "Progress").IsRequired = false;
			job.AddField(7, "CreationTime").IsRequired = false;
			job.AddField(8, "StartTime").IsRequired = false;
			job.AddField(9, "PingTime").IsRequired = false;
			job.AddField(10, "EndTime").IsRequired = false;
		}
	}
}
