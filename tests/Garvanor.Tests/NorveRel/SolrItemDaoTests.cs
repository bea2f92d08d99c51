using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.Search.SolrSearch;
using Qualara.Db;
using Qualara.Db.Factory;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// The rows that the search index is fed from, read from the seeded MariaDB (db/seed.sql): one
    /// item per annotation of a map set under its "an" key, and its qualifier rows grouped into one
    /// item per annotation and name, keyed by the parent's type, map set and key.
    /// </summary>
    public class SolrItemDaoTests
    {
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                                  ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";

        [Fact]
        public void AnnotationsOfAMapSetAndTheirAllowedQualifiersBecomeSearchItems()
        {
            using (var factory = new ThreadLocalDbFactory(ConnectionString, provider: QualaraDb.PROV_NAME_MYSQL))
            {
                var dao = new CrsDbSolrItemDao { QualaraDbFactory = factory };
                var mapSets = new List<NumId> { new NumId(1L) };

                var annots = dao.GetAnnotSolrItems(mapSets, null, null, null).OrderBy(a => a.UniqueId).ToList();

                Assert.Equal(new[] { "an1", "an2", "an3", "an4" }, annots.Select(a => a.UniqueId));
                Assert.All(annots, a => Assert.Equal((int)SolrItemType.ANNOTATION, a.ItemType));
                Assert.Equal(new[] { 500, 3200, 3800, 1000 }, annots.Select(a => a.Start.Value));
                Assert.Equal(4, dao.GetItemsCount(SolrItemType.ANNOTATION, mapSets, null, null, null));

                var byId = annots.ToDictionary(a => a.ItemId);
                var quals = dao.GetQualsOfAnnotSolrItems(mapSets, null, null, null, new[] { "gene", "product" })
                    .Select(q => CrsDbSolrItemDao.CreateQualifierItem(byId[q.ParentId.ToString()], q)).ToList();

                // "note" is not an allowed name; the other two give one item each per annotation
                Assert.Equal(8, quals.Count);
                var gene = quals.Single(q => q.ParentUniqueId == "an2" && q.QualifierName == "gene");
                Assert.Equal(new[] { "AtFT1" }, gene.QualifierValues);
                Assert.Equal((int)SolrItemType.QUALIFIER, gene.ItemType);
                Assert.Equal("ql" + (int)SolrItemType.ANNOTATION + "1an2gene", gene.UniqueId);
            }
        }
    }
}
