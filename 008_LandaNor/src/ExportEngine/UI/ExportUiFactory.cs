namespace LandaNor.ExportEngine.UI
{
    using NorveRel.Export;
    using static NorveRel.Export.ExportPreferences;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using static NorveRel.CommonModels.Maps;

    /// <summary>
    /// <para>A factory for creation of UI artifact metadata for use of validation and
    /// UI element creation in export UI controls and elements.</para>
    /// <para>This class is may be used from multiple threads, but it may not be used from multiple processes.
    /// All public methods are thread-safe.</para>
    /// <seealso cref="NorveRel.Export.ExportUtils.DataColumns"/>.</summary>
    public class ExportUiFactory : IExportUiFactory
    {
        /// <summary>
        /// Caption of the fixed node that receives unregistered QUALIFIER columns in
        /// BuildExportColumnTree.
        /// </summary>
        private const string QUALIFIER_ORG_NODE_CAPTION = "Qualifier";
        /// <summary>
        /// Caption of the fixed node that receives unregistered columns of any other category.
        /// </summary>
        private const string OTHER_ORG_NODE_CAPTION = "Other";

        /// <summary>
        /// Parent ID used for top-level nodes; no node is ever given this ID because the counter
        /// starts at 1.
        /// </summary>
        private const int INVALID_NODE_ID = 0;
        /// <summary>
        /// Negative IDs for the two fixed nodes cannot collide with the counter, which only counts
        /// upward from 1.
        /// </summary>
        private const int QUALIFIER_ORG_NODE_ID = -1;
        private const int OTHER_ORG_NODE_ID = -2;

        /// <summary>
        /// Keyed by caption for organizational nodes and by column code for column nodes, so a
        /// caption equal to a column code would be rejected as a duplicate.
        /// </summary>
        private readonly IDictionary<string, ExportDataColumnNodeInfo> nodes;
        /// <summary>
        /// Keyed by column code; holds at most one parameter UI per column.
        /// </summary>
        private readonly IDictionary<string, IExportColumnParameterUi> controls;
        /// <summary>
        /// Keyed by column code; entries are also added lazily by GetCaption.
        /// </summary>
        private readonly IDictionary<string, ColumnCaptionOptions> captions;
        /// <summary>
        /// Next ID handed out by GetNextNodeId; only read or advanced while SyncRoot is held.
        /// </summary>
        private int nextNodeId;

        /// <summary>
        /// Guards nodes, controls, captions and nextNodeId; the Monitor lock is re-entrant, so
        /// locked methods may call each other.
        /// </summary>
        private readonly object SyncRoot = new object();

        /// <summary>
        /// Instantiates a new instance of <see cref="ExportUiFactory"/>.  Since there are still
        /// public registration methods on this object, <see cref="NorveRel.Export.ExportUtils.DataColumns"/> are <b>not</b>
        /// populated by default.
        /// </summary>
        public ExportUiFactory()
        {
            nodes = new Dictionary<string, ExportDataColumnNodeInfo>();
            controls = new Dictionary<string, IExportColumnParameterUi>();
            captions = new Dictionary<string, ColumnCaptionOptions>();
            // Starts at 1 so that 0 stays free as the top-level parent ID and negatives stay
            // reserved for the fixed nodes.
            nextNodeId = 1;
            // Both fixed nodes are registered up front with their reserved IDs;
            // BuildExportColumnTree removes them again when nothing is placed under them.
            RegisterOrganizationalNode(QUALIFIER_ORG_NODE_CAPTION, QUALIFIER_ORG_NODE_ID, INVALID_NODE_ID);
            RegisterOrganizationalNode(OTHER_ORG_NODE_CAPTION, OTHER_ORG_NODE_ID, INVALID_NODE_ID);
        }

        /// <summary>
        /// Builds one rule per supported file format found in options; formats absent from the list
        /// get no rule, so an empty list yields an empty result. Only the first instance of each
        /// options type is used.
        /// </summary>
        public IList<ExportFileOptionRules> CreateExportFileOptionRules(IList<ExportFileOptions> options)
        {
            // Get the corresponding fasta and regular export file options
            var csvFileOptions = options.FirstOrDefault(o => o is CsvExportFileOptions);
            // FirstOrDefault gives null when the format is not offered, which skips its rule
            // below.
            var genBankFileOptions = options.FirstOrDefault(o => o is GenbankExportFileOptions);
            var fastaFileOptions = options.FirstOrDefault(o => o is FastaExportFileOptions);

            var rules = new List<ExportFileOptionRules>();

            // CSV file option rules
            if (csvFileOptions != null)
            {
                // CSV allows every row scope, every track type that has a row exporter, every
                // source and a configuration with no sequence columns.
                rules.Add(new ExportFileOptionRules(csvFileOptions,
                    new List<ExportRowsOption> {
                        ExportRowsOption.PREVIEW_ROWS,
                        ExportRowsOption.SELECTED_ROWS,
                        ExportRowsOption.ALL_ROWS },
                    new List<TrackType> {
                        TrackType.ANNOT_TRACK,
                        TrackType.MARKER_TRACK,
                        TrackType.GENERIC_BP_TRACK,
                        TrackType.DENSE_BP_MARKER_TRACK,
                        TrackType.HEAT_TRACK,
                        TrackType.CYTOBAND_TRACK,
                        TrackType.QTL_TRACK,
                        TrackType.SCAFFOLD_BP_TRACK,
                        TrackType.REAL_BLAST_TRACK },
                    new List<ExportSourceType> {
                        ExportSourceType.MAP_SET,
                        ExportSourceType.SINGLE_TRACK,
                        ExportSourceType.ID_LIST,
                        ExportSourceType.BLAST_HSPS },
                    true));
            }

            // Fasta file option rules
            if (fastaFileOptions != null)
            {
                // FASTA passes false for the last argument, so at least one active sequence column
                // is required.
                rules.Add(new ExportFileOptionRules(fastaFileOptions,
                    new List<ExportRowsOption> {
                        ExportRowsOption.PREVIEW_ROWS,
                        ExportRowsOption.SELECTED_ROWS,
                        ExportRowsOption.ALL_ROWS },
                    new List<TrackType> {
                        TrackType.ANNOT_TRACK,
                        TrackType.MARKER_TRACK,
                        TrackType.GENERIC_BP_TRACK,
                        TrackType.DENSE_BP_MARKER_TRACK,
                        TrackType.HEAT_TRACK,
                        TrackType.CYTOBAND_TRACK,
                        TrackType.QTL_TRACK,
                        TrackType.SCAFFOLD_BP_TRACK,
                        TrackType.REAL_BLAST_TRACK },
                    new List<ExportSourceType> {
                        ExportSourceType.MAP_SET,
                        ExportSourceType.SINGLE_TRACK,
                        ExportSourceType.ID_LIST,
                        ExportSourceType.BLAST_HSPS },
                    false));
            }

            // Genabnk file option rules
            if (genBankFileOptions != null)
            {
                // GenBank is limited to the preview rows of a single annotation or marker track
                // (the tracks its writer turns into features), and allows no sequence columns.
                rules.Add(new ExportFileOptionRules(genBankFileOptions,
                    new List<ExportRowsOption> {
                        ExportRowsOption.PREVIEW_ROWS
                    },
                    new List<TrackType> {
                        TrackType.ANNOT_TRACK,
                        TrackType.MARKER_TRACK
                    },
                    new List<ExportSourceType> {
                        ExportSourceType.SINGLE_TRACK
                    },
                    true));
            }

            return rules;
        }

        /// <summary>
        /// The inverse view of the file rules: each row scope lists the formats it allows. GenBank
        /// appears only under PREVIEW_ROWS, matching its single allowed row scope above. The option
        /// objects are new default instances, not the ones passed to CreateExportFileOptionRules.
        /// </summary>
        public IList<ExportRowsOptionRules> CreateExportRowsOptionsRules()
        {
            var rules = new List<ExportRowsOptionRules>
            {
                new ExportRowsOptionRules(
                        ExportRowsOption.PREVIEW_ROWS,
                        new List<ExportFileOptions> {
                                new CsvExportFileOptions(),
                                new FastaExportFileOptions(),
                                new GenbankExportFileOptions()
                        }),
                new ExportRowsOptionRules(
                        ExportRowsOption.SELECTED_ROWS,
                        new List<ExportFileOptions> {
                                new CsvExportFileOptions(),
                                new FastaExportFileOptions()

                        }),
                new ExportRowsOptionRules(
                        ExportRowsOption.ALL_ROWS,
                        new List<ExportFileOptions> {
                                new CsvExportFileOptions(),
                                new FastaExportFileOptions()

                        })
            };
            return rules;
        }

        #region private

        /// <summary>
        /// Callers must hold SyncRoot; the post-increment is not atomic.
        /// </summary>
        private int GetNextNodeId()
        {
            // Returns the current value and then advances, so the first call gives 1.
            return nextNodeId++;

        }

        /// <summary>
        /// Takes an explicit ID so the constructor can place the fixed nodes at -1 and -2. Does not
        /// lock; callers either hold SyncRoot or run inside the constructor.
        /// </summary>
        private void RegisterOrganizationalNode(string caption, int nodeId, int parentNodeId)
        {
            if (string.IsNullOrEmpty(caption))
            {
                throw new ArgumentException("Caption may not be null or empty", nameof(caption));
            }
            // Captions must be unique, which is why the fixed captions cannot be registered again
            // by callers.
            if (nodes.ContainsKey(caption))
            {
                throw new ArgumentException("A node with this caption already exists: " + caption, nameof(caption));
            }
            nodes[caption] = new ExportDataColumnNodeInfo(nodeId, parentNodeId, caption, true);
        }

        #endregion

        #region IExportUiFactory Members

        /// <summary>
        /// Registers a new organizational node, i.e. a node that does not actually represent a specific data column.
        /// While organizational nodes are ultimately part of a hierarchy, there is no requirement for the organizational nodes
        /// to be created in any particular order.  It is possible to register a specific node index bound to a given parent node index
        /// and then register that parent node after it has been created.  If the parent node is never created, no children nodes will
        /// be displayed in the control, so it is important to ensure that all organizational nodes created but not registered come to be
        /// registered with some parent.  Further, it is generally recommended that in UIs with these nodes that the "null" or unspecified
        /// organiztional node ID (0) be a parent to all nodes that don't actually have an explicit parent.  This will ensure that there is
        /// some level of orderly behavior.
        /// </summary>
        /// <param name="caption">The caption used when this node is displayed to the user.</param>
        /// <param name="parentId">The node to which this node is a member.</param>
        /// <returns>An ID used to reference this node within the UI element.  This ID will be guaranteed to be unique amongst others returned by this method
        /// and <see cref="RegisterExportColumnNode(string,string,int)"/> or <see cref="RegisterExportColumnNode(ExportDataColumnCategory,string,int)"/>.</returns>
        /// <remarks>A caption can only be registered once in this manner.</remarks>
        public int RegisterOrganizationalNode(string caption, int parentId = 0)
        {

            lock (SyncRoot)
            {
                // An ID is consumed even if registration then throws, so IDs can have gaps.
                int nodeId = GetNextNodeId();
                RegisterOrganizationalNode(caption, nodeId, parentId);
                return nodeId;
            }

        }

        /// <summary>
        /// Registers a new export column node, i.e. a node that actually represents a specific data column.
        /// While columns can ultimately be hierarchically dependent, there is no requirement for the columns
        /// to be created in any particular order.  It is possible to register a specific column index bound to a given parent column index
        /// and then register that parent column after it has been created.  If the parent column is never created, no child columns will
        /// be displayed in the control, so it is important to ensure that all organizational nodes created but not registered come to be
        /// registered with some parent.  Further, it is generally recommended that in UIs with these nodes that the "null" or unspecified
        /// column node ID (0) be a parent to all columns that don't actually have an explicit parent.  This will ensure that there is
        /// some level of orderly behavior.
        /// </summary>
        /// <param name="columnCategory">The category of column represented by this node.</param>
        /// <param name="columnName">The name of the column represented by this node.</param>
        /// <param name="parentId">The node to which this node is a member.</param>
        /// <returns>An ID used to reference this node within the UI element.  This ID will be guaranteed to be unique amongst others returned by this method
        /// and <see cref="RegisterOrganizationalNode"/>.</returns>
        /// <remarks>A column can only be registered once in this manner; a <see cref="IExportDataColumn"/> can only be registered once
        /// by any version of this method.</remarks>
        public int RegisterExportColumnNode(string columnCategory, string columnName, int parentId = 0)
        {
            // Arguments are checked before taking the lock so bad input never consumes a node ID.
            if (string.IsNullOrEmpty(columnCategory))
            {
                throw new ArgumentException("Column category may not be null or empty", nameof(columnCategory));
            }
            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentException("Column name may not be null or empty", nameof(columnName));
            }

            lock (SyncRoot)
            {
                // Taken before the duplicate check, so a rejected duplicate still leaves a gap in
                // the ID sequence.
                var nodeId = GetNextNodeId();
                string columnId = ExportUtils.GetColumnCode(columnCategory, columnName);
                if (nodes.ContainsKey(columnId))
                {
                    throw new ArgumentException("A node with this code already exists: " + columnId);
                }
                nodes[columnId] = new ExportDataColumnNodeInfo(nodeId, parentId, columnId);
                return nodeId;
            }
        }

        /// <summary>
        /// Registers a new export column node, i.e. a node that actually represents a specific data column.
        /// While columns can ultimately be hierarchically dependent, there is no requirement for the columns
        /// to be created in any particular order.  It is possible to register a specific column index bound to a given parent column index
        /// and then register that parent column after it has been created.  If the parent column is never created, no child columns will
        /// be displayed in the control, so it is important to ensure that all organizational nodes created but not registered come to be
        /// registered with some parent.  Further, it is generally recommended that in UIs with these nodes that the "null" or unspecified
        /// column node ID (0) be a parent to all columns that don't actually have an explicit parent.  This will ensure that there is
        /// some level of orderly behavior.
        /// </summary>
        /// <param name="columnCategory">The category of the column represented by this node.</param>
        /// <param name="columnName">The name of the column represented by this node.</param>
        /// <param name="parentId">The node to which this node is a member.</param>
        /// <returns>An ID used to reference this node within the UI element.  This ID will be guaranteed to be unique amongst others returned by this method
        /// and <see cref="RegisterOrganizationalNode"/>.</returns>
        /// <remarks>A column can only be registered once in this manner; a <see cref="IExportDataColumn"/> can only be registered once
        /// by any version of this method.</remarks>
        public int RegisterExportColumnNode(ExportDataColumnCategory columnCategory, string columnName, int parentId = 0)
        {
            // The enum is registered under its name, so this overload and the string overload with
            // the same name clash as duplicates.
            return RegisterExportColumnNode(columnCategory.ToString(), columnName, parentId);
        }

        /// <summary>
        /// Build the hierarchy of the export column tree.
        /// </summary>
        /// <param name="columns">The columns to use when building this hierarchy.</param>
        /// <returns>Hierarchical structure of all nodes and columns which have been registered
        /// on this object. For each node that corresponds to a column in <paramref name="columns"/>,
        /// <see cref="ExportDataColumnNode.Column"/> will be populated.</returns>
        /// <remarks>If a column is registered in a category that doesn't
        /// belong to one of the member types of an ExportDataColumnCategory, <see cref="ExportDataColumnCategory.QUALIFIER"/>
        /// is used.  If columns are not registered and created with a specified parent, they are guaranteed to at least
        /// have the "empty" parent.  If there are columns clearly assigned to a <see cref="ExportDataColumnCategory.QUALIFIER"/>
        /// and at least one column that isn't, these columns are placed under the ID -1 node, which has a caption of <see cref="QUALIFIER_ORG_NODE_CAPTION"/>.
        /// If there are columns clearly assigned to a member type of <see cref="ExportDataColumnCategory.QUALIFIER"/> as well as at least one column that
        /// isn't, these columns are placed under the ID -2 node, which has a caption of <see cref="OTHER_ORG_NODE_CAPTION"/>.</remarks>
        public IList<ExportDataColumnNode> BuildExportColumnTree(IEnumerable<IExportDataColumn> columns)
        {

            lock (SyncRoot)
            {
                // Organizational nodes take their caption from ColumnId, which holds the caption
                // for these nodes.
                var organizationalNodes = nodes
                    .Values
                    .Where(v => v.IsOrganizational)
                    .Select(organizationalColumnNode => new ExportDataColumnNode()
                    {
                        Caption = organizationalColumnNode.ColumnId,
                        NodeId = organizationalColumnNode.NodeId,
                        ParentId = organizationalColumnNode.ParentId
                    })
                    .ToList();

                // Unregistered QUALIFIER columns; they go under the Qualifier node.
                var additions = new List<IExportDataColumn>();
                var returnNodes = new List<ExportDataColumnNode>(organizationalNodes);

                // Unregistered columns of any other category; they go under the Other node.
                var additionsDefaultMapTrack = new List<IExportDataColumn>();
                foreach (var column in columns)
                {
                    // Registered column nodes are captioned the same way as the nodes created
                    // below for unregistered columns.
                    if (!nodes.TryGetValue(ExportUtils.GetColumnCode(column), out var columnNode))
                    {
                        if (column.Category == ExportDataColumnCategory.QUALIFIER)
                        {
                            additions.Add(column);
                        }
                        else
                        {
                            additionsDefaultMapTrack.Add(column);
                        }
                    }
                    else
                    {
                        returnNodes.Add(new ExportDataColumnNode()
                        {
                            Caption = GetCaption(column),
                            NodeId = columnNode.NodeId,
                            ParentId = columnNode.ParentId,
                            Column = column
                        });
                    }
                }
                foreach (var column in additions)
                {
                    // Registering here makes the column's code permanent, so a later call finds it
                    // and passes the branch above instead. Passing the same column twice in one
                    // call makes the second registration throw.
                    returnNodes.Add(new ExportDataColumnNode()
                    {
                        Caption = GetCaption(column),
                        Column = column,
                        NodeId = RegisterExportColumnNode(column.Category.ToString(), column.Name, QUALIFIER_ORG_NODE_ID),
                        ParentId = QUALIFIER_ORG_NODE_ID
                    });
                }
                // The early return skips only the loop below; both paths end with the same
                // pruning.
                if (additionsDefaultMapTrack.Count == 0)
                {
                    RemoveEmptyOrganizationalNodes(organizationalNodes, returnNodes);
                    return returnNodes;
                }
                foreach (var column in additionsDefaultMapTrack)
                {
                    returnNodes.Add(new ExportDataColumnNode()
                    {
                        Caption = GetCaption(column),
                        Column = column,
                        NodeId = RegisterExportColumnNode(column.Category.ToString(), column.Name, OTHER_ORG_NODE_ID),
                        ParentId = OTHER_ORG_NODE_ID
                    });
                }
                RemoveEmptyOrganizationalNodes(organizationalNodes, returnNodes);
                return returnNodes;
            }
        }

        /// <summary>
        /// Drops organizational nodes that no node in the result names as parent. It checks one
        /// level only, so an organizational node whose only children are empty organizational nodes
        /// is kept.
        /// </summary>
        private static void RemoveEmptyOrganizationalNodes(IList<ExportDataColumnNode> organizationalNodes,
            IList<ExportDataColumnNode> nodes)
        {
            foreach (var organizationalNode in organizationalNodes)
            {
                // Compares against the whole list, so a node that is its own parent would count as
                // non-empty.
                if (nodes.Count(cn => cn.ParentId == organizationalNode.NodeId) == 0)
                {
                    nodes.Remove(organizationalNode);
                }

            }
        }

        /// <summary>
        /// Registers the UI for specification of parameters.  The control is guaranteed to be instantiated at most once per
        /// instance of the <see cref="IExportUiFactory"/>.
        /// </summary>
        /// <param name="columnCategory">The category of the column whose parameter metadata is being registered.</param>
        /// <param name="columnName">The name of the column whose parameter metadata is being registered.</param>
        /// <param name="controlInfo">An object containing information about this parameter.</param>
        /// <remarks>A column can only be registered once in this manner; a <see cref="IExportDataColumn"/> can only be registered once
        /// by any version of this method.</remarks>
        public void RegisterColumnParametersControl(string columnCategory, string columnName, IExportColumnParameterUi controlInfo)
        {
            if (string.IsNullOrEmpty(columnCategory))
            {
                throw new ArgumentException("Column category may not be null or empty", nameof(columnCategory));
            }
            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentException("Column name may not be null or empty", nameof(columnName));
            }
            var columnCode = ExportUtils.GetColumnCode(columnCategory, columnName);

            lock (SyncRoot)
            {
                if (controls.ContainsKey(columnCode))
                {
                    throw new ArgumentException("A control has already been registered for this column: " + columnCode);
                }
                // A null controlInfo is accepted and stored; GetParametersUi then returns null for
                // that column.
                controls[columnCode] = controlInfo;
            }
        }

        /// <summary>
        /// Sets the caption for a <see cref="IExportDataColumn"/> 
        /// </summary>
        /// <param name="columnCategory">The category of the column whose caption is being registered.</param>
        /// <param name="columnName">The name of the column whose caption is being registered.</param>
        /// <param name="captionOptions">The caption to use.</param>
        /// <remarks>A caption can only be registered once in this manner.</remarks>
        public void RegisterColumnCaption(string columnCategory, string columnName, ColumnCaptionOptions captionOptions)
        {
            if (string.IsNullOrEmpty(columnCategory))
            {
                throw new ArgumentException("Column category may not be null or empty", nameof(columnCategory));
            }
            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentException("Column name may not be null or empty", nameof(columnName));
            }
            if (captionOptions == null)
            {
                throw new ArgumentNullException(nameof(captionOptions));
            }
            // Throws NullReferenceException, not ArgumentException, when MainCaption is null.
            if (captionOptions.MainCaption.Equals(string.Empty))
            {
                throw new ArgumentException("captionOptions.MainCaption may not not be empty", nameof(captionOptions.MainCaption));
            }

            lock (SyncRoot)
            {
                var columnId = ExportUtils.GetColumnCode(columnCategory, columnName);
                // Unlike the other registrations, a repeat replaces the earlier caption instead of
                // throwing.
                if (captions.ContainsKey(columnId))
                {
                    captions.Remove(columnId);
                }
                captions.Add(columnId, captionOptions);
            }
        }

        /// <summary>
        /// Generates a caption for an <see cref="IExportDataColumn"/>.
        /// </summary>
        /// <param name="column">The column to get the caption of.</param>
        /// <returns>The caption for the column.</returns>
        public string GetCaption(IExportDataColumn column)
        {
            lock (SyncRoot)
            {
                ColumnCaptionOptions captionOptions;
                var columnId = ExportUtils.GetColumnCode(column);
                // A generated caption is cached, so a later RegisterColumnCaption replaces it.
                if (!captions.TryGetValue(columnId, out captionOptions))
                {
                    // A worked case: "geneName" becomes "gene Name"; "SNPCount" stays "SNPCount"
                    // because no capital follows a lowercase letter.
                    captionOptions = new ColumnCaptionOptions(GetCamelCaseCaption(column.Name));
                    captions.Add(columnId, captionOptions);
                }
                return captionOptions.GenerateCaption(column);
            }
        }

        private static string GetCamelCaseCaption(string columnName)
        {
            // Capacity is the length plus a quarter (length >> 2) to leave room for the inserted
            // spaces; 20 characters reserve 25.
            var ret = new System.Text.StringBuilder(columnName.Length + (columnName.Length >> 2));
            var lastCharWasLower = false;

            foreach (var c in columnName)
            {
                // Only ASCII letters are tested, so non-ASCII capitals never get a space.
                if (c >= 'A' && c <= 'Z' && lastCharWasLower)
                {
                    ret.AppendFormat(" {0}", c);
                }
                else
                {
                    ret.Append(c);
                }
                // Digits and other characters reset the flag, so "a1B" gets no space.
                lastCharWasLower = c >= 'a' && c <= 'z';
            }
            return ret.ToString();

        }

        /// <summary>
        /// Get the parameters UI specification for a given column type.
        /// </summary>
        /// <param name="column">The column whose parameter UI is to be returned.</param>
        /// <returns>A UI specification for use of specifying column parameters.  <b>null</b> if the column type doesn't take parameters.</returns>
        public IExportColumnParameterUi GetParametersUi(IExportDataColumn column)
        {
            IExportColumnParameterUi control;
            lock (SyncRoot)
            {
                if (!controls.TryGetValue(ExportUtils.GetColumnCode(column), out control))
                {
                    return null;
                }
            }
            // Returned outside the lock; the stored entry is never removed, so this is the
            // registered instance.
            return control;
        }

        #endregion

        /// <summary>
        /// Registration data for a single organizational or column node.
        /// </summary>
        private class ExportDataColumnNodeInfo
        {
            /// <summary>
            /// Gets the ID of the node.
            /// </summary>
            public int NodeId { get; }

            /// <summary>
            /// Gets the ID of the node to which this node is a member.
            /// </summary>
            public int ParentId { get; }

            /// <summary>
            /// Gets the column code, or the caption for organizational nodes.
            /// </summary>
            public string ColumnId { get; }

            /// <summary>
            /// Gets whether this node is an organizational node.
            /// </summary>
            public bool IsOrganizational { get; }

            public ExportDataColumnNodeInfo(int nodeId, int parentId, string columnId, bool isOrganizational = false)
            {
                NodeId = nodeId;
                ParentId = parentId;
                ColumnId = columnId;
                IsOrganizational = isOrganizational;
            }
        }
    }
}
