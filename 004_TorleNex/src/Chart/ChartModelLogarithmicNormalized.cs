/*
 * Maps chart values onto a signed logarithmic scale, with the largest nonzero magnitude at ±1, and
 * back. CalculateNormalization sets upScale and scaleNormalized or falls back to a linear scale,
 * and the conversions and ruler list read that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleNex.Chart
{
    public class ChartModelLogarithmicNormalized : ChartModelNormalized
    {
        readonly double logBase;

        private double upScale;
        /// <summary>
        /// Multiplier that turns the logarithm, or the raw value in linear mode, into the
        /// normalized range.
        /// </summary>
        private double scaleNormalized;

        private bool applyLog = true;

        public ChartModelLogarithmicNormalized(ICollection<ChartModelValue<float>> collection, double logBase = 10)
        {
            // logBase is set before NormalizeAndSetItems runs, so the overrides here see the
            // chosen base.
            this.logBase = logBase;
            NormalizeAndSetItems(collection);
        }

        public override float OriginalValueToNormalized(float value)
        {
            if (!applyLog)
            {
                return (float) (value * scaleNormalized);
            }

            // float.Epsilon is the smallest positive float, so only zero matches here, and zero
            // has no logarithm.
            if (Math.Abs(value) < float.Epsilon)
            {
                return 0f;
            }

            // The sign stays outside the logarithm: with the base-10 example below, -1000 maps to
            // -1.
            var result = value > 0f ? Math.Log(value * upScale, logBase) : -Math.Log(-value * upScale, logBase);
            return (float)(result * scaleNormalized);
        }

        public override float NormalizedValueToOriginal(float normalizedValue)
        {
            if (Math.Abs(normalizedValue) < float.Epsilon)
            {
                return 0f;
            }

            if (!applyLog)
            {
                return (float) (normalizedValue/scaleNormalized);
            }

            // Inverse mapping: in that example 1 becomes 10^4.30 / 20 ≈ 1000.
            var result = normalizedValue > 0f ? Math.Pow(logBase, normalizedValue / scaleNormalized) : -Math.Pow(logBase, -normalizedValue / scaleNormalized);
            return (float)(result / upScale);
        }
        

        /// <summary>
        /// Ticks fall at signed powers of logBase, plus the exact ends. Base 10 with ValueMax 250
        /// and no negatives gives 0, 1, 10, 100, 250.
        /// </summary>
        public override IList<float> RulerSuggestedValuesList(int valuesNum, bool getIntValues = false)
        {
            HashSet<float> rulerValuesSet = new HashSet<float>();

            rulerValuesSet.Add(0f);

            double rulerValue;

            if ( ValueMin < 0)
            {
                rulerValue = -1;

                while (rulerValue > ValueMin)
                {
                    rulerValuesSet.Add((float)rulerValue);
                    rulerValue *= logBase;

                    if (getIntValues)
                    {
                        rulerValue = Math.Floor(rulerValue);
                    }
                }

                rulerValuesSet.Add(getIntValues ? (float)Math.Floor(ValueMin) : ValueMin);
            }

            rulerValue = 1;

            while (rulerValue < ValueMax)
            {
                rulerValuesSet.Add((float)rulerValue);
                rulerValue *= logBase;

                if (getIntValues)
                {
                    rulerValue = (int)Math.Ceiling(rulerValue);
                }
            }

            rulerValuesSet.Add(getIntValues ? (float)Math.Ceiling(ValueMax) : ValueMax);

            // The set drops duplicates, such as a ValueMax of 0 repeating the initial 0. HashSet
            // order is unspecified, so the list is not sorted.
            return rulerValuesSet.ToList();
        }


        protected override void CalculateNormalization(ICollection<ChartModelValue<float>> collection)
        {
            // Min and Max throw InvalidOperationException on an empty sequence, so a collection
            // with no nonzero value uses the linear mode. Zeros are skipped as they have no
            // logarithm.
            if (!collection.Any(x => x.Value != 0))
            {
                applyLog = false;
                scaleNormalized = 1;
                return;
            }

            var minValue = collection.Where(x => x.Value != 0).Min(x=> Math.Abs(x.Value));
            var maxValue = collection.Where(x => x.Value != 0).Max(x => Math.Abs(x.Value));

            // Equal magnitudes leave no range to spread, so scaling is linear: magnitude 4 gives
            // factor 0.25.
            if (minValue == maxValue)
            {
                applyLog = false;
                scaleNormalized = 1 / maxValue;
            }
            else
            {
                // Lifts the smallest magnitude to exactly logBase so its logarithm is 1 rather
                // than negative. For base 10 with magnitudes 0.5 and 1000, upScale is 20,
                // logResult is log10(20000) ≈ 4.30 and scaleNormalized ≈ 0.233, so 1000 maps to 1.
                upScale = minValue < logBase ? logBase / minValue : 1;

                var logResult = Math.Log(maxValue * upScale, logBase);
                scaleNormalized = 1 / logResult;
            }
        }
    }
}
