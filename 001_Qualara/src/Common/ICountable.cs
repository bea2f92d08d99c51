/*
 * Anything that reports the number of its items as an integer.
 */
namespace Qualara.Common
{
    public interface ICountable
    {
        int Count { get; }
    }
}
