/*
 * Typed settings built on ApplicationSettingsBase. Every property reads and writes the base
 * indexer under its own name through nameof, so renaming a property also renames its stored key,
 * and a value saved under the old name no longer reads back. User-scoped settings have setters;
 * application-scoped ones are read-only here. The declared defaults are strings that the settings
 * system converts to each property's type. A load hook runs after the base has loaded the stored
 * values and puts the default strings back in place of empty ones before they are converted again.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using NorveRel.CommonModels;
using Qualara.Common;

namespace Garvanor.Properties
{
    /// <summary>
    /// The user's saved settings: every setting that the program reads, with its default.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Wrapped by Synchronized so that reads and writes through the indexer lock on this one
        /// shared instance, which callers reach through Default; calling new Settings() elsewhere
        /// would make a second, separate copy.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>
        /// Mono's settings file writes a setting that still holds its default as an empty value,
        /// which reads back as "" (a colour as Empty) at the next start: an empty stored value
        /// reads as the setting's default, as one that was never stored.
        /// </summary>
        protected override void OnSettingsLoaded(object sender, SettingsLoadedEventArgs e)
        {
            // The base call comes first, because PropertyValues must already hold what was read
            // from storage for the loop below to inspect it.
            base.OnSettingsLoaded(sender, e);
            foreach (SettingsPropertyValue value in PropertyValues)
            {
                // Only string serialized values count, and only settings with a non-empty default
                // string are touched. For example, BlastIdentityColorMin stored as "" gets "White"
                // back and ShowSplashScreen stored as "" gets "True". ApiConnectionKey, whose
                // default is "", keeps its empty value because there is nothing to put back.
                // Whitespace-only values count as empty too.
                if (string.IsNullOrWhiteSpace(value.SerializedValue as string) && !string.IsNullOrEmpty(value.Property.DefaultValue as string))
                {
                    value.SerializedValue = value.Property.DefaultValue;
                    // Clearing the flag makes the value convert again from the restored string on
                    // its next read, instead of keeping a result already converted from the empty
                    // one.
                    value.Deserialized = false;
                }
            }
        }

        // Connections and start

        [UserScopedSetting, DefaultSettingValue("")]
        public string ApiConnectionKey { get => (string)this[nameof(ApiConnectionKey)]; set => this[nameof(ApiConnectionKey)] = value; }

        /// <summary>
        /// With an empty default the load hook never replaces a stored empty value here; empty is
        /// both the default and a valid saved state.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string DbConnectionKey { get => (string)this[nameof(DbConnectionKey)]; set => this[nameof(DbConnectionKey)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ConnectionGroupPreferences { get => (string)this[nameof(ConnectionGroupPreferences)]; set => this[nameof(ConnectionGroupPreferences)] = value; }

        /// <summary>
        /// Bool defaults are strings too: through the load hook, an empty stored value comes back
        /// as "False" rather than as an empty string that is not a boolean.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AllowMultipleInstances { get => (bool)this[nameof(AllowMultipleInstances)]; set => this[nameof(AllowMultipleInstances)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpgradeRequired { get => (bool)this[nameof(UpgradeRequired)]; set => this[nameof(UpgradeRequired)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowSplashScreen { get => (bool)this[nameof(ShowSplashScreen)]; set => this[nameof(ShowSplashScreen)] = value; }

        /// <summary>
        /// The default is the name of a member of TransparentSpinnerStyle, and the string is
        /// converted by that name, so it has to match a member.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Wheel")]
        public Qualara.GUI.TransparentSpinnerStyle SpinnerStyle { get => (Qualara.GUI.TransparentSpinnerStyle)this[nameof(SpinnerStyle)]; set => this[nameof(SpinnerStyle)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ConfirmExit { get => (bool)this[nameof(ConfirmExit)]; set => this[nameof(ConfirmExit)] = value; }

        /// <summary>
        /// This default is not empty, so a skin name stored empty reads back as "DevExpress Style".
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("DevExpress Style")]
        public string SkinName { get => (string)this[nameof(SkinName)]; set => this[nameof(SkinName)] = value; }

        /// <summary>
        /// Application-scoped, so there is no setter and Save does not write it; the value comes
        /// from the application's configuration or, failing that, from this default.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool MixedClient => (bool)this[nameof(MixedClient)];

        [UserScopedSetting, DefaultSettingValue("")]
        public string LicenseFile { get => (string)this[nameof(LicenseFile)]; set => this[nameof(LicenseFile)] = value; }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool HideSensitiveData => (bool)this[nameof(HideSensitiveData)];

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AgreementApproved { get => (bool)this[nameof(AgreementApproved)]; set => this[nameof(AgreementApproved)] = value; }

        /// <summary>
        /// The string "10000" is converted to an int when the setting is first read.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("10000")]
        public int MaxRowsInSearch => (int)this[nameof(MaxRowsInSearch)];

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CheckForUpdate { get => (bool)this[nameof(CheckForUpdate)]; set => this[nameof(CheckForUpdate)] = value; }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool LowLevelLog => (bool)this[nameof(LowLevelLog)];

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string HelpUrl => (string)this[nameof(HelpUrl)];

        // The stage

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AutoArrangeAddingPlate { get => (bool)this[nameof(AutoArrangeAddingPlate)]; set => this[nameof(AutoArrangeAddingPlate)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AutoArrangeClosingPlate { get => (bool)this[nameof(AutoArrangeClosingPlate)]; set => this[nameof(AutoArrangeClosingPlate)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AutoPinPlates { get => (bool)this[nameof(AutoPinPlates)]; set => this[nameof(AutoPinPlates)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ConnectNeighbors { get => (bool)this[nameof(ConnectNeighbors)]; set => this[nameof(ConnectNeighbors)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool PrefetchAvailableLinks { get => (bool)this[nameof(PrefetchAvailableLinks)]; set => this[nameof(PrefetchAvailableLinks)] = value; }

        [UserScopedSetting, DefaultSettingValue("4")]
        public int WheelZoomIncrement { get => (int)this[nameof(WheelZoomIncrement)]; set => this[nameof(WheelZoomIncrement)] = value; }

        [UserScopedSetting, DefaultSettingValue("3")]
        public int DClickZoomIncrement { get => (int)this[nameof(DClickZoomIncrement)]; set => this[nameof(DClickZoomIncrement)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UseWheelSpeed { get => (bool)this[nameof(UseWheelSpeed)]; set => this[nameof(UseWheelSpeed)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UseClearType { get => (bool)this[nameof(UseClearType)]; set => this[nameof(UseClearType)] = value; }

        [UserScopedSetting, DefaultSettingValue("128")]
        public int ConnectorTransparency { get => (int)this[nameof(ConnectorTransparency)]; set => this[nameof(ConnectorTransparency)] = value; }

        /// <summary>
        /// These three are kept as strings rather than enums, so whatever text was saved comes back
        /// unchecked; empty text returns to "Top" here and to "None" for the two label styles.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Top")]
        public string TrackPanelStyle { get => (string)this[nameof(TrackPanelStyle)]; set => this[nameof(TrackPanelStyle)] = value; }

        [UserScopedSetting, DefaultSettingValue("None")]
        public string TrackLabelPlacementStyle { get => (string)this[nameof(TrackLabelPlacementStyle)]; set => this[nameof(TrackLabelPlacementStyle)] = value; }

        [UserScopedSetting, DefaultSettingValue("None")]
        public string TrackLabelInfoStyle { get => (string)this[nameof(TrackLabelInfoStyle)]; set => this[nameof(TrackLabelInfoStyle)] = value; }

        // Tracks and previews

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowQtlNames { get => (bool)this[nameof(ShowQtlNames)]; set => this[nameof(ShowQtlNames)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AlwaysShowOrf { get => (bool)this[nameof(AlwaysShowOrf)]; set => this[nameof(AlwaysShowOrf)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowAnnotationPreview { get => (bool)this[nameof(ShowAnnotationPreview)]; set => this[nameof(ShowAnnotationPreview)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowQuantitativePreview { get => (bool)this[nameof(ShowQuantitativePreview)]; set => this[nameof(ShowQuantitativePreview)] = value; }

        [UserScopedSetting, DefaultSettingValue("50")]
        public int MaxAnnotationsInPreview { get => (int)this[nameof(MaxAnnotationsInPreview)]; set => this[nameof(MaxAnnotationsInPreview)] = value; }

        /// <summary>
        /// The default "Default" is a third state besides True and False, so the _fast flag below
        /// reads false for both Default and False, and true only after the setting is set to True.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Default")]
        public TriState ShowAnnotationTrackQualityMarks { get => (TriState)this[nameof(ShowAnnotationTrackQualityMarks)]; set => this[nameof(ShowAnnotationTrackQualityMarks)] = value; }

        /// <summary>The quality-marks setting as a plain flag: on only when it was set on.</summary>
        public bool ShowAnnotationTrackQualityMarks_fast => ShowAnnotationTrackQualityMarks == TriState.True;

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AutoColorSyntenyTrackElements { get => (bool)this[nameof(AutoColorSyntenyTrackElements)]; set => this[nameof(AutoColorSyntenyTrackElements)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowInternalIds { get => (bool)this[nameof(ShowInternalIds)]; set => this[nameof(ShowInternalIds)] = value; }

        /// <summary>
        /// Converted from "BARS", the name of a DisplayMode member.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("BARS")]
        public DisplayMode QuantTrackStyle { get => (DisplayMode)this[nameof(QuantTrackStyle)]; set => this[nameof(QuantTrackStyle)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DynamicallyScaleBedGraphValues { get => (bool)this[nameof(DynamicallyScaleBedGraphValues)]; set => this[nameof(DynamicallyScaleBedGraphValues)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DefaultBiDirectionalMarkers { get => (bool)this[nameof(DefaultBiDirectionalMarkers)]; set => this[nameof(DefaultBiDirectionalMarkers)] = value; }

        // Map sets, external files and BLAST

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool ExportMapSet => (bool)this[nameof(ExportMapSet)];

        /// <summary>
        /// No default attribute: the value starts as null rather than as an empty collection, so
        /// readers must check for null before use. The load hook also skips this setting, since it
        /// has no default string.
        /// </summary>
        [UserScopedSetting]
        public StringCollection ExternalDataItems { get => (StringCollection)this[nameof(ExternalDataItems)]; set => this[nameof(ExternalDataItems)] = value; }

        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public int MapNameIndexInSeqName => (int)this[nameof(MapNameIndexInSeqName)];

        /// <summary>
        /// Empty by default, like the connection keys, so a list of grid fields stored empty stays
        /// empty.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string BlastHspListControl_gridFields { get => (string)this[nameof(BlastHspListControl_gridFields)]; set => this[nameof(BlastHspListControl_gridFields)] = value; }

        /// <summary>
        /// Stored as a colour name and converted to a Color; with the load hook, a colour saved
        /// empty comes back as White instead of as Color.Empty.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("White")]
        public Color BlastIdentityColorMin { get => (Color)this[nameof(BlastIdentityColorMin)]; set => this[nameof(BlastIdentityColorMin)] = value; }

        /// <summary>
        /// The same rule applies here, with LimeGreen as the restored value.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("LimeGreen")]
        public Color BlastIdentityColorMax { get => (Color)this[nameof(BlastIdentityColorMax)]; set => this[nameof(BlastIdentityColorMax)] = value; }
    }
}
