/*
 * Holds a typed sequence string with optional display text.
 */
namespace NorveRel.CommonModels
{
    public class MarkerSequence
    {
        public const string SEQUENCE_TYPE_DEFAULT = "SEQ";

        public string Type { get; set; }
        public string Sequence { get; set; }
        public string DisplayText { get; set; }

        /// <summary>
        /// Leaves all three properties null; SEQUENCE_TYPE_DEFAULT is not applied here.
        /// </summary>
        public MarkerSequence() : this(null, null, null) { }

        public MarkerSequence(string type, string sequence, string displayText = null)
        {
            Type = type;
            Sequence = sequence;
            DisplayText = displayText;
        }
    }
}
