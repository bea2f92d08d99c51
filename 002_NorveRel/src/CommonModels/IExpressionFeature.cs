/*
 * Exposes a feature's id and name with its expression level as a float.
 */
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.CommonModels {
    public interface IExpressionFeature {
        NumId FeatureId { get; }
        float Expression { get; }
        string FeatureName { get; }
    }
}
