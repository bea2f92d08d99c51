/*
 * View of one SNP chromosome model, identified by a Key. A controller and render options arrive
 * through write-only properties. It orders lanes by a list of ids and exposes separate managers
 * for SNP, coverage and association lanes.
 */
using System.Collections.Generic;
using Qualara.Db;
using Garvanor.Tracks.Snp;

namespace Garvanor.Tiles.Snp
{
    public interface ISnpChromView
    {
        SnpChromModel ChromModel { get; }
        object Key { get; }
        SnpController Controller { set; }
        SnpRenderOptions SnpRenderOptions { set; }
        void ArrangeLanes(IList<NumId> orderedLaneIds);
        ILaneManager SnpLaneManager { get; }
        ILaneManager CoverageLaneManager { get; }
        ILaneManager AssociationLaneManager { get; }
        void RefreshView();
    }
}
