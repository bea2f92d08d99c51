/*
 * Score model holding sparse sorted float scores and a normalisation scale. It can return the
 * scores within a region, build a name, and be cleared, with IsLoaded recording whether it is
 * loaded.
 */
using System.Collections.Generic;
using Qualara.Collections.Generic;
using NorveRel.QuantModels;
using JetBrains.Annotations;
using Qualara.Common;
using NorveRel.CommonModels;

namespace NorveRel.SnpModels
{
    public interface IInterpolatedScoreModel
    {
        SparseSortedList<float> Scores { get; }

        /// <summary>
        /// Returns position and score pairs that fall inside the given region.
        /// </summary>
        IEnumerable<KeyValuePair<int, float>> GetScoresInRegion(Interval region);

        NormScale Scale { get; }

        string BuildName();

        bool IsLoaded { get; set; }

        void Clear();
    }
}
