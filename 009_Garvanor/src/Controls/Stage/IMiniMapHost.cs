/*
 * Host that supplies a MiniMap and raises MiniMapChanged.
 */
using System;

namespace Garvanor.Controls.Stage
{
    public interface IMiniMapHost
    {
        MiniMap GetMiniMap();

        event EventHandler<MiniMapEventArgs> MiniMapChanged;
    }
}
