/*
 * Defines slim SNP and coverage tiles and the settings that build a LaneBlockBuilder over them.
 * Both tiles expose their rows through DataList for the generic INucDataTile contract, and either
 * tile may carry only header values with a null list. BaseVcfBlockConfig keeps the compress,
 * decompress and create-tile handlers as plain objects, so one non-generic base can carry
 * delegates for any tile type. VcfBlockConfig sets these handlers through typed properties, and
 * CreateBuilder casts them back when it builds.
 */
using Qualara.IO.Block;
using NorveRel.Common;
using NorveRel.Tiles;
using System;
using System.Collections.Generic;
using System.IO;

namespace NorveRel.VCF
{
    /// <summary>
    /// Slim SNP tile; SnpCount can be set without Snps, so a header-only decode carries just the
    /// count.
    /// </summary>
    public struct SnpTileSlim : INucDataTile<SnpModelSlim>
    {
        public int SnpCount;
        public IList<SnpModelSlim> Snps;

        public SnpTileSlim (int snpCount)
        {
            SnpCount = snpCount;
            Snps = null;
        }

        public SnpTileSlim(IList<SnpModelSlim> snps)
        {
            // Zero every field first so the struct is fully assigned on both branches.
            this = default(SnpTileSlim);
            // A null list gives a count of 0 rather than throwing; otherwise the count is read
            // from the list once, so items added to the list later do not change it.
            if (snps != null)
            {
                SnpCount = snps.Count;
                Snps = snps;
            }
            else
            {
                SnpCount = 0;
                Snps = null;
            }
        }

        /// <summary>
        /// Reads and writes Snps directly, so setting DataList leaves SnpCount as it was.
        /// </summary>
        public IList<SnpModelSlim> DataList { get => Snps; set => Snps = value; }
    }

    // 9 bytes total tile header
    public struct CoverageTileSlim : INucDataTile<CoverageRow>
    {
        /// <summary>
        /// 9 bytes: Count (4) + Sum (4) + Max (1).
        /// </summary>
        public const int HEADER_SIZE_BYTES = 9;
        public int Count;
        public int Sum;
        /// <summary>
        /// One byte, so Max holds 0 to 255.
        /// </summary>
        public byte Max;
        
        public IList<CoverageRow> Coverage;

        /// <summary>
        /// Builds a header-only tile: Coverage stays null until DataList is set.
        /// </summary>
        public CoverageTileSlim(int count, int sum, byte max)
        {
            this = default(CoverageTileSlim);
            Count = count;
            Sum = sum;
            Max = max;
            Coverage = null;
        }

        public IList<CoverageRow> DataList { get => Coverage; set => Coverage = value; }
    }

    // used for both snp and coverage because multi tile format is used for snp batches
    public class BaseVcfBlockConfig
    {
        public Stream OutputStream { get; set; }
        public bool StreamOwner { get; set; }
        public int TileSizeNucs { get; set; }
        public long MemoryCacheSizeBytes { get; set; }

        /// <summary>
        /// Stored untyped so the base needs no type parameters; only the VcfBlockConfig properties
        /// of the same TTile and TItem should set them.
        /// </summary>
        protected object CompressTileAdapter { get; set; }
        protected object CreateTileAdapter { get; set; }
        protected object DecompressTileAdapter { get; set; }
        protected object ExtractItemsAdapter { get; set; }


        /// <summary>
        /// Handlers left unset are passed on as null, since casting a null object to a delegate
        /// type gives null.
        /// </summary>
        protected LaneBlockBuilder<TTile, TItem> DoCreateBuilder<TTile, TItem>(int sampleCount) 
            where TTile : INucDataTile<TItem> 
            where TItem : INucData
        {

            // An adapter set for another TTile/TItem throws InvalidCastException here.
            return new LaneBlockBuilder<TTile, TItem>(
                        sampleCount,
                        OutputStream,
                        TileSizeNucs,
                        (LaneBlockBuilder<TTile, TItem>.CompressHandler)CompressTileAdapter,
                        (LaneBlockBuilder<TTile, TItem>.DecompressHandler)DecompressTileAdapter,
                        (LaneBlockBuilder<TTile, TItem>.CreateTileHandler)CreateTileAdapter,
                        false,
                        MemoryCacheSizeBytes,
                        StreamOwner);
        }
    }

    public class VcfBlockConfig<TTile, TItem> : BaseVcfBlockConfig
        where TTile : INucDataTile<TItem>
        where TItem : INucData
    {
        public LaneBlockBuilder<TTile, TItem>.CompressHandler CompressTile
        {
            get => (LaneBlockBuilder<TTile, TItem>.CompressHandler)CompressTileAdapter; 
            set => CompressTileAdapter = value;
        }

        public LaneBlockBuilder<TTile, TItem>.DecompressHandler DecompressTile
        {
            get => (LaneBlockBuilder<TTile, TItem>.DecompressHandler)DecompressTileAdapter; 
            set => DecompressTileAdapter = value;
        }

        public LaneBlockBuilder<TTile, TItem>.CreateTileHandler CreateTile
        {
            get => (LaneBlockBuilder<TTile, TItem>.CreateTileHandler)CreateTileAdapter; 
            set => CreateTileAdapter = value;
        }

        public Func<VcfLine, IEnumerable<TItem>> ExtractItems
        {
            get => (Func<VcfLine, IEnumerable<TItem>>)ExtractItemsAdapter;
            set => ExtractItemsAdapter = value;
        }

        /// <summary>
        /// Set CompressTile, DecompressTile and CreateTile before calling; the sample count goes
        /// straight to the builder.
        /// </summary>
        public LaneBlockBuilder<TTile, TItem> CreateBuilder(int sampleCount)
        {
            return DoCreateBuilder<TTile, TItem>(sampleCount);
        }
    }

}
