using System.ComponentModel;
using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
    /// <summary>
    /// The most-recently-used list editor of the export options.
    /// </summary>
    [ToolboxItem(true)]
    public class MRUEditEx : MRUEdit
    {
    }
}
