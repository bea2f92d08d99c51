/*
 * Keeps a parsed VCF file's header data and, for each genotype order number, a pair of builders
 * that gather SNP and coverage tiles by contig. AddContigSnp grows both builder lists as needed,
 * adds a coverage row when coverage is above zero, and adds a SNP when its model is valid.
 * GetSnpTiles and GetCoverageTiles then yield the blocks for one contig, and each SNP block also
 * gets a compressed sampled-key index. The Clear methods flush a contig's builder. Alongside these
 * are contig descriptors, INFO definitions, the raw per-record VcfSnp with its conversions, and
 * ParsedSnps, a buffer that tracks whether positions arrive in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Db;
using Qualara.Diagnostics;
using Qualara.IO;
using NorveRel.CommonModels;
using NorveRel.Tiles;
using JetBrains.Annotations;
using System.Linq;
using System.Runtime.CompilerServices;
using NorveRel.SnpModels;

namespace NorveRel.Snp
{
    public class Vcf
    {
        #region Properties

        public readonly Dictionary<int, long> OrderToDnaLibId;
        public long VcfId { get; set; }
        public long MapSetId;
        public bool Loaded;
        public bool IsCompressed { get; set; }
        public List<string> Meta { get; set; }
        public string FileFormat { get; set; }
        public DateTime FileDate { get; set; }
        public string Source { get; set; }
        public string Reference { get; set; }
        public IList<VcfContigPairs> Contigs { get; set; }
        public IDictionary<string, VcfContigPairs> AllPairs { get; set; }
        public IList<VcfInfo> Infos { get; set; }
        public IList<string> SampleIds { get; set; }
        public long Filesize { get; set; }

        #endregion

        #region Variables

        /// <summary>
        /// Both lists are indexed by genotype order number and always grow together, so they keep
        /// the same length.
        /// </summary>
        private readonly IList<SnpTileBuilder> snpTilesByGenotype;
        private readonly IList<CoverageTileBuilder> covTilesByGenotype;

        #endregion

        #region Constructor

        public Vcf()
        {
            OrderToDnaLibId = new Dictionary<int, long>();
            Contigs = new List<VcfContigPairs>();
            Infos = new List<VcfInfo>();
            snpTilesByGenotype = new List<SnpTileBuilder>();
            covTilesByGenotype = new List<CoverageTileBuilder>();
        }

        #endregion

        /// <summary>
        /// Adiciona um SNP.
        /// </summary>
        /// <returns>A mensagem de processamento do SNP, que pode ser nula em caso de sucesso.</returns>
        [CanBeNull]
        public FileParseMessage AddContigSnp(string contigName, int genotypeOrderNo, VcfSnp snp)
        {
            // Example: with no builders and genotypeOrderNo 2, three SNP builders and three
            // coverage builders are added.
            while (snpTilesByGenotype.Count <= genotypeOrderNo)
            {
                snpTilesByGenotype.Add(new SnpTileBuilder());
                covTilesByGenotype.Add(new CoverageTileBuilder());
            }

            FileParseMessage result = null;

            // Rows with zero coverage never reach the coverage builder.
            if (snp.LogCoverage > 0)
            {
                result = covTilesByGenotype[genotypeOrderNo].AddWithMessage(contigName, snp.Pos, snp.ToCoverageRow(), "coverage lines", false);
            }

            var model = snp.ToSnpModel();
            if (model.IsValid)
            {
                // If both builders return a message, only the SNP message is returned; when the
                // model is invalid, the coverage message (or null) is returned.
                result = snpTilesByGenotype[genotypeOrderNo].AddWithMessage(contigName, snp.Pos, model, "SNPs", true);
            }
            return result;
        }

        /// <summary>
        /// Obtém os tiles de SNP de um dado genótipo. Os tiles são apagados conforme são carregados, a fim de 
        /// se manter o uso de memória reduzido.
        /// </summary>
        [NotNull]
        public IEnumerable<CompressedSnpBlock> GetSnpTiles(string contig, int genotypeOrderNo)
        {
            // An order number that never received a SNP yields an empty sequence, not an
            // exception.
            if (genotypeOrderNo < 0 || genotypeOrderNo >= snpTilesByGenotype.Count)
                return Enumerable.Empty<CompressedSnpBlock>();
            var snpTiles = snpTilesByGenotype[genotypeOrderNo].GetBlocks(contig, true, true);
            if (snpTiles != null)
                return snpTiles.Where(t => t != null).Select(t =>
                {
                    // Runs lazily as each block is enumerated and decodes the tile a second time
                    // to build sampled keys under pair id 0. Tiles under 20000 SNPs get null keys.
                    var snpProvider = DbSnpProvider.CreateSampledProviderWithKeys(new StreamSnpProvider(t), new NumId(0));
                    var compressedKeys = snpProvider != null ? SnpDao.EncodeSnpTile(snpProvider, out _) : null;
                    return new CompressedSnpBlock(t.MemoryBlock, compressedKeys, t.Pos, t.SnpCount);
                });
            return Enumerable.Empty<CompressedSnpBlock>();
        }

        /// <summary>
        /// Obtém os tiles de cobertura de um dado genótipo. Os tiles são apagados conforme são carregados, a fim de 
        /// se manter o uso de memória reduzido.
        /// </summary>
        [NotNull]
        public IEnumerable<CompressedCoverageBlock> GetCoverageTiles(string contig, int genotypeOrderNo)
        {
            if (genotypeOrderNo < 0 || genotypeOrderNo >= covTilesByGenotype.Count)
                return Enumerable.Empty<CompressedCoverageBlock>();
            // Coverage blocks are returned as produced, filtered only for nulls.
            var covTiles = covTilesByGenotype[genotypeOrderNo].GetBlocks(contig, true, true);
            if (covTiles != null)
                return covTiles.Where(b => b != null);
            return Enumerable.Empty<CompressedCoverageBlock>();
        }

        /// <summary>
        /// Out-of-range order numbers are ignored, matching the bounds checks in the getters.
        /// </summary>
        public void ClearSnpTiles(string contig, int genotypeOrderNo)
        {
            if (genotypeOrderNo < 0 || genotypeOrderNo >= snpTilesByGenotype.Count)
                return;
            snpTilesByGenotype[genotypeOrderNo].Flush(contig);
        }

        public void ClearCoverageTiles(string contig, int genotypeOrderNo)
        {
            if (genotypeOrderNo < 0 || genotypeOrderNo >= covTilesByGenotype.Count)
                return;
            covTilesByGenotype[genotypeOrderNo].Flush(contig);
        }
    }

    #region VCF contigs, info, and parsed snps

    /// <summary>
    /// Contig descriptor whose Id reads and writes the inherited MapName. Browsable(false) hides
    /// the marked properties from property grids. Clone is MemberwiseClone, a shallow copy.
    /// </summary>
    public class VcfContig : ExternalMapInfo, ICloneable
    {
        #region Properties
        
        public string Id { get { return MapName; } set { MapName = value; } }

        [System.ComponentModel.Browsable(false)]
        public int SnpCount { get; set; }
        
        [System.ComponentModel.Browsable(false)]
        public int Length { get; set; }
        
        [System.ComponentModel.Browsable(false)]
        public string Species { get; set; }
        
        [System.ComponentModel.Browsable(false)]
        public string URL { get; set; }

        public string CorrespondingMapName { get; set; }

        #endregion

        public VcfContig(string id, int snpCount, int length, string species, string url)
        {
            Id = id;
            SnpCount = snpCount;
            Length = length;
            Species = species;
            URL = url;
        }

        public override string ToString()
        {
            return String.Format("Id={0}; Length={1};", Id, Length);
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class VcfContigPairs : VcfContig
    {
        /// <summary>
        /// Long-to-long map created fresh in both constructors; a Clone of this object shares the
        /// same dictionary.
        /// </summary>
        public readonly IDictionary<long, long> PairIds;

        public VcfContigPairs(string id, int snpCount, int length, string species = null, string url = null)
            : base(id, snpCount, length, species, url)
        {
            PairIds = new Dictionary<long, long>();
        }

        public VcfContigPairs(string id)
            : base(id, 0, 0, null, null)
        {
            PairIds = new Dictionary<long, long>();
        }
    }

    public class VcfInfo
    {
        #region Properties

        public string Id { get; set; }
        public int Number { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }

        #endregion
    }

    public class VcfSnp : Tiles.INucData
    {
        #region Fields
        
        public ByteString Var1;
        public ByteString Var2;
        public bool IsRef;
        public byte LogCoverage;

        #endregion

        #region Properties

        public int Pos { get; set; }

        #endregion

        /// <summary>
        /// Uses the first byte of Var1 and Var2, with 'n' when Var2 is null or empty; for example
        /// "AT" and "G" give 'A' and 'G'. An empty Var1 gives a model built from -1, which
        /// AddContigSnp keeps only if IsValid.
        /// </summary>
        [CanBeNull]
        public SnpModel ToSnpModel()
        {
            if (Var1.Length > 0)
            {
                char var2 = 'n';
                if (Var2 != null && Var2.Length > 0) var2 = (char)Var2[0];
                return new SnpModel(Pos, (char)Var1[0], var2, true) { IsReference = IsRef };
            }
            return new SnpModel(-1);
        }

        public CoverageRow ToCoverageRow()
        {
            return new CoverageRow() { CovLog = LogCoverage, Pos = Pos };
        }

        /// <summary>
        /// Null counts as length zero.
        /// </summary>
        public int Var1Length
        {
            get { return Var1 == null ? 0 : Var1.Length; }
        }

        public int Var2Length
        {
            get { return Var2 == null ? 0 : Var2.Length; }
        }
    }

    /// <summary>
    /// Buffer of parsed records. Ordered turns false the first time a position is lower than the
    /// one before, so 5, 9, 7 clears it at 7, while equal positions leave it true.
    /// </summary>
    public class ParsedSnps
    {
        #region Properties

        public readonly List<VcfSnp> Snps;
        public int LastPos;
        public bool Ordered;

        #endregion

        public ParsedSnps()
        {
            Snps = new List<VcfSnp>();
            LastPos = -1;
            Ordered = true;
        }

        /// <summary>
        /// Adds a SNP to the list of parsed SNPs.
        /// </summary>
        /// <param name="snp"></param>
        public void Add(VcfSnp snp)
        {
            if (snp.Pos < LastPos) Ordered = false;
            Snps.Add(snp);
            LastPos = snp.Pos;
        }

        /// <summary>
        /// Empty the list of parsed SNPs.
        /// </summary>
        public void Clear()
        {
            // LastPos is not reset, so the first SNP added after Clear is compared with the last
            // one before it.
            Snps.Clear();
            Ordered = true;
        }
    }

    #endregion
}
