/*
 * Caches sequencing and expression map set lists and unfiltered chromosome lists by using the
 * helpers of CacheBackedStore, and sends any other request to the DAOs. NgsDao and ExpressionDao
 * must be set before any method is called.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI.QuickSearchGrid;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using NorveRel.Expression;
using NorveRel.Snp;
using NorveRel.SnpModels;

namespace NorveRel.Ngs
{
   public class NgsStore : CacheBackedStore
   {
      public INgsDao NgsDao { get; set; }
      public IExpressionDao ExpressionDao { get; set; }

      public IList<NgsBaseChromModel> GetChromosomesForMapSet(NumId mapSetId, ICollection<NumId> dnaLibIds)
      {
         // Only unfiltered requests are cached, indexed by map set. Requests filtered by library
         // go to the DAO every time.
         if (dnaLibIds == null || dnaLibIds.Count == 0)
         {
            return LoadAndIndexByMapSetIfNeeded(mapSetId, mapSetId, id => NgsDao.GetChromosomesForMapSet(mapSetId, dnaLibIds));
         }
         else
         {
            return NgsDao.GetChromosomesForMapSet(mapSetId, dnaLibIds);
         }
      }
      public IList<NgsMapSet> GetExpressionMapSets()
      {
         return LoadIfNeeded("NgsStore.GetExpressionMapSets", k => ExpressionDao.GetExpressionMapSets(), (k, v) => IndexMisc(k, v));
      }

      public IList<NgsMapSet> GetNgsMapSets()
      {
         return LoadIfNeeded("NgsStore.GetNgsMapSets", k => NgsDao.GetNgsMapSets(), (k, v) => IndexMisc(k, v));
      }
   }
}
