/*
 * Double-precision start and end with a numeric value to plot.
 */
namespace Qualara.Common.Axis
{
    public interface IQuantRectangleD
    {
        double Start { get; }
        double End { get; }
        double Value { get; }
    }
}
