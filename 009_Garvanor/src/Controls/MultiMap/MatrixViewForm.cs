/*
 * Shows a synteny multi-plot with a thin progress strip above it. Both are registered as views of
 * one MultiMapSyntenyController, which the constructor builds and which is later attached to or
 * detached from a host multi-map controller on request. Moving the mouse over a plot cell rewrites
 * the status label with the pair of lines under it and their connector count. Closing the form
 * disposes the controller and then the plot.
 */
using System;
using System.Windows.Forms;
using NorveRel.MultiMap;
using TorleNex.MatrixChart;
using DevExpress.XtraEditors;
using Qualara.GUI;
using JetBrains.Annotations;
using Garvanor.IoC;

namespace Garvanor.Controls.MultiMap
{
	[System.ComponentModel.Description("Displays the matrix view, showing neighbour connectors between all the lines")]
	public partial class MatrixViewForm : XtraForm
	{
		private MultiMapSyntenyController syntenyController;
		private readonly SyntenyMultiPlot multiPlot;
		private bool handleCheckboxConnectors;

		public MatrixViewForm()
		{
			InitializeComponent();
			// In the designer the constructor stops after layout, so multiPlot and
			// syntenyController stay null; FormClosed checks for that.
			if (GuiUtils.IsDesignMode(this))
				return;

			labelStatus.Text = "";

			multiPlot = new SyntenyMultiPlot(multiPlotControl.MultiPlot, this, "MultiPlot");
			multiPlot.MultiPlot.CellUnderMouseChanged += multiPlot_CellUnderMouseChanged;
			multiPlot.MultiPlot.ShowInversionIcons = true;

			syntenyController = new MultiMapSyntenyController { ParentControl = this };
			Hades.AutoWire(syntenyController);
			syntenyController.AddView(multiPlot);
			syntenyController.AddView(progressControl);

			handleCheckboxConnectors = true;
		}

		private void multiPlot_CellUnderMouseChanged(object sender, PlotCellEventArgs e)
		{
			var relatedLineCell = e.NewCell.Cell as IRelatedLineCell;
			// Any cell that is not an IRelatedLineCell, including a null one, clears the label.
			if (relatedLineCell == null)
			{
				labelStatus.Text = string.Empty;
				return;
			}

			var text = "[" + relatedLineCell.ReferenceLine.DisplayName +
					   "] x [" + relatedLineCell.ConnectedLine.DisplayName + "]";
			int CountSeqConnectors = relatedLineCell.TotalPointCount;
			// For lines A and B with 12 points this gives "[A] x [B]: 12 connectors"; with 0
			// points the count is left off.
			if (CountSeqConnectors > 0)
				text += string.Format(": {0} connectors", CountSeqConnectors);

			labelStatus.Text = text;
		}

		public void AttachToMultiMap([NotNull] IMultiMapController hostController)
		{
			syntenyController.AttachToMultiMap(hostController, true);
		}

		public void DetachFromMultiMap()
		{
			syntenyController.DetachFromMultiMap();
		}

		private void MatrixViewForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Setting the field to null means a second pass through this handler does not dispose
			// the controller again.
			if (syntenyController != null)
			{
				syntenyController.Dispose();
				syntenyController = null;
			}
			multiPlot?.Dispose();
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
