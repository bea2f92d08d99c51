using System;

namespace Garvanor.Controls.Blast
{
    /// <summary>
    ///     Flag status of what BLAST Files are loaded into the PDH.
    /// </summary>
    [Flags]
    public enum BlastDataLoadUpdate : ushort
    {
        None = 0x0000,
        BlastDataLoaded = 0x0001,
        BlastRawResultLoaded = 0x0002,
        BlastRawFriendlyResultLoaded = 0x0004,
        /// <summary>
        /// All sets every bit of the ushort, including the unassigned bits above 0x0004.
        /// </summary>
        All = 0xFFFF
    }
}
