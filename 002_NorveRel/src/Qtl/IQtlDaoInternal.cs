using System.Collections.Generic;

namespace NorveRel.Qtl
{
    /// <summary>
    /// This interface is for restricted access.
    /// It is used by the Workflow system.
    /// <remarks>Please do not use it inside the codebase</remarks>
    /// </summary>
    public interface IQtlDaoInternal : IQtlDao
    {
        /// <summary>
        /// Returns counts of qualifier values.
        /// </summary>
        ICollection<QtlModels.QualifierValueCount> GetQualifierValueCounts();
    }
}
