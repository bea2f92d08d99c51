/*
 * Command helper for providers that let a command's fetch size be set.
 */
using System.Data.Common;

namespace Qualara.Db
{
    public interface IQualaraDbFetchSizeCommandHelper : IQualaraDbCommandHelper, IQualaraDbExtension
    {
        void SetFetchSize(DbCommand command, int fetchSize);
    }
}
