/*
 * Opens a transactional unit, writable unless readOnly is true.
 */
namespace Qualara.Db
{
    public interface ITransactionFactory
    {
        ITransactional OpenConnection(bool readOnly = false);
    }
}
