/*
 * Bit flags for the parts of the ortholog export view that changed. The single bits run up to
 * 0x0020, and All sets every bit.
 */
using System;

namespace Garvanor.Controls.SyntenyMatrix
{
    [Flags]
    public enum ExportOrthologsUpdate : ushort
    {
        None = 0x0000,
        AvailableColumns = 0x0001,
        SelectedColumns = 0x0002,
        PreviewRows = 0x0004,
        Busy = 0x0008,
        Error = 0x0010,
        FullExport = 0x0020,
        All = 0xFFFF
    }
}
