using System.Collections.Generic;
using global::Garvanor.Export;
using NorveRel.Common;
using NorveRel.Export;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.Garvanor.Export
{
    /// <summary>
    /// An export start request is the same request (so an earlier one is cancelled) by what names
    /// its source only: the map's or map set's id, the identifiers in order; a BLAST export is
    /// the same only as itself.
    /// </summary>
    public class ExportInitRequestTests
    {
        [Fact]
        public void MatchesBySourceIdentity()
        {
            var map = new ExportInitRequest(new NumId(5), "chr1", "set A", "t1");
            Assert.Equal(map, new ExportInitRequest(new NumId(5), "other name", null, "t2"));
            Assert.NotEqual(map, new ExportInitRequest(new NumId(6), "chr1", "set A", "t1"));
            var mapSet = new ExportInitRequest(new NumId(5), "set A", "t1");
            Assert.NotEqual(mapSet, map);
            Assert.Equal(mapSet, new ExportInitRequest(new NumId(5), "set B", "t2"));

            ExportInitRequest Ids(params string[] ids) => new ExportInitRequest(new List<string>(ids), default(SubjectTypes));
            Assert.Equal(Ids("a", "b"), Ids("a", "b"));
            Assert.NotEqual(Ids("a", "b"), Ids("b", "a"));
            Assert.NotEqual(Ids(), Ids());

            var blast = new ExportInitRequest(ExportSourceType.BLAST_HSPS, new object());
            Assert.Equal(blast, blast);
            Assert.NotEqual(blast, new ExportInitRequest(ExportSourceType.BLAST_HSPS, blast.UserData));
        }
    }
}
