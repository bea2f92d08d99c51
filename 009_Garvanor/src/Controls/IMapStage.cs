/*
 * Stage that displays maps. It keeps a pinned state per map id and can select a map, show one from
 * ShowMapInfo, check a set of ids and list its displayed plates.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using Garvanor.Elements;

namespace Garvanor.Controls
{
    public interface IMapStage
    {
        bool IsMapPinned(NumId mapId);

        void SetMapPinned(NumId mapId, bool isPinned);

        void SelectMap(IMapItem map);

        bool ShowMap(ShowMapInfo info);

        bool CanShowMaps(IEnumerable<NumId> mapId);

        IEnumerable<Plate> GetDisplayedPlates();
    }
}
