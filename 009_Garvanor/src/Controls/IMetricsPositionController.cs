/*
 * Coordinates views that share a nucleotide selection. Views register and unregister, push a new
 * selection while naming themselves as its source, and forward key presses; NavigationKeys lists
 * the keys involved.
 */
using System.Windows.Forms;
using Qualara.Common;

namespace Garvanor.Controls
{
    public interface IMetricsPositionController
    {
        Keys[] NavigationKeys { get; }

        void AddPositionView(IMetricsPositionView view);

        void RemovePositionView(IMetricsPositionView view);

        Interval GetSelection();

        void SetSelection(IMetricsPositionView view, Interval nucSelection);

        void ProcessKeyDownFromPositionView(IMetricsPositionView view, KeyEventArgs e);
    }
}
