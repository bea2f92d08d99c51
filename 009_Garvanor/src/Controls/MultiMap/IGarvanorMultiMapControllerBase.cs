/*
 * Extends IMultiMapControllerBase and redeclares MultiMapStore with new as a read-write property.
 */
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
    public interface IGarvanorMultiMapControllerBase : IMultiMapControllerBase
    {
        new MultiMapStore MultiMapStore { get; set; }
    }
}
