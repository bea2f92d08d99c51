/*
 * Loads BLAST detail data from the database: hits with their HSPs, hits grouped by map, and
 * annotation rows. LoadBlastDetails is the public entry point; it opens one connection and reads
 * only the parts whose flags are set in the request. The hit loaders share one column list and
 * build the HSP objects from each row through the BLAST run track dao's populate helpers.
 */
using System.Collections.Generic;
using System.Data;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Plate;
using NorveRel.Tree;

namespace NorveRel.Blast
{
  public class CrsDbBlastDetailsDao : CrsDbDao, IBlastDetailsDao
  {
    /// <summary>
    /// Column list and join only, without the select keyword; callers prepend "select", an optional
    /// hint and extra columns such as "map_id, ", then append a where or join clause, which the
    /// trailing space allows.
    /// </summary>
    private const string QUERY_BASE =
      "  blast_hit_id, BLAST_HIT.DISPLAY_NAME as hit_name, blast_run_id," +
      "   blast_hsp_id," +
      "   aligned_seq_start, aligned_seq_end," +
      "   genome_seq_start, genome_seq_end," +
      "   score, log10_evalue, log10_pvalue, percent_identity" +
      " from blast_hsp join blast_hit using (blast_hit_id) ";

    /// <summary>
    /// Returns null when the hit has no rows; otherwise the hit's own fields are taken from the
    /// first row only.
    /// </summary>
    private BlastHit LoadHitAndHsps(QualaraDb db, NumId hitId)
    {
      using (var result = QualaraDbHelper.SelectB(db, "select /*+ first_rows */ " + QUERY_BASE + "where blast_hit_id = :hitId", "hitId", hitId))
      {
        if (result.MoveNext())
        {
          var hit = new BlastHit {
            Id = result.GetNumId("blast_hit_id"),
            AlignedSequenceId = result.GetNumId("aligned_sequence_id"),
            Name = result.GetString("hit_name"),
            RunId = result.GetNumId("blast_run_id"),
            Hsps = new List<BlastHspBase>()
          };
          // A do-while is needed because the MoveNext above has already moved onto the first row,
          // which holds the first HSP.
          do
          {
            var blastHsp = new BlastHsp();
            QualaraDbBlastRunTrackDao.PopulateHspBase(blastHsp, result);
            QualaraDbBlastRunTrackDao.PopulateHspScore(blastHsp, result);
            hit.Hsps.Add(blastHsp);
          } while (result.MoveNext());
          return hit;
        }
      }

      return null;
    }

    /// <summary>
    /// Builds one entry per map by walking rows in map, hit and HSP order. For example, rows
    /// (m1,h1), (m1,h1), (m1,h2), (m2,h1) give m1 with h1 holding two HSPs plus h2, and m2 with its
    /// own h1. The grouping depends on that ordering.
    /// </summary>
    private IDictionary<NumId, BlastHitInfo> LoadMapHits(QualaraDb db, NumId alSeqId)
    {
      var mapHits = new Dictionary<NumId, BlastHitInfo>();

      using (var result = QualaraDbHelper.SelectB(db,
        "select /*+ first_rows */ " +
        "  map_id, " +
        QUERY_BASE +
        "join track using (track_id) where blast_aligned_seq_id = :alSeqId" +
        " order by map_id, blast_hit_id, blast_hsp_id",
        "alSeqId", alSeqId))
      {
        BlastHitInfo mapHitInfo = null;
        BlastHit hit = null;

        while (result.MoveNext())
        {
          var mapId = result.GetNumId("map_id");
          var hitId = result.GetNumId("blast_hit_id");

          // A change of map id starts a new group; without the order by, a map seen again would
          // replace its earlier entry in the dictionary.
          if (mapHitInfo == null || mapHitInfo.MapItem.MapId != mapId)
          {
            mapHitInfo = new BlastHitInfo {
              MapGridViewItem = new MapGridViewItem(mapId),
              Hits = new List<BlastHit>()
            };

            // Clearing the current hit makes the same hit id under a new map get its own hit
            // object.
            hit = null;
            mapHits[mapId] = mapHitInfo;
          }

          if (hit == null || hit.Id != hitId)
          {
            hit = new BlastHit
            {
              Id = hitId,
              AlignedSequenceId = alSeqId,
              Name = result.GetString("hit_name"),
              RunId = result.GetNumId("blast_run_id"),
              Hsps = new List<BlastHspBase>()
            };
            mapHitInfo.Hits.Add(hit);
          }

          var hsp = new BlastHsp();
          QualaraDbBlastRunTrackDao.PopulateHspBase(hsp, result);
          QualaraDbBlastRunTrackDao.PopulateHspScore(hsp, result);
          hit.Hsps.Add(hsp);
        }
      }

      return mapHits;
    }

