/*
 * Represents one expression sample as a quant lane on a chromosome. Load fetches that sample's
 * gene expression features for the parent model's genome DNA through an IExpressionDao resolved
 * from Hades at construction. FillZScore can then standardise each feature against the parent's
 * per-transcript mean and standard deviation. Range loading returns a fixed token and merge or
 * discard do nothing, so all data lives in GeneExpression, which Load replaces as a whole. The
 * lane has no low-res heat map.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Qualara.Common;
using Qualara.Db;
using Qualara.Statistics;
using NorveRel.Expression;
using NorveRel.QuantModels;
using JetBrains.Annotations;
using Garvanor.IoC;
using Math = System.Math;

namespace Garvanor.Tracks.Quant {
    public class ExprChromLaneModel: TrackModel, IQuantLaneModel, IExprChromLaneModel {
        private static readonly object TOKEN = "token";
        private readonly ExprChromModel parentExprChromModel;
        
        /// <summary>
        /// Set on the first FillZScore call and never cleared, so later calls do nothing. This
        /// holds even after Load replaces GeneExpression.
        /// </summary>
        private bool haveZScore;

        public NumId GenomeDnaId { get { return parentExprChromModel.GenomeDnaId; } }
        public int MapLength { get { return parentExprChromModel.Length; } }
        public IList<GeneExpressionFeature> GeneExpression { get; private set; }

        private System.Nullable<Color> color;
        public System.Nullable<Color> Color {
            get { return color; }
            set {
                // Equals compares the nullable colours by value, so ColorChanged fires only on a
                // real change, including to or from null.
                if (!Equals(color, value)) {
                    color = value;
                    OnColorChanged();
                }
            }
        }

        public event EventHandler ColorChanged;
        public SampleItem SampleItem { get; private set; }
        public NumId SampleId { get { return SampleItem.SampleId; } }
        public IExpressionDao ExprDao { get; set; }

        public ExprChromLaneModel([NotNull] ExprChromModel parentExprChromModel, [NotNull] SampleItem sampleItem) {
            this.parentExprChromModel = parentExprChromModel;
            Name = sampleItem.SampleName;
            SampleItem = sampleItem;
            haveZScore = false;
            GeneExpression = new List<GeneExpressionFeature>();
            // Resolved once here; assign ExprDao to use another source before calling Load.
            ExprDao = Hades.Get<IExpressionDao>();
        }

        public bool Load() {
            // Replaces the list outright, so features from an earlier load are dropped.
            GeneExpression = ExprDao.LoadExpressionForSample(SampleId, GenomeDnaId);
            return true;
        }

        public virtual object LoadNucRange(Interval nucRange) {
            return TOKEN;
        }

        public virtual void MergeNucRange(Interval nucRange, object loadedData) {}

        /// <summary>
        /// Worked case: value 5, mean 3, stdev 0.5 gives z = 4. Transcripts missing from
        /// AnnotMeanStd keep their current ZScore.
        /// </summary>
        public void FillZScore() {
            if (haveZScore) return;
            // The flag is raised before the loop, so an exception part-way through is not retried
            // on a later call.
            haveZScore = true;
            foreach (var geneExpressionFeature in GeneExpression) {
                MeanStdPair<float> meanStd;
                if (parentExprChromModel.AnnotMeanStd.TryGetValue(geneExpressionFeature.TranscriptId, out meanStd)) {
                    if (Math.Abs(meanStd.StDev - 0) > 0.0001f) {
                        geneExpressionFeature.ZScore = (geneExpressionFeature.ExpressionValue - meanStd.Mean)/meanStd.StDev;
                    } else {
                        // A standard deviation within 0.0001 of zero would blow up the division.
                        // The score becomes +100 above the mean, -100 below it, and 0 when the
                        // value equals the mean.
                        geneExpressionFeature.ZScore = Math.Sign(geneExpressionFeature.ExpressionValue - meanStd.Mean)*100;
                    }
                }
            }
        }

        /// <summary>
        /// The sample id doubles as the lane id.
        /// </summary>
        public NumId LaneId { get { return SampleId; } }
        public LowResQuantModel LowResHeatMap { get { return null; } }
        public override void DiscardNucRange(Interval nucRange) {
        }

        public string FormatMagnitude(double magnitude) {
            // Keeps at most three decimals: 3.14159 gives "3.142", 0.5 gives ".5", and 0 gives an
            // empty string.
            return magnitude.ToString("##.###");
        }

        protected virtual void OnColorChanged() {
            var handler = ColorChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
