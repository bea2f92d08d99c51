/*
 * Presents an ExprChromModel as a quant track. Its lane models become the track's lanes, a
 * synthetic black lane named "Max" serves as the combo lane, and an ExpressionTileProvider for the
 * genome DNA id supplies tiles. The adapter counts as loaded from construction, and Load only
 * calls FillMeanStd under the expression model's own lock. LoadChromosomeScale folds every
 * expression value of every lane into one peak scale. Combo updates pass the isComboMax flag on to
 * DoUpdateComboModel.
 */
using System.Collections.Generic;
using System.Linq;
using static NorveRel.CommonModels.Maps;
using NorveRel.Expression;
using EvvoLia;
using Qualara.Common;
using NorveRel.Highlight;
using NorveRel.QuantModels;
using Qualara.Db;
using Garvanor.Tiles.Quant;
using Garvanor.Tracks.Quant;

namespace Garvanor.Tracks {
    public class ExprChromModelAdapter : QuantTrackModel {
        public ExprChromModel ExprChromModel { get; private set; }
        /// <summary>
        /// Read from ExprChromModel on every access, so changes to its lanes show through here.
        /// </summary>
        public IEnumerable<IExprChromLaneModel> ExprChromLaneModels { get { return ExprChromModel.LaneModels; } }

        private readonly bool isComboMax; 

        /// <summary>
        /// Builds a new list on each get, and the setter ignores assignments, so the lanes always
        /// mirror ExprChromModel.
        /// </summary>
        public override IList<IQuantLaneModel> LaneModels {
            get { return ExprChromLaneModels.Cast<IQuantLaneModel>().ToList(); }
            protected set { }
        }

        public ExprChromModelAdapter(MapModel mapModel, ExprChromModel exprChromModel, bool isComboMax = true) : base(mapModel, exprChromModel.Name) {
            displayMode = NorveRel.CommonModels.DisplayMode.BARS;
            this.isComboMax = isComboMax;
            ExprChromModel = exprChromModel;
            ComboModel = new SynthExpressionLaneModel(exprChromModel.GenomeDnaId, "Max");
            TileProvider = new ExpressionTileProvider(exprChromModel.GenomeDnaId, 250000);
            IsLoaded = true;
        }

        public ExprChromModelAdapter(ExprChromModel exprChromModel) : this(null, exprChromModel) { }

        public override bool Load() {
            lock (ExprChromModel.SyncRoot) {
                ExprChromModel.FillMeanStd();
            }
            return true;
        }

        public override void LoadChromosomeScale() {
            lock (SyncRoot) {
                if (LaneModels == null) return;
                // Lanes without GeneExpression are skipped, and the result replaces
                // ChromosomePeakScale under SyncRoot.
                var scale = new NormScale(0.0f, 0.0f);
                // Update scale values based on peak scale
                foreach (var laneModel in ExprChromLaneModels) {
                    if (laneModel.GeneExpression == null) continue;
                    foreach (var exprLoc in laneModel.GeneExpression) {
                        scale.Update(exprLoc.ExpressionValue);
                    }
                }
                ChromosomePeakScale = scale;
            }
        }

        protected override void UpdateComboModel(Interval nucRange, QuantTrackModel.QuantNucRangeResult result) {
            // isComboMax defaults to true in the constructor; it is passed unchanged to the float
            // combo update.
            DoUpdateComboModel<float>(nucRange, result, isComboMax);
        }
    }

    /// <summary>
    /// A lane with no data of its own: it gets UNKNOWN_ID as its second id and a black color.
    /// </summary>
    public class SynthExpressionLaneModel : QuantLaneModel {
        public SynthExpressionLaneModel(NumId genomeDnaId, string name) : base(genomeDnaId, BioConstants.UNKNOWN_ID, name) {
            Color = System.Drawing.Color.Black;
        }

        /// <summary>
        /// Returns null, so this lane supplies no low-resolution coverage.
        /// </summary>
        protected override LowResQuantModel LoadLowResCoverage() {
            return null;
        }
    }
}
