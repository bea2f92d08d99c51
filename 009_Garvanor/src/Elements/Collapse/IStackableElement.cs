/*
 * Element with a floating-point span, a settable stacked coordinate and a settable Level2.
 */
using Qualara.Common;

namespace Garvanor.Elements.Collapse
{
    public interface IStackableElement
    {
        IntervalD Span { get; }
        int StackedCoordinate { get; set; }
        short Level2 { get; set; }
    }
}
