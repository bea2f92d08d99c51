/*
 * Holds the per-chromosome SNP models of a set, keyed by NumId, with a shared ordering of DNA
 * library ids whose length is the genotype count. ReorderDnaLibs rewrites that ordering in place
 * and raises DnaLibOrderChanged. GetChromModelByMapId finds a chromosome by its map id. A selected
 * qualifier string is stored, but SelectedQualifierChanged fires only when
 * OnSelectedQualifierChanged is called, not from the setter. A recursion-enabled
 * ReaderWriterLockSlim is exposed for callers, and GenotypeItemInfo pairs a genotype with an
 * optional background colour.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.SnpModels;
using Garvanor.Tiles.Quant;

namespace Garvanor.Tracks.Snp {
    public class SnpMultiChromModel {
        public event EventHandler DnaLibOrderChanged;
        private string selectedQualifier;
        /// <summary>
        /// SupportsRecursion lets a thread that holds the lock acquire it again without
        /// deadlocking.
        /// </summary>
        public readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Hidden from property grids and from designer serialization.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public QualaraDictionary<NumId, SnpChromModel> Chroms { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<NumId> OrderedDnaLibIds { get; set; }

        public int NumGenotypes { get { return OrderedDnaLibIds.Count; } }

        public event EventHandler SelectedQualifierChanged;

        public SnpMultiChromModel() {
            Chroms = new QualaraDictionary<NumId, SnpChromModel>();
            OrderedDnaLibIds = new List<NumId>();
        }

        /// <summary>
        /// The list is cleared before it is filled, so passing OrderedDnaLibIds itself, or a lazy
        /// query over it, leaves the order empty. Duplicates are kept as given.
        /// </summary>
        public void ReorderDnaLibs(IEnumerable<NumId> orderedDnaLibIds) {
            OrderedDnaLibIds.Clear();
            OrderedDnaLibIds.AddRange(orderedDnaLibIds);
            OnDnaLibOrderChanged(new EventArgs());
        }

        public SnpChromModel GetChromModelByMapId(NumId mapId) {
            // Returns the first chromosome with that map id, or null when none matches.
            return Chroms.Values.FirstOrDefault(c => c.MapId == mapId);
        }

        protected internal void OnDnaLibOrderChanged(EventArgs e) {
            var handler = DnaLibOrderChanged;
            if (handler != null) handler(this, e);
        }

        public string SelectedQualifier {
            get { return selectedQualifier; }
            set {
                // An equal value returns at once; a changed value is stored without raising any
                // event.
                if (selectedQualifier == value) return;

                selectedQualifier = value;
            }
        }

        public virtual void OnSelectedQualifierChanged(EventArgs e) {
            var handler = SelectedQualifierChanged;
            if (handler != null) handler(this, e);
        }
    }

    /// <summary>
    /// Internal setters let only this assembly change the genotype or its colour after
    /// construction.
    /// </summary>
    public class GenotypeItemInfo {
        public GenotypeItem Genotype { get; internal set; }
        public Color? BackgroundColor { get; internal set; }

        public GenotypeItemInfo(GenotypeItem genotype, Color? backgroundColor) {
            Genotype = genotype;
            BackgroundColor = backgroundColor;
        }
    }
}
