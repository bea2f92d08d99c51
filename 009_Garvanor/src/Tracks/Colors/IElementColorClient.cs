using System.Collections.Generic;
using System.Drawing;
using Qualara.Db;

namespace Garvanor.Tracks.Colors
{
    /// <summary>
    /// Clients of SnpColorsModel should implement this interface.
    /// </summary>
    public interface IElementColorClient
    {
        /// <summary>
        /// The track this client represents (if any)
        /// </summary>
        NumId? TrackModelId { get; }

        /// <summary>
        /// Separates clients that supply colours to the shared model from those that only consume
        /// them.
        /// </summary>
        bool IsColorProvider { get; }

        /// <summary>
        /// Answers colors in use
        /// </summary>
        IDictionary<string, Color> GetUsedColors();

        /// <summary>
        /// Client may have multiple colors in use. Fetch colors and update those.
        /// </summary>
        /// <param name="colors">All colors from shared model. Filter out what applies to you</param>
        void UpdateColors(IDictionary<string, Color> colors);

        /// <summary>
        /// Called when all colors need to be removed (e.g. when the element source color mode changes).
        /// </summary>
        void ResetColors(IDictionary<string, Color> colors);
    }
}