    /// <summary>
    /// Each part is loaded only when its flag is set; parts not requested stay as they are in a new
    /// update object.
    /// </summary>
    public BlastDetailsUpdate LoadBlastDetails(BlastDetailsRequest request)
    {
      var update = new BlastDetailsUpdate();

      using (var cnx = OpenConnection(true))
      {

        // The flag bits are tested one by one, so a request may ask for both parts, one, or none.
        if ((request.Items & BlastDetailsRequest.Item.Annots) > 0)
        {
          update.Annots = LoadAnnotHits(cnx.Db, request.AnnotIds);
        }

        if ((request.Items & BlastDetailsRequest.Item.GenomeDna) > 0)
        {
          update.MapList = new MapItemList
          {
            Maps = MapGridViewControlDb.GetMapsByGenomeDnaId(
              cnx.Db, 
              QualaraUtil.CastList<NumId>(request.GenomeDnaIds), false)
          };
        }
      }

      return update;
    }

    private static IList<BlastAnnotInfo> LoadAnnotHits(QualaraDb db, ICollection<NumId> annotIds)
    {
      var annotInfoList = new List<BlastAnnotInfo>();

      // The ids are queried in batches from SplitInClause. One annotation yields a row per active
      // map on its genome DNA. The left joins keep rows with a null gene name when no matching
      // config or qualifier exists. Positions move down by one, so a stored start of 100 becomes
      // 99.
      foreach (var batchedAnnotIds in QueryUtils.SplitInClause(annotIds))
        using (var result = QualaraDbHelper.SelectB(db,
          "select" +
            "   (annot_start) as startPos," +
            "   (annot_end) as endPos," +
            "   method," +
            "   map_id," +
            "   gaq.value as gname," +
            "   ga.annot_id" +
          " from gdna_annot ga" +
          " join mk_map mp on mp.genome_dna_id=ga.genome_dna_id" +
          " join map_set ms on ms.map_set_id=mp.map_set_id" +
          " left join organism_config oc on ((oc.organism_id=ms.organism_id" +
            "      and (oc.genome_version is null or ms.chrom_version=oc.genome_version) )" +
            "          or( oc.map_set_id is not null and oc.map_set_id=ms.map_set_id))" +
            "      and oc.app_feature='ANNOTATION_SEARCH' and oc.config_key='GeneName'" +
          "   left join genbank_annot_qualifier gaq on gaq.annot_id=ga.annot_id and qualifier=oc.config_value" +
          "   where ga.annot_id in (:annots<list(numid)>)" +
            "   and ms.is_active = 1",
          "annots", QualaraUtil.CastList<NumId>(batchedAnnotIds)))
          while (result.NextRow())
            annotInfoList.Add(new BlastAnnotInfo
            {
              AnnotId = result.GetNumId("annot_id"),
              AnnotMethod = result.GetString("method"),
              GeneName = result.GetString("gname"),
              GenomeDnaStart = result.GetInt32("startPos") - 1, // db is fasta, need tdbs API
              GenomeDnaEnd = result.GetInt32("endPos") - 1, // db is fasta, need tdbs API
              MapId = result.GetNumId("map_id")
            });

      return annotInfoList;
    }
  }
}
