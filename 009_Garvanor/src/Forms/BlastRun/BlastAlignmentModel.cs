/*
 * Keeps the current BLAST selection, which is a map's hit info, one hit and one HSP, resolved
 * against a BlastHitDetails. It also keeps a cache of alignment text for each HSP id, guarded by a
 * lock. Each selection setter raises SelectionChanged only when the new value differs, with flags
 * naming what changed. Details, Select and SelectMap reset or remap several levels at once and
 * report All. Replacing Details finds the selected objects again by id in the new data, so the
 * selection survives a reload.
 */
using System;
using Qualara.Db;
using System.Collections.Generic;
using System.Linq;
using NorveRel.CommonModels;
using NorveRel.Plate;

namespace Garvanor.Forms.BlastRun
{
    /// <summary>
    /// Holds data on a selected BLAST HSP
    /// </summary>
    public class BlastAlignmentModel
    {
        /// <summary>
        /// Alignment text keyed by HSP id; every read and write locks on this dictionary itself.
        /// </summary>
        private readonly IDictionary<NumId, string> _alignmentCache;
        private BlastHitDetails _details;
        #region Selectables

        /// <summary>
        /// The selected map is held as its hit info; SelectedMap is derived from it.
        /// </summary>
        private BlastHitInfo _selectedHitInfo;

        private BlastHit _selectedHit;

        /// <summary>
        /// Backing field of SelectedHsp; assigning it directly raises no event.
        /// </summary>
        public BlastHspBase _selectedHsp;

        public BlastHitDetails Details
        {
            get { return _details; }
            // Always notifies with All, even for the same instance, after remapping the old
            // selection onto the new details.
            set
            {
                _details = value;
                UpdateSelectedItems();
                OnSelectionChanged(BlastSelectEventArgs.Items.All);
            }
        }

        public BlastHitInfo SelectedHitInfo
        {
            get { return _selectedHitInfo; }
            set
            {
                if (!Equals(_selectedHitInfo, value))
                {
                    _selectedHitInfo = value;
                    OnSelectionChanged(BlastSelectEventArgs.Items.Map);
                }
            }
        }
        public IMapItem SelectedMap
        {
            get { return _selectedHitInfo?.MapItem; }
            set
            {
                // Compares against the current map, so picking a map whose hit info is already
                // selected raises nothing.
                if (!Equals(SelectedMap, value))
                {
                    SetSelectedMap(value);
                    OnSelectionChanged(BlastSelectEventArgs.Items.Map);
                }
            }
        }

        private void SetSelectedMap(IMapItem value)
        {
            if (value == null || _details == null || _details.Hits == null)
            {
                _selectedHitInfo = null;
            }
            else
            {
                // Matches by MapId rather than by instance; if no hit carries that map, the
                // selection becomes null.
                _selectedHitInfo = _details.Hits.FirstOrDefault(hit => Equals(hit.MapItem.MapId, value.MapId));
            }
        }

        public BlastHit SelectedHit
        {
            get { return _selectedHit; }
            set
            {
                if (!Equals(_selectedHit, value)) {
                    _selectedHit = value;
                    OnSelectionChanged(BlastSelectEventArgs.Items.Hit);
                }
            }
        }

        public BlastHspBase SelectedHsp
        {
            get { return _selectedHsp; }
            set
            {
                if (!Equals(_selectedHsp, value)) {
                    _selectedHsp = value;
                    OnSelectionChanged(BlastSelectEventArgs.Items.Hsp);
                }
            }
        }
  
        #endregion
        
        public event EventHandler<BlastSelectEventArgs> SelectionChanged;

        public BlastAlignedSequence AlignedSeq => Details?.AlignedSequence;

        public NorveRel.Plate.BlastRun BlastRun => Details?.BlastRun;

        public BlastAlignmentModel(BlastHitDetails details)
        {
            Details = details;
            _alignmentCache = new Dictionary<NumId, string>();
        }

        public string GetHspAlignment(NumId hspId)
        {
            lock (_alignmentCache)
            {
                if (_alignmentCache.TryGetValue(hspId, out var s))
                    return s;
                return null;
            }
        }

