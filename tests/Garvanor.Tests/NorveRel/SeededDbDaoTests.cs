/*
 * Runs the program's database DAOs and static query helpers against the seeded database, with each
 * DAO given the same thread-local DB factory. The tests check that seeded rows come back for maps,
 * genes, markers, search, QTLs, traits, export, NGS tiles, synteny, sessions, grouping, bed graph
 * tiles and organism config. A test that needs extra rows inserts them, runs its steps, and
 * deletes the rows in a finally block; WithAMapSet does this for a map set and its single map.
 * Some tests write nothing lasting, by not committing a transaction or by a read-only run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.Annot;
using NorveRel.Bed;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using NorveRel.Export;
using NorveRel.Ngs;
using NorveRel.Plate;
using NorveRel.Qtl;
using NorveRel.QtlModels;
using NorveRel.Qualifier;
using NorveRel.Search;
using NorveRel.Session;
using NorveRel.Synteny;
using NorveRel.Term;
using NorveRel.Tree;
using Qualara.Cache;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.Db.Factory;
using static NorveRel.CommonModels.Maps;
using WwwShared.Dao;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// One query of each DAO kind, through the program's own database DAOs wired to the seeded
    /// MariaDB (db/seed.sql) as the program wires them (a DB factory on QualaraDbFactory): the
    /// seeded rows come back.
    /// </summary>
    public class SeededDbDaoTests : IDisposable
    {
        /// <summary>
        /// This is read once per process; set GARVANOR_DB_CONNECTION to point the tests at another
        /// database.
        /// </summary>
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                                  ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";

        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own
        /// factory, and Dispose releases it.
        /// </summary>
        readonly ThreadLocalDbFactory factory = new ThreadLocalDbFactory(ConnectionString, provider: QualaraDb.PROV_NAME_MYSQL);

        public void Dispose() => factory.Dispose();

        /// <summary>
        /// Reads a sequence straight from genome_dna_vw, so gene sequences are checked against the
        /// stored bases rather than a copied literal.
        /// </summary>
        string GenomeSequence(long genomeDnaId)
        {
            using (var conn = factory.OpenConnection(true))
            using (var rs = conn.Db.SelectB("select seq from genome_dna_vw where genome_dna_id = :genomeDnaId", "genomeDnaId", genomeDnaId))
            {
                // Fails the test when the view has no row for the id.
                Assert.True(rs.NextRow());
                return rs.GetString(0);
            }
        }

        [Fact]
        public void MapsOfAMapSetComeBackWithTheirOrganismAndSequence()
        {
            var dao = new QualaraDbMapDao { QualaraDbFactory = factory };

            // Map set 1 is the Arabidopsis genome of the seed; its three maps come back in this
            // order.
            var maps = dao.GetGridViewItems(new NumId(1L)).Maps;

            Assert.Equal(new[] { "chr1", "chr2", "scf_1" }, maps.Select(m => m.MapName));
            Assert.All(maps, m => Assert.Equal("Arabidopsis thaliana (Col-0)", m.MapSet.OrganismName));
            Assert.Equal("bp", maps[0].DistanceUnit);
            // the map spans its whole sequence (0-based ends), which the database holds
            Assert.Equal(6000, maps[0].SequenceInfo.SequenceLength);
            // A 6000-base sequence with zero-based ends spans 0..5999, so End is 5999.
            Assert.Equal(5999d, maps[0].End);
        }

        [Fact]
        public void MatchingMoreExternalMapsThanOneQueryTakesFindsTheMapsOfEveryBlock()
        {
            var dao = new QualaraDbMapDao { QualaraDbFactory = factory, Strategy = new ExternalMapMatchStrategy() };
            // 600 names give three lists of 600 terms (map name, accession, chromosome name),
            // asked in blocks of 500 terms.
            var names = Enumerable.Range(0, 600).Select(i => "contig_" + i).ToList();
            // Only two names hit seeded maps: chr1 by its map name, and SEED_chr2 as chr2's
            // accession (see the exact-match test). The other 598 names match nothing, so any lost
            // block would show as a missing map.
            names[50] = "chr1";
            names[300] = "SEED_chr2";

            // The result is a dictionary, so its map names are compared after sorting rather than
            // in block order.
            var found = dao.FindMatchingMaps(new NumId(1L), names.Select(n => new ExternalMapInfo { MapName = n }).ToList(), null);

            Assert.Equal(new[] { "chr1", "chr2" }, found.Values.Select(m => m.MapName).OrderBy(n => n));
        }

        [Fact]
        public void MatchingExternalMapsWhoseTermsFillAQueryExactlyFindsTheirMaps()
        {
            var dao = new QualaraDbMapDao { QualaraDbFactory = factory, Strategy = new ExternalMapMatchStrategy() };
            // 250 names give three lists of 250 terms: the first two fill a block of 500 exactly.
            var names = Enumerable.Range(0, 250).Select(i => "contig_" + i).ToList();
            // Three lists of 250 make 750 terms, so a second block takes the last 250. chr1 at
            // index 50 and SEED_chr2 at index 200 both fall inside the first 250 names.
            names[50] = "chr1";
            names[200] = "SEED_chr2";

            var found = dao.FindMatchingMaps(new NumId(1L), names.Select(n => new ExternalMapInfo { MapName = n }).ToList(), null);

            Assert.Equal(new[] { "chr1", "chr2" }, found.Values.Select(m => m.MapName).OrderBy(n => n));
        }

        [Fact]
        public void AnExactMatchByAccessionFindsTheMapOfThatAccession()
        {
            var dao = new QualaraDbMapDao { QualaraDbFactory = factory };

            // SEED_chr2 is expected to match exactly one map of map set 1: chr2.
            var found = dao.FindExactMatchingMaps(new NumId(1L), new[] { "SEED_chr2" }, true, false);

            Assert.Equal("chr2", Assert.Single(found).MapName);
        }

        [Fact]
        public void GeneModelComesBackWithNameExonsQualifiersExpressionAndSequence()
        {
            var dao = new QualaraDbAnnotDao { QualaraDbFactory = factory };
            // These flags are combined so one call loads the details, qualifiers, name, exons,
            // expression values and unspliced DNA that the asserts read.
            var options = LoadAnnotOptions.AnnotDetails | LoadAnnotOptions.QualifierDetails | LoadAnnotOptions.GeneName
                          | LoadAnnotOptions.Exons | LoadAnnotOptions.UnsplicedSequence | LoadAnnotOptions.UnsplicedSequenceDna
                          | LoadAnnotOptions.ExpressionData;

            // AtGH1: two exons, 500..890 and 1010..1400, on the plus strand of chr1
            var gene = dao.LoadAnnotProperties(options, LoadAnnotOptions.None, new NumId(1L));

            Assert.Equal("AtGH1", gene.GeneName);
            Assert.Equal(2, gene.Exons.Count);
            Assert.Contains("auxin response factor", gene.AnnotQualifiers.Qualifiers.Select(q => q.Value));
            Assert.Equal(7.9, gene.ExpressionData.LinkedDictionary["flower"]);
            var dna = gene.UnsplicedSequence.UnsplicedDna.ToString();
            // Exons at 500..890 and 1010..1400 give an unspliced span of 1400 - 500 + 1 = 901
            // bases, starting at zero-based index 499. The DNA is compared upper-cased.
            Assert.Equal(GenomeSequence(1L).Substring(499, 901), dna.ToUpperInvariant());
        }

        [Fact]
        public void MinusStrandGeneLoadsOnItsStrandOnTheTrackAndInItsSequence()
        {
            // AtFT1: strand '-' over 2000..3200 of chr1, on the Genes track 2
            var map = new QualaraDbMapDao { QualaraDbFactory = factory }.GetGridViewItems(new NumId(1L)).Maps[0];
            // Loads the high-resolution data of track 2 on chr1, so the gene can be read as the
            // track shows it.
            var plate = new QualaraDbPlateDao { QualaraDbFactory = factory }.RefinePlateData(new PlateData { MapItem = map },
                new[] { new NumId(2L) }, LoadPlateOptions.HighResTracks, LoadPlateOptions.None, null, null);
            var gene = new QualaraDbAnnotDao { QualaraDbFactory = factory }.LoadAnnotProperties(
                LoadAnnotOptions.Exons | LoadAnnotOptions.UnsplicedSequence | LoadAnnotOptions.UnsplicedSequenceDna, LoadAnnotOptions.None, new NumId(2L));

            // The track data is cast to annotation track data to reach its genes; gene 2 is AtFT1.
            var onTrack = ((AnnotTrackData)plate.TrackData[new NumId(2L)]).Annots.Single(g => g.GeneNo == new NumId(2L));
            Assert.Equal(ORI.OPP, onTrack.Span.Ori);
            // 2000..3200 is 1201 bases starting at index 1999. The expected DNA is the Complement
            // of that stored span.
            Assert.Equal(EvvoLia.Sequence.Dna.Complement(GenomeSequence(1L).Substring(1999, 1201)), gene.UnsplicedSequence.UnsplicedDna.ToString().ToUpperInvariant());
        }

        [Fact]
        public void GeneDetailsListTheGenesTracksBesideItsSequence()
        {
            // AtGH1 on the Genes track of chr1; the track names and the sequence share one connection
            var gene = new QualaraDbAnnotDao { QualaraDbFactory = factory }.LoadAnnotProperties(
                LoadAnnotOptions.Exons | LoadAnnotOptions.AnnotTrackNames | LoadAnnotOptions.UnsplicedSequence | LoadAnnotOptions.UnsplicedSequenceDna,
                LoadAnnotOptions.None, new NumId(1L));

            // Genes is the only track name expected for AtGH1.
            Assert.Equal(new[] { "Genes" }, gene.AnnotTrackNames);
            Assert.Equal(GenomeSequence(1L).Substring(499, 901), gene.UnsplicedSequence.UnsplicedDna.ToString().ToUpperInvariant());
        }

        /// <summary>BrGH1's related marker At_ssr_201 is placed where its mappings are (4100..4124, 4000..4024).</summary>
        [Fact]
        public void RelatedMarkersOfAGeneShowTheirMappedPositions()
        {
            // Gene 5 is BrGH1. Each position comes as text with thousands separators and the unit.
            var markers = new QualaraDbAnnotDao { QualaraDbFactory = factory }.GetRelatedMarkers(new NumId(5L));

            Assert.Equal(new[] { "4,100 - 4,124 bp", "4,000 - 4,024 bp" }, markers.Select(m => m.Position));
        }

        /// <summary>
        /// A multi-map line's genes in a map range (zero-based, as the view's) are those whose bases
        /// it holds (db/seed.sql, chr1's Genes: AtGH1 at 500..1400, AtFT1 at 2000..3200): bases 1..500
        /// hold AtGH1, bases 1,401..2,000 AtFT1 alone.
        /// </summary>
        [Fact]
        public void TheGenesOfAMultiMapRangeAreThoseOnItsBases()
        {
            // The global:: prefix is needed because this test namespace ends in NorveRel, so
            // NorveRel.MultiMap written bare would be looked up under Garvanor.Tests.NorveRel
            // first.
            var dao = new global::NorveRel.MultiMap.QualaraDbMultiMapDao { QualaraDbFactory = factory };

            // Zero-based 0..499 is bases 1..500, which reach AtGH1's first base, 500. 1400..1999
            // is bases 1,401..2,000, past AtGH1's end at 1400, and it reaches AtFT1's first base,
            // 2000.
            Assert.Equal(new[] { new NumId(1L) }, dao.LoadFilteredAnnotFeatureIdsOnTrack(new NumId(2L), null, new IntervalD(0, 499)));
            Assert.Equal(new[] { new NumId(2L) }, dao.LoadFilteredAnnotFeatureIdsOnTrack(new NumId(2L), null, new IntervalD(1400, 1999)));
        }

        [Fact]
        public void GeneLabelCarriesTheConfiguredNameAndFunction()
        {
            var dao = new QualaraDbAnnotDao { QualaraDbFactory = factory };

            // Gene 2 is AtFT1. Its function text is expected as the qualifier name, a colon, and
            // the value.
            var label = dao.GetGeneLabel(new NumId(2L));

            Assert.Equal("AtFT1", label.GeneName);
            Assert.Equal("product: flowering locus protein", label.GeneFunction);
        }

        [Fact]
        public void SearchFindsAMapByNameAndAGeneAndAMarkerByIdOnTheirMaps()
        {
            // The search handlers are static and bound to the first DAO made in the process (the
            // program makes one); this test's DAO stands as that first one.
            CrsDbSearchDao.SearchHandlers = null;
            // This DAO is made right after the handlers are cleared, so it is the first DAO and
            // the handlers bind to this test's factory.
            var dao = new CrsDbSearchDao { QualaraDbFactory = factory };

            // One query per subject: a map by the name A01, a gene by id 2, and a marker by id 3.
            // The marker search uses its own query type.
            var maps = dao.ExecuteSearch(new SearchQuery { Subject = SearchSubject.MAP, Topic = SearchTopic.NAME, Keywords = "A01", MapName = "A01" });
            var genes = dao.ExecuteSearch(new SearchQuery { Subject = SearchSubject.ANNOT, Topic = SearchTopic.ID, Keywords = "2" });
            var markers = dao.ExecuteSearch(new MarkerSearchQuery { Subject = SearchSubject.MARKER, Topic = SearchTopic.ID, Keywords = "3" });

            // If any search fails, the first failing search's message is shown in the failed
            // assert.
            Assert.True(maps.Success && genes.Success && markers.Success, maps.Message ?? genes.Message ?? markers.Message);
            Assert.Equal("Brassica genome", Assert.IsType<MapSearchHit>(Assert.Single(maps.Hits)).MapSetName);
            Assert.Equal("chr1", Assert.IsType<AnnotSearchHit>(Assert.Single(genes.Hits)).MapName);
            // the marker is placed on chr1 and on A01
            Assert.Equal(new[] { "A01", "chr1" }, markers.Hits.Cast<MarkerSearchHit>().Select(h => h.MapName).OrderBy(n => n));
        }

        /// <summary>
        /// An inactive map set is listed by no search of several map set names or accessions, even
        /// when typed first or last: the Map Set tab's by name and by accession, the maps of named map sets.
        /// </summary>
        [Fact]
        public void AnInactiveMapSetIsListedByNoSearchOfSeveralNames()
        {
            // The handlers are cleared again so this test's DAO binds them, whichever test ran
            // before.
            CrsDbSearchDao.SearchHandlers = null;
            var dao = new CrsDbSearchDao { QualaraDbFactory = factory };
            // Map set 9910 is inserted with is_active 0, the last value. So, of the two names
            // asked for, only the seeded Brassica genome (id 2) may come back.
            WithAMapSet(9910, "'Physical', 'OFF-1', 'Inactive genome', 1, 'bp', 1, 0", "'off1', 1, 1, 100", () =>
            {
                long[] MapSets(SearchSubject subject, SearchTopic topic, params string[] keywords)
                {
                    var text = string.Join(", ", keywords);   // as the Map Set tab sends them
                    // Each field the search might read is filled with the same keywords, both as
                    // an array and as comma-joined text.
                    var result = dao.ExecuteSearch(new SearchQuery { Subject = subject, Topic = topic, KeywordsArray = keywords, Keywords = text, MapSetName = text, MapSetAccession = text });
                    Assert.True(result.Success, subject + ": " + result.Message + result.ErrorDetails?.FullMessage);
                    // Hits reduce to distinct map set ids, so several hits of one map set count
                    // once.
                    return result.Hits.Cast<SearchHit>().Select(h => h.MapSetId.Value.Value).Distinct().ToArray();
                }
                // The inactive set's keyword comes first in the name and accession searches and
                // last in the map search, so its place in the list cannot decide the result.
                Assert.Equal(new[] { 2L }, MapSets(SearchSubject.MAPSET, SearchTopic.KEYWORD, "Inactive genome", "Brassica genome"));
                Assert.Equal(new[] { 2L }, MapSets(SearchSubject.MAPSET, SearchTopic.ACCESSION, "OFF-1", "BR-SEED-1"));
                Assert.Equal(new[] { 2L }, MapSets(SearchSubject.MAP, SearchTopic.PARENT_KEYWORD, "Brassica genome", "Inactive genome"));
            });
        }

        /// <summary>A map set whose name holds an apostrophe is found by that name on the Map Set tab.</summary>
        [Fact]
        public void AMapSetIsFoundByANameHoldingAnApostrophe()
        {
            CrsDbSearchDao.SearchHandlers = null;
            var dao = new CrsDbSearchDao { QualaraDbFactory = factory };
            // The doubled quote in the SQL literal stores one apostrophe in the name. The last
            // value, 1, makes this map set active.
            WithAMapSet(9930, "'Physical', 'AP-1', 'Darwin''s genome', 1, 'bp', 1, 1", "'ap1', 1, 1, 100", () =>
            {
                // The keyword carries a single apostrophe, as a user would type it.
                var result = dao.ExecuteSearch(new SearchQuery { Subject = SearchSubject.MAPSET, Topic = SearchTopic.KEYWORD, KeywordsArray = new[] { "Darwin's genome" }, Keywords = "Darwin's genome" });
                Assert.True(result.Success, result.Message + result.ErrorDetails?.FullMessage);
                Assert.Equal(new[] { 9930L }, result.Hits.Cast<SearchHit>().Select(h => h.MapSetId.Value.Value).Distinct().ToArray());
            });
        }

        /// <summary>
        /// The steps run with a map set and its one map made for them, both with the id given (the
        /// map set's type..is_active and the map's name..end_pos as SQL values); the rows are deleted after.
        /// </summary>
        private void WithAMapSet(long id, string mapSetValues, string mapValues, Action steps)
        {
            // The inserts and the deletes all bind the same :ms parameter, so the map set, its map
            // and the cleanup share one id.
            var ids = new object[] { "ms", id };
            // Connections that write are opened with false; the reads in this class pass true.
            using (var conn = factory.OpenConnection(false))
            {
                conn.Db.BeginTransaction();
                conn.Db.DmlB("insert into map_set (map_set_id, map_type, accession_no, display_name, organism_id, distance_unit, run_id, is_active) values (:ms, " + mapSetValues + ")", ids);
                conn.Db.DmlB("insert into mk_map (map_id, map_set_id, map_name, order_no, start_pos, end_pos) values (:ms, :ms, " + mapValues + ")", ids);
                // Committing before the steps run lets DAOs on other connections see the new rows.
                conn.Db.Commit();
            }
            try
            {
                steps();
            }
            finally
            {
                // Cleanup runs even when an assert in the steps throws. The map is deleted before
                // its map set.
                using (var conn = factory.OpenConnection(false))
                {
                    conn.Db.BeginTransaction();
                    conn.Db.DmlB("delete from mk_map where map_set_id = :ms", ids);
                    conn.Db.DmlB("delete from map_set where map_set_id = :ms", ids);
                    conn.Db.Commit();
                }
            }
        }

        /// <summary>A map of a genetic map set keeps its cM ends: LG1 of 0..85.5 cM is 85.50 cM long.</summary>
        [Fact]
        public void AGeneticMapKeepsItsCentimorganEnds()
        {
            // This adds a genetic map set 9920 in cM with LG1 from 0 to 85.5. The map's id equals
            // the map set's id, so GetMapItem asks for 9920.
            WithAMapSet(9920, "'Genetic', 'GEN-9920', 'Genetic 9920', 1, 'cM', 1, 1", "'LG1', 1, 0, 85.5", () =>
            {
                var map = new QualaraDbMapDao { QualaraDbFactory = factory }.GetMapItem(new NumId(9920L));
                Assert.Equal(new double?[] { 0, 85.5 }, new[] { map.Start, map.End });
                // Length is text with two decimals: 85.5 - 0 gives 85.50.
                Assert.Equal("85.50", map.Length);
            });
        }

        /// <summary>
        /// The keyword search as CrsDbSearchDao wires it, past its Oracle Text probe (contains(),
        /// which MariaDB refuses): gene names match whole (any case), marker names by LIKE.
        /// </summary>
        [Fact]
        public void KeywordFindsTheGenesByNameAndTheMarkerByAlias()
        {
            // Both gene names differ in case from the seed's BrFT1 or are given as typed; brft1
            // must still find BrFT1.
            var geneQuery = new SearchQuery { Subject = SearchSubject.ANNOT, Topic = SearchTopic.NAME, KeywordsArray = new[] { "AtFT1", "brft1" } };
            var markerQuery = new MarkerSearchQuery { Subject = SearchSubject.MARKER, Topic = SearchTopic.KEYWORD, KeywordsArray = new[] { "at-ssr-201" } };

            IList<AnnotSearchHit> genes;
            using (var conn = factory.OpenConnection(true))
            {
                // The search runs directly on a read-only connection, not through CrsDbSearchDao.
                genes = AnnotationSearchDb.SearchMapSet(conn.Db, geneQuery, false);
            }
            var markers = SearchMarkers(markerQuery);

            Assert.Equal(new[] { "AtFT1", "BrFT1" }, genes.Select(h => h.QualifierValue).OrderBy(v => v));
            // the marker is placed on chr1 and on A01
            Assert.Equal(new[] { "A01", "chr1" }, markers.Select(h => h.MapName).OrderBy(n => n));
        }

        /// <summary>The marker search as the program runs it over the seeded database.</summary>
        private List<MarkerSearchHit> SearchMarkers(MarkerSearchQuery markerQuery) =>
            CombinedSearch<MarkerSearchQuery, MarkerSearchHit>.SearchByKeywords(factory, markerQuery,
                MarkerSearchDb.CreateQueryById,
                (wildCard, exact, query, filter) => MarkerSearchDb.CreateQueryByKeywords(wildCard, exact, query, filter, false),
                MarkerSearchDb.BuildSearchHitList,
                () => QueryUtils.ResolveSqlContainsFilter(factory.ProviderName)).ToList();

        /// <summary>
        /// A keyword with a wildcard goes to the LIKE clause, so it finds the marker on both maps.
        /// </summary>
        [Fact]
        public void AWildcardKeywordFindsTheMarkerByItsAlias()
        {
            // The trailing * marks a wildcard, which sends the keyword to the LIKE clause.
            var markerQuery = new MarkerSearchQuery { Subject = SearchSubject.MARKER, Topic = SearchTopic.KEYWORD, KeywordsArray = new[] { "at-ssr-2*" } };

            var markers = SearchMarkers(markerQuery);

            Assert.Equal(new[] { "A01", "chr1" }, markers.Select(h => h.MapName).OrderBy(n => n));
        }

        /// <summary>A search by ids alone, with no keywords, finds the marker of its id on both maps.</summary>
        [Fact]
        public void AnIdSearchWithoutKeywordsFindsTheMarkerOfItsId()
        {
            // Gives an empty keyword array and one id, 3, the same marker id the search test above
            // uses.
            var markerQuery = new MarkerSearchQuery { Subject = SearchSubject.MARKER, Topic = SearchTopic.ID, KeywordsArray = new string[0], Ids = new List<NumId> { new NumId(3L) } };

            var markers = SearchMarkers(markerQuery);

            Assert.Equal(new[] { "A01", "chr1" }, markers.Select(h => h.MapName).OrderBy(n => n));
        }

        [Fact]
        public void QtlDetailsJoinStudyTraitFlankingMarkersAndInterval()
        {
            var dao = new CrsDbQtlDao { QualaraDbFactory = factory };

            // QTL 8 is the seeded qPH1.1.
            var qtl = dao.GetQtlDetails(new NumId(8L));

            Assert.Equal("qPH1.1", qtl.QtlName);
            Assert.Equal("Seed QTL study", qtl.StudyName);
            Assert.Equal(new[] { "Ler-0", "Col-0" }, new[] { qtl.MaleParent, qtl.FemaleParent });
            Assert.Equal(new[] { "At_snp_101", "At_snp_102" }, new[] { qtl.LeftMarker, qtl.RightMarker });
            Assert.Equal(new NumId(2L), qtl.TraitId);
            // the seeded peak 1512.5, 0-based on a bp map like the other positions
            Assert.Equal(1511.5, qtl.PrecisePeakPos);
            // The extended interval must reach past the confidence interval on both sides.
            Assert.True(qtl.ExtStartPos < qtl.StartPos && qtl.EndPos < qtl.ExtEndPos);
        }

        [Fact]
        public void TraitTermComesBackWithItsParentSynonymAndCrossReference()
        {
            var dao = new QualaraDbTraitTermDao { QualaraDbFactory = factory };

            // loadXRefs is true so the cross-references read below are loaded.
            var term = dao.GetTraitTermDetails(new NumId(2L), loadXRefs: true);

            Assert.True(dao.SupportsTermXRefs());
            Assert.Equal("plant trait", Assert.Single(term.ParentTermRelations).TraitTerm.Name);
            Assert.Equal("stature", Assert.Single(term.TermSynonyms).Name);
            var xref = Assert.Single(term.TermXrefs);
            Assert.Equal("0000207", xref.XRefTermId);
            Assert.Equal("Trait Ontology", xref.DbXRef.Description);
        }

        [Fact]
        public void TraitOntologyTreeListsEachTermUnderItsParent()
        {
            using (var conn = factory.OpenConnection(true))
            {
                // The whole trait tree is built from this one connection. Term 1 is expected to
                // have two children, and term 3 a single parent.
                var model = QtlDb.GetTraitOntologyModelTree(conn.Db);

                Assert.Equal(new[] { "flowering time", "plant height" }, model.GetChildren(new NumId(1L)).Select(t => t.Name).OrderBy(n => n));
                Assert.Equal("plant trait", Assert.Single(model.GetParents(new NumId(3L))).Name);
            }
        }

        [Fact]
        public void GenotypesComeBackWithTheirParentsNames()
        {
            using (var conn = factory.OpenConnection(true))
            {
                // Reads all genotypes and picks the RIL by name, so other seeded genotypes do not
                // affect the test.
                var ril = GenotypeModel.ReadAll(conn.Db).Single(g => g.GenotypeName == "Col x Ler RIL");

                Assert.Equal("Col-0", ril.FemaleParent);
                Assert.Equal("Ler-0", ril.MaleParent);
            }
        }

        [Fact]
        public void QtlExportCarriesTheQtlsConfidenceInterval()
        {
            // The export DAO finds its row exporters by reflection in the assembly that holds
            // RowExporter. The exporters share this test's factory.
            var dao = new CrsDbExportDao
            {
                QualaraDbFactory = factory,
                RowExporterFactory = new ReflectionRowExporterFactory<RowExporter> { AssembliesToLookIn = new[] { typeof(RowExporter).Assembly }, QualaraDbFactory = factory },
            };
            // Exports map 3's region. Only three QTL columns are kept, and the row's values line
            // up with them by index.
            var source = ExportSourceInfo.ExportMapRegion(new NumId(3L));
            var columns = dao.GetFixedColumns(TrackType.QTL_TRACK, source)
                .Where(c => new[] { "QtlName", "ConfidenceIntervalStart", "ConfidenceIntervalEnd" }.Contains(c.Name)).ToList();

            var row = Assert.Single(dao.GetRows(TrackType.QTL_TRACK, new ExportRequest { ExportSourceInfo = source, Columns = columns }));

            // ColumnValues follow the order of the requested columns, so pairing them by index
            // maps each column name to its value.
            var values = columns.Select((c, i) => new { c.Name, Value = row.ColumnValues[i] }).ToDictionary(c => c.Name, c => c.Value);
            Assert.Equal("qPH1.1", values["QtlName"]);
            Assert.Equal(500d, Convert.ToDouble(values["ConfidenceIntervalStart"]));
            Assert.Equal(2700d, Convert.ToDouble(values["ConfidenceIntervalEnd"]));
        }

        /// <summary>
        /// An id-list export of QTLs with no track column gives each QTL once: qA with two
        /// mappings and qB with none.
        /// </summary>
        [Fact]
        public void AQtlIdListExportWithoutTrackColumnsGivesEachQtlOnce()
        {
            var dao = new CrsDbExportDao
            {
                QualaraDbFactory = factory,
                RowExporterFactory = new ReflectionRowExporterFactory<RowExporter> { AssembliesToLookIn = new[] { typeof(RowExporter).Assembly }, QualaraDbFactory = factory },
            };
            // Exports by an id list of QTLs 9967 and 9968, which are inserted below.
            var source = ExportSourceInfo.ExportIdList(new NumId(9967L), new NumId(9968L));
            var columns = dao.GetFixedColumns(TrackType.QTL_TRACK, source).Where(c => c.Name == "QtlName").ToList();
            using (var conn = factory.OpenConnection(false))
            {
                conn.Db.BeginTransaction();
                // qA gets two mappings on track 9967 and qB gets none, so one row per mapping
                // would give qA twice and no qB.
                conn.Db.DmlB("insert into qtl (qtl_id, qtl_name) values (9967, 'qA'), (9968, 'qB')");
                conn.Db.DmlB("insert into mk_mapping (mapping_id, qtl_id, track_id, map_start_pos, map_end_pos) values (9967, 9967, 9967, 10, 20), (9968, 9967, 9967, 30, 40)");
                conn.Db.Commit();
            }
            try
            {
                var rows = dao.GetRows(TrackType.QTL_TRACK, new ExportRequest { ExportSourceInfo = source, Columns = columns });

                // The sorted names must be exactly qA and qB, each once.
                Assert.Equal(new[] { "qA", "qB" }, rows.Select(r => (string)r.ColumnValues[0]).OrderBy(n => n));
            }
            finally
            {
                using (var conn = factory.OpenConnection(false))
                {
                    conn.Db.BeginTransaction();
                    // Mappings are deleted before the QTLs they point at.
                    conn.Db.DmlB("delete from mk_mapping where qtl_id = 9967");
                    conn.Db.DmlB("delete from qtl where qtl_id in (9967, 9968)");
                    conn.Db.Commit();
                }
            }
        }

        [Fact]
        public void GenotypedLibrariesOfAMapSetComeBackWithTheirSequences()
        {
            var dao = new CrsDbNgsDao { QualaraDbFactory = factory };

            // Fetches map set 1's genotyped libraries and its chromosomes.
            var result = dao.FetchGenotypes(new NumId(1L));

            Assert.Equal(new[] { "Col-0 resequencing", "Ler-0 resequencing" }, result.Genotypes.Select(g => g.Name).OrderBy(n => n));
            // Chromosome lengths are sorted by order number before they are compared.
            Assert.Equal(new[] { 6000, 5000 }, result.Chromosomes.OrderBy(c => c.OrderNo).Select(c => c.Length));
        }

        [Fact]
        public void SnpTilesOfASequenceDecodeToTheLibrariesSnps()
        {
            var dao = new CrsDbNgsDao { QualaraDbFactory = factory };

            // Interval 0..5999 covers all 6000 bases of sequence 1, zero-based.
            var tiles = dao.LoadSnpTilesInRegion(new NumId(1L), new Interval(0, 5999));

            // Keys are library ids; the seed has tiles for libraries 1 and 2.
            Assert.Equal(new[] { new NumId(1L), new NumId(2L) }, tiles.Keys.OrderBy(k => k.Value));
            var snps = Assert.Single(tiles[new NumId(1L)]).DecodeAsStream().ToList();
            // the seeded positions 420, 1210, 2600, 3333 and 4100, 0-based
            Assert.Equal(new[] { 419, 1209, 2599, 3332, 4099 }, snps.Select(s => s.Pos));
            // Ler-0's g/g, c/c... are homozygous calls off the reference
            Assert.All(Assert.Single(tiles[new NumId(2L)]).DecodeAsStream(), s => Assert.Equal(global::NorveRel.SnpModels.SnpModel.DosageType.AntiReferenceAndSame, s.Dosage));
        }

        [Fact]
        public void SyntenyFindsTheOtherGenomesChromosomeAndThePlateLinksTheTwoMaps()
        {
            var synteny = new QualaraDbSyntenyDao { QualaraDbFactory = factory };
            var plate = new QualaraDbPlateDao { QualaraDbFactory = factory };

            // The one synteny match is expected on A01, with a count of 2.
            var match = Assert.Single(synteny.GetSynteny(new NumId(1L), new NumId(2L)));
            var ribbons = Assert.Single(plate.LoadSyntenyTrack(new NumId(2L)));
            // The allowed links are checked for id pairs (2, 8) and (1, 7); the seeded ribbon runs
            // from track 2 to track 8.
            var links = plate.GetAllowedLinks(new NumId(1L), new NumId(3L));

            Assert.Equal("A01", match.MapItem.MapName);
            Assert.Equal(2, match.MatchCount);
            Assert.Equal(new NumId(3L), ribbons.ToMapId);
            Assert.Single(ribbons.Ribbons);
            Assert.True(links.Get(new NumId(2L), new NumId(8L)));
            Assert.True(links.Get(new NumId(1L), new NumId(7L)));
        }

        [Fact]
        public void RibbonsSeenFromTheirToSideCarryTheMapsOfTheirOwnTracks()
        {
            var plate = new QualaraDbPlateDao { QualaraDbFactory = factory };

            // The seeded ribbon runs from track 2 (chr1, map 1) to track 8 (A01, map 3).
            var flipped = Assert.Single(plate.LoadSyntenyTrack(new NumId(8L)));
            // The connector asked for maps 3 and 1 is expected to point to map 3.
            var byMaps = Assert.Single(plate.GetTrackConnectors(new NumId(3L), new NumId(1L)));

            // Loaded from track 8, the ribbon is seen from A01's side, so it points back to map 1.
            Assert.Equal(new NumId(1L), flipped.ToMapId);
            Assert.Equal(new NumId(3L), byMaps.ToMapId);
        }

        [Fact]
        public void SessionLogIsWrittenForASessionAndNoSessionStartsWithoutALicence()
        {
            var dao = new CrsDbSessionDao { QualaraDbFactory = factory };
            var sessionId = new NumId(1L);
            try
            {
                // A user with no licence row is refused: the status is NoLicenseExists and the
                // session id is invalid.
                var refused = dao.CreateSession(new LicenseToken { UserName = "tester" });
                Assert.Equal(LicenseStatus.NoLicenseExists, refused.LicenseStatus);
                Assert.False(refused.SessionId.IsValid);

                // The call returns the number of rows it wrote; one variable gives 1.
                Assert.Equal(1, dao.InsertEnvironmentVars(sessionId, new Dictionary<string, string> { { "OS", "Linux" } }));
                Assert.True(dao.LogBatch(sessionId, new List<ILogItem>
                {
                    new PerformanceItem { Operation = "LoadMap", ConnectionKey = "DB.Local", ElapsedMillis = 12, StartTime = new DateTime(2024, 2, 1, 9, 30, 0) },
                }));

                using (var conn = factory.OpenConnection(true))
                {
                    Assert.Equal(1L, Convert.ToInt64(conn.Db.SelectScalarB("select count(*) from performance_event where session_id = :sessionId and operation = :operation", "sessionId", sessionId, "operation", "LoadMap")));
                    // The refused user must leave no user_session row.
                    Assert.Equal(0L, Convert.ToInt64(conn.Db.SelectScalarB("select count(*) from user_session where username = :username", "username", "tester")));
                }
            }
            finally
            {
                using (var conn = factory.OpenConnection(false))
                {
                    // Removes the rows written for session 1, so later runs start from the seed.
                    conn.Db.DmlB("delete from environment_variable where session_id = :sessionId", "sessionId", sessionId);
                    conn.Db.DmlB("delete from performance_event where session_id = :sessionId", "sessionId", sessionId);
                    conn.Db.Commit();
                }
            }
        }

        /// <summary>
        /// Grouping again with replace takes the gene models that are in groups already: the four
        /// of the Arabidopsis assembly, put in their seeded groups for the run, are all grouped
        /// anew (read only, so nothing is written).
        /// </summary>
        [Fact]
        public void GroupingAgainWithReplaceTakesGeneModelsAlreadyInGroups()
        {
            using (var conn = factory.OpenConnection(false))
            {
                // Gives gene models 1 to 4 the group ids 10901 to 10904, so they count as already
                // grouped.
                conn.Db.DmlB("update gdna_annot set group_id = annot_id + 10900 where annot_id <= 4");
                conn.Db.Commit();
            }
            try
            {
                // replace is true, so models already in groups are taken too; readOnly is true, so
                // no groups are written.
                var result = new CrsDbAnnotGroupDao { QualaraDbFactory = factory }.UpdateGroups(new[] { "gene" }, mapSetAccession: "AT-SEED-1", replace: true, readOnly: true);

                Assert.Equal(4, result.TotalItems);
                Assert.Equal(4, result.ProcessedItems);
            }
            finally
            {
                using (var conn = factory.OpenConnection(false))
                {
                    // Sets the group ids back to null.
                    conn.Db.DmlB("update gdna_annot set group_id = null where annot_id <= 4");
                    conn.Db.Commit();
                }
            }
        }

        /// <summary>A tile of a stored run of several tiles comes back by its map and start (nothing is committed).</summary>
        [Fact]
        public void ATileOfARunComesBackByItsMapAndStart()
        {
            using (var conn = factory.OpenConnection(false))
            {
                // The transaction is begun and never committed; the tiles are read back on this
                // same connection.
                conn.Db.BeginTransaction();
                var run = new NumId(9800L);
                // This creates two pairs of run 9800: chr2 with one tile, and chr1 with two.
                // chr2's tile starts at 100000 like chr1's second tile, so the lookup must also
                // tell the maps apart.
                CrsDbBedGraphDao.InsertBlocks(conn.Db, CrsDbBedGraphDao.CreatePair(conn.Db, run, NumId.INVALID_ID, "chr2"),
                    new[] { new CompressedBedGraphTile(100000, 199999, 1, 1, new byte[] { 2 }) });
                CrsDbBedGraphDao.InsertBlocks(conn.Db, CrsDbBedGraphDao.CreatePair(conn.Db, run, NumId.INVALID_ID, "chr1"),
                    new[] { new CompressedBedGraphTile(0, 99999, 1, 1, new byte[] { 1 }), new CompressedBedGraphTile(100000, 199999, 1, 1, new byte[] { 3 }) });

                // Loads chr1's tile at start 100000, whose buffer is the single byte 3.
                var tile = CrsDbBedGraphDao.LoadBlock(conn.Db, run, "", "chr1", 100000);

                Assert.Equal(new byte[] { 3 }, tile.Buffer);
            }
        }

        /// <summary>
        /// A map set's configuration rows come with its organism's, also when the organism's rows
        /// alone were asked (and cached) first, as the search index update asks them.
        /// </summary>
        [Fact]
        public void AMapSetsConfigRowsComeAfterItsOrganismsRowsWereCached()
        {
            using (var conn = factory.OpenConnection(false))
            {
                // Adds a row for organism 1 and map set 1; the finally block deletes it by its
                // value.
                conn.Db.DmlB("insert into organism_config (organism_id, map_set_id, app_feature, config_key, config_value) values (1, 1, 'ANNOTATION_SEARCH', 'GeneName', 'locus_tag')");
                conn.Db.Commit();
            }
            try
            {
                var store = new PropertyStore { QualifierDao = new CrsDbQualifierDao { QualaraDbFactory = factory }, DataStore = new CacheDataStore { Cache = new GenericCache() } };
                // First asks for the organism's rows alone, with no map set, so they are cached.
                store.GetOrganismConfigItems("ANNOTATION_SEARCH", new OrganismConfigKey(new NumId(1L), null));

                // Then asks with map set 1; the new row must still come, even though the organism
                // key was cached.
                var rows = store.GetOrganismConfigItems("ANNOTATION_SEARCH", new OrganismConfigKey(new NumId(1L), new NumId(1L), null));

                Assert.Contains(rows, r => r.ConfigValue == "locus_tag");
            }
            finally
            {
                using (var conn = factory.OpenConnection(false))
                {
                    conn.Db.DmlB("delete from organism_config where config_value = 'locus_tag'");
                    conn.Db.Commit();
                }
            }
        }

        /// <summary>A map set's cached rows of one feature are not given for another feature.</summary>
        [Fact]
        public void AMapSetsCachedRowsOfOneFeatureAreNotGivenForAnother()
        {
            var store = new PropertyStore { QualifierDao = new CrsDbQualifierDao { QualaraDbFactory = factory }, DataStore = new CacheDataStore { Cache = new GenericCache() } };
            var key = new OrganismConfigKey(new NumId(1L), new NumId(1L), null);
            // Reads and caches the ANNOTATION_SEARCH rows under this key.
            Assert.NotEmpty(store.GetOrganismConfigItems("ANNOTATION_SEARCH", key));

            // The same key asked for QUALIFIER_LINK must not be given the cached rows, and it
            // finds none.
            Assert.Empty(store.GetOrganismConfigItems("QUALIFIER_LINK", key));
        }

        /// <summary>The web DAO's map list of a map set, with a name filter and no paging.</summary>
        [Fact]
        public void TheMapListOfAMapSetKeepsOnlyTheMapsWhoseNameHoldsTheFilter()
        {
            using (var conn = factory.OpenConnection(true))
            {
                // Of chr1, chr2 and scf_1, only the map whose name holds scf passes the filter.
                var maps = WwwCrsDbMapDao.GetMapItemListForMapSetId(conn.Db, new NumId(1L), nameFilter: "scf");

                Assert.Equal(new[] { "scf_1" }, maps.Select(m => m.MapName));
            }
        }
    }
}
