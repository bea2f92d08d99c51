/*
 * Export-orthologs view that holds its parent controller and updates for the given
 * ExportOrthologsUpdate flags.
 */
namespace Garvanor.Controls.SyntenyMatrix
{
    public interface IExportOrthologsView
    {
        ExportOrthologsController ParentController { get; set; }

        void Update(ExportOrthologsUpdate flags);
    }
}
