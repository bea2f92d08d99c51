/*
 * Serves BLAST genome and annotation lookups from the database. Each method opens its own
 * connection through OpenConnection(true), passes the connection's Db to the matching BlastDb call
 * and disposes the connection when it returns, so no connection is held between calls.
 */
using System.Collections.Generic;
using NorveRel.CommonModels;
using Qualara.Db;

namespace NorveRel.Blast
{
    /// <summary>
    /// blast genome and annotation query dao
    /// </summary>
    public class CrsDbRealTimeBlastDao : CrsDbDao, IRealTimeBlastDao
    {
        public CrsDbRealTimeBlastDao() : base()
        {
        }

        /// <summary>
        /// get blast genome 
        /// </summary>
        public BlastGenomeInfo GetBlastGenome()
        {
            using (var dbConnection = OpenConnection(true))
            {
                // The connection is disposed as soon as this value is returned, so the result
                // cannot depend on it afterwards.
                return BlastDb.GetBlastGenomeInfo(dbConnection.Db);
            }
        }
        
        /// <summary>
        /// get the genome dna info
        /// </summary>
        public IList<BlastGenomeDnaInfo> GetGenomeDnaInfoForDnaId(IList<NumId> distinctIds)
        {
            using (var dbConnection = OpenConnection(true))
            {
                return BlastDb.GetGenomeDnaInfoForDnaId(dbConnection.Db, distinctIds);
            }
        }

        /// <summary>
        /// get the annotation info
        /// </summary>
        public IList<BlastAnnotationInfo> GetAnnotInfoForAnnotId(List<NumId> distinctAnnotIds)
        {
            using (var dbConnection = OpenConnection(true))
            {
                return BlastDb.GetAnnotInfoForAnnotId(dbConnection.Db, distinctAnnotIds);
            }
        }

        /// <summary>
        /// get genome dna info
        /// </summary>
        public bool GetGenomeDnaInfo(IList<BlastResult> blastResults)
        {
            using (var dbConnection = OpenConnection(true))
            {
                // Any return value of this call is not used; true is returned whenever it
                // completes without throwing, and exceptions reach the caller.
                BlastDb.GetGenomeDnaInfo(dbConnection.Db, blastResults);
                return true;
            }
        }

        /// <summary>
        /// get annotation info
        /// </summary>
        public IList<BlastResult> GetAnnotationInfo(IList<BlastResult> blastResults)
        {
            using (var dbConnection = OpenConnection(true))
            {
                // Unlike GetGenomeDnaInfo, this passes on the list BlastDb produces rather than a
                // success flag.
                return BlastDb.GetAnnotationInfo(dbConnection.Db, blastResults);
            }
        }
    }
}
