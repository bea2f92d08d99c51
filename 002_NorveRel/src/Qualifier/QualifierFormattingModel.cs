using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Qualara;
using Qualara.Db;
using NorveRel.Common;
using NorveRel.CommonModels;

namespace NorveRel.Qualifier
{
    /// <summary>
    /// Encapsulates all the data needed for formatting qualifiers
    /// </summary>
    public class QualifierFormattingModel : ICloneable
    {
        /// <summary>
        /// Matches a name holding "{row/column}" anywhere in it; neither part may contain '/', '{'
        /// or '}'. For "x{Depth/Sample1}" row is "Depth" and column is "Sample1". Shared by
        /// QualifierContent, so a pattern change alters which qualifiers go to the grid.
        /// </summary>
        public static Regex Qualifier2DName = new Regex(@"\{(?<row>[^\/\{\}]+)\/(?<column>[^\/\{\}]+)\}", RegexOptions.Compiled | RegexOptions.Singleline);

        public NumId? MapSetId { get; set; }
        public NumId? OrganismId { get; set; }
        public int? GenomeVersion { get; set; }

        public QualifierFormattingModel()
        {
            this.Qualifiers = new List<QualifierContent>();
        }
        public IList<QualifierContent> Qualifiers { get; set; }

        public IList<OrganismConfigRow> QualifierLinks { get; set; }

        /// <summary>
        /// Shallow copy: the lists are new, so adding or removing items leaves the source alone,
        /// but the QualifierContent and OrganismConfigRow objects are shared. Null lists come back
        /// as empty lists.
        /// </summary>
        public object Clone()
        {
            var model = new QualifierFormattingModel
            {
                MapSetId = MapSetId,
                OrganismId = OrganismId,
                GenomeVersion = GenomeVersion,
                Qualifiers = Qualifiers?.ToList() ?? new List<QualifierContent>(),
                QualifierLinks = QualifierLinks?.ToList() ?? new List<OrganismConfigRow>()
            };
            return model;
        }

        /// <summary>
        /// Returns a sorted list of qualifier names for a given tab.
        /// </summary>
        /// <param name="names">List of qualifier names</param>
        /// <param name="tabId">Tab id to sort for</param>
        /// <param name="tabConfig">Configuration for the tab</param>
        /// <param name="mapSetId">Map set id of the qualifier values</param>
        /// <returns></returns>
        public static IEnumerable<string> GetSortedQualifierNamesForTab(
            IList<string> names,
            NumId? tabId,
            QualifierTabConfig tabConfig,
            QualifierTables qualifierTable,
            NumId? mapSetId)
        {
            // If there is no tab configuration, sorting and filtering is not supported so we just return the original list
            if (tabConfig?.TabMappings == null)
            {
                // Without a mapping, any named tab gets nothing and only the "other" tab (null id)
                // gets every name, so each qualifier still shows exactly once.
                if (tabId.HasValue)
                    return new List<string>();
                return names;
            }
            // Records each name's input position so equal orders keep their input order. A
            // duplicate name keeps its last index.
            var originalIndices = new Dictionary<string, int>(names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                originalIndices[names[i]] = i;
            }
            // A mapping applies when its tab matches and its table and map set are either unset or
            // equal. A mapping with a map set never applies when mapSetId is null. ToDictionary
            // throws if two applicable mappings name the same qualifier.
            IDictionary<string, int> filteredNameToOrder = tabConfig.TabMappings
                .Where(tm => Equals(tabId, tm.TabId) && 
                ((!tm.QualifierTable.HasValue || tm.QualifierTable.Value == qualifierTable)) &&
                ((!tm.MapSetId.HasValue || (mapSetId.HasValue && tm.MapSetId == mapSetId))))
                .ToDictionary(tm => tm.QualifierName, tm => tm.OrderInTab);
            // A missing tab id is the "other" category, and any qualifiers not in the map are added implicitly with order 0
            if (tabId == null)
            {
                // Only names that appear in no mapping at all, for any tab, are added here. A name
                // mapped to some other tab stays out of the "other" tab.
                foreach (var name in names.Where(name => !tabConfig.TabMappings.Any(tm => Equals(tm.QualifierName, name))))
                {
                    if (filteredNameToOrder.ContainsKey(name) == false)
                        filteredNameToOrder[name] = 0;
                }
            }
            // Map is used for sorting and filtering.
            // Qualifiers not in the map are left out, the others are sorted by their order in the tab.
            // Qualifiers with the same order are preserved in their original relative order.
            return names
              .Where(n => filteredNameToOrder.ContainsKey(n))
              .OrderBy(n => filteredNameToOrder[n])
              .ThenBy(n => originalIndices[n]);
        }

        /// <summary>
        /// Returns a sorted enumerable of qualifiers for a given tab.
        /// </summary>
        /// <param name="tabId">Tab id to sort for</param>
        /// <param name="tabConfig">Configuration for the tab</param>
        /// <param name="qualifierTable"></param>
        /// <param name="mapSetId">Map set id of the qualifier values</param>
        /// <returns></returns>
        public IEnumerable<QualifierContent> GetSortedQualifiersForTab(
            NumId? tabId,
            QualifierTabConfig tabConfig,
            QualifierTables qualifierTable,
            NumId? mapSetId)
        {
            // Throws on duplicate qualifier names, and on a null name, since those cannot be
            // dictionary keys.
            var qualDict = Qualifiers.ToDictionary(x => x.Name);
            return GetSortedQualifierNamesForTab(
                Qualifiers.Select(x => x.Name).ToList(),
                tabId, tabConfig, qualifierTable, mapSetId)
                .Select(name => qualDict[name]);
        }

        /// <summary>
        /// Returns the list of sorted qualifiers for a tab.
        /// </summary>
        /// /// <param name="tabId">Tab id to sort for.</param>
        /// <param name="tabConfig">Configuration for the tab</param>
        /// <param name="qualifierTable"></param>
        /// <param name="mapSetId">Map set id of the qualifier values.</param>
        /// <returns></returns>
        public IList<QualifierContent> GetSortedQualifiersListForTab(
            NumId? tabId,
            QualifierTabConfig tabConfig,
            QualifierTables qualifierTable,
            NumId? mapSetId)
        {
            // Materialises the lazy sequence so the result can be indexed and enumerated
            // repeatedly without sorting again.
            return GetSortedQualifiersForTab(tabId, tabConfig, qualifierTable, mapSetId).ToList();
        }
    }
}
