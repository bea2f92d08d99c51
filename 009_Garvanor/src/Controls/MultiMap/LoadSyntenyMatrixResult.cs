/*
 * Holds the result of loading a synteny matrix: axis keys, loaded maps and connectors, progress
 * counts and flags. Its copy method carries the dictionaries over only when the update flags call
 * for them.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;
using Qualara.Common;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
    internal class LoadSyntenyMatrixResult
    {
        public IList<NumId> XKeys;

        public IList<NumId> YKeys;

        public IDictionary<NumId, IVarietyLine> LoadedMaps;

        public IDictionary<ConnectorSetKey, ConnectorSet> LoadedConnectors;

        public MultiMapUpdate ExtraUpdates;

        public string PerformanceUserText;

        public int Progress;

        public int Total;

        public bool CanDisplayShadowDots = true;

        /// <summary>
        /// The key lists are assigned, not cloned, so the copy and the source share the same list
        /// instances.
        /// </summary>
        public LoadSyntenyMatrixResult CopyRelevantData()
        {
            var result = new LoadSyntenyMatrixResult
            {
                XKeys = XKeys,
                YKeys = YKeys,
                PerformanceUserText = PerformanceUserText,
                Progress = Progress,
                Total = Total,
                ExtraUpdates = this.ExtraUpdates,
                CanDisplayShadowDots = this.CanDisplayShadowDots,
            };
            // Maps go into the copy only when pinned features or available axis maps are flagged;
            // otherwise LoadedMaps stays null.
            if ((this.ExtraUpdates & (MultiMapUpdate.PinnedFeatures | MultiMapUpdate.AvailableAxisMaps)) != 0)
                result.LoadedMaps = LoadedMaps?.CreateDictionary();
            // Connectors follow the same rule under the Connectors flag.
            if ((this.ExtraUpdates & MultiMapUpdate.Connectors) != 0)
                result.LoadedConnectors = LoadedConnectors?.CreateDictionary();
            return result;
        }
    }
}
