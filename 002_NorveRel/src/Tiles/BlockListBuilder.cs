using Qualara.Common;
using Qualara.IO;

namespace NorveRel.Tiles {

    /// <summary> Tiling builder that stores items in list blocks. </summary>
    public abstract class BlockListBuilder<TDataItem, TRawBlock, TCompressedBlock> : ProgressiveBlockBuilder<TDataItem, TRawBlock, TCompressedBlock>
        where TDataItem : INucData
        where TRawBlock : ListBlock<TDataItem>, new() {

        #region Protected methods

        /// <summary> Determines whether two cell values are equal. </summary>
        protected abstract bool DataEquals(TDataItem a, TDataItem b);

        #endregion

        #region Constructors

        /// <summary> Creates a new instance of <see cref="BlockListBuilder{TDataItem,TRawBlock,TCompressedBlock}"/>. </summary>
        /// <param name="tileSizeNucs"> Size of each tile given in number of nucleotides. </param>
        protected BlockListBuilder(int tileSizeNucs) : base(tileSizeNucs) {}

        #endregion

        #region Public interface

        /// <summary>
        /// Adds a new data item. If the tile that this cell should go into is already in memory, then this will be the same
        /// as calling <see cref="ProgressiveBlockBuilder{TDataItem,TRawBlock,TCompressedBlock}.Add"/>.
        /// </summary>
        public void Add(string mapName, TDataItem item, out bool outOfOrder, out bool duplicate) {
            // The item's own Pos is the position used, as it is in PersistentBlockListBuilder.
            Add(mapName, item.Pos, item, out outOfOrder, out duplicate);
        }

        #endregion

        #region Protected overrides

        /// <summary>
        /// A false return from the list insert (same position) is reported by Add as a duplicate.
        /// </summary>
        protected override bool InsertItem(TRawBlock tile, int nucPos, TDataItem item) {
            return tile.InsertItem(nucPos, item, DataEquals);
        }

        protected override TRawBlock CreateRawBlock(string mapName, int tileStartNucs) {
            return new TRawBlock();
        }

        #endregion

    }

    /// <summary> Extensions for ProgressiveBlockBuilder </summary>
    public static class ProgressiveBlockBuilderExtensions {

        /// <summary>
        /// Adds to the builder like <see cref="ProgressiveBlockBuilder{TDataItem,TRawBlock,TCompressedBlock}.Add"/>
        /// and generates a message if there are any issues in the addition.
        /// </summary>
        /// <param name="builder"> Builder to add the item to. </param>
        /// <param name="mapName"> Name of the map of both builder and item. </param>
        /// <param name="nucPos"> NucPos of the item. </param>
        /// <param name="item"> item to add. </param>
        /// <param name="whats"> What the item is called. Used in the message should the method enounter an issue. </param>
        /// <param name="ignoreDups"> Whether duplicates should be ignored (i.e. they will not generate an error message. </param>
        public static FileParseMessage AddWithMessage<TI, TR, TC>(this ProgressiveBlockBuilder<TI, TR, TC> builder, string mapName, int nucPos, TI item, string whats, bool ignoreDups = false) {
            // Add's flags are turned into a message; null means the item was added cleanly.
            builder.Add(mapName, nucPos, item, out var outOfOrder, out var dup);
            return CreateMessage(whats, nucPos, outOfOrder, (dup && !ignoreDups));
        }

        /// <summary> <see cref="AddWithMessage{TI,TR,TC}(NorveRel.Tiles.ProgressiveBlockBuilder{TI,TR,TC},string,int,TI,string,bool)"/>. </summary>
        public static FileParseMessage AddWithMessage<TI, TR, TC>(this
            BlockListBuilder<TI, TR, TC> builder, string mapName, int nucPos, TI item,
            string whats, bool ignoreDups = false)
            where TI : INucData
            where TR : ListBlock<TI>, new() {

            // This overload passes the item's Pos and ignores the nucPos argument, both for the
            // insert and in the message.
            builder.Add(mapName, item, out var outOfOrder, out var dup);
            return CreateMessage(whats, item.Pos, outOfOrder, (dup && !ignoreDups));
        }

        /// <summary> Does the actual message generation </summary>
        private static FileParseMessage CreateMessage(string whats, int pos, bool outOfOrder, bool dup) {
            // Severity is only raised for out-of-order items, so a message about duplicates alone
            // keeps Message. The shown position is 1-based: pos 0 prints as 1.
            if (dup || outOfOrder) {
                var severity = ErrorSeverity.Message;
                string message = "";
                if (outOfOrder) {
                    message += whats + " out of order: performance will degrade. ";
                    severity = ErrorSeverity.Warning;
                }
                if (dup) {
                    message += $"Multiple {whats} at {(pos + 1):N0}, ignoring all but the first.";
                }
                return new FileParseMessage(0, severity, message);
            }
            return null;
        }
    }
}
