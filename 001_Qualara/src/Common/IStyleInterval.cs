/*
 * Interval with settable left and right bounds and a read-only style priority.
 */
namespace Qualara.Common
{
    public interface IStyleInterval
    {
        int Left { get; set; }
        int Right { get; set; }
        int Priority { get; }
    }
}
