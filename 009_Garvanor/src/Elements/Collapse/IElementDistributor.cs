/*
 * Arranges stackable elements from a start coordinate at a given pitch and reports the largest
 * offset through an out parameter.
 */
using System.Collections.Generic;

namespace Garvanor.Elements.Collapse
{
    public interface IElementDistributor
    {
        bool ArrangeElements(IEnumerable<IStackableElement> elements, int start, int pitch, out int maxOffset);

        int NLevels { get; set; }
    }
}
