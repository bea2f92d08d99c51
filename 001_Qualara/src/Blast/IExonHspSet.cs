using System.Collections.Generic;

namespace Qualara.Blast
{
    public interface IExonHspSet<T>
        where T : IExonHsp
    {
        string CdnaName { get; }

        /// <summary>
        /// The length of the first cDNA, whichever of query or subject it is.
        /// </summary>
        int CdnaSeqLength { get; }            // this informs the length of the first cDNA (either query or subject)

        IList<T> Hsps { get; }
    }
}
