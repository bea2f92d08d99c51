using Qualara;
using EvvoLia.Sequence;
using Qualara.Common;
using Qualara.Db;
using NorveRel;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export;
using NorveRel.Highlight;
using NorveRel.QtlModels;
using NorveRel.Tracks;
using Garvanor.Elements.Tracks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvanor.Tracks {
	/// <summary>
	/// Base for a map's models; it owns the track list and the current selection, and guards both
	/// with SyncRoot.
	/// </summary>
	public abstract class MapModel {
		/// <summary>
		/// Putting an empty MapItem for ALIGNMENT and MIP Mapping, to be overriden later.
		/// </summary>
		protected MapModel() {
			trackModels = new List<TrackModel>();
			MapItem = new MapItem();
		}

		#region LOCK

		/// <summary>
		/// Lock shared by the track list, the selection and any code that must see them
		/// consistently.
		/// </summary>
		public readonly object SyncRoot = new object();

		#endregion

		#region TRACKS

		private List<TrackModel> trackModels;
		/// <summary>
		/// Use GetTrackModels
		/// </summary>
		[Obsolete("Use GetTrackModels()")]
		public List<TrackModel> TrackModels {
			get { return trackModels; }
			set {
				lock (SyncRoot) {
					trackModels = value;
				}
			}
		}

		#endregion

		#region MARKERS SELECTION

		public List<IItemHighlight> SelectedItems = null;		

		#endregion

		#region IDS

		public IMapItem MapItem { get; set; }

		/// <summary>
		/// The setter only creates a MapItem when none exists, so assigning an id to a map that
		/// already has one does nothing.
		/// </summary>
		public NumId MapId {
			get => MapItem.MapId;
			set {
				if(MapItem == null) {
					MapItem = new MapItem(value);
				}
			}
		}

		/// <summary>
		/// Falls back to INVALID_ID while no MapItem is set.
		/// </summary>
		public NumId MapSetId => MapItem != null ? MapItem.MapSetId : NumId.INVALID_ID;

		#endregion

		public bool IsScaffold = false;

		#region MAP TYPES
		public MapType MapType;

		public DistanceUnitTypes DistanceUnitType = DistanceUnitTypes.UNKNOWN_DU;
		#endregion

		#region POSITION

		/// <summary>
		/// Example: MinCoord 10 and MaxCoord 250 give a Length of 240.
		/// </summary>
		public double Length => MaxCoord - MinCoord;
		public double MinCoord { get; set; }
		public double MaxCoord { get; set; }

		#endregion
		
		#region TRANSLATION TABLES
		public int TranslationCode { get; set; }

		public virtual bool CanHaveSequence => false;

		public bool IsTranslationTableLoaded() {
			return TranslationTable.IsTranslationCodeLoaded(TranslationCode);
		}
		#endregion

		#region TRACK METHODS

		public GenericBpTrackModel GetNewTrackModel(
			MarkerTrack sourceTrack) {
			GenericBpTrackModel trackModel = new GenericBpTrackModel(
				info: new TrackInfo {
					MapId = sourceTrack.Model.MapModel.MapId,
					IsShownFirst = true								//GenericBp tracks are shown first by default
					},
				null) {
				MapModel = this			//We need map model filled to check for split lines
			};
			// Copy-on-write: a new list replaces the old one, so lists already returned by
			// GetTrackModels are never changed under a reader.
			lock (SyncRoot) {
				List<TrackModel> newList = trackModels.ToList();
				newList.Add(trackModel);
				trackModels = newList;
			}
			return trackModel;
		}
		#endregion

		/// <summary>
		/// Sets the selected elements of the currently maps.
		/// If there's a selection currently, first un-select all items, then select
		/// the given items
		/// </summary>
		public void SetSelected(IEnumerable<IItemHighlight> itemsToSelect) {
			// The list is cleared in place, so any caller still holding the old SelectedItems
			// reference sees the new selection.
			lock(SyncRoot) {
				if (SelectedItems == null) {
					SelectedItems = new List<IItemHighlight>();
				} else {
					SelectedItems.Clear();
				}
				// A null argument leaves an empty, non-null selection; UnSelectElements leaves it
				// null instead.
				if(itemsToSelect != null) {
					SelectedItems.AddRange(itemsToSelect);
				}
			}
		}

		/// <summary>
		/// Un-select all the markers in this map model
		/// </summary>
		public void UnSelectElements() {
			lock(SyncRoot) {
				this.SelectedItems = null;
			}
		}

		public IList<TrackInfo> GetTrackItems() {
			lock (SyncRoot) {
				// Returns null when the track list has been set to null.
				return trackModels?.Select(tm => tm.TrackInfo).ToList();
			}
		}

		/// <summary>
		/// Gets a copy of the TrackModels
		/// </summary>
		/// <returns></returns>
		public IList<TrackModel> GetTrackModels() {
			lock (SyncRoot) {
				return trackModels?.ToList();
			}
		}

	}//end class model

}//end namespace
