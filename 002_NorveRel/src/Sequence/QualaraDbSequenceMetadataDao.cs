/*
 * Reads, writes and deletes single genome DNA rows in genome_dna_vw and reads storage_config rows.
 * Each method opens its own connection and disposes it before returning. Loading joins the row
 * with its storage config, so metadata comes back with that config attached, or with none. Storing
 * inserts when the metadata has no id and updates otherwise, and the insert writes the new id back
 * onto the passed object. Writes commit before the connection closes. The storage lookup matches
 * an id or takes the highest-priority config.
 */
using System;
using NorveRel.CommonModels;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Sequence {
   public class QualaraDbSequenceMetadataDao : CrsDbDao, ISequenceMetadataDao {
      /// <summary>
      /// Load metadata for a specific sequence.
      /// </summary>
      public SequenceMetadata LoadSequenceMetadata(NumId genomeDnaId) {
         using (IQualaraDbConnection conn = OpenConnection()) {
            const string sql = @"
            SELECT vw.genome_dna_id, vw.organism_id, vw.seq_len, vw.accession_no, 
                   vw.chromosome_id, vw.description, vw.run_id, vw.source_id, vw.version_no,
      	          cfg.storage_id, cfg.storage_type, cfg.config_value, cfg.priority
            FROM genome_dna_vw vw
            LEFT JOIN storage_config cfg ON vw.storage_id = cfg.storage_id
            WHERE vw.genome_dna_id = :id";
            // Only the first row is read; any further rows from the join are ignored.
            using (QualaraResultSet rs = conn.Db.SelectB(sql, "id", genomeDnaId)) {
               if (rs.MoveNext()) {
                  // The LEFT JOIN gives null config columns when the view row has no storage_id or
                  // no matching config row, so the nullable read decides whether StorageConfig is
                  // built or left null.
                  NumId? storageId = rs.GetNumIdNullable("storage_id");
                  SequenceStorageConfig cfg = null;
                  if (storageId.HasValue) {
                     cfg = new SequenceStorageConfig {
                        StorageId = storageId.Value,
                        StorageType = Maps.StorageTypeFromDbString(rs.GetString("storage_type")),
                        ConfigValue = rs.GetString("config_value"),
                        Priority = rs.GetInt32("priority")
                     };
                  }
                  return new SequenceMetadata {
                     GenomeDnaId = genomeDnaId,
                     OrganismId = rs.GetNumId("organism_id"),
                     SequenceLength = rs.GetInt32("seq_len"),
                     AccessionNo = rs.GetString("accession_no"),
                     ChromosomeId = rs.GetNumIdNullable("chromosome_id"),
                     Description = rs.GetString("description"),
                     RunId = rs.GetNumId("run_id"),
                     SourceId = rs.GetString("source_id"),
                     VersionNo = rs.GetInt32("version_no"),
                     StorageConfig = cfg
                  };
               }
            }
         }

         // An id with no row yields null rather than an exception.
         return null;
      }

      /// <summary>
      /// Store metadata for a specific sequence.
      /// </summary>
      public void StoreSequenceMetadata(SequenceMetadata metadata) {
         // Parameter names and values alternate in one flat array, shared by the insert and the
         // update. storageId is null when no config is attached, so the column is written as null.
         var coreParams = new object[] {
            "genomeDnaId", metadata.GenomeDnaId,
            "organismId", metadata.OrganismId,
            "seqLen", metadata.SequenceLength,
            "accessionNo", metadata.AccessionNo,
            "chromosomeId", metadata.ChromosomeId,
            "description", metadata.Description,
            "runId", metadata.RunId,
            "sourceId", metadata.SourceId,
            "versionNo", metadata.VersionNo,
            "storageId", metadata.StorageConfig?.StorageId
         };

         using (IQualaraDbConnection conn = OpenConnection(false)) {
            // A missing id means a new row. RETURNING hands back the generated genome_dna_id,
            // which is set on the passed metadata so the caller sees it.
            if (!metadata.GenomeDnaId.HasValue) {
               const string insertSql = @"
            INSERT INTO genome_dna_vw (
               organism_id, seq_len, accession_no, chromosome_id, 
               description, run_id, source_id, version_no, storage_id)
            VALUES (
               :organismId, :seqLen, :accessionNo, :chromosomeId, 
               :description, :runId, :sourceId, :versionNo, :storageId)
            RETURNING genome_dna_id INTO :newGenomeDnaId";
               metadata.GenomeDnaId = conn.Db.InsertScalarB<NumId>(insertSql, coreParams);
               // An insert that returns no id throws before Commit is reached.
               if (!metadata.GenomeDnaId.HasValue) {
                  throw new Exception("Sequence metadata insert failed");
               }
            } else {
               const string updateSql = @"
            UPDATE genome_dna_vw
            SET organism_id = :organismId, seq_len = :seqLen, accession_no = :accessionNo,
                chromosome_id = :chromosomeId, description = :description, run_id = :runId,
                source_id = :sourceId, version_no = :versionNo, storage_id = :storageId
            WHERE genome_dna_id = :genomeDnaId";
               // The count from DmlB is not checked, so an id with no matching row changes nothing
               // and raises no error here.
               conn.Db.DmlB(updateSql, coreParams);
            }

            conn.Db.Commit();
         }
      }

      /// <summary>
      /// Remove metadata for a specific sequence. Return true if it existed previously.
      /// </summary>
      public bool DeleteSequenceMetadata(NumId genomeDnaId) {
         using (IQualaraDbConnection conn = OpenConnection(false)) {
            int rowsAffected = conn.Db.DmlB("delete from genome_dna_vw where genome_dna_id = :id", "id", genomeDnaId);
            conn.Db.Commit();
            // A count above zero means the row existed. A missing id still commits and returns
            // false.
            return rowsAffected > 0;
         }
      }

      /// <summary>
      /// Get the sequence storage configuration with the given id, or the one with the highest priority.
      /// </summary>
      public SequenceStorageConfig LoadSequenceStorageConfig(NumId? storageId) {
         // The trailing space lets either clause be appended directly.
         string sql = "SELECT storage_id, storage_type, config_value, priority FROM storage_config ";
         if (storageId.HasValue) {
            sql += "WHERE storage_id = :storageId";
         } else {
            // With no id, the highest-priority config wins. For example, priorities 1, 5 and 3
            // return the row with 5.
            sql += "ORDER BY priority DESC LIMIT 1";
         }

         using (IQualaraDbConnection conn = OpenConnection()) {
            // storageId is bound even when null, although the priority query does not use it.
            using (QualaraResultSet rs = conn.Db.SelectB(sql, "storageId", storageId)) {
               if (rs.MoveNext()) {
                  return new SequenceStorageConfig {
                     StorageId = rs.GetNumId("storage_id"),
                     StorageType = Maps.StorageTypeFromDbString(rs.GetString("storage_type")),
                     ConfigValue = rs.GetString("config_value"),
                     Priority = rs.GetInt32("priority")
                  };
               }

               // No matching id, or an empty table in the priority case, gives null.
               return null;
            }
         }
      }
   }
}
