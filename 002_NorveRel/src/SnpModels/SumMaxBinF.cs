
/*
 * Keeps a running float sum and maximum, with NaN in either field meaning empty until the first
 * Update.
 */
namespace NorveRel.SnpModels
{
    public class SumMaxBinF
    {
        public float Sum { get; set; }

        public float Max { get; set; }
        
        public bool IsEmpty => float.IsNaN(Sum) || float.IsNaN(Max);

        public SumMaxBinF() : this(float.NaN, float.NaN)
        { }

        public SumMaxBinF(float sum, float max)
        {
            Sum = sum;
            Max = max;
        }

        /// <summary>
        /// NaN fields take the incoming value outright, since NaN plus anything stays NaN: a new
        /// bin updated with (3, 5) then (2, 4) holds Sum 5, Max 5.
        /// </summary>
        public void Update(float sum, float max)
        {
            if (float.IsNaN(Sum))
                Sum = sum;
            else Sum += sum;

            if (float.IsNaN(Max))
                Max = max;
            else if (max > Max)
                Max = max;
        }

        public void Update(SumMaxBinF bin)
        {
            Update(bin.Sum, bin.Max);
        }
    }
}
