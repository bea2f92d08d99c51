/*
 * Returns the sequence text between two fetch coordinates.
 */
namespace NorveRel.Export
{
    public interface IExportSequenceFetcher
    {
        string FetchSequence(int fetchStart, int fetchEnd);
    }
}
