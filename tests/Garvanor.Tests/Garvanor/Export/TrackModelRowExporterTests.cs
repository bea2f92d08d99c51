/*
 * Checks that the track exporters map typed identifiers to element ids. Each test wires an
 * exporter the way the export form does, with a GarvanorRowExporter over the ExportStore for the
 * track type, gives it a track model, and calls ResolveIds. The results are read as "key=value"
 * strings, and the keys come back lowercased. Each test calls MainWindowFixture.BehindTheChecks
 * before it uses Hades.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using NorveRel.Export;
using NorveRel.Plate;
using NorveRel.Tree;
using Qualara.Db;
using global::Garvanor.Elements;
using global::Garvanor.Export;
using global::Garvanor.IoC;
using global::Garvanor.Tracks;
using Xunit;
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Tests.Garvanor.Export
{
    /// <summary>
    /// A shown track's own exporter, as the export form wires it (ExportInitController: the track's
    /// model, the store's exporter behind it), naming the track's elements by their names or ids.
    /// </summary>
    [Collection(global::Garvanor.Tests.Garvanor.Controls.BehindTheChecksLast.Name)]
    public class TrackModelRowExporterTests
    {
        /// <summary>chr1's Markers track as the stage loads it (db/seed.sql, 0-based positions).</summary>
        private static GenericBpTrackModel ChrOneMarkers(params MarkerIntervalModel[] more)
        {
            // The empty map model spans 0 to 5999, as chr1 does, so every marker below falls
            // inside it.
            var mapModel = TrackLoadUtils.CreateEmptyMapModel(new MapGridViewItem(new NumId(1L), "chr1", new NumId(1L), "Arabidopsis genome", "bp", 0, 5999));
            var info = new TrackInfo { TrackId = new NumId(1L), MapId = new NumId(1L), Name = "Markers", TrackType = "MARKER_TRACK", OrderNo = 1 };
            // Three seeded markers come first, and any extra markers passed in are appended after
            // them.
            var model = new GenericBpTrackModel(info, mapModel, new List<MarkerIntervalModel>
            {
                new MarkerIntervalModel(new NumId(1L), 419, 419, null) { Name = "At_snp_101", MappingId = new NumId(1L) },
                new MarkerIntervalModel(new NumId(2L), 2599, 2599, null) { Name = "At_snp_102", MappingId = new NumId(2L) },
                new MarkerIntervalModel(new NumId(3L), 4099, 4123, null) { Name = "At_ssr_201", MappingId = new NumId(3L) },
            }.Concat(more).ToList());
            // The model is marked loaded by hand, because nothing here loads it.
            model.IsLoaded = true;
            return model;
        }

        [Fact]
        public void AMarkersIdAndAnotherMarkersNameResolveToTheirMarkers()
        {
            MainWindowFixture.BehindTheChecks();
            var exporter = new GenericTrackModelRowExporter { Exporter = new GarvanorRowExporter(Hades.Get<ExportStore>(), TrackType.MARKER_TRACK) };
            exporter.TrackModel = ChrOneMarkers();

            // "2" can only match by id, and "at_snp_101" differs from At_snp_101 only in case.
            var resolved = exporter.ResolveIds(new List<string> { "2", "at_snp_101" });

            // The name's entry comes first and maps to marker 1, and the id "2" maps to marker 2,
            // so this fixes both the lowercased keys and their order.
            Assert.Equal(new[] { "at_snp_101=1", "2=2" }, resolved.Select(kv => kv.Key + "=" + kv.Value));
        }

        /// <summary>A marker mapped twice on the track (two mappings, one name) resolves by its name.</summary>
        [Fact]
        public void AMarkerMappedTwiceOnTheTrackResolvesByItsName()
        {
            MainWindowFixture.BehindTheChecks();
            var exporter = new GenericTrackModelRowExporter { Exporter = new GarvanorRowExporter(Hades.Get<ExportStore>(), TrackType.MARKER_TRACK) };
            // The extra interval reuses marker id 3 and the name At_ssr_201, with mapping 12 at
            // 5099 to 5123, so the name matches two intervals of one marker.
            exporter.TrackModel = ChrOneMarkers(new MarkerIntervalModel(new NumId(3L), 5099, 5123, null) { Name = "At_ssr_201", MappingId = new NumId(12L) });

            var resolved = exporter.ResolveIds(new List<string> { "At_ssr_201" });

            // The name yields a single entry, for marker 3, even though it matches both mappings.
            Assert.Equal(new[] { "at_ssr_201=3" }, resolved.Select(kv => kv.Key + "=" + kv.Value));
        }

        /// <summary>chr1's Genes track, loaded as the stage loads it, resolves a gene by its id (its genes carry no names).</summary>
        [Fact]
        public void AGenesIdResolvesToItsGeneOnTheGenesTrack()
        {
            MainWindowFixture.BehindTheChecks();
            // The Genes track is built from the database: the map item, the track's info, an empty
            // model, and then that track's high-resolution data merged in by its track id.
            var item = Hades.Get<PropertyStore>().GetMapItem(new NumId(1L));
            var info = Hades.Get<PlateStore>().LoadMapTracks(new NumId(1L)).Single(t => t.Name == "Genes");
            var genes = TrackLoadUtils.CreateTrackModel(info, TrackLoadUtils.CreateEmptyMapModel(item));
            var data = Hades.Get<PlateStore>().RefinePlateData(new PlateData { MapItem = item }, new[] { info.TrackId.Value },
                LoadPlateOptions.HighResTracks, LoadPlateOptions.None, null, null);
            genes.MergeTrackData(data.TrackData[info.TrackId.Value]);
            genes.IsLoaded = true;
            var exporter = new AnnotTrackModelRowExporter { Exporter = new GarvanorRowExporter(Hades.Get<ExportStore>(), TrackType.ANNOT_TRACK) };
            exporter.TrackModel = genes;

            // The genes carry no names, so "2" can only match gene id 2.
            var resolved = exporter.ResolveIds(new List<string> { "2" });

            Assert.Equal(new[] { "2=2" }, resolved.Select(kv => kv.Key + "=" + kv.Value));
        }
    }
}
