/*
 * Receives parsed ortholog headers, name-pair lines and track-block ends; each call returns a
 * bool.
 */
namespace NorveRel.Orth {
    public interface IOrthHandler {
        bool HandleHeader(OrthHeader header);
        bool HandleLine(OrthNamePair line);
        bool FinishTrackBlock();
    }

}
