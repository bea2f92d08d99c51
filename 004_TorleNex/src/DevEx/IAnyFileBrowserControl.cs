/*
 * Contract for a control holding a file path, with change notification and readiness state.
 */
using System;

namespace TorleNex.DevEx
{
    public interface IAnyFileBrowserControl
    {
        string FilePath { get; set; }

        event EventHandler FilePathChanged;

        bool IsReady { get; }

        bool Enabled { get; set; }
    }
}
