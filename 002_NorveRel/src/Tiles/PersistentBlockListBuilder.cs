using Qualara.IO;

namespace NorveRel.Tiles {
    /// <summary> A <see cref="PersistentBlockBuilder{TDataItem,TRawBlock,TCompressedBlock}"/> that only manages list blocks. </summary>
    public abstract class
            PersistentBlockListBuilder<TDataItem, TRawBlock, TCompressedBlock>
            : PersistentBlockBuilder<TDataItem, TRawBlock, TCompressedBlock>
        where TDataItem : INucData
        where TRawBlock : ListBlock<TDataItem>, new() {

        #region Protected methods

        /// <summary> Determines whether two cell values are equal. </summary>
        protected abstract bool DataEquals(TDataItem a, TDataItem b);

        #endregion

        #region Constructors

        /// <summary> Creates a new instance of <see cref="PersistentBlockListBuilder{TDataItem,TRawBlock,TCompressedBlock}"/>. </summary>
        /// <param name="tileSizeNucs"> Size of each tile given in number of nucleotides. </param>
        /// <param name="maxBlocksInMemory"> Maximum number of blocks to have loaded into memory. </param>
        protected PersistentBlockListBuilder(int tileSizeNucs, int maxBlocksInMemory) : base(tileSizeNucs, maxBlocksInMemory) {}

        #endregion

        #region Public interface

        /// <summary>
        /// Adds a new data item. If the tile that this cell should go into is already in memory, then this will be the same
        /// as calling <see cref="ProgressiveBlockBuilder{TDataItem,TRawBlock,TCompressedBlock}.Add"/>.
        /// </summary>
        public void Add(string mapName, TDataItem item, out bool outOfOrder, out bool duplicate) {
            // The item's own Pos is used as the insert position, so the tile index and the
            // ordering inside the list always agree with the stored item.
            Add(mapName, item.Pos, item, out outOfOrder, out duplicate);
        }

        #endregion

        #region Protected overrides

        /// <summary>
        /// Ordering and duplicate handling are left to ListBlock.InsertItem. DataEquals decides the
        /// result when two items share a position.
        /// </summary>
        protected override bool InsertItem(TRawBlock tile, int nucPos, TDataItem item) {
            return tile.InsertItem(nucPos, item, DataEquals);
        }

        /// <summary>
        /// The map name and start are ignored, and every new tile starts as an empty list.
        /// </summary>
        protected override TRawBlock CreateRawBlock(string mapName, int tileStartNucs) {
            return new TRawBlock();
        }

        #endregion
    }
}
