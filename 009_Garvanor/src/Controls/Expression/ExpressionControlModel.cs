/*
 * Holds two sample lists and a cluster selection for an expression control, moving samples between
 * the lists in either direction. The constructor creates all three, so callers never see them
 * null; Clear, ReplaceAvailableSamples and the pick methods then change the lists' contents in
 * place.
 */
using System.Collections.Generic;

using Qualara.Collections.Generic;
using Qualara.Common;

using NorveRel.Expression;

namespace Garvanor.Controls.Expression
{
	public class ExpressionControlModel
	{
		public ExperimentsListModel PickedSamples { get; private set; }
		public ObservableList<SampleItem> AvailableSamples { get; private set; }
		public ClusterSelectionModel ClusterSelectionModel { get; private set; }

		/// <summary>
		/// True only when the picked list has at least one entry.
		/// </summary>
		public bool HavePickedSamples
		{
			get { return PickedSamples != null && PickedSamples.Count > 0; }
		}

		public ExpressionControlModel()
		{
			this.PickedSamples = new ExperimentsListModel();
			this.AvailableSamples = new ObservableList<SampleItem>();
			this.ClusterSelectionModel = new ClusterSelectionModel();
		}

		/// <summary>
		/// Empties both sample lists but leaves ClusterSelectionModel as it was.
		/// </summary>
		public void Clear()
		{
			this.AvailableSamples.Clear();
			this.PickedSamples.Clear();
		}

		public void ReplaceAvailableSamples(ObservableList<SampleItem> newSamples)
		{
			// The Clear and AddRange run between BeginUpdate and EndUpdate, so the swap is
			// bracketed as one update.
			this.AvailableSamples.BeginUpdate();
			this.AvailableSamples.Clear();
			this.AvailableSamples.AddRange(newSamples);
			this.AvailableSamples.EndUpdate();
		}

		public void PickSamples(System.Collections.IEnumerable selectedItems)
		{
			QualaraUtil.MoveRange<SampleItem>(this.PickedSamples, this.AvailableSamples, selectedItems);
		}

		public void UnPickSamples(System.Collections.IEnumerable selectedItems)
		{
			// Same helper as PickSamples, with the two lists passed in the opposite order.
			QualaraUtil.MoveRange<SampleItem>(this.AvailableSamples, this.PickedSamples, selectedItems);
		}
	}
}
