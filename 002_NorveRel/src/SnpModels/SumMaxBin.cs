namespace NorveRel.SnpModels
{
    /// <summary>
    /// Contains the sum and maximal value of a tile.
    /// </summary>
    public class SumMaxBin
    {
        private bool isEmpty;

        /// <summary>
        /// Sum of values in the tile.
        /// </summary>
        public int Sum { get; set; }

        /// <summary>
        /// Maximal value in the tile.
        /// </summary>
        public int Max { get; set; }

        /// <summary>
        /// Was the bin updated with a value.
        /// </summary>
        public bool IsEmpty => isEmpty;


        /// <summary>
        /// The chained constructor sets isEmpty to false, so it is reset here afterwards.
        /// </summary>
        public SumMaxBin()
            : this(0, 0)
        {
            isEmpty = true;
        }

        public SumMaxBin(int sum, int max)
        {
            Sum = sum;
            Max = max;
            isEmpty = false;
        }


        /// <summary>
        /// The first update on an empty bin takes both values as given, even below the
        /// constructor's zeros; later updates keep the larger of each. Empty, Update(5,3), then
        /// Update(2,7) gives Sum 5, Max 7.
        /// </summary>
        public void Update(int sum, int max)
        {
            if (isEmpty)
            {
                Sum = sum;
                Max = max;
                isEmpty = false;
                return;
            }

            if (sum > Sum)
                Sum = sum;
            if (max > Max)
                Max = max;
        }

        public void Update(SumMaxBin bin)
        {
            Update(bin.Sum, bin.Max);
        }

        protected bool Equals(SumMaxBin other)
        {
            // isEmpty is not compared, so new SumMaxBin() equals new SumMaxBin(0, 0).
            return Sum == other.Sum && Max == other.Max;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type must match, so a derived instance never equals a base one.
            if (obj.GetType() != GetType()) return false;
            return Equals((SumMaxBin)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Sum * 397) ^ Max;
            }
        }
    }
}
