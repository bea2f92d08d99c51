namespace LandaNor.ExportEngine.UI
{
    using System.Collections.Generic;
    using NorveRel.Export;
    using UI;

    /// <summary>
    /// Specifies the operations which must be supported by Export UI factories.
    /// </summary>
    public partial interface IExportUiFactory
    {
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
        int RegisterOrganizationalNode(string caption, int parentId = 0);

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
        int RegisterExportColumnNode(string columnCategory, string columnName, int parentId = 0);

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
        int RegisterExportColumnNode(ExportDataColumnCategory columnCategory, string columnName, int parentId = 0);

        /// <summary>
        /// Registers the UI for specification of parameters.  The control is guaranteed to be instantiated at most once per
        /// instance of the <see cref="IExportUiFactory"/>.
        /// </summary>
        /// <param name="columnCategory">The category of the column whose parameter metadata is being registered.</param>
        /// <param name="columnName">The name of the column whose parameter metadata is being registered.</param>
        /// <param name="controlInfo">An object containing information about this parameter.</param>
        /// <remarks>A column can only be registered once in this manner; a <see cref="IExportDataColumn"/> can only be registered once
        /// by any version of this method.</remarks>
        void RegisterColumnParametersControl(string columnCategory, string columnName, IExportColumnParameterUi controlInfo);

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
        IList<ExportDataColumnNode> BuildExportColumnTree(IEnumerable<IExportDataColumn> columns);

        /// <summary>
        /// Sets the caption for a <see cref="IExportDataColumn"/> 
        /// </summary>
        /// <param name="columnCategory">The category of the column whose caption is being registered.</param>
        /// <param name="columnName">The name of the column whose caption is being registered.</param>
        /// <param name="captionOptions">The caption to use.</param>
        /// <remarks>A caption can only be registered once in this manner.</remarks>
        void RegisterColumnCaption(string columnCategory, string columnName, ColumnCaptionOptions captionOptions);

        /// <summary>
        /// Generates a caption for an <see cref="IExportDataColumn"/>.
        /// </summary>
        /// <param name="column">The column to get the caption of.</param>
        /// <returns>The caption for the column.</returns>
        string GetCaption(IExportDataColumn column);

        /// <summary>
        /// Get the parameters UI specification for a given column type.
        /// </summary>
        /// <param name="column">The column whose parameter UI is to be returned.</param>
        /// <returns>A UI specification for use of specifying column parameters.  <b>null</b> if the column type doesn't take parameters.</returns>
        IExportColumnParameterUi GetParametersUi(IExportDataColumn column);

        /// <summary>
        /// Creates the default <see cref="ExportFileOptionRules"/> which should be used for invalidation of export
        /// options in a UI element.
        /// </summary>
        /// <param name="options">The options to contain in the rules.</param>
        /// <returns>A default set of export option rules which should be used for an export UI element.</returns>
        IList<ExportFileOptionRules> CreateExportFileOptionRules(IList<ExportFileOptions> options);

        /// <summary>
        /// Creates the default <see cref="ExportRowsOptionRules"/> which should be used for invalidation of export
        /// options in a UI element.
        /// </summary>
        /// <returns>A default set of export rows option rules which should be used for an export UI element.</returns>
        IList<ExportRowsOptionRules> CreateExportRowsOptionsRules();
    }
}
