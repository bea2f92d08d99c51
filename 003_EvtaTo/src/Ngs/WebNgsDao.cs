using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using NorveRel.CommonModels;
using NorveRel.Common;
using NorveRel.Ngs;
using NorveRel.SnpModels;
using EvtaTo.SnpModels;
using ServiceStack.ProtoBuf;

namespace EvtaTo.Ngs{
    /// <summary>
    /// Dao that implements access to SNP data via web-service layer.
    /// </summary>
    public class WebNgsDao : QualaraWebDao, INgsDaoInternal{

        /// <summary>
        /// Returns all NGS map sets.
        /// </summary>
        public IList<NgsMapSet> GetNgsMapSets(){
            return this.Send<NgsMapSetsResponse, GetNgsMapSets>(new GetNgsMapSets()).Results;
        }

        /// <summary>
        /// Fetches genotypes of the given map set.
        /// </summary>
        public FetchGenotypesResult FetchGenotypes(NumId mapSetId){
            return this.Send<FetchGenotypesResponse, FetchGenotypes>(new FetchGenotypes {
                MapSetId = mapSetId
            }).Result;
        }

        /// <summary>
        /// Counts SNPs per genotype in the given map set.
        /// </summary>
        public IDictionary<NumId, int> GetSnpCounts(NumId mapSetId, ICollection<NumId> dnaLibIds){
            // The DNA library ids are copied into a list for the request, so a null collection
            // throws here.
            var counts = this.Send<CountSnpsResponse, CountSnps>(new CountSnps {
                MapSetId = mapSetId,
                DnaLibraryIds = dnaLibIds.ToList()
            }).Result;
            var result = new Dictionary<NumId, int>();
            if (counts != null){
                foreach (var count in counts){
                    // If a genotype id appears more than once, the last count wins. A null result
                    // gives an empty dictionary.
                    result[count.GenotypeId] = count.SnpCount;
                }
            }
            return result;
        }

        /// <summary>
        /// Loads low resolution tiles of a DNA library.
        /// </summary>
        public LoadTilesResult LoadLowResTiles(NumId genomeDnaId, NumId dnaLibId, bool loadSnps, bool loadCoverage){
            return this.Send<LoadLowResTilesResponse, LoadLowResTiles>(new LoadLowResTiles {
                GenomeDnaId = genomeDnaId,
                DnaLibraryId = dnaLibId,
                LoadSnps = loadSnps,
                LoadCoverage = loadCoverage
            }).Result;
        }

        /// <summary>
        /// Loads high resolution tiles starting at the given position.
        /// </summary>
        public IList<SnpTile> LoadHighResTiles(NumId genomeDnaId, ICollection<NumId> dnaLibIds, int tileStartPos,
                                               ICollection<SnpPloidFormat> ploidFormats){
            return this.Send<LoadHighResTilesResponse, LoadHighResTiles>(new LoadHighResTiles {
                GenomeDnaId = genomeDnaId,
                DnaLibraryIds = dnaLibIds,
                TileStartNuc = tileStartPos,
                PloidFormats = ploidFormats
            }).Result;
        }

        /// <summary>
        /// Loads compressed coverage data for the given region.
        /// </summary>
        public IDictionary<NumId, Tuple<byte[], bool>> LoadCompressedCoverage(NumId genomeDnaId, IEnumerable<NumId> dnaLibraryIds,
                                                                              int startNuc, int endNuc){
            return this.Send<LoadCoverageResponse, LoadCoverage>(new LoadCoverage {
                GenomeDnaId = genomeDnaId,
                DnaLibraryIds = QualaraUtil.CastList<NumId>(dnaLibraryIds),
                StartNuc = startNuc,
                EndNuc = endNuc
            }).Results;
        }

        /// <summary>
        /// Loads the global maximal coverage.
        /// </summary>
        public SumMaxBin LoadGlobalMaxCoverage(NumId genomeDnaId, ICollection<NumId> dnaLibraryIds){
            return this.Send<LoadGlobalMaxCoverageResponse, LoadGlobalMaxCoverage>(new LoadGlobalMaxCoverage {
                GenomeDnaId = genomeDnaId,
                DnaLibraryIds = QualaraUtil.CastList<NumId>(dnaLibraryIds)
            }).Result;
        }

        /// <summary>
        /// Loads association scores for a qualifier.
        /// </summary>
        public LoadScoresResult LoadAssociationScores(NumId genomeDnaId, IEnumerable<NumId> dnaLibraryIds, string qualifierName,
                                                      Type qualifierDataType, int minGenotypesCount, float minPValue, float maxPValue){
            return this.Send<LoadAssociationResponse, LoadAssociationScores>(new LoadAssociationScores {
                GenomeDnaId = genomeDnaId,
                DnaLibraryIds = QualaraUtil.CastList<NumId>(dnaLibraryIds),
                QualifierName = qualifierName,
                QualifierTypeName = qualifierDataType == null ? null : qualifierDataType.FullName,
                MinGenotypesCount = minGenotypesCount,
                MinPValue = minPValue,
                MaxPValue = maxPValue
            }).Result;
        }

