/*
 * Event data that pairs a key with the render options before and after a change. All three fields
 * are readonly and are set only by the constructor.
 */
using System;

using Garvanor.Tracks.Snp;

namespace Garvanor.Tiles.Snp {
    public class SnpRenderOptionsChangedEventArgs : EventArgs {
        public readonly object                      Key;
        public readonly SnpRenderOptions OldOptions;
        public readonly SnpRenderOptions NewOptions;

        /// <summary>
        /// The constructor stores each argument unchecked, so null is accepted for any of them.
        /// </summary>
        public SnpRenderOptionsChangedEventArgs(object key, SnpRenderOptions oldOptions,
                                                           SnpRenderOptions newOptions) {
            Key = key;
            OldOptions = oldOptions;
            NewOptions = newOptions;
        }
    }
}
