/*
 * Exposes the SqlCommandCache that holds command text for reuse.
 */
using Qualara.Cache;

namespace Qualara.Db.Factory
{
    public interface ICommandTextCacheable
    {
        SqlCommandCache CommandTextCache { get; }
    }
}
