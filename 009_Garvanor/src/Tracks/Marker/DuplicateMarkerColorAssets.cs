/*
 * Builds drawing assets for duplicate markers from the configured duplicate color. An empty color
 * disables the feature and leaves every brush and pen null. Otherwise a one-color
 * MarkerColorAssets supplies a plain brush, a middle-alpha filler brush, and a darker pen and
 * brush; Dispose releases that asset set.
 */
using System;
using System.Drawing;
using Garvanor.IoC;
using Garvanor.Config;

namespace Garvanor.Tracks.Marker
{
    /// <summary>
    /// Wrapper over colors assets for duplicate markers
    /// </summary>
    public class DuplicateMarkerColorAssets: IDisposable
    {
        public readonly bool Enabled;
        public readonly Color DuplicateMarkerColor;
        public readonly Brush Brush;
        public readonly Brush FillerBrush;
        public readonly Pen DarkPen;
        public readonly Brush DarkBrush;

        private MarkerColorAssets colorAssets;

        public DuplicateMarkerColorAssets()
        {
            DuplicateMarkerColor = Hades.Get<DuplicateMarkerConfigLoader>().DuplicateColor;

            // Color.Empty is how the config turns duplicate markers off.
            if (DuplicateMarkerColor == Color.Empty)
            {
                Enabled = false;
            }
            else
            {
                colorAssets = new MarkerColorAssets(new[]{DuplicateMarkerColor});
                Enabled = true;
                Brush = colorAssets.Assets.GetBrush(0);
                var brushes = colorAssets.Assets.GetAlphaBrushes(0);
                // Takes the middle alpha step; for example, 8 brushes gives index 4.
                FillerBrush = brushes[brushes.Count / 2];
                DarkPen = colorAssets.DarkerAssets.GetPen(0);
                DarkBrush = colorAssets.DarkerAssets.GetBrush(0);
            }
        }

        #region dispose
        public void Dispose()
        {
            if (colorAssets != null)
            {
                colorAssets.Dispose();
            }
            // Setting the field to null makes a second Dispose do nothing.
            colorAssets = null;
        }
        #endregion
    }
}
