/*
 * Key that can render itself as a string for store lookups.
 */
namespace Qualara.DataStore
{
    public interface IItemKey
    {
        string ToKeyString();
    }
}
