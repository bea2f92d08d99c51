/*
 * Plot cell whose X and Y axes can be inverted independently.
 */
namespace TorleNex.MatrixChart
{
    public interface IInvertiblePlotCell : IPlotCell
    {
        void SetInverted(bool invertX, bool invertY);

        bool InvertX { get; }

        bool InvertY { get; }
    }
}
