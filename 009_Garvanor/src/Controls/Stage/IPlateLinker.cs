/*
 * Links plates through a PlateLink in steps. LoadConnectors returns an opaque result, which
 * IsEmpty can test and which ReadyToLinkPlates and LinkPlates take back; LinkPlates then yields
 * connector elements.
 */
using System.Collections.Generic;
using Garvanor.Elements.Connector;

namespace Garvanor.Controls.Stage
{
    public interface IPlateLinker
    {
        bool CanLink(PlateLink link);
        bool ReadyToLoadConnectors(PlateLink link);
        object LoadConnectors(PlateLink link);
        bool IsEmpty(object result);
        int CountConnectors(PlateLink link);
        bool AnyConnectors(PlateLink link);
        bool ReadyToLinkPlates(PlateLink link, object loadedConnectors);
        IList<ConnectorElement> LinkPlates(PlateLink link, object loadedConnectors);
    }
}
