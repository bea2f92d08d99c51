/*
 * Bit flags naming parts of an external-file view to refresh. Busy covers the upper four bits
 * (0xF000), and All sets every bit, Busy included.
 */
using System;

namespace Garvanor.Controls.BirdEye
{
    [Flags]
    public enum ExternalFileItems : ushort
    {
        None = 0x0000,
        BestMatches = 0x0001,
        AllMatches = 0x0002,
        MatchCriteria = 0x0004,
        SelectedMaps = 0x0008,
        SelectedMapSet = 0x0010,
        Messages = 0x0020,
        Progress = 0x0040,
        ParseResult = 0x0080,
        Chromosomes = 0x0100,
        Busy = 0xF000,
        All = 0xFFFF
    }
}
