/*
 * Marks an object with a settable cache category name.
 */
namespace Qualara.Cache.Object
{
    public interface IHasCacheCategory
    {
        string CacheCategory { get; set; }
    }
}
