/*
 * A track over an IInterpolatedScoreModel. It takes its name from the model's BuildName, counts as
 * loaded from construction, and passes scale and region-score queries straight to the model.
 */
using System.Collections.Generic;
using Qualara.Common;
using NorveRel.QuantModels;
using JetBrains.Annotations;
using Garvanor.Files;
using NorveRel.SnpModels;

namespace Garvanor.Tracks.Quant {
    public class InterpolatedScoreTrackModel : TrackModel {
        public IInterpolatedScoreModel ScoreModel { get; private set; }

        public InterpolatedScoreTrackModel([NotNull] IInterpolatedScoreModel scoreModel)  {
            ScoreModel = scoreModel;
            Name = ScoreModel.BuildName();
            IsLoaded = true;
        }

        public NormScale Scale { get { return ScoreModel.Scale; } }

        public IEnumerable<KeyValuePair<int,float>> GetScores(int @from, int to) {
            // Returns null rather than throwing when no score model is set, and wraps the bounds
            // in an Interval for the query.
            return ScoreModel == null ? null : ScoreModel.GetScoresInRegion(new Interval(from, to));
        }

        /// <summary>
        /// External file changes are ignored.
        /// </summary>
        public override void HandleExternalFileChanged(object sender, FileRecordEventArgs e)
        {
        }
    }
}
