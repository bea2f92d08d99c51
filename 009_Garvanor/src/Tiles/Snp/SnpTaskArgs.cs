/*
 * Defines argument bundles for SNP background tasks, each exposing through ISnpTaskArgs a
 * chromosome view, a genome DNA id, a DNA library id and a provider key. SnpTaskArgs sets all four
 * once, and SnpRenderBitmapArgs adds a bitmap stack, level and tag and takes its key from the
 * view. LoadTilesArgs keeps settable properties and maps the two ids onto members inherited from
 * LoadLowResTiles. CalcVariantsArgs and SnpAssocArgs report NumId.INVALID_ID as the library id.
 * CalcVariantsArgs has no view and reads the genome id from its chromosome model.
 */
using System.Collections.Generic;
using ServiceStack;
using Qualara.Db;
using Garvanor.Elements.Bitmaps;
using Garvanor.Tracks;
using Garvanor.Tracks.Snp;
using Qualara.Common.ByteString;
using NorveRel;
using NorveRel.Ngs;
using NorveRel.SnpModels;
using Qualara.Threading;
using EvtaTo.SnpModels;

namespace Garvanor.Tiles.Snp
{
    public class SnpTaskArgs : ISnpTaskArgs
    {
        public ISnpChromView View { get; private set; }  // Allows verifying that work tasks are legit (result may not be necessary)
        public NumId GenomeDnaId { get; private set; }   // Allows verifying that the ChromCoordModel has not changed
        public NumId DnaLibraryId { get; private set; }  // Currently unused for SNP tasks
        public object Key { get; private set; }          // A key that identifies the tile provider

        public SnpTaskArgs(object key, NumId genomeDnaId, NumId dnaLibraryId, ISnpChromView view)
        {
            View = view;
            GenomeDnaId = genomeDnaId;
            DnaLibraryId = dnaLibraryId;
            Key = key;
        }
    }

    /// <summary>LoadTilesArgs must be non-readonly for Lasso</summary>
    public class LoadTilesArgs : LoadLowResTiles, ISnpTaskArgs
    {
        public ISnpChromView View { get; set; }
        public object Key { get; set; }
        public NorveRel.CommonModels.Origin Origin { get; set; }

        #region interface implementations

        /// <summary>
        /// Explicit implementations route the interface ids to the GenomeDnaId and DnaLibraryId
        /// members inherited from LoadLowResTiles.
        /// </summary>
        NumId ISnpTaskArgs.GenomeDnaId { get { return GenomeDnaId; } }
        NumId ISnpTaskArgs.DnaLibraryId { get { return DnaLibraryId; } }

        #endregion
    }

    public struct CalcVariantsArgs : ISnpTaskArgs
    {
        /// <summary>
        /// Each entry pairs a lane id with that lane's SNP tiles.
        /// </summary>
        public readonly IList<KeyValuePair<NumId, IList<SnpTile>>> Tiles;
        public readonly SnpChromModel ChromModel;

        private readonly object key;

        /// <summary>
        /// View is always null here, so code that consumes ISnpTaskArgs must cope with a missing
        /// view.
        /// </summary>
        public ISnpChromView View { get { return null; } }
        /// <summary>
        /// Reads through to ChromModel on each access rather than storing the id.
        /// </summary>
        public NumId GenomeDnaId { get { return ChromModel.GenomeDnaId; } }
        public NumId DnaLibraryId { get { return NumId.INVALID_ID; } }
        public object Key { get { return key; } }

        public CalcVariantsArgs(object key, SnpChromModel chromModel, IList<KeyValuePair<NumId, IList<SnpTile>>> tiles)
        {
            this.key = key;
            this.ChromModel = chromModel;
            this.Tiles = tiles;
        }
    }

    public class SnpRenderBitmapArgs : SnpTaskArgs
    {
        public readonly BitmapStack BitmapStack;
        public readonly int Level;
        public readonly object Tag;

        public SnpRenderBitmapArgs(NumId genomeDnaId, NumId dnaLibraryId, ISnpChromView view, BitmapStack bitmapStack, int level, object tag)
            : base(view.Key, genomeDnaId, dnaLibraryId, view)
        {
            BitmapStack = bitmapStack;
            Level = level;
            Tag = tag;
        }
    }

    public class SnpAssocArgs : ISnpTaskArgs
    {
        public ISnpChromView View { get; private set; }
        public object Key { get; private set; }
        public NumId GenomeDnaId { get; private set; }
        public NumId DnaLibraryId { get { return NumId.INVALID_ID; } }
        /// <summary>
        /// Several library ids travel here, while the single DnaLibraryId stays INVALID_ID.
        /// </summary>
        public IEnumerable<NumId> DnaLibIds { get; private set; }
        public Qualara.GUI.QuickSearchGrid.IPropertyInfo Qualifier { get; private set; }
        public Qualara.Common.PerformanceTracker Tracker { get; private set; }

        public SnpAssocArgs(object key, NumId genomeDnaId, IEnumerable<NumId> dnaLibIds, Qualara.GUI.QuickSearchGrid.IPropertyInfo qualifier, ISnpChromView view, Qualara.Common.PerformanceTracker tracker)
        {
            Key = key;
            GenomeDnaId = genomeDnaId;
            DnaLibIds = dnaLibIds;
            Qualifier = qualifier;
            View = view;
            Tracker = tracker;
        }
    }
}
