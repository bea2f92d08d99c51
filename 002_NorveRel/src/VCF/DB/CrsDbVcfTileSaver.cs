/*
 * Adapts the generic VCF tile saver to Qualara database connections. Callers supply insert
 * callbacks that work on a QualaraDb, and the constructor wraps each one in a lambda that takes
 * the Db from the IQualaraDbConnection before passing the connection-based callbacks to the base
 * class.
 */
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Db;
using Qualara.Db.Factory;
using JetBrains.Annotations;
using System.Collections.Generic;

namespace NorveRel.VCF.DB
{
  public class CrsDbVcfTileSaver : VcfTileSaver<IQualaraDbConnection, CrsDbFactoryBase>
  {
    public delegate ICollection<KeyValuePair<NumId, NumId>> DbInsertLibGenomePairsHandler(QualaraDb db,
      ByteString contigName, IEnumerable<NumId> contigSampleIds);

    public delegate ICollection<KeyValuePair<SampleInfo, NumId>> DbInsertSamplesHandler(QualaraDb db,
      IEnumerable<SampleInfo> samples);
    public delegate void DbInsertTilesHandler<TTile>(QualaraDb db,
      IEnumerable<KeyValuePair<NumId, TTile>> tiles) where TTile : ITileInfo;
    /// <summary>
    /// Each lambda only forwards its arguments, with conn.Db in place of the connection. The base
    /// class therefore decides when the inserts run and on which connection.
    /// </summary>
    public CrsDbVcfTileSaver([NotNull] CompressedVcf vcf,
        [NotNull] CrsDbFactoryBase connectionFactory,
        [NotNull] DbInsertSamplesHandler insertSamples,
        [NotNull] DbInsertLibGenomePairsHandler insertPairs,
        [NotNull] DbInsertTilesHandler<SnpTileInfo> insertSnpTiles,
        [NotNull] DbInsertTilesHandler<CoverageTileInfo> insertCoverageTiles)
        : base(vcf,
        connectionFactory,
        (conn, samples) => insertSamples(conn.Db, samples),
        (conn, contigName, sampleIds) => insertPairs(conn.Db, contigName, sampleIds),
        (conn, tiles) => insertSnpTiles(conn.Db, tiles),
        (conn, tiles) => insertCoverageTiles(conn.Db, tiles)) { }
  }
}
