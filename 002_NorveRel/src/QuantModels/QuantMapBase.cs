using System.Collections.Generic;

namespace NorveRel.QuantModels {
    /// <summary>
    /// Common base for quantitative maps: holds the comparer used to pick the winning value in a bin
    /// </summary>
    public abstract class QuantMapBase {
        /// <summary>
        /// Decides the winning value in a bin: the value that compares greater wins. The default
        /// comparer makes this the numeric maximum.
        /// </summary>
        public IComparer<double> ValueComparer { get; protected internal set; }

        protected QuantMapBase( IComparer<double> valueComparer = null ) {
            ValueComparer = valueComparer ?? Comparer<double>.Default;
        }
    }
}
