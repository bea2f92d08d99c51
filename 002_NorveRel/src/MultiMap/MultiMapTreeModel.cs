/*
 * A tree model for map sets that takes its hierarchy from a MultiMapStore when one is set,
 * filtered by the configured organism and track names and by the track type, and otherwise uses
 * the base model. It also keeps a most-recent-first list of map set ids. The list is loaded from
 * the store on the first request, updated in memory as map sets are used, and written back on
 * Dispose only if it changed. GetRecentlyUsedMapSets must run before MapRecentlyUsedMapSet has any
 * effect, because until then the list is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Session;
using NorveRel.Tree;

namespace NorveRel.MultiMap
{
    public class MultiMapTreeModel : MapSetTreeModel, IDisposable
    {
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MultiMapStore MultiMapStore { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMultiMapControllerConfig Config { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TrackType TrackType { get; set; }

        public int MaxRecentlyUsedMapSets { get; set; }

        private IList<NumId> recentlyUsedMapSets;
        private bool recentlyUsedMapSetsDirty;

        public MultiMapTreeModel(Control parentControl)
        {
            if (!GuiUtils.IsDesignMode(parentControl))
            {
                this.Logger = null;
            }
            recentlyUsedMapSets = null;
            recentlyUsedMapSetsDirty = false;
            MaxRecentlyUsedMapSets = 10;
        }

        public override IList<MapSetTreeNode> GetTreeHierarchy(bool filterOutEmptyNodes = true)
        {
            if (MultiMapStore == null) return base.GetTreeHierarchy();

            using (SessionLogger.TrackPerformance(
                Logger, "MultiMapStore.GetTreeHierarchy"))
            {
                return MultiMapStore.GetTreeHierarchy(
                    Config?.LineOrganismNames,
                    Config?.LineTrackNames,
                    TrackType
                );
            }
        }

        public override IEnumerable<NumId> GetRecentlyUsedMapSets()
        {
            if (recentlyUsedMapSets == null)
            {
                if (MultiMapStore == null) return null;

                recentlyUsedMapSets =
                    (MultiMapStore.LoadRecentlyUsedMapSets() ?? new NumId[] { }).ToList();
                recentlyUsedMapSetsDirty = false;
            }

            // Returns a copy, so callers cannot change the held list.
            return recentlyUsedMapSets.ToList();
        }

        public void MapRecentlyUsedMapSet(NumId mapSetId)
        {
            // Does nothing until the list is loaded or for an invalid id; an id that is already
            // first is left in place and raises no change event.
            if (recentlyUsedMapSets == null || !mapSetId.IsValid) return;
            if (recentlyUsedMapSets.Count > 0 && recentlyUsedMapSets[0] == mapSetId) return;

            // An id already in the list is moved to the front, and a new id pushes out the last
            // entry once the list is full. Example with a maximum of 3 and list [A,B,C]: using B
            // gives [B,A,C]; using D drops C and gives [D,A,B].
            var removed = recentlyUsedMapSets.Remove(mapSetId);
            if (!removed && recentlyUsedMapSets.Count >= MaxRecentlyUsedMapSets)
            {
                recentlyUsedMapSets.RemoveAt(recentlyUsedMapSets.Count - 1);
            }
            recentlyUsedMapSets.Insert(0, mapSetId);
            recentlyUsedMapSetsDirty = true;
            OnRecentlyUsedMapSetsChanged(EventArgs.Empty);
        }

        public void Dispose()
        {
            // Saves only when the list changed since it was loaded or saved and holds at least one
            // item.
            if (!recentlyUsedMapSetsDirty ||
                MultiMapStore == null ||
                recentlyUsedMapSets == null ||
                recentlyUsedMapSets.Count <= 0)
            {
                return;
            }

            MultiMapStore.SaveRecentlyUsedMapSets(recentlyUsedMapSets);
            recentlyUsedMapSetsDirty = false;
        }

        public override bool BuildContextMenu(
            ContextMenuStrip menu,
            Control tree,
            MapSetTreeItemSelectedEventArgs tag)
        {
            return false;
        }
    }
}
