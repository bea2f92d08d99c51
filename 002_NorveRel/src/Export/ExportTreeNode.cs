/*
 * One entry in a tree of export columns, linked to its parent by name. Caption shows Label when
 * set and non-empty, otherwise Name; the column constructor copies the column's name and leaves
 * Label null.
 */
using Qualara.Common;

namespace NorveRel.Export
{
    public class ExportTreeNode
    {
        public string ParentNodeName { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public int? OrderNo { get; set; }

        public string Caption {
            get {
                if (!string.IsNullOrEmpty(Label)) {
                    return Label;
                }
                return Name;
            }
        }

        public IExportDataColumn Column { get; set; }

        public ExportTreeNode() {
        }

        public ExportTreeNode(IExportDataColumn column)
        {
            Column = column;
            Name = column.Name;
        }
    }
}
