using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Search;
using NorveRel.Tree;
using log4net;

namespace Garvanor.Controls.SearchHitSummary
{
	/// <summary>
	/// Holds the hits of a search for the hit summary, grouped by map set and map in a
	/// SearchHitSummaryModel. Setting the hits selects their map sets, in the order of the hits,
	/// and loads the maps of those not loaded yet through MapDao, in the background; while a load
	/// runs the controller is busy, and when it ends SearchHitDetailsLoaded names the loaded map
	/// sets. Selecting a hit selects its map set. Events are raised on the thread that made the
	/// controller.
	/// </summary>
	public class SearchHitSummaryController
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SearchHitSummaryController));

		private readonly SearchHitSummaryModel model = new SearchHitSummaryModel();
		private readonly SynchronizationContext context = SynchronizationContext.Current;
		private IList<SearchHit> selectedSearchHits = new SearchHit[0];
		private ICollection<NumId> selectedMapSetIds = new NumId[0];
		private int busyCount;

		public event EventHandler BusyChanged;
		public event EventHandler SelectedMapSetIdsChanged;
		public event EventHandler<SearchHitDetailsLoadedEventArgs> SearchHitDetailsLoaded;

		/// <summary>Loads the maps of the hits' map sets; without it the map sets stay unloaded.</summary>
		public IMapDao MapDao { get; set; }

		public IList<SearchHit> Hits
		{
			get => model.Hits;
			set
			{
				model.Hits = value;
				var mapSetIds = (value ?? new SearchHit[0])
					.Where(hit => hit.MapSetId.HasValue && hit.MapId.HasValue)
					.Select(hit => hit.MapSetId.Value)
					.Distinct()
					.ToList();
				SelectedMapSetIds = mapSetIds;
				LoadDetails(mapSetIds.Where(id => !model.IsLoaded(id)).ToList());
			}
		}

		public bool HasHits => model.Hits.Count > 0;

		public bool Busy => busyCount > 0;

		/// <summary>
		/// The chosen hits, never null. Choosing a hit of another map set selects that map set.
		/// </summary>
		public IList<SearchHit> SelectedSearchHits
		{
			get => selectedSearchHits;
			set
			{
				selectedSearchHits = value ?? new SearchHit[0];
				var mapSetId = selectedSearchHits.FirstOrDefault(hit => hit.MapSetId.HasValue && model.GetMapSetInfo(hit.MapSetId.Value) != null)?.MapSetId;
				if (mapSetId.HasValue && !Equals(selectedMapSetIds.FirstOrDefault(), mapSetId.Value))
					SelectedMapSetIds = new[] { mapSetId.Value };
			}
		}

		public ICollection<NumId> SelectedMapSetIds
		{
			get => selectedMapSetIds;
			private set
			{
				selectedMapSetIds = value;
				SelectedMapSetIdsChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public HitMapSetSummary GetMapsetInfo(NumId mapSetId) => model.GetMapSetInfo(mapSetId);

		/// <summary>
		/// From the smallest to the largest position of the map set's loaded maps; null until the
		/// map set is loaded, or when none of its maps has both ends.
		/// </summary>
		public IntervalD GetMapSetInterval(NumId mapSetId)
		{
			var summary = model.GetMapSetInfo(mapSetId);
			if (summary == null || !summary.IsLoaded || !(summary.MinPosition <= summary.MaxPosition))
				return null;
			return new IntervalD(summary.MinPosition.Value, summary.MaxPosition.Value);
		}

		private void LoadDetails(IList<NumId> mapSetIds)
		{
			var dao = MapDao;
			if (dao == null || mapSetIds.Count == 0)
				return;
			SetBusy(+1);
			Task.Run(() =>
			{
				var loaded = new List<Tuple<MapSetItem, IList<MapGridViewItem>>>();
				try
				{
					foreach (var mapSet in dao.LoadMapSetsById(mapSetIds))
					{
						var maps = dao.GetGridViewItems(mapSet.MapSetId)?.Maps ?? new List<MapGridViewItem>();
						loaded.Add(Tuple.Create(mapSet, maps));
					}
				}
				catch (Exception e)
				{
					Logger.Error("Could not load the maps of the hit summary", e);
				}
				OnContext(() =>
				{
					foreach (var item in loaded)
						model.MapSetDetailsLoaded(item.Item1, item.Item2);
					SetBusy(-1);
					SearchHitDetailsLoaded?.Invoke(this, new SearchHitDetailsLoadedEventArgs(loaded.Select(item => item.Item1.MapSetId).ToList()));
				});
			});
		}

		private void SetBusy(int change)
		{
			busyCount += change;
			BusyChanged?.Invoke(this, EventArgs.Empty);
		}

		private void OnContext(Action action)
		{
			if (context == null)
				action();
			else
				context.Post(_ => action(), null);
		}
	}
}
