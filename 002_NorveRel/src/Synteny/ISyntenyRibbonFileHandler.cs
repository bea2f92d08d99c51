/*
 * Handler for reading a synteny ribbon file: it receives the header and batches of ribbon items,
 * and each handler returns a bool.
 */
namespace NorveRel.Synteny
{
    public interface ISyntenyRibbonFileHandler
    {
        bool HandleHeader(SyntenyRibbonFileHeader header);
        bool HandleRibbonsBatch(System.Collections.Generic.IEnumerable<SyntenyRibbonFileItem> items);
    }
}
