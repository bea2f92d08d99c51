/*
 * Exposes the text and tag object of a droppable item.
 */
namespace NorveRel.CommonModels {
    public interface IDroppableItem {
        object Tag { get; }
        string Text { get; }
    }
}
