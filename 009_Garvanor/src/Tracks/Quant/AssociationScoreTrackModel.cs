/*
 * Wraps an AssociationScoreModel as an interpolated score track that carries a caller-supplied Key
 * and a settable SnpController, and reports its loaded state live from the score model.
 */
using NorveRel.Ngs;
using JetBrains.Annotations;
using Garvanor.Files;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Snp;

namespace Garvanor.Tracks.Quant {
    public class AssociationScoreTrackModel : InterpolatedScoreTrackModel {
        public readonly object Key;

        public SnpController Controller { get; set; }

        /// <summary>
        /// The cast holds because the constructor accepts only an AssociationScoreModel, and the
        /// base sets ScoreModel only there.
        /// </summary>
        public SnpChromModel SnpChromModel { get { return ((AssociationScoreModel) ScoreModel).SnpChromModel; } }
        public AssociationScoreTrackModel([NotNull] AssociationScoreModel scoreModel, object key)
            : base(scoreModel) {
            Key = key;
        }

        public override bool IsLoaded {
            get { return ScoreModel != null && ScoreModel.IsLoaded; }
            // Writes are ignored, including the base constructor's IsLoaded = true, so loaded
            // state always follows ScoreModel.
            set {}
        }
    }
}
