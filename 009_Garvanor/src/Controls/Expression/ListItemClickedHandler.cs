/*
 * Delegate signature for list-item click notifications that carry ListItemClickedEventArgs.
 */
namespace Garvanor.Controls.Expression
{
    public delegate void ListItemClickedHandler(object sender, ListItemClickedEventArgs e);
}
