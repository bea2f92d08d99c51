/*
 * Pairs a display label with the value a dropdown item carries.
 */
namespace NorveRel.CommonModels {
    public interface IDropdownItem {
        string Label { get; }
        object Value { get; }
    }
}
