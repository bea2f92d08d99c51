using System;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.SnpModels;

namespace NorveRel.Ngs
{

    /// <summary>
    /// This class chains together multiple NGS data access objects, executing each in turn until
    /// the data is successfully retrieved.
    /// </summary>
    public class ChainedNgsDao : ChainedDao<INgsDaoInternal>, INgsDaoInternal
    {
        /// <summary>
        /// Does nothing.
        /// </summary>
        public ChainedNgsDao()
        {
        }

        /// <summary>
        /// Initialize this DAO with multiple underlying DAOs.
        /// </summary>
        public ChainedNgsDao(params INgsDaoInternal[] daos)
            : base(daos)
        {
        }
        
        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public IList<NgsMapSet> GetNgsMapSets()
        {
            // Every method delegates to the base class Execute, which tries each DAO in turn as
            // the class summary describes.
            return Execute(d => d.GetNgsMapSets());
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public FetchGenotypesResult FetchGenotypes(NumId mapSetId)
        {
            return Execute(d => d.FetchGenotypes(mapSetId));
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public IDictionary<NumId, int> GetSnpCounts(NumId mapSetId, ICollection<NumId> dnaLibIds)
        {
            return Execute(d => d.GetSnpCounts(mapSetId, dnaLibIds));
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public IList<DnaLibraryQualifierInfo> GetDnaLibraryQualifiersForDnaLibrary(string dnaLibraryName)
        {
            return Execute(d => d.GetDnaLibraryQualifiersForDnaLibrary(dnaLibraryName));
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public IList<DnaLibraryQualifierInfo> GetDnaLibraryQualifiersForDnaLibrary(NumId dnaLibraryId)
        {
            return Execute(d => d.GetDnaLibraryQualifiersForDnaLibrary(dnaLibraryId));
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public LoadTilesResult LoadLowResTiles(NumId genomeDnaId, NumId dnaLibId, bool loadSnps,
            bool loadCoverage)
        {
            return Execute(d => d.LoadLowResTiles(genomeDnaId, dnaLibId, loadSnps, loadCoverage));
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public IList<SnpTile> LoadHighResTiles(NumId genomeDnaId, ICollection<NumId> dnaLibIds, int tileStartPos, ICollection<SnpPloidFormat> ploidFormats)
        {
            return Execute(d => d.LoadHighResTiles(genomeDnaId, dnaLibIds, tileStartPos, ploidFormats));
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public ContigsWithSnps LoadContigsWithSnps(NumId mapSetId, IList<NumId> dnaLibraryIds)
        {
            return Execute(d => d.LoadContigsWithSnps(mapSetId, dnaLibraryIds));
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public IList<NgsBaseChromModel> LoadContigs(ICollection<NumId> genomeDnaIds)
        {
            return Execute(d => d.LoadContigs(genomeDnaIds));
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the public method, so both ways of
        /// calling behave the same.
        /// </summary>
        IDictionary<string, NumId> INgsDaoInternal.GetIdsForDnaLibraryNames(ICollection<string> dnaLibraryNames)
        {
            return GetIdsForDnaLibraryNames(dnaLibraryNames);
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public IDictionary<NumId, Tuple<byte[], bool>> LoadCompressedCoverage(NumId genomeDnaId, IEnumerable<NumId> dnaLibraryIds, int startNuc, int endNuc)
        {
            return Execute(d => d.LoadCompressedCoverage(genomeDnaId, dnaLibraryIds, startNuc, endNuc));
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public SumMaxBin LoadGlobalMaxCoverage(NumId genomeDnaId, ICollection<NumId> dnaLibIds)
        {
            return Execute(d => d.LoadGlobalMaxCoverage(genomeDnaId, dnaLibIds));
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public LoadScoresResult LoadAssociationScores(NumId genomeDnaId, IEnumerable<NumId> dnaLibraryIds, string qualifierName, Type qualifierDataType, int minGenotypesCount, float minPValue, float maxPValue)
        {
            return Execute(d => d.LoadAssociationScores(genomeDnaId, dnaLibraryIds, qualifierName, qualifierDataType, minGenotypesCount, minPValue, maxPValue));
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public IDictionary<NumId, ICollection<SnpTile>> LoadSnpTilesInRegion(NumId genomeDnaId, Interval region, ICollection<NumId> dnaLibsToSkip = null)
        {
            return Execute(d => d.LoadSnpTilesInRegion(genomeDnaId, region, dnaLibsToSkip));
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public IEnumerable<KeyValuePair<NumId, SnpTile>> StreamSnpTilesInRegion(NumId genomeDnaId, Interval region, ICollection<NumId> dnaLibsToSkip = null)
        {
            // The lazy sequence is returned by whichever DAO Execute picks, so errors during
            // enumeration happen after the chain has already made its choice.
            return Execute(d => d.StreamSnpTilesInRegion(genomeDnaId, region, dnaLibsToSkip));
        }

        /// <summary>
        /// Executes daos in order.
        /// 
        /// Extract variants in the given genome region across all the specified DNA libraries.
        /// 
        /// The result is a dictionary of (start position -> list of distinct variant strings).
        /// </summary>
        public IDictionary<int, ICollection<string>> ExtractVariantsInRegion(NumId genomeDnaId, Interval region, ICollection<NumId> dnaLibsToSkip = null, char deletionSymbol = '-')
        {
            return Execute(d => d.ExtractVariantsInRegion(genomeDnaId, region, dnaLibsToSkip, deletionSymbol));
        }

        /// <summary>
        /// Executes daos in order.
        /// 
        /// Returns all available genotype qualifiers.
        /// </summary>
        public IList<QualifierInfo> GetGenotypeQualifiers()
        {
            return Execute(d => d.GetGenotypeQualifiers());
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public IList<NgsBaseChromModel> GetChromosomesForMapSet(NumId mapSetId, ICollection<NumId> dnaLibIds = null)
        {
            return Execute(d => d.GetChromosomesForMapSet(mapSetId, dnaLibIds));
        }

        /// <summary>
        /// Executes daos in order.
        /// </summary>
        public IDictionary<string, NumId> GetIdsForDnaLibraryNames(ICollection<string> dnaLibraryNames)
        {
            return Execute(d => d.GetIdsForDnaLibraryNames(dnaLibraryNames));
        }
    }
}
