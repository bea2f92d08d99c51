namespace LandaNor.ExportEngine.UI
{
    using NorveRel.Export;

    /// <summary>
    /// Represents a single column, organizational or data, within a tree view or similar object.
    /// </summary>
    public class ExportDataColumnNode
    {
        /// <summary>
        /// Gets or sets the <see cref="IExportDataColumn"/> associated with the node.
        /// </summary>
        /// <value>The <see cref="IExportDataColumn"/>.</value>
        /// <remarks><b>null</b> if the node does not actually represent a column, such organizational
        /// nodes being an example.</remarks>
        public IExportDataColumn Column { get; set; }

        /// <summary>
        /// Gets or sets the arbitrary node ID of this node.
        /// </summary>
        /// <value>The node ID of this column.  This ID will be guaranteed to be unique if this node
        /// was returned from <see cref="ExportUiFactory.BuildExportColumnTree(System.Collections.Generic.IEnumerable{NorveRel.Export.IExportDataColumn})"/>.</value>
        public int NodeId { get; set; }

        /// <summary>
        /// Gets or sets the node to which this node is a member.
        /// </summary>
        /// <value>The node to which this node is a member.</value>
        /// <remarks>This value will be 0 if <see cref="ExportUiFactory.BuildExportColumnTree(System.Collections.Generic.IEnumerable{NorveRel.Export.IExportDataColumn})"/>
        /// is called on an <see cref="ExportUiFactory"/> that has not had <see cref="ExportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory, string, int)"/>
        /// called with a parent being specified.</remarks>
        public int ParentId { get; set; }

        /// <summary>
        /// The caption of this node.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets a string representation of this <see cref="ExportDataColumnNode"/>.
        /// </summary>
        /// <returns>The caption of this node.</returns>
        public override string ToString()
        {
            // Produces text like "{Caption: Gene}"; column nodes created from registered entries
            // have a null caption, which prints as "{Caption: }".
            return "{Caption: " + Caption + "}";
        }
    }
}
