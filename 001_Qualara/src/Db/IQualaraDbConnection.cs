/*
 * Transactional connection that exposes its QualaraDb instance.
 */
namespace Qualara.Db
{
    public interface IQualaraDbConnection : ITransactional
    {
        QualaraDb Db { get; }
    }

}
