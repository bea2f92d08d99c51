using System.Collections.Generic;
using System.Linq;
using NorveRel.DataStore;
using NorveRel.Plate;
using Qualara.Common;
using Qualara.Db;
using global::Garvanor.Elements;
using global::Garvanor.IoC;
using Xunit;

namespace Garvanor.Tests.Garvanor.Tracks
{
    /// <summary>
    /// A marker track of a map in bases (chr1's Markers, db/seed.sql), loaded through the program's
    /// plate store and merged into its model, as the stage loads a track whole and the sequence
    /// view loads a range of it.
    /// </summary>
    [Collection(global::Garvanor.Tests.Garvanor.Controls.BehindTheChecksLast.Name)]
    public class GenericBpTrackModelTests
    {
        private static IEnumerable<string> Loaded(Interval nucRange)
        {
            var item = Hades.Get<PropertyStore>().GetMapItem(new NumId(1L));
            var info = Hades.Get<PlateStore>().LoadMapTracks(new NumId(1L)).Single(t => t.Name == "Markers");
            var model = TrackLoadUtils.CreateTrackModel(info, TrackLoadUtils.CreateEmptyMapModel(item));
            var data = Hades.Get<PlateStore>().RefinePlateData(new PlateData { MapItem = item }, new[] { info.TrackId.Value },
                LoadPlateOptions.HighResTracks, LoadPlateOptions.None, nucRange, null);
            model.MergeTrackData(data.TrackData[info.TrackId.Value]);
            return model.Intervals.Select(i => i.Name + "@" + i.Start + ".." + i.End);
        }

        [Fact]
        public void ARangeOfTheTrackHasItsMarkersWhereTheWholeTrackHasThem()
        {
            MainWindowFixture.BehindTheChecks();

            var inRange = Loaded(new Interval(0, 5999)).ToList();
            var whole = Loaded(null).ToList();

            Assert.Equal(new[] { "At_snp_101@419..419", "At_snp_102@2599..2599", "At_ssr_201@4099..4123" }, whole);
            Assert.Equal(whole, inRange);
        }
    }
}
