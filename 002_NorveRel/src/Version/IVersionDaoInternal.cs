using System.Collections.Generic;

namespace NorveRel.Version
{
    /// <summary>
    /// The version DAO as the database side has it: it reads versions and also records new data
    /// versions.
    /// </summary>
    public interface IVersionDaoInternal : IVersionDao
    {
        int UpdateDataVersion(ICollection<DataVersion> newDataVersions);
    }
}
