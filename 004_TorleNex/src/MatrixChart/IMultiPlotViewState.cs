namespace TorleNex.MatrixChart
{
    /// <summary>
    /// A saved view (offsets, scales, zoom) of an IMultiPlot, given back to the plot that made it.
    /// </summary>
    public interface IMultiPlotViewState
    {
    }
}
