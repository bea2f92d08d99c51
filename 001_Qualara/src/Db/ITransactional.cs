/*
 * Disposable unit of work that begins, commits or rolls back a transaction.
 */
using System;

namespace Qualara.Db
{
    public interface ITransactional : IDisposable
    {
        void BeginTransaction();
        void Rollback();
        void Commit();
    }
}
