/*
 * Declares the ServiceStack request and response contracts for the SNP, association, coverage,
 * tile, contig and variant endpoints. Each request names its routes, and ServiceStack fills its
 * members from path segments, the query string or the body. Each response pairs a ResponseStatus
 * with its payload, and several of the payload model types are given their protobuf layout in
 * SnpModelsProto. The only logic is ContigsWithSnpsResponse.Decode, which turns the int-array
 * genotype masks sent on the wire back into BitArray objects, plus two ToString overrides for text
 * output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.SnpModels
{

// Endpoints that deal with SNPs.

    /// <summary>Retrieves the list of map sets that are eligible for reporting NGS SNPs.</summary>
    [Api("Loads the list of map sets that have SNPs.")]
    [Route("/ngsmapsets")]
    [DataContract]
    public class GetNgsMapSets
    {
    }

    [DataContract]
    public class NgsMapSetsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<NgsMapSet> Results { get; set; }
    }

/*
    ******************* SnpAssoc Service *******************
*/
    [Api("Loads SNP association scores for multiple genotypes on a single chromosome.")]
    [Route("/assoc")]
    [Route("/assoc/{GenomeDnaId}")]
    [DataContract]
    public class LoadAssociationScores
    {
        /// <summary>
        /// Marked required in the data contract; the /assoc/{GenomeDnaId} route can supply it from
        /// the path, while the other members come from the query or body.
        /// </summary>
        [DataMember(Order = 1, IsRequired=true)]
        public NumId GenomeDnaId { get; set; }

        /// <summary>List of DNA_LIBRARY_IDs for which to load association scores. If not specified, load scores for all libraries.</summary>
        [DataMember(Order = 2)]
        public IList<NumId> DnaLibraryIds { get; set; }

        [DataMember(Order = 3)]
        public string QualifierName { get; set; }

        /// <summary> Fully qualified name of the data type in C#. Only used when qualifierName is a fake string, such as
        /// "::InStudies" to query the database for how which datasets use the particular favorite list for the chromosome.</summary>
        [ApiMember(Description = "Fully qualified name of the qualifier's data type in C#.")]
        [DataMember(Order = 4, IsRequired = false)]
        public string QualifierTypeName { get; set; }

        /// <summary>
        /// None of these three filters is nullable, so when a caller leaves one out it stays 0.
        /// </summary>
        [DataMember(Order = 5, IsRequired = false)]
        public int MinGenotypesCount { get; set; }

        [DataMember(Order = 6, IsRequired = false)]
        public float MinPValue { get; set; }

        [DataMember(Order = 7, IsRequired = false)]
        public float MaxPValue { get; set; }
    }

    [DataContract]
    public class LoadAssociationResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public NorveRel.SnpModels.LoadScoresResult Result { get; set; }
    }

/*
    ******************* Contig Service *******************
*/
    [Api("Loads a list of chromosome or scaffold metadata for specified GENOME_DNA_IDs")]
    [Route("/ngsseq")]
    [Route("/ngsseq/{GenomeDnaIds}")]
    [DataContract]
    public class LoadContigs
    {
        /// <summary>
        /// Filled from the body, the query, or the route segment GenomeDnaIds.
        /// </summary>
        [DataMember(Order=1)]
        public IList<NumId> GenomeDnaIds { get; set; }
    }

    [DataContract]
    public class LoadContigsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Declared as a public field rather than a property; the DataMember attribute still makes
        /// DataContract serialization include it.
        /// </summary>
        [DataMember(Order = 2)]
        public IList<NgsBaseChromModel> Results;
    }

