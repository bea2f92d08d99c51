using System;
using System.Collections.Generic;
using System.IO;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.Db
{
    /// <summary>
    /// QualaraDb opens a connection by provider name through the plug-ins (Qualara.Db.*.dll) that it
    /// composes from the program's folder.
    /// </summary>
    public class QualaraDbProviderTests
    {
        [Fact]
        public void SQLiteFileIsOpenedByProviderNameAndAnswersAParameterisedQuery()
        {
            var dir = Path.Combine(Path.GetTempPath(), "garvanor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var file = Path.Combine(dir, "probe.db");
                using (var db = new QualaraDb(null, null, file, providerName: QualaraDb.PROV_NAME_SQLITE))
                {
                    db.DmlB("create table probe (id integer, name varchar(20))");
                    db.DmlB("insert into probe (id, name) values (:id, :name)", "id", 7, "name", "seven");
                    db.DmlB("insert into probe (id, name) values (:id, :name)", "id", 8, "name", "eight");
                    db.Commit();
                    using (var rs = db.SelectB("select name from probe where id = :id", "id", 8))
                    {
                        Assert.True(rs.NextRow());
                        Assert.Equal("eight", rs.GetString(0));
                        Assert.False(rs.NextRow());
                    }
                    // the same query again, with another value
                    using (var rs = db.SelectB("select name from probe where id = :id", "id", 7))
                    {
                        Assert.True(rs.NextRow());
                        Assert.Equal("seven", rs.GetString(0));
                    }
                }
                Assert.True(new FileInfo(file).Length > 0);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The local MariaDB that db/setup.sh starts and loads; GARVANOR_DB_CONNECTION points
        /// elsewhere (README).
        /// </summary>
        [Fact]
        public void LocalMariaDbIsOpenedByProviderNameAndAnswersAParameterisedQuery()
        {
            using (var db = OpenMariaDb())
            {
                // The MySql plug-in's command helper was composed and picked by provider name.
                Assert.Equal(QualaraDb.PROV_NAME_MYSQL, db.CommandHelper?.ProviderName);
                // The maps of the seed's first map set (db/seed.sql), bound by name.
                var maps = new List<string>();
                using (var rs = db.SelectB("select map_name from mk_map where map_set_id = :mapSetId order by order_no", "mapSetId", 1L))
                {
                    while (rs.NextRow())
                    {
                        maps.Add(rs.GetString(0));
                    }
                }
                Assert.Equal(new[] { "chr1", "chr2", "scf_1" }, maps);
            }
        }

        /// <summary>
        /// A page of rows: QualaraDb's LIMIT/OFFSET as the MySql plug-in translates it.
        /// </summary>
        [Fact]
        public void PagedSelectOnMariaDbSkipsAndTakesRows()
        {
            using (var db = OpenMariaDb())
            using (var rs = db.SelectB(1, 1, "select map_name from mk_map where map_set_id = :mapSetId order by order_no", "mapSetId", 1L))
            {
                Assert.True(rs.NextRow());
                Assert.Equal("chr2", rs.GetString(0));
                Assert.False(rs.NextRow());
            }
        }

        /// <summary>An IN-clause select given a list of ints: the seed's maps 1, 2 and 4.</summary>
        [Fact]
        public void AnInClauseSelectTakesAListOfInts()
        {
            var maps = new List<string>();
            using (var db = OpenMariaDb())
            using (var rs = db.SelectWithInClauseB("select map_name from mk_map where map_id in (:ids<list(long)>) order by map_id", "ids", new List<int> { 1, 2, 4 }))
            {
                while (rs.NextRow())
                {
                    maps.Add(rs.GetString(0));
                }
            }
            Assert.Equal(new[] { "chr1", "chr2", "A02" }, maps);
        }

        /// <summary>A whole-number column is read as a double: chr2's order number on the seed is 2.</summary>
        [Fact]
        public void ANumberColumnIsReadAsADouble()
        {
            using (var db = OpenMariaDb())
            {
                Assert.True(QualaraDbHelper.SelectScalarDoubleB(db, "select order_no from mk_map where map_id = :mapId", out double order, "mapId", 2L));
                Assert.Equal(2d, order);
            }
        }

        /// <summary>The local MariaDB, reachable, reports itself online.</summary>
        [Fact]
        public void AReachableDatabaseIsOnline()
        {
            using (var db = OpenMariaDb())
            {
                Assert.True(db.IsOnline());
            }
        }

        /// <summary>
        /// Oracle's contains filter keeps a '%' typed in a keyword literal and turns '*' into the
        /// wildcard.
        /// </summary>
        [Fact]
        public void OraclesContainsFilterKeepsAPercentLiteral()
        {
            var filter = QueryUtils.ResolveSqlContainsFilter(QualaraDb.PROV_NAME_MANAGED_ORACLE);
            filter.AddKeyword("a%b*");
            Assert.Equal(@"a\%b%", Assert.Single(filter.FilteredKeywords));
        }

        private static QualaraDb OpenMariaDb()
        {
            var connectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                   ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";
            return new QualaraDb(connectionString, readOnly: true, providerName: QualaraDb.PROV_NAME_MYSQL);
        }
    }
}
