using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Plate {
    /// <summary>
    /// A BLAST HSP with its genome span and identity. PercentIdentity is used for sorting.
    /// </summary>
    public interface IBlastHsp {
        Interval GenomeSpan { get; }
        NumId Id { get; }
        /// <summary>
        /// Gets the per-alignment identity result of the hsp - to facilitate sorting
        /// </summary>
        double PercentIdentity { get; }
    }

    

}
