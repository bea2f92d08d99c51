/*
 * Describes the inputs of a BLAST run: the query sequence, per-item requests, whether query and
 * subject are protein, and extra parameters as free text.
 */
using System.Collections.Generic;
using System.Web;
using EvtaTo.NCBI;
using EvtaTo.Rest;
using JetBrains.Annotations;
using ServiceStack;
using WwwShared.Blast;

namespace EvtaTo.Blast
{
    public interface IRunBlast
    {
        string Sequence { get; set; }
        IList<BlastRequestItem> RequestItems { get; set; }
        bool SequenceIsProtein { get; set; }
        bool SubjectIsProtein { get; set; }
        string AdditionalParams { get; set; }
    }
}
