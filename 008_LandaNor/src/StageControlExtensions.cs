/*
 * Adds a refresh helper to any control: a StageControl uses its own RequestRefresh, and every
 * other control is repainted at once through Control.Refresh.
 */
using System.Windows.Forms;

using TorleNex.DevEx;
using DevExpress.XtraEditors;

using Qualara;
using Qualara.Db;
using Qualara.Cache;
using Qualara.GUI;

namespace LandaNor
{
    public static class StageControlExtensions
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void RequestRefresh(this Control control)
        {
            if (control is StageControl sc)
                sc.RequestRefresh();
            else
                control.Refresh();
        }
    }
}
