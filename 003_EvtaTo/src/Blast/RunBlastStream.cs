/*
 * Request contract for a BLAST run whose reply is a text stream split into segments rather than a
 * response object. Its members match RunBlast.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using WwwShared.Blast;

namespace EvtaTo.Blast
{
    [Route("/blast/stream")]
    [DataContract]
    [Api("Run a blast and get result as a stream.")]
    public class RunBlastStream : IRunBlast
    {
        /// <summary>
        /// WebWwwBlastDao reads the stream line by line and ends a segment at a line equal to this
        /// value. It expects the BLAST text, then the console output, then the exit code.
        /// </summary>
        public const string SEPARATOR = "^^^^^^^^";

        [DataMember(Order = 1)]
        public string Sequence { get; set; }

        [DataMember(Order = 2)]
        public IList<BlastRequestItem> RequestItems { get; set; }

        [DataMember(Order = 3)]
        public bool SequenceIsProtein { get; set; }

        [DataMember(Order = 4)]
        public bool SubjectIsProtein { get; set; }

        [DataMember(Order = 5)]
        public string AdditionalParams { get; set; }

        public override string ToString()
        {
            return this.FormatString();
        }
    }
}