/*
    ******************* ContigsWithSnps Service *******************
*/
    [Api("Loads the list of reference sequences where the given genotypes have SNPs.")]
    [Route("/ngsreference")]
    [Route("/ngsreference/{MapSetId}/{DnaLibraryIds}")]
    [DataContract]
    public class LoadContigsWithSnps
    {
        /// <summary>
        /// With the /ngsreference/{MapSetId}/{DnaLibraryIds} route, both members come from the
        /// path, and the library list is given as one path segment.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }

        [DataMember(Order = 2)]
        public IList<NumId> DnaLibraryIds { get; set; }
    }

    [DataContract]
    public class ContigsWithSnpsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<NgsBaseChromModel> Contigs { get; set; }

        /// <summary>
        /// In order to avoid excessive memory consumption deserializing BitArray, BitVectorAP or other collections with a small
        /// serialized array of ints, we send them over this way. <see cref="BitArrayConverter"/></summary>
        [DataMember(Order = 3)]
        public IDictionary<NumId, int[]> Genotypes { get; set; }

        /// <summary>
        /// Copy the info without deserializing in ServiceStack.
        /// </summary>
        public static NorveRel.SnpModels.ContigsWithSnps Decode(ContigsWithSnpsResponse c)
        {
            // A null response decodes to null rather than to an empty result.
            if (c == null) return null;
            // Genotypes stays null when the response carries none, so a missing map can still be
            // told apart from an empty one.
            IDictionary<NumId, BitArray> genotypes = null;
            if (c.Genotypes != null)
            {
                // Presized to the entry count; keys are copied unchanged, and only the values are
                // converted.
                genotypes = new Dictionary<NumId, BitArray>(c.Genotypes.Count);
                foreach (var entry in c.Genotypes)
                {
                    // The BitArray(int[]) constructor takes 32 bits per int, lowest bit first, so
                    // a value of {5, 1} gives a 64-bit mask with bits 0, 2 and 32 set.
                    genotypes[entry.Key] = new BitArray(entry.Value);
                }
            }
            // Contigs is assigned by reference, so the decoded object and the response share the
            // same list instance.
            return new NorveRel.SnpModels.ContigsWithSnps {Contigs = c.Contigs, Genotypes = genotypes};
        }

    }

/*
    ******************* Coverage Service *******************
*/
    [Api("Fetches compressed coverage tiles for the given chromosome, region, and list of genotypes.")]
    [Route("/coverage")]
    [Route("/coverage/{GenomeDnaId}/{StartNuc}/{EndNuc}")]
    [DataContract]
    public class LoadCoverage
    {
        /// <summary>
        /// Together with StartNuc and EndNuc this member can be filled from the
        /// /coverage/{GenomeDnaId}/{StartNuc}/{EndNuc} route, and all three are marked required in
        /// the data contract.
        /// </summary>
        [DataMember(Order=1, IsRequired = true)]
        public NumId GenomeDnaId { get; set; }

        [DataMember(Order=2)]
        public IList<NumId> DnaLibraryIds { get; set; }

        /// <summary>
        /// StartNuc and EndNuc are public fields rather than properties; ServiceStack and
        /// DataContract serialization bind both forms, so the route segments still reach them.
        /// </summary>
        [DataMember(Order=3, IsRequired = true)]
        public int StartNuc;

        [DataMember(Order=4, IsRequired = true)]
        public int EndNuc;

        [DataMember(Order=5)]
        public ICollection<NorveRel.SnpModels.SnpPloidFormat> PloidFormats { get; set; }
    }

    [DataContract]
    public class LoadCoverageResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IDictionary<NumId, Tuple<byte[], bool>> Results { get; set; }
    }

    /// <summary>
    /// Declares no Api or Route attribute of its own, and its response type does not implement
    /// IApiResponse, unlike the other requests in this file.
    /// </summary>
    [DataContract]
    public class LoadGlobalMaxCoverage
    {
        [DataMember(Order = 1, IsRequired = true)]
        public NumId GenomeDnaId { get; set; }

        [DataMember(Order = 2)]
        public IList<NumId> DnaLibraryIds { get; set; }
    }

    [DataContract]
    public class LoadGlobalMaxCoverageResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public NorveRel.SnpModels.SumMaxBin Result { get; set; }
    }

/*
    ******************* CrossTiles Service *******************
*/
    [Api("Fetches high-resolution SNP tiles for a given collection of genotypes. The tiles are uniquely identified by their start position.")]
    [Route("/hitiles")]
    [Route("/hitiles/{GenomeDnaId}/{TileStartNuc}")]
    [DataContract]
    public class LoadHighResTiles
    {
        [DataMember(Order=1)]
        public NumId GenomeDnaId { get; set; }

        [DataMember(Order=2)]
        public ICollection<NumId> DnaLibraryIds { get; set; }

        [DataMember(Order=3)]
        public int TileStartNuc { get; set; }

        [DataMember(Order=4)]
        public ICollection<NorveRel.SnpModels.SnpPloidFormat> PloidFormats { get; set; }

        /// <summary>
        /// Prints the count of DnaLibraryIds as the number of lanes instead of the ids themselves,
        /// which keeps the text short for requests with many libraries.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:GenomeDnaId={1}, {2} lanes, StartNuc={3}", this.GetType().Name, GenomeDnaId, DnaLibraryIds.Count, TileStartNuc);
        }
    }

    [DataContract]
    public class LoadHighResTilesResponse : IApiResponse
    {
        [DataMember(Order=1)]
        public new ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order=2)]
        public IList<NorveRel.SnpModels.SnpTile> Result { get; set; }
    }


