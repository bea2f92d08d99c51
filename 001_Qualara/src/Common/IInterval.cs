/*
 * Non-generic integer interval with start, end, orientation, left, right and length.
 */
namespace Qualara.Common
{
    public interface IInterval
    {
        int Start { get; }
        int End { get; }
        ORI Ori { get; }

        int Left { get; }
        int Right { get; }
        int Length { get; }
    }
}
