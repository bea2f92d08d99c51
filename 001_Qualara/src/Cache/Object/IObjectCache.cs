/*
 * Typed cache over string keys with get, try-get, set, remove and flush-all, also exposing Count.
 */
using Qualara.Common;

namespace Qualara.Cache.Object
{
    public interface IObjectCache : ICountable
    {
        bool Set<T>(string key, T value);
        T Get<T>(string key);
        bool TryGet<T>(string key, out T value);
        bool Remove<T>(string key);
        void FlushAll();
    }
}
