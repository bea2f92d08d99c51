/*
 * Classifies compressed blocks as single-marker mapping, multi-marker mapping, or empty.
 */
namespace NorveRel.CompressedDataBlock {
    public enum CompressedDataBlockType {
        SingleMarkerMapping, MultiMarkerMapping, EmptyBlock
    }
}
