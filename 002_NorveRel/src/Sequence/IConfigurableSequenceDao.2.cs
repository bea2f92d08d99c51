
/*
 * Sequence DAO that also exposes a read-only configuration string.
 */
namespace NorveRel.Sequence
{
    public interface IConfigurableSequenceDao : ISequenceDao
    {
        string Config { get; }
    }
}
