// Stand-in for ServiceStack.Caching's ICacheClient: a cache of typed values by string key.
using System;

namespace ServiceStack.Caching
{
    public interface ICacheClient : IDisposable
    {
        bool Set<T>(string key, T value);
        T Get<T>(string key);
        bool Remove(string key);
        void FlushAll();
    }
}
