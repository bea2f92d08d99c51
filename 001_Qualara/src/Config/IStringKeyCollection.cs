/*
 * Anything that can enumerate its keys as strings.
 */
using System.Collections.Generic;

namespace Qualara.Config
{
    public interface IStringKeyCollection
    {
        IEnumerable<string> GetKeys();
    }
}
