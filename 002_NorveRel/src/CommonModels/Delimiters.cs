/*
 * Enumerates named delimiter characters; Unknown is first and so is the default.
 */
namespace NorveRel.CommonModels {
    public enum Delimiters {
        Unknown,
        Colon,
        SemiColon,
        Comma,
        Period,
        Hyphen,
        Slash,
        BackSlash,
        Tab,
        Space,
        VerticalBar
    }
}
