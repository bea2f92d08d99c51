/*
 * Describes field nodes kept in one flat list, where ParentId is the only link between them.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;


namespace Qualara.GUI.QuickSearchGrid {
	public class FieldNode {

		public NumId NodeId { get; set; }
		public NumId? ParentId { get; set; }
		public string FieldName { get; set; }
		public string NodeLabel { get; set; }
		public int? OrderNo { get; set; }

		/// <summary>
		/// An empty label falls back to FieldName, even an empty one; only a null name gives an
		/// empty string.
		/// </summary>
		public String Caption {
			get {
				if (!String.IsNullOrEmpty(NodeLabel)) {
					return NodeLabel;
				} else if (FieldName != null) {
					return FieldName;
				} else {
					return String.Empty;
				}
			}
		}
	}

	public class FieldTree {
		public IList<FieldNode> Nodes { get; set; }
	}
}
