/*
 * Receives bedGraph parse callbacks, splits each line into pieces that fit fixed 64,000-position
 * tiles, and hands them to a tile builder keyed by map name. From the blocks the builder reports
 * as updated, it keeps one external map per map name; each map's extent grows to cover every
 * touched tile, and the subclass refreshes that map's block summaries. The progress-reporting
 * subclass runs this refresh every period lines and whenever the builder raises BlocksSaved. It
 * also collects parse errors as messages and publishes a ParsedMapFileResult snapshot.
 * ParsingComplete completes the builder before the final refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.Files;
using NorveRel.Plate;
using NorveRel.Tiles;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;
using Qualara.Threading;
using JetBrains.Annotations;
using NorveRel.CommonModels;

namespace NorveRel.Bed
{
    public abstract class BlockBedGraphParseHandler<TB, TM> : IBedGraphParseHandler where TB : ProgressiveBlockBuilder<BedRectangle, BedGraphTile, CompressedBedGraphTile> where TM : ExternalMapInfo
    {
        /// <summary>
        /// Must stay below 65,536 because in-tile offsets are cast to ushort.
        /// </summary>
        protected const int TILE_WIDTH = 64000;

        protected readonly TB builder;

        /// <summary>
        /// Returns a copied list, so callers get a snapshot of the maps at the time of the call.
        /// </summary>
        public IEnumerable<KeyValuePair<string, TM>> Maps => maps.ToList();

        protected readonly IDictionary<string, TM> maps;
        protected bool StreamClosed;

        protected BlockBedGraphParseHandler(TB builder)
        {
            this.builder = builder;

            // Keys stay sorted by this comparer, so Maps and the results list maps in that order.
            maps = new SortedList<string, TM>(QualaraUtil.NATURAL_STRING_COMPARER);

            StreamClosed = false;
        }

        public virtual void GotBrowserInstructions([NotNull]IDictionary<string, string> values)
        { }
        public virtual void GotHeader([NotNull]BedGraphMetaData header)
        { }
        public virtual void GotLine(string name, [NotNull]BedGraphLine chrom)
        {
            // The first piece is placed at the line's own start, and each later piece at the start
            // of the next tile. Example: Start 63990 and End 64010 give the positions 63990 and
            // 64000.
            int rangePos = CalculateTileIndex(chrom.Start) * TILE_WIDTH;

            foreach (BedRectangle value in SplitAcrossTileBoundaries(chrom))
            {
                builder.AddWithMessage(name, Math.Max(chrom.Start, rangePos), value, "lines");
                rangePos += TILE_WIDTH;
            }
        }

        public virtual void ParsingComplete()
        {
            StreamClosed = true;

            builder.Complete();
        }

        public virtual void GotException(Exception exception)
        {
            Console.WriteLine(exception.Message);
        }

        protected IEnumerable<BedRectangle> SplitAcrossTileBoundaries(BedGraphLine chrom)
        {
            int startIndex = CalculateTileIndex(chrom.Start);
            int endIndex = CalculateTileIndex(chrom.End);

            // Example: Start 63990 and End 64010 span tiles 0 and 1, giving rectangles 63990-63999
            // in tile 0 and 0-10 in tile 1, each carrying the line's value; offsets are clamped to
            // the tile before the ushort cast.
            for (int index = startIndex; index <= endIndex; index++)
            {
                int actualStart = TILE_WIDTH * index;
                ushort tileStart = (ushort)Math.Max(0, chrom.Start - actualStart);
                ushort tileEnd = (ushort)Math.Min(TILE_WIDTH - 1, chrom.End - actualStart);
                yield return new BedRectangle(tileStart, tileEnd, chrom.Value);
            }
        }

        protected HashSet<TM> UpdateExternalMaps(IEnumerable<UpdatedBlockInfo> blockInfos)
        {
            HashSet<TM> updatedMaps = new HashSet<TM>();
            foreach (UpdatedBlockInfo info in blockInfos)
            {
                // A new map starts as exactly one tile, and existing maps only widen. Example:
                // tiles at 128000 and then 0 give StartPos 0 and EndPos 192000.
                if (!maps.TryGetValue(info.MapName, out TM map))
                {
                    map = CreateExternalMap(info);
                    map.StartPos = info.TileStart;
                    map.EndPos = info.TileStart + TILE_WIDTH;
                    map.StartPosTolerance = 1;
                    map.EndPosTolerance = TILE_WIDTH;

                    maps.Add(info.MapName, map);
                }
                else
                {
                    map.StartPos = Math.Min(map.StartPos, info.TileStart);
                    map.EndPos = Math.Max(map.EndPos, info.TileStart + TILE_WIDTH);
                }

                // The HashSet means a map touched by several blocks gets UpdateMapBlocks only
                // once.
                updatedMaps.Add(map);
            }

            foreach (TM map in updatedMaps)
                UpdateMapBlocks(map);

            return updatedMaps;
        }

        protected int CalculateTileIndex(int pos)
        {
            return pos / TILE_WIDTH;
        }

        protected abstract TM CreateExternalMap(UpdatedBlockInfo info);

        protected abstract void UpdateMapBlocks(TM map);
    }

    public class ProgressReportingBedGraphParseHandler : BlockBedGraphParseHandler<PersistentBedGraphTileBuilder, BedGraphMap>
    {
        /// <summary>
        /// Counts lines since the last refresh; both the periodic path and BlocksSaved reset it.
        /// </summary>
        private int counter;
        private readonly int period;
        private readonly IParseStatus status;
        private readonly IFileSource fileSource;
        private ParsedMapFileResult parsedMapFileResult;
        private readonly string fileName;
        private readonly List<FileParseMessage> messages = new List<FileParseMessage>();

        public ParsedMapFileResult Result => parsedMapFileResult;

        /// <summary>
        /// status and fileSource may be null, and a null status makes ReportProgress do nothing. An
        /// initial, incomplete, empty result is created here so Result is never null.
        /// </summary>
        public ProgressReportingBedGraphParseHandler([CanBeNull]IParseStatus status, string fileName, [CanBeNull]IFileSource fileSource, PersistentBedGraphTileBuilder builder, int period = 51200) : base(builder)
        {
            this.period = period;
            this.status = status;
            this.fileName = fileName;
            this.fileSource = fileSource;
            parsedMapFileResult = CreateResult(false);
            builder.BlocksSaved += builder_BlocksSaved;
        }
        
        /// <summary>
        /// Builds the persistent tile builder from the run id, file name and dao; fileSource comes
        /// before fileName here, the reverse of the other constructor.
        /// </summary>
        public ProgressReportingBedGraphParseHandler([CanBeNull]IParseStatus status, [CanBeNull]IFileSource fileSource, string fileName, NumId quantRunId, IBedGraphDaoInternal dao)
            : this(status, fileName, fileSource, new PersistentBedGraphTileBuilder(quantRunId, fileName, dao))
        { }

        /// <summary>
        /// The map and message lists are copied, so a reported result does not grow as parsing
        /// continues; the map objects themselves are shared.
        /// </summary>
        private ParsedMapFileResult CreateResult(bool complete)
        {
            return new ParsedMapFileResult(
                maps.Select(kvp => (ExternalMapInfo)kvp.Value).ToList(),
                messages.ToList(),
                isComplete: complete
            );
        }

        private void builder_BlocksSaved(object sender, EventArgs e)
        {
            UpdateExternalMaps(builder.GetUpdatedBlocks(false));
            ReportProgress();
            counter = 0;
        }

        private void ReportProgress(bool complete = false)
        {
            // Without a status, the result is not rebuilt here, so Result then changes only
            // through GotException.
            if (status == null)
                return;

            parsedMapFileResult = CreateResult(complete);
            // Progress is the source's fraction times 100, truncated; for example, 0.4567 reports
            // 45 of 100.
            status.ReportProgress(new ProgressInfo((int)(fileSource.GetCurrentFileProgress() * 100f), 100), parsedMapFileResult);
        }

        public override void GotLine(string name, BedGraphLine chrom)
        {
            // The refresh happens before the current line is counted, so it fires on the line
            // after period lines have been seen.
            if (counter >= period)
            {
                UpdateExternalMaps(builder.GetUpdatedBlocks(false));
                ReportProgress();
                counter = 0;
            }

            counter++;
            base.GotLine(name, chrom);
        }

        protected override BedGraphMap CreateExternalMap(UpdatedBlockInfo info)
        {
            return new BedGraphMap()
            {
                MapName = info.MapName,
                OriginalFileName = fileName
            };
        }

        protected override void UpdateMapBlocks(BedGraphMap map)
        {
            // Nulls from the builder are dropped; each remaining block becomes a low-resolution
            // tile that keeps only its bounds and its min and max values.
            map.UpdateTiles(builder.GetBlocks(map.MapName, false, false)
                .Where(b => b != null)
                .Select(b => (BedGraphTileBase)new QuantRunLowResolutionTile()
                {
                    Start = b.Start,
                    End = b.End,
                    MinValue = b.MinValue,
                    MaxValue = b.MaxValue
                })
            );
        }

        /// <summary>
        /// A bad line or a failed read goes into the result's messages as an error, so the result
        /// no longer reads as a clean load.
        /// </summary>
        public override void GotException(Exception exception)
        {
            messages.Add(new FileParseMessage(0, ErrorSeverity.Error, exception.Message));
            parsedMapFileResult = CreateResult(parsedMapFileResult.IsComplete);
        }

        public override void ParsingComplete()
        {
            // The base completes the builder first, so the final GetUpdatedBlocks(true) call and
            // the complete report both come after the builder's completion.
            base.ParsingComplete();
            UpdateExternalMaps(builder.GetUpdatedBlocks(true));
            ReportProgress(complete: true);
        }
    }
}
