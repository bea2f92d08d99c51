/*
 * Base for quant lanes keyed by a DNA library id within a genome DNA. It keeps an optional display
 * colour that raises ColorChanged only on real changes. Load fills the low-res heat map lazily
 * from the subclass's LoadLowResCoverage. Range loading returns a per-instance token and merge
 * does nothing.
 */
using System;
using System.Drawing;
using System.Globalization;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.QuantModels;

namespace Garvanor.Tracks.Quant {
    public abstract class QuantLaneModel: TrackModel, IQuantLaneModel {
        private System.Nullable<Color> color;
        /// <summary>
        /// The token is per instance, so each lane returns its own sentinel from LoadNucRange.
        /// </summary>
        private readonly object TOKEN = new object();

        public NumId LaneId { get; private set; }
        public NumId GenomeDnaId { get; private set; }
        public System.Nullable<Color> Color {
            get { return color; }
            set {
                if (!Equals(color, value)) {
                    color = value;
                    OnColorChanged();
                }
            }
        }

        public event EventHandler ColorChanged;

        public virtual LowResQuantModel LowResHeatMap { get; protected internal set; }

        public QuantLaneModel(NumId genomeDnaId, NumId dnaLibraryId, string name) {
            Name = name;
            GenomeDnaId = genomeDnaId;
            LaneId = dnaLibraryId;
            // The field already defaults to null, so this assignment raises no ColorChanged.
            Color = null;
        }

        public virtual bool Load() {
            lock (SyncRoot) {
                // Checked under SyncRoot so concurrent Load calls fetch only once. If the loader
                // returns null, the next Load tries again.
                if (LowResHeatMap == null) LowResHeatMap = LoadLowResCoverage();
            }
            return true;
        }

        protected abstract LowResQuantModel LoadLowResCoverage();

        public object LoadNucRange(Interval nucRange) {
            return TOKEN;
        }

        public void MergeNucRange(Interval nucRange, object loadedData) {
        }

        public virtual string FormatMagnitude(double magnitude) {
            // The invariant culture keeps output the same across locales: 1234.5 always prints as
            // "1234.5".
            return magnitude.ToString(CultureInfo.InvariantCulture);
        }

        protected virtual void OnColorChanged() {
            var handler = ColorChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
