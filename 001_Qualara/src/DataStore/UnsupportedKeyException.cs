using Qualara.Exceptions;

namespace Qualara.DataStore
{
    /// <summary>
    /// A key of a type that the cache data store cannot turn into a key string.
    /// </summary>
    public class UnsupportedKeyException : QualaraException
    {
        public UnsupportedKeyException(string message) : base(message)
        {
        }
    }
}
