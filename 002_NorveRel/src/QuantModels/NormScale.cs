/*
 * Tracks a min/max range that widens one value at a time; NaN in either bound marks it as empty.
 * Update seeds both bounds from the first value and afterwards only widens them. Bias returns a
 * shifted copy and leaves this one unchanged.
 */
namespace NorveRel.QuantModels {
    /// <summary>
    /// Minimum/maximum range used to normalize values; empty until the first value is seen
    /// </summary>
    public class NormScale {
        public float Min { get; set; }

        public float Max { get; set; }

        /// <summary>
        /// NaN while the scale is empty.
        /// </summary>
        public float FullScale {
            get { return Max - Min; }
        }

        public bool IsEmpty {
            get { return float.IsNaN( Min ) || float.IsNaN( Max ); }
        }

        public NormScale() {
            Min = float.NaN;
            Max = float.NaN;
        }

        public NormScale( float min, float max ) {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// Example: on an empty scale, Update(3) gives 3..3, then Update(-1) gives -1..3 with
        /// FullScale 4. A NaN passed to a non-empty scale changes nothing, since both comparisons
        /// are false.
        /// </summary>
        public void Update( float value ) {
            if( IsEmpty ) {
                Min = value;
                Max = value;
                return;
            }
            if( value < Min ) {
                Min = value;
            }
            if( value > Max ) {
                Max = value;
            }
        }

        public void Replace( float min, float max ) {
            Min = min;
            Max = max;
        }

        public void Replace( NormScale other ) {
            Replace( other.Min, other.Max );
        }

        public NormScale Bias( float bias ) {
            return new NormScale( Min + bias, Max + bias );
        }

        /// <summary>
        /// A null scale gives null instead of a shifted copy.
        /// </summary>
        public static NormScale Bias( NormScale scale, float bias ) {
            if( scale != null ) {
                return scale.Bias( bias );
            }
            return null;
        }
    }
}
