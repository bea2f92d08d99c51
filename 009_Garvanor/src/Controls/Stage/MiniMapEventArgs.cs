/*
 * Event arguments carrying one MiniMap reference, fixed at construction.
 */
using System;

namespace Garvanor.Controls.Stage {
    public class MiniMapEventArgs : EventArgs {
        public readonly MiniMap MiniMap;
        public MiniMapEventArgs( MiniMap miniMap ) {
            MiniMap = miniMap;
        }
    }
}
