/*
 * Shows a single button that opens a drop-down panel with the ribbon on/off switch, the
 * one-colour-per-cluster switch and a cluster-density slider. The editors are handed to a
 * RibbonOptionsUiController, which does all the work for track type, manual clustering options,
 * supported updates and applying updates. This class only builds the UI, moves updates onto the UI
 * thread, and refreshes everything it supports as soon as a parent controller is attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Statistics.Clustering;
using static NorveRel.CommonModels.Maps;
using NorveRel.MultiMap;
using DevExpress.XtraEditors;
using TorleNex.Common;

namespace Garvanor.Controls.MultiMap
{
	/// <summary>
	/// A button that drops down the ribbon options of a multi map: ribbons on or off, one colour
	/// per cluster, and the cluster density. A RibbonOptionsUiController keeps them in step with
	/// the controller that this control is added to as a view.
	/// </summary>
	public class DropdownRibbonOptionsControl : XtraUserControl, IMultiMapView
	{
		/// <summary>
		/// These are the slider's bounds; MinLabelText sets "Dense" at 0.001 and MaxLabelText sets
		/// "Loose" at 0.05.
		/// </summary>
		private const double MIN_DENSITY = 0.001;
		private const double MAX_DENSITY = 0.05;

		private readonly SimpleButton button;
		private readonly CheckEdit checkBoxRibbons;
		private readonly CheckEdit checkBoxMultiColor;
		private readonly NumericSlider sliderClusterDensity;
		private readonly ToolStripDropDown dropDown;
		private readonly RibbonOptionsUiController uiController;

		public DropdownRibbonOptionsControl()
		{
			button = new SimpleButton { Dock = DockStyle.Fill, Text = "Ribbons" };
			// The drop-down opens directly below the button's bottom edge.
			button.Click += (s, e) => dropDown.Show(button, new Point(0, button.Height));
			Controls.Add(button);

			checkBoxRibbons = new CheckEdit { Text = "Show ribbons", Dock = DockStyle.Top };
			checkBoxMultiColor = new CheckEdit { Text = "One colour per cluster", Dock = DockStyle.Top };
			sliderClusterDensity = new NumericSlider
			{
				Dock = DockStyle.Top,
				MinValue = MIN_DENSITY,
				MaxValue = MAX_DENSITY,
				MinLabelText = "Dense",
				MaxLabelText = "Loose"
			};
			var panel = new Panel { Size = new Size(220, 110), Padding = new Padding(4) };
			// All three editors are docked to the top, and the one added last docks first, so the
			// order on screen is ribbons, multi-colour, then slider.
			panel.Controls.Add(sliderClusterDensity);
			panel.Controls.Add(checkBoxMultiColor);
			panel.Controls.Add(checkBoxRibbons);
			dropDown = new ToolStripDropDown { Padding = Padding.Empty };
			// With AutoSize off and the size copied from the panel, the drop-down keeps the
			// panel's 220 by 110 pixels.
			dropDown.Items.Add(new ToolStripControlHost(panel) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = panel.Size });

			uiController = new RibbonOptionsUiController(checkBoxRibbons, sliderClusterDensity) { CheckBoxMultiColor = checkBoxMultiColor };
			Name = nameof(DropdownRibbonOptionsControl);
		}

		[DefaultValue("Ribbons")]
		public string ButtonText
		{
			get => button.Text;
			set => button.Text = value;
		}

		public void SetSelectedTrackType(TrackType trackType)
		{
			uiController.SelectedTrackType = trackType;
		}

		public IDictionary<TrackType, ConnectorClusteringOptions> ManualClusteringOptions => uiController.ManualClusteringOptions;

		public void SetManualClusteringOptions(MultiMapClusteringOptions restoredOptions)
		{
			uiController.SetManualClusteringOptions(restoredOptions);
		}

		#region IMultiMapView

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IMultiMapControllerBase ParentController
		{
			get => uiController.ParentController;
			set
			{
				uiController.ParentController = value;
				if (value != null)
				{
					// Attaching a controller pulls every supported item at once, so the editors
					// show its current state without waiting for its next update.
					Update(SupportedUpdates);
				}
			}
		}

		public MultiMapUpdate SupportedUpdates => uiController.SupportedUpdates;

		public void Update(MultiMapUpdate updates)
		{
			if (InvokeRequired)
			{
				// Updates from other threads are posted to the UI thread before they reach the UI
				// controller.
				BeginInvoke(() => uiController.Update(updates));
				return;
			}
			uiController.Update(updates);
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// dropDown is not in Controls, so base.Dispose would not dispose it.
				dropDown.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
