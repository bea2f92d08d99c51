/*
 * Event data holding a position in global and local form, a length and a mouse button.
 */
using System;
using System.Windows.Forms;

namespace Garvanor.Controls.Collapse {
  public class PositionEventArgs:EventArgs {
    public int GlobalPosition;
    public int LocalPosition;
    public int PositionLength;
    public MouseButtons MouseButton;
  }
}
