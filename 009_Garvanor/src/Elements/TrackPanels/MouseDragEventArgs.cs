/*
 * Carries one step of a mouse drag: the previous and the current mouse position plus the button
 * involved. All three values are set once in the constructor and exposed as read-only fields, so a
 * handler receives a fixed snapshot.
 */
using System;
using System.Windows.Forms;

namespace Garvanor.Elements.TrackPanels
{
    /// <summary>
    /// Used by plates to handle some mouse drags.
    /// </summary>
    public class MouseDragEventArgs : EventArgs
    {
        public readonly System.Drawing.Point OldMouseLocation;

        public readonly System.Drawing.Point NewMouseLocation;

        public readonly MouseButtons MouseButton;

        public MouseDragEventArgs(System.Drawing.Point oldMouseLocation, System.Drawing.Point newMouseLocation, MouseButtons button)
        {
            this.OldMouseLocation = oldMouseLocation;
            this.NewMouseLocation = newMouseLocation;
            this.MouseButton = button;
        }
    }
}
