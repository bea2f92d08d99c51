/*
 * Feeds parsed bedGraph lines into a PersistentBedGraphTileBuilder through the base handler,
 * marking each line on a progress report that starts at construction. The expected order is
 * GotHeader and GotLine during parsing, then ParsingComplete to turn the builder's updated blocks
 * into external map entries, then Dispose to save every block and finish the report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;
using Qualara.Common;


namespace NorveRel.Bed
{
    public class SQLiteBedGraphHandler : BlockBedGraphParseHandler<PersistentBedGraphTileBuilder, CommonModels.ExternalMapInfo>, IDisposable
    {
        private readonly ProgressReport progress;
        private readonly string originalFilePath;

        /// <summary>
        /// Builds a new result from the maps gathered so far on every read, always with an empty
        /// message list.
        /// </summary>
        public CommonModels.ParsedMapFileResult Result => new CommonModels.ParsedMapFileResult(maps.Select(kvp => kvp.Value).ToList(), new List<FileParseMessage>());
        public BedGraphMetaData Header { get; private set; }

        public SQLiteBedGraphHandler(NumId quantRunId, string originalFilePath, IBedGraphDaoInternal dao)
            :base(new PersistentBedGraphTileBuilder(quantRunId, originalFilePath, dao))
        {
            this.originalFilePath = originalFilePath;
            progress = new ProgressReport($"Reading BedGraph lines from '{originalFilePath}'", 16000);
            progress.Start();
        }

        public override void GotHeader(BedGraphMetaData header)
        {
            base.GotHeader(header);
            Header = header;
        }

        public override void GotLine(string name, BedGraphLine chrom)
        {
            base.GotLine(name, chrom);
            progress.Mark();
        }

        protected override CommonModels.ExternalMapInfo CreateExternalMap(Tiles.UpdatedBlockInfo info)
        {
            return new CommonModels.ExternalMapInfo{MapName = info.MapName};
        }

        protected override void UpdateMapBlocks(CommonModels.ExternalMapInfo map)
        {
            // nothing to do here. We do this in ParsingComplete

        }

        public override void ParsingComplete()
        {
            base.ParsingComplete();
            // Runs after the base has finished, so the builder has taken every line before its
            // updated blocks become maps.
            UpdateExternalMaps(builder.GetUpdatedBlocks(true));
        }

        public void Dispose()
        {
            System.Console.WriteLine("\nSaving blocks...");
            // Blocks are saved only here, so they reach storage only when the handler is disposed.
            builder.SaveAllBlocks();
            progress.Finish($"Done saving blocks for '{originalFilePath}'.", false);

        }
    }
}
