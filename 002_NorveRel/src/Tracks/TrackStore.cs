/*
 * Serves track options, search options and per-track map info through the base store's
 * LoadIfNeeded, with TrackDao as the loader in each case. The two option lists use fixed string
 * keys, while map info uses a key built from the track id. TrackDao is called by every loader, so
 * it has to be set first.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using Qualara.DataStore;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using log4net;

namespace NorveRel.Tracks
{
    public class TrackStore : CacheBackedStore
    {
        private class LoadTrackDataKey : IItemKey
        {
            public NumId TrackId { get; }

            public LoadTrackDataKey(NumId trackId)
            {
                TrackId = trackId;
            }

            /// <summary>
            /// The track id's string form is the key, so each track id gets its own entry.
            /// </summary>
            public string ToKeyString()
            {
                return TrackId.ToString();
            }
        }

        private const string TRACK_OPTIONS_CACHE_KEY = "TrackOptionsCacheKey";
        private const string TRACK_SEARCH_OPTIONS_CACHE_KEY = "TrackSearchOptionsCacheKey";
        public ITrackDao TrackDao { get; set; }

        public IList<TrackOptions> LoadTrackOptions()
        {
            return LoadIfNeeded(TRACK_OPTIONS_CACHE_KEY, key => TrackDao.LoadTrackOptions().ToList());
        }

        public IList<SearchOptions> LoadSearchOptions()
        {
            return LoadIfNeeded(TRACK_SEARCH_OPTIONS_CACHE_KEY, key => TrackDao.LoadSearchOptions().ToList());
        }

        public TrackMapInfo LoadTrackMapInfo(NumId trackId)
        {
            return LoadIfNeeded(new LoadTrackDataKey(trackId), key => TrackDao.LoadTrackMapInfo(key.TrackId));
        }
    }
}
