/*
 * Host contract that tells related-line cells whether to draw cluster bounds.
 */
namespace Garvanor.Controls.MultiMap
{
    public interface IRelatedLineCellHost
    {
        bool DrawClusterBounds { get; }
    }
}
