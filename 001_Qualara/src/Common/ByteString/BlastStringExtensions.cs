/*
 * Parses a ByteString into a float, double or int by first turning it into a string and calling
 * the matching framework TryParse.
 */
namespace Qualara.Common.ByteString {
    /// <summary>
    /// Helpers for interacting with <see cref="BlastString{TParent}"/>
    /// </summary>
    public static class BlastStringExtensions {
        /// <summary>
        /// These overloads take no format provider, so separators and signs are read using the
        /// current culture.
        /// </summary>
        public static bool TryParse(this ByteString str, out float val) {
            return float.TryParse(str.ToString(), out val);
        }

        public static bool TryParse(this ByteString str, out double val) {
            return double.TryParse(str.ToString(), out val);
        }

        public static bool TryParse(this ByteString str, out int val) {
            return int.TryParse(str.ToString(), out val);
        }
    }
}
