/*
 * Lets an object supply its own cache key of type TKey.
 */
namespace Qualara.Cache
{
    public interface IIdentifiable<TKey>
    {
        TKey GetKey();
    }
}