        public void SetHspAlignment(NumId hspId, string alignment)
        {

            // A null alignment is ignored, so it can never clear a cached entry.
            if (alignment == null)
                return;
            bool needsUpdate = false;
            lock (_alignmentCache)
            {
                if (_alignmentCache.TryGetValue(hspId, out var al))
                {
                    if (Equals(al, alignment))
                        return;
                }
                _alignmentCache[hspId] = alignment;
                needsUpdate = true;
            }
            // The event is raised after the lock is released, and only when the stored text
            // changed for the HSP currently selected; an identical string returns early without an
            // event.
            if (needsUpdate && _selectedHsp != null && _selectedHsp.Id == hspId)
                OnSelectionChanged(BlastSelectEventArgs.Items.Hsp);
        }
        
        /// <summary>
        /// Change the selected map, hit and hsp
        /// </summary>
        public void Select(IMapItem mapItem, BlastHit hit, BlastHspBase hsp)
        {
            // Fields are set without per-item events and then remapped onto the current Details,
            // so hit and HSP become the instances from Details when their ids are found there; one
            // All event follows.
            SetSelectedMap(mapItem);
            _selectedHit = hit;
            _selectedHsp = hsp;
            UpdateSelectedItems();
            OnSelectionChanged(BlastSelectEventArgs.Items.All);
        }

        /// <summary>
        /// Change the selected map
        /// </summary>
        public void SelectMap(IMapItem mapItem)
        {
            // Select the BLAST result for this map
            if (Equals(SelectedMap, mapItem))
                return;
            SetSelectedMap(mapItem);

            if (_selectedHitInfo == null)
            {
                _selectedHit = null;
            }
            else 
            {
                if (_selectedHitInfo.Hits != null)
                {
                    // Sort the entries by their first HSP genome position, showing the first one
                    List<BlastHit> hits = _selectedHitInfo.Hits.ToList();
                    // Orders hits by the lowest GenomeSpan.Left among their HSPs: a hit with HSPs
                    // at 500 and 120 sorts by 120 and comes before a hit whose only HSP starts at
                    // 300.
                    hits.Sort((h1,h2)=>h1.Hsps.Min(hsp=>hsp.GenomeSpan.Left).CompareTo(h2.Hsps.Min(hsp=>hsp.GenomeSpan.Left)));
                    _selectedHit = hits.FirstOrDefault();
                }
            }
            // The HSP is cleared in every case that gets past the early return, so a newly chosen
            // map starts with no HSP selected.
            _selectedHsp = null;
            OnSelectionChanged(BlastSelectEventArgs.Items.All);
        }

        private void UpdateSelectedItems()
        {
            if (_selectedHitInfo != null) 
            {
                if (_details?.Hits != null)
                {
                    // Falls back to the old hit info when the new details lack that map, keeping
                    // the selection rather than dropping it.
                    _selectedHitInfo = _details.Hits.FirstOrDefault(h => h.MapItem.MapId == _selectedHitInfo.MapItem.MapId) ?? _selectedHitInfo;
                }
                if (_selectedHit != null && _selectedHitInfo.Hits != null)
                {
                    var newHit = _selectedHitInfo.Hits.FirstOrDefault(h => h.Id == SelectedHit.Id);
                    if (newHit != null)
                    {
                        _selectedHit = newHit;
                        if (_selectedHsp != null) {
                            // Becomes null if the remapped hit no longer contains an HSP with the
                            // same id; when the hit itself is not found, hit and HSP keep their
                            // old instances.
                            _selectedHsp = newHit.Hsps.FirstOrDefault(hsp => hsp.Id == _selectedHsp.Id);
                        }
                    }
                }
            }
        }

        protected virtual void OnSelectionChanged(BlastSelectEventArgs.Items changedItems)
        {
            SelectionChanged?.Invoke(this, new BlastSelectEventArgs(changedItems));
        }
    }

    public class BlastSelectEventArgs : EventArgs
    {
        [Flags]
        public enum Items : byte
        {
            None = 0x00,
            Map = 0x01,
            Hit = 0x02,
            Hsp = 0x04,
            /// <summary>
            /// All sets every bit, so a test such as (ChangedItems &amp; Items.Hsp) != 0 is true
            /// for it as well.
            /// </summary>
            All = Byte.MaxValue
        }

        public readonly Items ChangedItems;

        public BlastSelectEventArgs(Items changedItems)
        {
            ChangedItems = changedItems;
        }
    }
}
