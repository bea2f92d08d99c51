/*
 * Parses a file path with status reporting and exposes loaded matches.
 */
using NorveRel.Files;

namespace NorveRel.CommonModels {
    public interface IFileParser {
        LoadedMatches LoadedMatches { get; set; }
        ParsedMapFileResult ParseFile(string filePath, IParseStatus status);
    }
}
