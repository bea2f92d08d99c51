/*
 * Builds two colour sets from one non-empty colour array: one from the colours as given and one
 * from a darker variant of each, computed by GenericBpTrack.GetDarkerColorForElement. Both are
 * exposed read-only as IColorAssets, and Dispose releases them.
 */
using System;
using System.Drawing;
using System.Linq;
using Qualara.GUI;
using JetBrains.Annotations;
using Garvanor.Elements.Tracks;

namespace Garvanor.Tracks.Marker {
    public class MarkerColorAssets: IDisposable {
        private readonly ColorAssets colorAssets;
        private readonly ColorAssets darkerColorAssets;
        private bool disposed;

        public IColorAssets Assets { get { return colorAssets; } }
        public IColorAssets DarkerAssets { get { return darkerColorAssets; } }

        public MarkerColorAssets([NotNull] Color[] colors) {
            // A null array fails this check as well as an empty one, and both throw
            // ArgumentException.
            if (colors == null || colors.Length == 0) throw new ArgumentException("Array of colors can't be empty", "colors");
            var darkerColors = colors.Select(GenericBpTrack.GetDarkerColorForElement).ToArray();
            colorAssets = new ColorAssets(colors, true);
            darkerColorAssets = new ColorAssets(darkerColors, true);
        }

        public void Dispose() {
            // The flag makes a second Dispose call return at once, so neither set is disposed
            // twice.
            if (disposed) return;
            disposed = true;

            colorAssets.Dispose();
            darkerColorAssets.Dispose();
        }
    }
}
