using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel;
using NorveRel.Blast;
using NorveRel.CommonModels;
using NorveRel.Config;
using Qualara.Db;
using NorveRel.Tree;
using Qualara.Common;

namespace EvtaTo.Blast
{
    /// <summary>
    /// Real time Blast
    /// </summary>
    public class WebRealTimeBlastDao : QualaraWebDao, IRealTimeBlastDao
    {
        #region Virtual methods impl

        /// <summary>
        /// Gets the blast genome.
        /// </summary>
        public BlastGenomeInfo GetBlastGenome()
        {
            // The response may be null; the fallbacks give false and an empty genome list.
            GetBlastGenomeResponse response = Send<GetBlastGenomeResponse, GetBlastGenome>(new GetBlastGenome());
            // Never returns a null BlastGenomes list.
            return new BlastGenomeInfo { BlastDbNameContainsMapSetAccession = response?.BlastDbNameContainsMapSetAccession ?? false, BlastGenomes = response?.Results ?? new List<BlastGenome>() };
        }

        /// <summary>
        /// Gets the genome dna info for dna Id.
        /// </summary>
        /// <param name="genomeDnaNumIds">The genome dna num ids.</param>
        public IList<BlastGenomeDnaInfo> GetGenomeDnaInfoForDnaId(IList<NumId> genomeDnaNumIds)
        {
            // Only a null Results list is replaced with an empty one; a null response is not
            // checked here.
            return Send<GetGenomeDnaInfoForDnaIdResponse, GetGenomeDnaInfoForDnaId>(new GetGenomeDnaInfoForDnaId { GenomeDnaIds = genomeDnaNumIds }).Results ?? new List<BlastGenomeDnaInfo>();
        }

        /// <summary>
        /// Gets the annot info for annot Id.
        /// </summary>
        /// <param name="annotIds">The annot ids.</param>
        public IList<BlastAnnotationInfo> GetAnnotInfoForAnnotId(List<NumId> annotIds)
        {
            // Only a null Results list is replaced with an empty one; a null response is not
            // checked here.
            return Send<GetAnnotInfoForAnnotIdResponse, GetAnnotInfoForAnnotId>(new GetAnnotInfoForAnnotId { AnnotIds = annotIds }).Results ?? new List<BlastAnnotationInfo>();
        }
        #endregion

        #region Non-virtual methods impl

        /// <summary>
        /// Obtains genome dna info from server and adds it to blastResults.
        /// </summary>
        /// <param name="blastResults"></param>
        public bool GetGenomeDnaInfo(IList<BlastResult> blastResults)
        {
            // A null list throws, unlike GetAnnotationInfo, which returns an empty list.
            if (blastResults == null)
            {
                throw new ArgumentNullException(nameof(blastResults));
            }

            // An empty list makes no server call, and false means nothing was added.
            if (blastResults.Count == 0)
            {
                return false;
            }

            // Distinct sends each DNA id once even when many results share it, e.g. 5 results on 2
            // DNAs send 2 ids.
            var dnaIds = blastResults.Select(br => br.GenomeDnaId).Distinct().ToList();
            var genomeDnaInfos = GetGenomeDnaInfoForDnaId(dnaIds);
            // BlastDb.AddBlastGenomeDnaInfo adds the fetched info to the list passed in.
            BlastDb.AddBlastGenomeDnaInfo(blastResults, genomeDnaInfos);

            return true;
        }

        /// <summary>
        /// Gets the annotation info.
        /// </summary>
        /// <param name="blastResults">The blast results.</param>
        public IList<BlastResult> GetAnnotationInfo(IList<BlastResult> blastResults)
        {
            // A null input gives a new empty list and makes no server call.
            if (blastResults == null)
            {
                return new List<BlastResult>();
            }

            if (blastResults.Count == 0)
            {
                // The same empty instance is returned and no server call is made.
                return blastResults;
            }

            // Each annotation id is requested once, however many results share it.
            var annotIds = blastResults.Select(br => br.AnnotId).Distinct().ToList();

            var annotInfos = GetAnnotInfoForAnnotId(annotIds);

            // The result of BlastDb.AddBlastAnnotationInfo is returned instead of the input list.
            return BlastDb.AddBlastAnnotationInfo(blastResults, annotInfos);
        }

        #endregion
    }
}