/*
    ******************* LowResTiles Service *******************
*/
    [Api("Fetches low-resolution SNP tiles for a single genotype.")]
    [Route("/lowtiles")]
    [Route("/lowtiles/{GenomeDnaId}/{DnaLibraryId}")]
    [DataContract]
    public class LoadLowResTiles
    {
        /// <summary>
        /// Both flags start true, so a request that leaves them out asks for SNP tiles and coverage
        /// bins together; a client sets one false to skip that part.
        /// </summary>
        public LoadLowResTiles()
        {
            LoadSnps = true;
            LoadCoverage = true;
        }

        [DataMember(Order=1)]
        public NumId GenomeDnaId { get; set; }

        [DataMember(Order=2)]
        public NumId DnaLibraryId { get; set; }
        
        /// <summary>
        /// Whether to load SnpTiles - to be deprecated. May be false when the client gets error from the server because the data file cannot be read.
        /// </summary>
        [DataMember(Order=3)]
        public bool LoadSnps { get; set; }

        /// <summary>
        /// Whether to load coverage bins - to be deprecated. May be false when the client gets error from the server because the data file cannot be read.
        /// </summary>
        [DataMember(Order=4)]
        public bool LoadCoverage { get; set; }

        /// <summary>
        /// Unlike LoadHighResTiles.ToString, this prints both load flags along with the two ids, so
        /// the text shows which parts were asked for.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:GenomeDnaId={1},DnaLibraryId={2},LoadSnps={3},LoadCoverage={4}", this.GetType().Name, GenomeDnaId, DnaLibraryId, LoadSnps, LoadCoverage);
        }
    }

    [DataContract]
    public class LoadLowResTilesResponse : IApiResponse
    {
        [DataMember(Order=1)]
        public new ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order=2)]
        public NorveRel.SnpModels.LoadTilesResult Result { get; set; }
    }

/*
    ******************* SnpTiles (Region) Service *******************
*/
    [Api("Loads a all tiles for all known DNA libraries that intersect the given region")]
    [Route("/snp/region/tiles")]
    [Route("/snp/region/tiles/{GenomeDnaId}")]
    [DataContract]
    public class LoadSnpTilesInRegion
    {
        [DataMember(Order = 1)]
        public NumId GenomeDnaId { get; set; }

        /// <summary>
        /// Required in the data contract; the route template supplies only GenomeDnaId, so the
        /// region has to arrive in the query string or the body.
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        public Interval Region { get; set; }

        [DataMember(Order = 3, IsRequired=false)]
        [ApiMember(Description="If present, excludes the DNA libraries on this list", IsRequired = false)]
        public ICollection<NumId> DnaLibsToSkip { get; set; }
    }

    [DataContract]
    public class LoadSnpTilesInRegionResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public new ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IDictionary<NumId, ICollection<NorveRel.SnpModels.SnpTile>> Results { get; set; }
    }

/*
    ******************* ExtractVariants service *******************
*/
    [Api("Collects variants for a SNP assay")]
    [Route("/snp/region/variants")]
    [Route("/snp/region/variants/{GenomeDnaId}")]
    [DataContract]
    public class ExtractVariantsInRegion
    {
        [DataMember(Order = 1)]
        public NumId GenomeDnaId { get; set; }

        [DataMember(Order = 2, IsRequired = true)]
        public Interval Region { get; set; }

        [DataMember(Order = 3, IsRequired = false)]
        [ApiMember(Description = "If present, excludes the DNA libraries on this list", IsRequired = false)]
        public ICollection<NumId> DnaLibsToSkip { get; set; }

        /// <summary>
        /// Optional; when it is absent it stays at default(char), the zero character.
        /// </summary>
        [DataMember(Order = 4, IsRequired = false)]
        public char DeletionSymbol { get; set; }
    }

    [DataContract]
    public class ExtractVariantsInRegionResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public new ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IDictionary<int, ICollection<string>> Results { get; set; }
    }
}
