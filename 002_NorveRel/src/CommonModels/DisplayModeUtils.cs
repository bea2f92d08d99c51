/*
 * Converts between DisplayMode values and readable labels, falling back to enum names in both
 * directions.
 */
using System.Collections.Generic;

namespace NorveRel.CommonModels
{

    public static class DisplayModeUtils
    {
        public const string STR_SETTINGS_DEFAULT_QUANT_TRACK_STYLE = "QuantTrackStyle";


        /// <summary>
        /// Modes missing from this table are labelled with their enum name.
        /// </summary>
        private static readonly IDictionary<DisplayMode, string> DISPLAY_MODE_LABELS = new Dictionary<DisplayMode, string>
        { { DisplayMode.AUTO, "Default" }, { DisplayMode.BARS, "Bars" }, { DisplayMode.XY, "XY Plot" }, { DisplayMode.HEAT_MAP, "Heat Map" } };

        public static readonly DisplayMode[] BEDGRAPH_DISPLAY_MODES = { DisplayMode.BARS, DisplayMode.XY };

        public static string GetLabel(DisplayMode displayMode)
        {
            string displayModeLabel;
            return DISPLAY_MODE_LABELS.TryGetValue(displayMode, out displayModeLabel) ? displayModeLabel : displayMode.ToString();
        }

        /// <summary>
        /// Lookup order: empty gives AUTO; then an exact, case-sensitive label match such as "Heat
        /// Map" gives HEAT_MAP; then the enum name itself such as "XY" gives XY. Text matching
        /// neither, e.g. "Pie", makes Enum.Parse throw, and the catch returns AUTO.
        /// </summary>
        public static DisplayMode GetFromLabel(string displayModeLabel)
        {
            if (string.IsNullOrEmpty(displayModeLabel))
            {
                return DisplayMode.AUTO;
            }

            foreach (var keyValue in DISPLAY_MODE_LABELS)
            {
                if (keyValue.Value == displayModeLabel)
                {
                    return keyValue.Key;
                }
            }

            DisplayMode displayMode;
            try
            {
                displayMode = (DisplayMode)System.Enum.Parse(typeof (DisplayMode), displayModeLabel);
            }
            catch
            {
                displayMode = DisplayMode.AUTO;
            }
            return displayMode;
        }
    }
}
