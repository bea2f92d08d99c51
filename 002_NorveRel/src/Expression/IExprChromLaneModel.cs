/*
 * Exposes a chromosome lane's list of gene expression features.
 */
using System.Collections.Generic;


namespace NorveRel.Expression
{
    public interface IExprChromLaneModel
    {
        #region Vars/Props
        IList<GeneExpressionFeature> GeneExpression { get; }
        #endregion
    }
}
