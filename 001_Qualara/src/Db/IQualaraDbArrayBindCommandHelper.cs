/*
 * Command helper for providers that bind parameter arrays, setting how many rows a command binds.
 */
using System.Data.Common;

namespace Qualara.Db
{
    public interface IQualaraDbArrayBindCommandHelper : IQualaraDbCommandHelper, IQualaraDbExtension
    {
        void SetArrayBindCount(DbCommand command, int arrayBindCount);           
    }
}
