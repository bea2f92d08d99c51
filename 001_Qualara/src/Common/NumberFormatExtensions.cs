using System;
using System.Globalization;

namespace Qualara.Common
{
    public static class NumberFormatExtensions
    {
        private static readonly string[] Suffixes = { "", "K", "M", "G", "T" };

        /// <summary>
        /// Writes the number with a thousands suffix (K, M, G, T) so that at most three digits stand
        /// before the point, rounded to at most <paramref name="decimals"/> places with trailing
        /// zeros dropped: 1500000 with 1 gives "1.5M", 250 gives "250", 0.125 with 2 gives "0.13".
        /// </summary>
        public static string ToShortNumberString(this double value, int decimals)
        {
            int index = 0;
            double scaled = value;
            while (Math.Abs(Math.Round(scaled, decimals)) >= 1000 && index < Suffixes.Length - 1)
            {
                scaled /= 1000;
                index++;
            }
            return Math.Round(scaled, decimals).ToString("0." + new string('#', Math.Max(decimals, 0)), CultureInfo.InvariantCulture) + Suffixes[index];
        }
    }
}
