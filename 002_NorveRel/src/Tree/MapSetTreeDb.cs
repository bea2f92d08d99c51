/*
 * Reads the map set tree from the database, turns it into MapSetTreeNode lists for display, and
 * resolves slash-separated paths to map set ids. GetMapSetTreeHierarchy first loads map_set_tree
 * rows joined to map_set and organism and filtered by map type. If that yields no nodes, it falls
 * back to a flat tree of active map sets grouped by organism. FormatTreeHierarchy then can drop
 * branches with no map set below them, lets folder nodes inherit the nearest ancestor's map set,
 * and sorts the result. When a quality qualifier is given, a per-map-set quality value is joined
 * from map_set_qualifier and parsed onto each node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Session;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.Db.Query;

namespace NorveRel.Tree
{
    public static class MapSetTreeDb
    {
        /// <summary>
        /// Both slash kinds separate path parts, so 'A/B' and 'A\B' resolve the same way.
        /// </summary>
        public static readonly char[] SlashDelimiters = new[]{'/', '\\'};

        public const string BASE_MAP_SET_TREE_QUERY_SELECT =
            "select mst.id, mst.display_name, mst.map_set_id, mst.parent_id, ms.source_id, " +
            "ms.display_name as map_set_name, ms.map_type, ms.is_active, ms.description, ms.organism_id, " +
            "ms.genome_dna_run_id, o.name as organism_name, mst.order_no ";

        public const string BASE_MAP_SET_TREE_QUERY_FROM =
            " from map_set_tree mst left outer join map_set ms " +
            "on ms.map_set_id = mst.map_set_id left outer join organism o on o.id = ms.organism_id ";


        /// <summary>
        /// Keeps a quality column in the select list when the qualifier join is left out, so the
        /// row readers can ask for 'quality' either way.
        /// </summary>
        public const string MS_QUALITY_SELECT_PLACEHOLDER = ", null as quality";
        public const string MS_QUALITY_SELECT = ", msq.qual_value as quality";

        public const string BASE_MAP_SET_TREE_QUERY =
            BASE_MAP_SET_TREE_QUERY_SELECT + MS_QUALITY_SELECT_PLACEHOLDER + BASE_MAP_SET_TREE_QUERY_FROM;

        /// <summary>
        /// Outer join: a map set with no qualifier row of the name bound to qualityQual still
        /// appears, with a null quality. The bind variable must be set whenever this join is in the
        /// query.
        /// </summary>
        public const string JOIN_MS_QUALIFIER =
            "left outer join map_set_qualifier msq on (ms.map_set_id = msq.map_set_id and msq.qual_name = :qualityQual)";

        /// <summary>
        /// Rows are grouped by parent, with roots treated as parent -1. Within a parent they sort
        /// by order_no, then by type rank: folders (null type) first, then Physical, Scaffold and
        /// Genetic, and any other type last. Names break ties.
        /// </summary>
        public const string MAP_SET_TREE_ORDER =
            "nvl(mst.parent_id, -1), mst.order_no, decode(ms.map_type, " +
            "null, 0, 'Physical', 1, 'Scaffold', 2, 'Genetic', 3, 99), ms.display_name, mst.display_name ";

        /// <summary>
        /// Returns only active map sets that have an organism, through the inner join, ordered by
        /// organism, run and type rank; map_set_tree is not read here.
        /// </summary>
        public static IList<MapSetTreeItem> GetTreeItems()
        {
            using (QualaraDb mapDb = CreateQualaraDb())
            {
                using (QualaraResultSet rs = QualaraDbHelper.SelectB(mapDb,
                           "select ms.display_name, o.name as organism_name, ms.map_set_id, " +
                           "ms.map_type, ms.genome_dna_run_id, ms.description " +
                           "from map_set ms inner join organism o on o.id = ms.organism_id " +
                           "where ms.is_active = 1 order by o.name, ms.genome_dna_run_id, " +
                           "decode(ms.map_type, 'Physical', 1, 'Scaffold', 2, 'Genetic', 3, 99), display_name"))
                    return rs.Select(CreateMapSetTreeItem).ToList();
            }
        }

        /// <summary>
        /// Reads a row from either query shape. organism_id is optional. map_set_name, the alias
        /// used in the tree query, takes precedence over display_name, because in that query
        /// display_name holds the tree node's own name.
        /// </summary>
        public static MapSetTreeItem CreateMapSetTreeItem(QualaraResultSet rs)
        {
            return new MapSetTreeItem
            {
                Organism = rs.GetString("organism_name"),
                MapSetId = rs.GetNumId("map_set_id"),
                OrganismId = rs.HasColumn("organism_id") ? rs.GetNumId("organism_id") : default,
                MapSetName = rs.HasColumn("map_set_name") ? rs.GetString("map_set_name") : rs.GetString("display_name"),
                MapType = rs.GetString("map_type"),
                GenomeDnaRunId = rs.GetNumIdNullable("genome_dna_run_id"),
                Description = rs.GetString("description")
            };
        }

        /// <summary>
        /// The organism fallback runs whenever the tree query returns nothing after type,
        /// sensitivity and active filtering. So a tree that exists but is fully filtered out also
        /// switches to the flat layout.
        /// </summary>
        public static IList<MapSetTreeNode> GetMapSetTreeHierarchy(QualaraDb db,
            ICollection<MapType> includedTypes = null,
            ICollection<MapType> excludedTypes = null,
            bool filterOutEmptyNodes = true,
            string qualityQualifier = null)
        {
            IList<MapSetTreeNode> loadedNodes = GetTreeNodes(db, includedTypes, excludedTypes, qualityQualifier);
            if (loadedNodes.Count == 0)
            {
                loadedNodes = GetFlatNodesByOrganism(db, includedTypes, excludedTypes, qualityQualifier);
            }

            return FormatTreeHierarchy(loadedNodes, filterOutEmptyNodes);
        }

        /// <summary>
        /// Edits the loaded nodes in place, since folders get MapSet and possibly Description
        /// assigned. It returns a new list sorted with CompareByOrderAndName.
        /// </summary>
        public static IList<MapSetTreeNode> FormatTreeHierarchy(IList<MapSetTreeNode> loadedNodes,
            bool filterOutEmptyNodes = true)
        {
            List<MapSetTreeNode> treeNodes = new List<MapSetTreeNode>(loadedNodes.Count);
            if (filterOutEmptyNodes)
            {
                // grab all the parent nodes for which there is a node with a map set beneath them.
                HashSet<NumId> parents = new HashSet<NumId>();
                foreach (MapSetTreeNode node in loadedNodes.Where(n => n.MapSet != null))
                {
                    if (node.ParentId != null)
                    {
                        parents.Add(node.ParentId.Value);
                    }
                }

                // Walks upward: each pass adds the parent of every node already in the set,
                // repeating until a pass adds nothing. Example: map set under C, C under B, B
                // under A starts as {C} and grows to {C, B, A} over one or more passes. Roots stop
                // the climb.
                bool foundMore;
                do
                {
                    foundMore = false;
                    foreach (MapSetTreeNode node in loadedNodes)
                    {
                        if (node.ParentId != null && parents.Contains(node.NodeId))
                        {
                            if (parents.Add(node.ParentId.Value))
                            {
                                foundMore = true;
                            }
                        }
                    }
                } while (foundMore);

                // Keeps map set nodes and every ancestor of one. Folders with no map set below are
                // dropped, and a map set node stays even if its parents were filtered out.
                treeNodes.AddRange(loadedNodes.Where(node => node.MapSet != null || parents.Contains(node.NodeId)));
            }
            else
            {
                treeNodes.AddRange(loadedNodes);
            }

            // fillNodes maps a node id to the map set it carries or inherited. fillableNodes holds
            // folders that have a parent; root folders are never filled.
            Dictionary<NumId, MapSetTreeItem> fillNodes = new Dictionary<NumId, MapSetTreeItem>();
            Dictionary<NumId, MapSetTreeNode> fillableNodes = new Dictionary<NumId, MapSetTreeNode>();
            foreach (MapSetTreeNode node in treeNodes)
            {
                if (node.MapSet != null)
                {
                    fillNodes[node.NodeId] = node.MapSet;
                }
                else if (node.ParentId != null)
                {
                    fillableNodes[node.NodeId] = node;
                }
            }

            // Each pass gives a folder its parent's map set when the parent has one, then makes
            // the folder a source for its own children, so a map set flows down nested folders.
            // Example: map set M, child folder F1, grandchild F2: F1 gets M, then F2 gets M
            // through F1. The loop stops when a pass assigns nothing, leaving folders with no map
            // set ancestor empty.
            while (fillNodes.Count > 0 && fillableNodes.Count > 0)
            {
                bool quit = true;
                // Iterates over a copy because matched folders are removed from fillableNodes
                // inside the loop.
                foreach (MapSetTreeNode node in fillableNodes.Values.ToList())
                {
                    if (fillNodes.TryGetValue(node.ParentId.Value, out MapSetTreeItem mapSet))
                    {
                        node.MapSet = mapSet;
                        if (node.Description == null)
                        {
                            node.Description = mapSet.Description;
                        }

                        // add the node to the fill set so its children can find it.
                        fillNodes[node.NodeId] = mapSet;
                        // remove the node from the fillable set so it doesn't have to be checked anymore.
                        fillableNodes.Remove(node.NodeId);
                        quit = false;
                    }
                }

                if (quit)
                {
                    break;
                }
            }

            treeNodes.Sort(MapSetTreeNode.CompareByOrderAndName);
            return treeNodes;
        }

        public static void FlushTreeCache()
        {
        }

        private static IList<MapSetTreeNode> GetTreeNodes(QualaraDb db,
            ICollection<MapType> includedTypes = null,
            ICollection<MapType> excludedTypes = null,
            string qualityQualifier = null)
        {
            // Quality is selected only when a qualifier is given and the map_set_qualifier table
            // exists. Otherwise the placeholder null column keeps the select list the same shape.
            bool includeQualityValues = qualityQualifier != null && db.TablesExist("map_set_qualifier");
            string BASE_MAP_SET_TREE_QUERY_SELECT_MAX =
                BASE_MAP_SET_TREE_QUERY_SELECT + (includeQualityValues ? MS_QUALITY_SELECT : MS_QUALITY_SELECT_PLACEHOLDER);
            string BASE_MAP_SET_TREE_QUERY_FROM_MAX =
                BASE_MAP_SET_TREE_QUERY_FROM + (includeQualityValues ? JOIN_MS_QUALIFIER : "");
            SimpleQueryBuilder query = new SimpleQueryBuilder(BASE_MAP_SET_TREE_QUERY_SELECT_MAX +
                                                              BASE_MAP_SET_TREE_QUERY_FROM_MAX);
            // A null list adds no condition. An empty include list keeps only nodes without a map
            // set, while an empty exclude list adds nothing.
            AddFilter(query, includedTypes, "includedTypes", false);
            AddFilter(query, excludedTypes, "excludedTypes", true);
            query.OrderBy = MAP_SET_TREE_ORDER;
            if (includeQualityValues)
            {
                // Bound only when the join that references :qualityQual is part of the query.
                query.SetBindVar("qualityQual", qualityQualifier);
            }

            using (QualaraResultSet rs = db.SelectB(query.BuildSql(), query.BuildBindVars()))
            {
                return CreateTreeNodes(rs);
            }
        }

        public static IList<MapSetTreeNode> CreateTreeNodes(QualaraResultSet cursor)
        {
            // When MapDb.HideSensitiveData is set, rows that IsSensitiveNode flags are skipped.
            // Inactive map sets come back null from CreateNode and are dropped here.
            return cursor.Where(rs => !MapDb.HideSensitiveData || !IsSensitiveNode(rs))
                .Select(CreateNode)
                .Where(newNode => newNode != null)
                .ToList();
        }

        /// <summary>
        /// Builds a two-level tree with one root per organism, whose NodeId is the organism id, and
        /// that organism's map sets beneath it. A Scaffold goes under the last Physical map set of
        /// the same organism when both share a genome DNA run id. This relies on the ORDER BY
        /// (organism, run, then Physical before Scaffold) so the matching Physical node has already
        /// been seen.
        /// </summary>
        private static IList<MapSetTreeNode> GetFlatNodesByOrganism(QualaraDb db, ICollection<MapType> includedTypes,
            ICollection<MapType> excludedTypes, string qualityQualifier = null)
        {
            string BASE_GET_ORGANISM_MAP_SETS_QUERY =
                "select ms.display_name, o.name as organism_name, ms.map_set_id, ms.map_type, ms.genome_dna_run_id, ms.description, ms.organism_id " +
                (qualityQualifier == null ? MS_QUALITY_SELECT_PLACEHOLDER : MS_QUALITY_SELECT) +
                " from map_set ms inner join organism o on o.id = ms.organism_id " +
                (qualityQualifier == null ? "" : JOIN_MS_QUALIFIER);
            List<MapSetTreeItem> mapSets = new List<MapSetTreeItem>();
            Dictionary<NumId, int> qualityMap = new Dictionary<NumId, int>();
            using (QualaraResultSet rs = db.SelectB(
                       BASE_GET_ORGANISM_MAP_SETS_QUERY +
                       "where ms.is_active = 1 order by o.name, ms.genome_dna_run_id, decode(ms.map_type, 'Physical', 1, 'Scaffold', 2, 'Genetic', 3, 99), display_name",
                       "qualityQual", qualityQualifier))
            {
                foreach (QualaraResultSet row in rs)
                {
                    MapSetTreeItem mapSet = CreateMapSetTreeItem(row);
                    // Same rules as the tree filters: an empty include list keeps no map sets,
                    // and maps of unknown type pass the type lists.
                    if ((includedTypes != null && includedTypes.Count == 0) ||
                        (mapSet.MapType != null &&
                         ((includedTypes != null && !includedTypes.Any(t => t.ToString() == mapSet.MapType)) ||
                          (excludedTypes != null && excludedTypes.Any(t => t.ToString() == mapSet.MapType)))))
                    {
                        continue;
                    }

                    mapSets.Add(mapSet);
                    string quality = row.GetString("quality");
                    // Quality is kept only when it parses as an integer; any other value leaves
                    // the node's Quality unset.
                    if (!string.IsNullOrEmpty(quality) && Int32.TryParse(quality, out int q))
                    {
                        qualityMap[mapSet.MapSetId] = q;
                    }
                }
            }

            List<MapSetTreeNode> treeNodes = new List<MapSetTreeNode>();
            // Organism roots by id, so later map sets of the same organism reuse the root node
            // already created.
            LinkedDictionary<NumId, MapSetTreeNode> organismNodes = new LinkedDictionary<NumId, MapSetTreeNode>();
            MapSetTreeNode physicalMapNode = null;
            NumId? physicalMapGenomeId = null;
            foreach (MapSetTreeItem mapSet in mapSets)
            {
                if (!organismNodes.TryGetValue(mapSet.OrganismId, out MapSetTreeNode organismNode))
                {
                    // A new organism forgets the previous organism's Physical node, so a Scaffold
                    // never attaches to another organism's map.
                    physicalMapNode = null;
                    physicalMapGenomeId = null;
                    organismNode = new MapSetTreeNode
                    {
                        NodeId = mapSet.OrganismId,
                        Description = mapSet.Organism,
                        DisplayName = mapSet.Organism,
                        MapSet = null,
                        ParentId = null,
                    };
                    organismNodes[organismNode.NodeId] = organismNode;
                    treeNodes.Add(organismNode);
                }

                MapSetTreeNode parent = organismNode;
                // Example: Physical P with run 7, then Scaffold S with run 7, gives S the parent
                // P. With run 8, or when P has a null run, S stays under the organism.
                if (mapSet.MapType == "Scaffold" && physicalMapNode != null && physicalMapGenomeId != null &&
                    physicalMapGenomeId == mapSet.GenomeDnaRunId)
                {
                    parent = physicalMapNode;
                }

                MapSetTreeNode mapNode = new MapSetTreeNode
                {
                    NodeId = mapSet.MapSetId,
                    DisplayName = mapSet.MapSetName,
                    Description = mapSet.Description,
                    MapSet = mapSet,
                    ParentId = parent.NodeId
                };
                if (qualityMap.TryGetValue(mapSet.MapSetId, out int quality))
                {
                    mapNode.Quality = quality;
                }

                treeNodes.Add(mapNode);
                // Only the most recent Physical map set is remembered; each one replaces the one
                // before.
                if ("Physical".Equals(mapSet.MapType))
                {
                    physicalMapNode = mapNode;
                    physicalMapGenomeId = mapSet.GenomeDnaRunId;
                }
            }

            return treeNodes;
        }

        /// <summary>
        /// Opens its own connection for this call and disposes it once the hierarchy is built.
        /// </summary>
        public static IList<MapSetTreeNode> GetMapSetTreeHierarchy(
            ICollection<MapType> includedTypes = null,
            ICollection<MapType> excludedTypes = null,
            bool filterOutEmptyNodes = true,
            string qualityQualifier = null)
        {
            using (QualaraDb db = CreateQualaraDb())
            {
                return GetMapSetTreeHierarchy(db, includedTypes, excludedTypes, filterOutEmptyNodes, qualityQualifier);
            }
        }

        /// <summary>
        /// Returns null when i is the last index. Direct matches are tried before the next level.
        /// </summary>
        public static NumId? FirstMapSetId(QualaraDb db, string[] nodes, int i)
        {
            if (nodes.Length - 1 == i)
            {
                return null;
            }

            // Collects the map set ids of every tree node whose parent's tree display name is
            // nodes[i]. Children without a map set are kept as nulls, so they still count toward
            // recursing.
            List<NumId?> mapSetIdList = new List<NumId?>();
            using (QualaraResultSet rs = db.SelectB(
                       "SELECT DISPLAY_NAME, MAP_SET_ID FROM MAP_SET_TREE WHERE PARENT_ID IN (SELECT ID FROM MAP_SET_TREE WHERE DISPLAY_NAME=:displayName)",
                       "displayName", nodes[i]))
            {
                while (rs.Read())
                {
                    mapSetIdList.Add(rs.GetNumIdNullable("MAP_SET_ID"));
                }
            }

            // Returns the first child whose map set display name equals the next path part.
            // Otherwise, if any children were found, it repeats one level down with nodes[i + 1].
            foreach (NumId? mapSetId in mapSetIdList)
            {
                if (mapSetId != null && db.SelectScalarB<string>(
                        "SELECT DISPLAY_NAME FROM MAP_SET WHERE MAP_SET_ID = :mapSetId",
                        "mapSetId", mapSetId.Value).Equals(nodes[i + 1]))
                {
                    return mapSetId.Value;
                }
            }

            return mapSetIdList.Count > 0 ? FirstMapSetId(db, nodes, i + 1) : null;
        }

        /// <summary>
        /// Uses the same parent lookup as FirstMapSetId, but a parent may match by either tree name
        /// or map set name. Every matching child overwrites lastMapSetId, so the last assignment
        /// made during the traversal wins. Returns nodes.Length - 1 at the last part, the value of
        /// the final recursive call otherwise, and 0 when no children are found.
        /// </summary>
        public static int LastMapSetId(QualaraDb db, string[] nodes, int i, ref NumId? lastMapSetId)
        {
            if (nodes.Length - 1 == i)
            {
                return nodes.Length - 1;
            }

            int iLoc = 0;
            List<NumId?> mapSetIdList = new List<NumId?>();
            using (QualaraResultSet rs = db.SelectB(
                       "SELECT DISPLAY_NAME, MAP_SET_ID FROM MAP_SET_TREE " +
                       "WHERE PARENT_ID IN (SELECT ID FROM MAP_SET_TREE MST " +
                       "LEFT JOIN MAP_SET MS USING(MAP_SET_ID) WHERE MST.DISPLAY_NAME=:displayName OR MS.DISPLAY_NAME=:displayName)",
                       "displayName", nodes[i]))
            {
                while (rs.Read())
                {
                    mapSetIdList.Add(rs.GetNumIdNullable("MAP_SET_ID"));
                }
            }

            foreach (NumId? mapSetId in mapSetIdList)
            {
                if (mapSetId != null && db.SelectScalarB<string>("SELECT DISPLAY_NAME FROM MAP_SET WHERE MAP_SET_ID=:mapSetId",
                        "mapSetId", mapSetId.Value).Equals(nodes[i + 1]))
                {
                    lastMapSetId = mapSetId.Value;
                }

                iLoc = LastMapSetId(db, nodes, i + 1, ref lastMapSetId);
            }

            return iLoc;
        }


        /// <summary>
        /// Loads every tree node, then matches the path in memory. The first part must name a root,
        /// each middle part a child of the previous match, and the last part a child that carries a
        /// map set. A node's name is its tree display name, or the map set's name when that is
        /// null. Example: 'A/B/C' finds root A, its child B, then map set child C.
        /// </summary>
        public static NumId? GetMapSetIdFromPath(QualaraDb db, string path, out string error)
        {
            List<MapSetNode> nodes = new List<MapSetNode>();
            using (QualaraResultSet rs = db.SelectB("select nvl(mst1.display_name,ms.display_name) as node_name, mst1.id, mst1.parent_id, map_set_id\r\n" +
                                                "         from map_set_tree mst1\r\n" +
                                                "         left join map_set ms using(map_set_id) "))
            {
                while (rs.Read())
                {
                    nodes.Add(new MapSetNode
                    {
                        MapSetId = rs.GetNumIdNullable("map_set_id"),
                        Name = rs.GetString("node_name"),
                        NodeId = rs.GetNumId("id"),
                        ParentId = rs.GetNumIdNullable("parent_id")
                    });
                }
            }

            if (string.IsNullOrEmpty(path))
            {
                error = "Map set path is empty";
                return null;
            }

            string[] parts = path.Trim().Split(SlashDelimiters, StringSplitOptions.RemoveEmptyEntries);
            // A path made only of slashes or whitespace has no parts and returns null with no
            // error, unlike an empty path.
            if (parts.Length == 0)
            {
                error = null;
                return null;
            }

            // If several roots share the name, the first one loaded is used; the same holds for
            // children at each level below.
            MapSetNode parent = nodes.FirstOrDefault(n => n.Name == parts[0] && n.ParentId == null);
            if (parent == null)
            {
                error = "Cannot find match for '" + parts[0] + "' of the map set path '" + path + "'";
                return null;
            }

            NumId? mapSetId = null;
            // A single-part path never enters the loop, so it returns null with "No map set at
            // this path" even when the root exists.
            for (int i = 1; i < parts.Length; i++)
            {
                MapSetNode child = null;
                if (i < parts.Length - 1)
                {
                    // find the child at this level
                    child = nodes.FirstOrDefault(n => n.ParentId == parent.NodeId && n.Name == parts[i]);
                }
                else
                {
                    child = nodes.FirstOrDefault(n => n.ParentId == parent.NodeId && n.Name == parts[i] && n.MapSetId != null);
                }

                if (child == null)
                {
                    error = "Cannot find match for '" + parts[i] + "' of the map set path '" + path + "'";
                    return null;
                }

                mapSetId = child.MapSetId;
                parent = child;
            }

            error = mapSetId == null ? "No map set at this path" : null;
            return mapSetId;
        }

        /// <summary>
        /// Returns null for rows whose map set is inactive, so CreateTreeNodes can drop them. For
        /// map set rows, the tree node's name is replaced by the map set's name and the description
        /// is taken from the map set.
        /// </summary>
        private static MapSetTreeNode CreateNode(QualaraResultSet rs)
        {
            NumId? mapSetId = rs.GetNumIdNullable("map_set_id");
            string displayName = rs.GetString("display_name");
            string description = null;

            if (mapSetId != null)
            {
                if (!rs.GetBoolean("is_active"))
                {
                    return null;
                }

                displayName = rs.GetString("map_set_name");
                description = rs.GetString("description");
            }

            // Folder rows never read a description here, so they get their display name; map set
            // rows fall back to it only when their description is empty.
            if (string.IsNullOrEmpty(description))
            {
                description = displayName;
            }

            MapSetTreeNode newNode = new MapSetTreeNode(rs.GetNumId("id"), displayName,
                rs.IsDBNull("map_set_id") ? null : CreateMapSetTreeItem(rs))
            {
                ParentId = rs.GetNumIdNullable("parent_id"),
                Description = description,
                OrderNo = rs.GetInt32("order_no"),
            };
            // Quality is read only when the query selected that column; values that are not
            // numbers are ignored.
            if (rs.HasColumn("quality"))
            {
                string quality = rs.GetString("quality");
                if (!string.IsNullOrEmpty(quality) && Int32.TryParse(quality, out int q))
                {
                    newNode.Quality = q;
                }
            }

            if (newNode.MapSet != null && newNode.Description == null)
            {
                newNode.Description = newNode.MapSet.Description;
            }

            return newNode;
        }

        /// <summary>
        /// A row counts as sensitive only when source_id equals one fixed literal; a missing or
        /// empty source never does.
        /// </summary>
        private static bool IsSensitiveNode(QualaraResultSet rs)
        {
            string sourceId = rs.GetString("source_id");
            if (string.IsNullOrEmpty(sourceId))
            {
                return false;
            }

            return sourceId == "Alneto";
        }

        /// <summary>
        /// A null list adds no condition, and neither does an empty exclude list. An empty include
        /// list restricts the result to tree nodes without a map set. A non-empty list becomes IN
        /// or NOT IN on the type names and also lets rows with a null map type through, which
        /// covers folder rows from the outer join.
        /// </summary>
        private static void AddFilter(SimpleQueryBuilder query, ICollection<MapType> types,
            string bindVar, bool exclude)
        {
            if (types == null || types.Count == 0)
            {
                if (!exclude && types != null)
                {
                    // must be filtering for external map sets only.
                    query.AddWhere("mst.map_set_id is null");
                }
            }
            else
            {
                // including maps of unknown type.
                query.AddWhere(
                    $" (ms.map_type {(exclude ? "not " : "")}in (:{bindVar}<list(varchar)>) or ms.map_type is null)",
                    bindVar, types.Select(e => e.ToString()).ToList());
            }
        }

        /// <summary>
        /// Each caller owns the returned connection and disposes it with using.
        /// </summary>
        private static QualaraDb CreateQualaraDb()
        {
            return new QualaraDb(MapDb.ConnectionString, false);
        }

        /// <summary>
        /// Minimal in-memory copy of one tree row, used by GetMapSetIdFromPath for path matching.
        /// </summary>
        class MapSetNode
        {
            public NumId NodeId;
            public NumId? MapSetId;
            public NumId? ParentId;
            public string Name;
        }
    }
}
