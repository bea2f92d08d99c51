/*
 * Pairs a name type with display text; ToString joins them with a colon, so type ORIGINAL_NAME and
 * text X1 print as "ORIGINAL_NAME: X1".
 */
namespace NorveRel.CommonModels
{
    public class MarkerName
    {
        public const string MARKER_NAME_DEFAULT = "MARKER_NAME";
        public const string MARKER_NAME_UNKNOWN = "UNKNOWN";
        public const string MARKER_NAME_ORIGINAL = "ORIGINAL_NAME";

        public string NameType { get; set; }
        public string DisplayName { get; set; }

        public MarkerName(string nameType, string displayName)
        {
            NameType = nameType;
            DisplayName = displayName;
        }

        public override string ToString()
        {
            return NameType + ": " + DisplayName;
        }
    }
}
