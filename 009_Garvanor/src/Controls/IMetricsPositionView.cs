/*
 * View side of the shared metric selection. It holds its controller, reports small and big
 * nucleotide steps, and accepts selection updates.
 */
using Qualara.Common;

namespace Garvanor.Controls
{
    public interface IMetricsPositionView
    {
        IMetricsPositionController ParentPositionController { get; set; }

        uint SmallNucStep { get; }

        uint BigNucStep { get; }

        void SetMetricSelection(Interval nucSelection);
    }
}
