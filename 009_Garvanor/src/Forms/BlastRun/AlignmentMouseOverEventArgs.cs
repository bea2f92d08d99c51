/*
 * Immutable event data for the graphical alignment viewer's mouse-over events, carrying the HSP
 * under the pointer and the alignment column.
 */
using System;
using Qualara.Blast;
using JetBrains.Annotations;

namespace Garvanor.Forms.BlastRun
{
    /// <summary>Args for mouse over events in graphical alignment viewer</summary>
    public class AlignmentMouseOverEventArgs : EventArgs
    {
        /// <summary>
        /// Marked CanBeNull, so handlers must check it before use.
        /// </summary>
        [CanBeNull] public readonly IExonHsp HspUnderMouse;
        public readonly int AlignmentColumn;

        /// <summary>
        /// Stores both values as given, without checking them.
        /// </summary>
        public AlignmentMouseOverEventArgs(IExonHsp hspUnderMouse, int alignmentColumn)
        {
            HspUnderMouse = hspUnderMouse;
            AlignmentColumn = alignmentColumn;
        }
    }
}
