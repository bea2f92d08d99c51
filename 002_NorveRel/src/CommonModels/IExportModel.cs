/*
 * Lets a model render itself as one string for export.
 */
namespace NorveRel.CommonModels {
    public interface IExportModel {
        string ToExportString();
    }
}
