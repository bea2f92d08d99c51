/*
 * Integer nucleotide range with a numeric value to plot over it.
 */
namespace Qualara.Common.Axis
{
    public interface IQuantRectangle
    {
        int StartNuc { get;  }
        int EndNuc { get; }
        double Value { get; }
    }
}
