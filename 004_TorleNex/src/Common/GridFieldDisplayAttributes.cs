/*
 * Bit flags describing how a grid field is displayed, which callers combine with bitwise OR.
 */
using System;
using System.Windows.Forms;

namespace TorleNex.Common
{
    [Flags]
    public enum GridFieldDisplayAttributes : byte
    {
        None = 0,
        Masked = 1,
        Visible = 2,
        WidthManuallyModified = 4,
        AbsoluteWidth = 8,
        All = 255
    }
}
