using System;

namespace Garvanor.Controls.Blast
{
    /// <summary>
    ///     Flags the details that are loaded.
    /// </summary>
    [Flags]
    public enum BlastResultsUpdate : ushort
    {
        None = 0x0000,
        Error = 0x0001,
        ListChanged = 0x0002,
        BlastAdded = 0x0004,
        /// <summary>
        /// Here Busy is a single bit, 0x0008, unlike the multi-bit Busy of ExternalFileItems.
        /// </summary>
        Busy = 0x0008,
        All = 0xFFFF
    }
}
