/*
 * Displays a pair of connector counts as a Venn-style diagram drawn by
 * MultiMapUtils.RenderVennCounts. The control repaints when the counts are assigned, when
 * Proportional actually changes and on every resize. Assigning counts also rebuilds the hover
 * tooltip from the same values. ConnectorCoords is a value key for a connector that carries pixel
 * ends, bins and units.
 */
using System;
using System.Windows.Forms;
using NorveRel;
using static NorveRel.CommonModels.Maps;
using NorveRel.MultiMap;
using DevExpress.XtraEditors;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using Qualara.Common;
using TorleNex.GraphicsDX;
using Qualara.Statistics.Clustering;
using TorleNex.MatrixChart;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Garvanor.Controls.MultiMap
{
	/// <summary>
	/// Equality and hashing look only at FromBin and ToBin, so connectors with different pixel ends
	/// or units compare equal when they share bins. SetBin changes that key, so a value must not be
	/// re-binned while it sits in a hash set or dictionary.
	/// </summary>
	internal struct ConnectorCoords : IEquatable<ConnectorCoords>
	{
		public readonly int XFrom;
		public readonly int XTo;
		public readonly int YFrom;
		public readonly int YTo;

		public int FromBin;
		public int ToBin;

		public double FromUnits;
		public double ToUnits;

		public ConnectorCoords(int xFrom, int yFrom, int xTo, int yTo, int fromBin, int toBin, double fromUnits, double toUnits)
		{
			XFrom = xFrom;
			XTo = xTo;
			YFrom = yFrom;
			YTo = yTo;
			FromBin = fromBin;
			ToBin = toBin;
			FromUnits = fromUnits;
			ToUnits = toUnits;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(ConnectorCoords other)
		{
			return FromBin == other.FromBin && ToBin == other.ToBin;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			return obj is ConnectorCoords && Equals((ConnectorCoords)obj);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode()
		{
			// Multiplication binds tighter than XOR. For example, FromBin 2 and ToBin 5 give 794 ^
			// 5 = 799.
			return FromBin * 397 ^ ToBin;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SetBin(int fromBin, int toBin)
		{
			FromBin = fromBin;
			ToBin = toBin;
		}
	}

	[Description("Renders a diagonal venn diagram of missing/connected feature counts")]
	public class ConnectorCountsVenn : DevExpress.XtraEditors.XtraUserControl
	{
		ConnectorCounts _connectorCounts;
		bool _proportional;

		private IContainer components;
		private DevExpress.Utils.ToolTipController toolTipController;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ConnectorCounts ConnectorCounts
		{
			get { return _connectorCounts; }
			// There is no equality check here, so assigning the same counts again still rebuilds
			// the tooltip and repaints.
			set
			{
				_connectorCounts = value;
				var toolTipText = FormatToolTip(value);
				toolTipController.SetToolTip(this, toolTipText);
				this.Refresh();
			}
		}

		[Description("If true, scale the aspect ratio of the rectangle according to the connector count ratios for both axes")]
		[DefaultValue(false)]
		public bool Proportional {
			get
			{
				return _proportional;
			}
			set
			{
				if (_proportional != value)
				{
					_proportional = value;
					this.Refresh();
				}
			}
		}

		private string FormatToolTip(ConnectorCounts value)
		{
			// Empty counts get an empty tooltip before any division is attempted.
			if (value.IsEmpty)
				return string.Empty;

			var refPercentConnected = (double)value.RefConnectorCount / value.RefFeatureCount;
			var toPercentConnected = (double)value.ToConnectorCount / value.ToFeatureCount;
			
			// When both axes have the same connector count, each axis line shows its feature count
			// and percentage, and the shared total is printed once. For example, 50 connectors
			// against 200 reference features is shown as 25.0%.
			if (value.RefConnectorCount == value.ToConnectorCount)
			{
				return $"X: {value.RefFeatureCount:N0} ({refPercentConnected:P1})\n" +
				       $"Y: {value.ToFeatureCount:N0} ({toPercentConnected:P1})\n" +
				       $"(total {value.RefConnectorCount:N0} connectors)";
			}
			else
			{
				return $"X coverage: {value.RefConnectorCount:N0} / {value.RefFeatureCount:N0} ({refPercentConnected:P1})\n" +
				       $"Y coverage: {value.ToConnectorCount:N0} / {value.ToFeatureCount:N0} ({toPercentConnected:P1})\n";
			}
		}

		public ConnectorCountsVenn()
		{
			InitializeComponent();
			// Every property change and resize calls Refresh, so double buffering keeps the
			// repeated full repaints from flickering.
			this.DoubleBuffered = true;

			_proportional = false;

			// Outside the designer the counts stay at their default until the property is set.
			if (Qualara.GUI.GuiUtils.IsDesignMode(this))
			{
				_connectorCounts = new ConnectorCounts(100, 50, 45, 45);	//In the visual designer, show a plot with some dummy connectors, so something is displayed
			}

			this.Paint += this_Paint;
			this.SizeChanged += this_SizeChanged;
		}

		private void this_SizeChanged(object sender, EventArgs e)
		{
			this.Refresh();
		}

		private void this_Paint(object sender, PaintEventArgs e)
		{
			MultiMapUtils.RenderVennCounts(e.Graphics, ClientRectangle, _connectorCounts, _proportional);
		}

		protected override void Dispose(bool disposing)
		{
			// The container owns the tooltip controller, so disposing it releases that controller
			// too.
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.toolTipController = new DevExpress.Utils.ToolTipController(this.components);
			this.SuspendLayout();
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Name = "ConnectorCountsVenn";
			this.ResumeLayout(false);
		}
	}
}
