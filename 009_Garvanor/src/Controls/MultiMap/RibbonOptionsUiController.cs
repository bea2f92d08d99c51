/*
 * Keeps the ribbon checkbox, an optional multi-color checkbox and the cluster density slider in
 * step with the parent controller's EnableRibbons and ClusteringOptions. User changes flow from
 * the control events into ParentController, and Update copies controller state back into the
 * controls. Slider values are also remembered per categorized track type, which restored settings
 * can seed and ManualClusteringOptions exposes as a copy. The event handlers do nothing until
 * ParentController is set.
 */
using System;
using System.Collections.Generic;
using Qualara.Statistics.Clustering;
using static NorveRel.CommonModels.Maps;
using NorveRel.MultiMap;
using DevExpress.XtraEditors;
using TorleNex.Common;

#pragma warning disable 108

namespace Garvanor.Controls.MultiMap
{
	public class RibbonOptionsUiController : IMultiMapView
	{
		private readonly CheckEdit checkBoxRibbons;
		private CheckEdit checkBoxMultiColor;
		private readonly NumericSlider sliderClusterDensity;

		/// <summary>
		/// This is false only while Update sets the slider, so that change is not written back to
		/// the controller.
		/// </summary>
		private bool handleSlider;

		private TrackType selectedTrackType;

		/// <summary>
		/// Keys are CategorizeTrackType results, so track types in the same category share one
		/// entry.
		/// </summary>
		private IDictionary<TrackType, ConnectorClusteringOptions> manualOptionsByTrackType;

		public RibbonOptionsUiController(CheckEdit checkBoxRibbons, NumericSlider sliderClusterDensity)
		{
			Name = nameof(RibbonOptionsUiController);
			this.checkBoxRibbons = checkBoxRibbons;
			this.sliderClusterDensity = sliderClusterDensity;

			this.handleSlider = true;

			checkBoxRibbons.CheckedChanged += checkBoxRibbons_CheckedChanged;
			sliderClusterDensity.ValueChanged += sliderClusterDensity_ValueChanged;

			this.manualOptionsByTrackType = new Dictionary<TrackType, ConnectorClusteringOptions>();
		}

		public CheckEdit CheckBoxMultiColor
		{
			get => checkBoxMultiColor;
			set
			{
				// Unhooking the old checkbox before hooking the new one keeps a single checkbox
				// attached to the handler.
				if (checkBoxMultiColor != value)
				{
					if (checkBoxMultiColor != null)
						checkBoxMultiColor.CheckStateChanged -= checkBoxMultiColor_CheckedChanged;
					checkBoxMultiColor = value;
					if (checkBoxMultiColor != null)
						checkBoxMultiColor.CheckStateChanged += checkBoxMultiColor_CheckedChanged;
				}
			}
		}

		private void checkBoxMultiColor_CheckedChanged(object sender, EventArgs e)
		{
			if (ParentController == null)
				return;

			var existingOptions = ParentController.ClusteringOptions;
			var multiColor = checkBoxMultiColor.Checked;
			if (existingOptions == null || existingOptions.MultiColor != multiColor)
			{
				// The change is made on a clone, or on fresh options if there are none, and the
				// controller gets a new instance. It is assigned only when the value differs.
				var options = (ConnectorClusteringOptions)existingOptions?.Clone() ?? new ConnectorClusteringOptions();
				options.MultiColor = multiColor;
				ParentController.ClusteringOptions = options;
			}
		}

		private void checkBoxRibbons_CheckedChanged(object sender, EventArgs e)
		{
			if (ParentController == null)
				return;

			var enable = checkBoxRibbons.Checked;
			if (ParentController.EnableRibbons != enable)
				ParentController.EnableRibbons = enable;
			// The slider follows the ribbon checkbox even when the controller already had that
			// value.
			sliderClusterDensity.Enabled = enable;
		}

		private void sliderClusterDensity_ValueChanged(object sender, EventArgs e)
		{
			if (!handleSlider)
				return;

			if (ParentController == null)
				return;

			// Unlike the multi-color handler, this edits the controller's current options in
			// place. The same instance is stored for the selected category, so the two stay
			// shared.
			var options = ParentController.ClusteringOptions ?? new ConnectorClusteringOptions();
			options.SearchRadius = sliderClusterDensity.Value;

			manualOptionsByTrackType[ MultiMapUtils.CategorizeTrackType(selectedTrackType) ] = options;
			ParentController.ClusteringOptions = options;
		}

		#region Implementation of IMultiMapView

		public IMultiMapControllerBase ParentController { get; set; }

		public string Name { get; set; }

		public TrackType SelectedTrackType
		{
			get { return selectedTrackType; }
			set
			{
				var updatedTrackType = MultiMapUtils.CategorizeTrackType(value);
				if (updatedTrackType != selectedTrackType)
				{
					// When leaving the default track type, its options are copied to the new type.
					// A density set before any type was chosen therefore carries over to the first
					// one chosen.
					if (selectedTrackType == default(TrackType) &&
						manualOptionsByTrackType.TryGetValue(selectedTrackType, out var defaultOptions))
					{
						manualOptionsByTrackType[updatedTrackType] = defaultOptions;
					}

					selectedTrackType = updatedTrackType;
				}
			}
		}

		public void SetManualClusteringOptions(MultiMapClusteringOptions restoredOptions)
		{
			// Restored options with no densities or a Version below 1 are ignored.
			if (restoredOptions?.RibbonDensity == null || restoredOptions.Version < 1)
				return;

			foreach (var kvp in restoredOptions.RibbonDensity)
			{
				var trackType = MultiMapUtils.CategorizeTrackType(kvp.Key);
				// Existing entries only get a new SearchRadius and keep their other settings.
				if (!manualOptionsByTrackType.TryGetValue(trackType, out var options))
					manualOptionsByTrackType[trackType] = options = new ConnectorClusteringOptions();
				options.SearchRadius = kvp.Value;
			}
		}

		/// <summary>
		/// The copy is shallow: callers cannot change the keys, but they share the option objects.
		/// </summary>
		public IDictionary<TrackType, ConnectorClusteringOptions> ManualClusteringOptions =>
			new Dictionary<TrackType, ConnectorClusteringOptions>(manualOptionsByTrackType);

		public MultiMapUpdate SupportedUpdates => MultiMapUpdate.Ribbons | MultiMapUpdate.RibbonOptions;

		public void Update(MultiMapUpdate updates)
		{
			if (ParentController == null)
				return;

			if ((updates & (MultiMapUpdate.Ribbons | MultiMapUpdate.RibbonOptions)) != 0)
			{
				var enable = ParentController.EnableRibbons;
				if (enable != checkBoxRibbons.Checked)
					checkBoxRibbons.Checked = enable;

				var options = ParentController.ClusteringOptions;
				// The multi-color and slider sync runs only when both the options and the
				// multi-color checkbox exist.
				if (options != null && checkBoxMultiColor != null)
				{
					if (checkBoxMultiColor.Checked != options.MultiColor)
						checkBoxMultiColor.Checked = options.MultiColor;

					sliderClusterDensity.Enabled = enable;
					handleSlider = false;
					sliderClusterDensity.Value = ParentController.ClusteringOptions.SearchRadius;
					handleSlider = true;
				}
			}
		}

		#endregion
	}
}
