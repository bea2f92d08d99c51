/*
 * Returns either one NumId or a collection of NumIds of the given count.
 */
using Qualara.Db;
using System.Collections.Generic;

namespace NorveRel.Files
{
    public interface INumIdGenerator
    {
        NumId GetNumId();

        ICollection<NumId> GetNumIds(int count);
    }
}