        /// <summary>
        /// Loads contigs that contain SNPs.
        /// </summary>
        public ContigsWithSnps LoadContigsWithSnps(NumId mapSetId, IList<NumId> dnaLibraryIds){
            var response = this.Send<ContigsWithSnpsResponse, LoadContigsWithSnps>(new LoadContigsWithSnps {
                MapSetId = mapSetId,
                DnaLibraryIds = dnaLibraryIds
            });
            // Only a response that has contigs gets decoded; in every other case the caller
            // receives null.
            if (response != null && response.Contigs != null){
                return ContigsWithSnpsResponse.Decode(response);
            }
            return null;
        }

        /// <summary>
        /// Loads contigs of the given genome DNAs.
        /// </summary>
        public IList<NgsBaseChromModel> LoadContigs(ICollection<NumId> genomeDnaIds){
            return this.Send<LoadContigsResponse, LoadContigs>(new LoadContigs {
                GenomeDnaIds = QualaraUtil.CastList<NumId>(genomeDnaIds)
            }).Results;
        }

        IDictionary<string, NumId> INgsDaoInternal.GetIdsForDnaLibraryNames(ICollection<string> dnaLibraryNames){
            // The explicit interface entry forwards to the public method, and that method always
            // returns an empty dictionary.
            return GetIdsForDnaLibraryNames(dnaLibraryNames);
        }

        /// <summary>
        /// Loads SNP tiles in the given region.
        /// </summary>
        public IDictionary<NumId, ICollection<SnpTile>> LoadSnpTilesInRegion(NumId genomeDnaId, Interval region,
                                                                             ICollection<NumId> dnaLibsToSkip = null){
            return this.Send<LoadSnpTilesInRegionResponse, LoadSnpTilesInRegion>(new LoadSnpTilesInRegion {
                GenomeDnaId = genomeDnaId,
                Region = region,
                DnaLibsToSkip = dnaLibsToSkip
            }).Results;
        }

        /// <summary>
        /// Extracts variants in the given region.
        /// </summary>
        public IDictionary<int, ICollection<string>> ExtractVariantsInRegion(NumId genomeDnaId, Interval region,
                                                                            ICollection<NumId> dnaLibsToSkip = null,
                                                                            char deletionSymbol = '-'){
            var request = new ExtractVariantsInRegion {
                GenomeDnaId = genomeDnaId,
                Region = region,
                DnaLibsToSkip = dnaLibsToSkip,
                DeletionSymbol = deletionSymbol
            };
            using (var stream = this.Send<Stream, ExtractVariantsInRegion>(request)){
                // The server keeps the connection alive before the payload arrives, so those bytes
                // are skipped before reading the length-prefixed protobuf message.
                KeepaliveStreamUtils.WaitForKeepAlive(stream);
                return SerializationUtils.ReadBytesWithLengthPrefix(stream)
                                         .FromProtoBuf<ExtractVariantsInRegionResponse>().Results;
            }
        }

        /// <summary>
        /// Streams SNP tiles in the given region.
        /// </summary>
        public IEnumerable<KeyValuePair<NumId, SnpTile>> StreamSnpTilesInRegion(NumId genomeDnaId, Interval region,
                                                                                ICollection<NumId> dnaLibsToSkip = null){
            // This is the same request as LoadSnpTilesInRegion, fetched in full and then adapted;
            // it is not streamed from the server.
            return NgsDaoExtensions.ConvertToStream(this, LoadSnpTilesInRegion(genomeDnaId, region, dnaLibsToSkip));
        }

        /// <summary>
        /// Returns the genotype qualifiers.
        /// </summary>
        public IList<QualifierInfo> GetGenotypeQualifiers(){
            // A null result list is replaced with an empty list, so callers never get null.
            return this.Send<GetGenotypeQualifiersResponse, GetGenotypeQualifiers>(new GetGenotypeQualifiers()).Results
                   ?? new List<QualifierInfo>();
        }

        /// <summary>
        /// Returns chromosomes of the given map set.
        /// </summary>
        public IList<NgsBaseChromModel> GetChromosomesForMapSet(NumId mapSetId, ICollection<NumId> dnaLibIds = null){
            var request = new GetChromosomesForMapSet {
                MapSetId = mapSetId,
                DnaLibIds = dnaLibIds
            };
            return this.Send<GetChromosomesForMapSetResponse, GetChromosomesForMapSet>(request).Results
                   ?? new List<NgsBaseChromModel>();
        }

        /// <summary>
        /// Returns ids for DNA library names.
        /// </summary>
        public Dictionary<string, NumId> GetIdsForDnaLibraryNames(ICollection<string> dnaLibraryNames){
            return new Dictionary<string, NumId>();
        }

        /// <summary>
        /// The API server has no request for DNA library qualifiers, so the call is disabled here
        /// and a DAO chain takes it to its next DAO.
        /// </summary>
        public IList<DnaLibraryQualifierInfo> GetDnaLibraryQualifiersForDnaLibrary(string dnaLibraryName){
            throw new NorveRel.MethodDisabledException(nameof(GetDnaLibraryQualifiersForDnaLibrary));
        }

        public IList<DnaLibraryQualifierInfo> GetDnaLibraryQualifiersForDnaLibrary(NumId dnaLibraryId){
            throw new NorveRel.MethodDisabledException(nameof(GetDnaLibraryQualifiersForDnaLibrary));
        }
    }
}
