/*
 * Request contract for running a BLAST search and getting the result as text. It carries the query
 * sequence, the target items, protein flags for the query and the subject, and extra parameters.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using WwwShared.Blast;

namespace EvtaTo.Blast
{
    [Route("/blast/run")]
    [DataContract]
    [Api("Run a blast and get result as text output.")]
    public class RunBlast : IRunBlast
    {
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

        /// <summary>
        /// Uses the shared IRunBlast formatter, so a RunBlast and a RunBlastStream with the same
        /// members give the same text.
        /// </summary>
        public override string ToString()
        {
            return this.FormatString();
        }
    }
}
