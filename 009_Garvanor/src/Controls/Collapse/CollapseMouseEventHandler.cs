/*
 * Delegate signature for collapse-control mouse events that carry CollapseMouseEventArgs.
 */
namespace Garvanor.Controls.Collapse
{
    public delegate void CollapseMouseEventHandler(object sender, CollapseMouseEventArgs e);
}
