using System.ComponentModel;
using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
    /// <summary>
    /// A text editor whose ReadOnly is that of its Properties, so it can be set on the editor itself.
    /// </summary>
    [ToolboxItem(true)]
    public class TextBoxEx : TextEdit
    {
        [DefaultValue(false)]
        public new bool ReadOnly
        {
            get { return Properties.ReadOnly; }
            set { Properties.ReadOnly = value; }
        }
    }
}
