using System.Collections.Generic;

namespace Qualara.Collections
{
    /// <summary>
    /// Gives each distinct string a number, in the order the strings are first added, so that
    /// repeated strings can be stored once and referred to by number.
    /// </summary>
    public class StringIndex
    {
        private readonly Dictionary<string, int> indexes = new Dictionary<string, int>();
        private readonly List<string> strings = new List<string>();

        public int Count => strings.Count;

        /// <summary>Returns the string's number, adding the string if it is new.</summary>
        public int AddString(string value)
        {
            if (!indexes.TryGetValue(value, out int index))
            {
                index = strings.Count;
                indexes[value] = index;
                strings.Add(value);
            }
            return index;
        }
    }
}
