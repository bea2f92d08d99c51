/*
 * A provider returns menu items for a screen point, and a host also returns groups. Either result
 * may be null.
 */
using System.Collections.Generic;
using System.Drawing;

using JetBrains.Annotations;


namespace TorleNex.Menu
{
    public interface ICrsContextMenuProvider
    {
        [CanBeNull] IEnumerable<ICrsMenuItem> GetMenuItems(Point mouseScreenPoint);
    }

    public interface ICrsContextMenuHost : ICrsContextMenuProvider
    {
        [CanBeNull] IEnumerable<ICrsMenuGroup> GetGroups();
    }
}
