using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.Blast;
using NorveRel.Tracks;
using NorveRel.UserSettings;
using Qualara.Db;
using Qualara.IO;
using global::Garvanor.UserSettings;
using Xunit;

namespace Garvanor.Tests.Garvanor.UserSettings
{
    /// <summary>
    /// The stage's track settings (shown or hidden, display mode), kept per map set by the
    /// program's settings manager and saved through its settings store.
    /// </summary>
    public class UserSettingsManagerTests
    {
        /// <summary>A settings store in memory whose next loads can fail, as a store that is briefly out of reach.</summary>
        private class Store : IUserSettingsDao
        {
            public readonly Dictionary<string, List<object>> Saved = new Dictionary<string, List<object>>();
            public int FailingLoads;

            public bool IsAvailable => true;
            public bool Reconnect() => true;
            public void DeleteUserSettings() => Saved.Clear();

            public IEnumerable<T> GetMapSetSettings<T>(string mapSetAccession, bool useCompression)
            {
                if (FailingLoads > 0)
                {
                    FailingLoads--;
                    throw new InvalidOperationException("store out of reach");
                }
                return Saved.TryGetValue(mapSetAccession, out var settings) ? settings.Cast<T>().ToList() : new List<T>();
            }

            public void SaveMapSetSettings<T>(string mapSetAccession, IEnumerable<T> mapTrackSettings, bool useCompression) =>
                Saved[mapSetAccession] = mapTrackSettings.Cast<object>().ToList();

            public void GetBlastSettings(out UserBlastArguments ncbiBlast, out UserBlastArguments wuBlast) { ncbiBlast = null; wuBlast = null; }
            public void SaveBlastSettings(UserBlastArguments ncbiBlast, UserBlastArguments wuBlast) { }
            public List<NumId> GetRecentlyUsedMapSets(string tag = null) => new List<NumId>();
            public void SaveRecentlyUsedMapSets(IList<NumId> recentlyUsedMaps, string tag = null) { }
        }

        private static UserSettingsManager Manager(Store store) =>
            new UserSettingsManager { UserSettingsDao = store, ErrorLogger = new MemoryBufferErrorLogger() };

        /// <summary>
        /// A hidden track's setting, saved in one session, survives a later session whose first
        /// load of the map set failed: that session loads it again and its save keeps it.
        /// </summary>
        [Fact]
        public void ASavedSettingOutlivesASessionWhoseFirstLoadFailed()
        {
            var store = new Store();
            var first = Manager(store);
            first.SetTrackVisibility("AT-SEED-1", "chr1", "Genes", false, true);
            first.SaveSettings();

            store.FailingLoads = 1;
            var second = Manager(store);
            // the failed load shows the default
            Assert.True(second.IsTrackVisible("AT-SEED-1", "chr1", "Genes", true));
            Assert.False(second.IsTrackVisible("AT-SEED-1", "chr1", "Genes", true));
            second.SaveSettings();

            Assert.False(Manager(store).IsTrackVisible("AT-SEED-1", "chr1", "Genes", true));
        }

        /// <summary>
        /// A track that the database shows hidden at first stays hidden on the set's maps when its
        /// display mode was read before its default was registered (as the stage registers it).
        /// </summary>
        [Fact]
        public void ATrackHiddenAtFirstStaysHiddenWhenItsDisplayModeWasReadBefore()
        {
            var settings = Manager(new Store());
            settings.GetDisplayMode("AT-SEED-1", "chr1", "QTLs", true);

            settings.AddDefaultDbVisibility("AT-SEED-1", "QTLs", false);

            Assert.False(settings.IsTrackVisible("AT-SEED-1", "chr2", "QTLs", true));
        }

        /// <summary>A track's setting put, then edited and put again, is found changed the second time.</summary>
        [Fact]
        public void ASettingEditedAfterItWasPutIsChangedWhenPutAgain()
        {
            var pool = new TracksSettingsPool<TrackUserSettings>();
            var settings = new TrackUserSettings { Visibility = true };
            pool.PutSettingsForMap("chr1", settings);
            settings.Visibility = false;

            Assert.True(pool.PutSettingsForMap("chr1", settings));
        }
    }
}
