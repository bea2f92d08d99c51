/*
 * Holds chart items, keeping the given collection itself, and rejects it with a QualaraException
 * unless every Id is valid and no Id repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Exceptions;

namespace TorleNex.Chart
{
	public class ChartModel<TItem, TData> where TItem: ChartModelValue<TData>
	{
		public IReadOnlyCollection<TItem> Items
		{
			get;
			private set;
		}

		public ChartModel(IReadOnlyCollection<TItem> items)
		{
			SetItems(items);
		}

		/// <summary>
		/// Use this constructor if you're extending the class and using it.
		/// </summary>
		protected ChartModel()
		{
		}

		protected void SetItems(IReadOnlyCollection<TItem> items)
		{
			if (items.All(x => x.Id.IsValid) == false)
			{
				throw new QualaraException("IDs in ChartModel must all be valid");
			}

			// Duplicates show up as a set smaller than the item count, so they rely on NumId
			// equality. Items stays null after the protected constructor until SetItems runs.
			var noDuplicateKeys = new HashSet<Qualara.Db.NumId>(items.Select(x => x.Id));
			if (noDuplicateKeys.Count < items.Count)
			{
				throw new QualaraException("IDs in ChartModel collection must be unique");
			}

			Items = items;
		}
	}
}
