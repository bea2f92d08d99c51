using System;
using System.Linq;
using Qualara.Db;
using Qualara.Db.Factory;
using WwwShared.Dao;
using Xunit;

namespace Garvanor.Tests.WwwShared
{
    /// <summary>
    /// The web DAO's map lists read from the seeded MariaDB (db/seed.sql).
    /// </summary>
    public class WwwMapDaoDbTests : IDisposable
    {
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                                  ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";

        readonly ThreadLocalDbFactory factory = new ThreadLocalDbFactory(ConnectionString, provider: QualaraDb.PROV_NAME_MYSQL);

        public void Dispose() => factory.Dispose();

        [Fact]
        public void TheMapListOfAMapSetKeepsOnlyTheMapsWhoseNameHoldsTheFilter()
        {
            using (var conn = factory.OpenConnection(true))
            {
                var maps = WwwCrsDbMapDao.GetMapItemListForMapSetId(conn.Db, new NumId(1L), nameFilter: "scf");

                Assert.Equal(new[] { "scf_1" }, maps.Select(m => m.MapName));
            }
        }
    }
}
