/*
 * An event payload tells which kind of header was inverted, its index, and the new flag value.
 */
using System;
using JetBrains.Annotations;

namespace TorleNex.MatrixChart
{
    public class HeaderInversionEventArgs : EventArgs
    {
        [PublicAPI]
        public readonly InversionType Inversion;

        [PublicAPI]
        public readonly int InvertedHeaderIndex;

        [PublicAPI]
        public readonly bool NewInvertedValue;

        public HeaderInversionEventArgs(InversionType inversion, int invertedHeaderIndex, bool newInvertedValue)
        {
            Inversion = inversion;
            InvertedHeaderIndex = invertedHeaderIndex;
            NewInvertedValue = newInvertedValue;
        }
        
        [PublicAPI]
        public enum InversionType
        {
            /// <summary>
            /// Default value of the enum.
            /// </summary>
            None,
            Row,
            Column
        }
    }
}
