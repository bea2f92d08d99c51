/*
 * Name/value pair in which Name is hidden from property grids, while DisplayText is shown under
 * the caption Name.
 */
using System.ComponentModel;

namespace NorveRel.CommonModels
{
    public class MarkerQualifier
    {
        [DisplayName("Name")]
        public string DisplayText { get; set; }
        public string Value { get; set; }
        [Browsable(false)]
        public string Name { get; set; }

        /// <summary>
        /// Neither constructor sets DisplayText, so it stays null until it is assigned.
        /// </summary>
        public MarkerQualifier(string name, string value)
        {
            Value = value;
            Name = name;
        }

        public MarkerQualifier() : this(null, null) { }
    }
}
