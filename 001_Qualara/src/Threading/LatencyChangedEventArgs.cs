using System;

namespace Qualara.Threading
{
    /// <summary>
    /// Event arguments reporting a changed latency of a pollable item.
    /// </summary>
    public class LatencyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The item whose latency changed.
        /// </summary>
        public readonly IPollable Item;

        /// <summary>
        /// The latency in milliseconds.
        /// </summary>
        public readonly long LatencyMillis;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="item">The item whose latency changed.</param>
        /// <param name="latencyMillis">The latency in milliseconds.</param>
        public LatencyChangedEventArgs(IPollable item, long latencyMillis)
        {
            // Both fields are set once here, so handlers see the latency as it was when the event
            // was created, even if the item's LatencyMillis changes later.
            Item = item;
            LatencyMillis = latencyMillis;
        }
    }
}
