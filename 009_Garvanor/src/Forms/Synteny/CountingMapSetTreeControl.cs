/*
 * Extends the map-set tree control with a connector-count column. Its nodes are
 * MapSetTreeNodeCount, whose MapSetCount casts the node's map set to MapSetTreeItemCount. That
 * item copies the fields of a base map-set item and adds the count.
 */
using Qualara.GUI.QuickSearchGrid;

using DevExpress.XtraTreeList;

using NorveRel.CommonModels;
using System;
using System.ComponentModel;

namespace Garvanor.Forms.Synteny
{
	[Description("Adds the connector count field")]
	public class CountingMapSetTreeControl : LandaNor.MapSetTreeControl
	{
		public CountingMapSetTreeControl()
		{

		}
		protected override Type ItemType
		{
			get { return typeof(MapSetTreeNodeCount); }
		}

		protected override FieldList GetTreeFieldList()
		{
			var fl = base.GetTreeFieldList();
			// The path reads ConnectorCount through each node's MapSet, and only
			// MapSetTreeItemCount has that member. N0 shows the value as a whole number with group
			// separators.
			fl.Add(new FieldInfo("MapSet.ConnectorCount","# Connectors",typeof(int),true,null) { ValueFormat = "N0" });
			return fl;
		}
	}

	public class MapSetTreeNodeCount: MapSetTreeNode
	{
		public MapSetTreeNodeCount(Qualara.Db.NumId nodeId, string displayName, MapSetTreeItem mapSet)
			: base(nodeId,displayName,mapSet)
		{
		}

		public MapSetTreeNodeCount()
			:base()
		{
		}
		public MapSetTreeNodeCount(MapSetTreeNode copyFrom)
			: base(copyFrom)
		{
		}
		public MapSetTreeItemCount MapSetCount
		{
			// The as cast yields null when the stored map set is a plain MapSetTreeItem.
			get { return base.MapSet as MapSetTreeItemCount; }
		}
	}
	public class MapSetTreeItemCount: NorveRel.CommonModels.MapSetTreeItem
	{
		public int ConnectorCount { get; set; }
		/// <summary>
		/// Copies eleven fields one by one, so a null baseItem throws on the first read.
		/// </summary>
		public MapSetTreeItemCount(NorveRel.CommonModels.MapSetTreeItem baseItem,int count)
		{
			this.MapSetId = baseItem.MapSetId;
			this.AccessionNo = baseItem.AccessionNo;
			this.Description = baseItem.Description;
			this.GenomeDnaRunId = baseItem.GenomeDnaRunId;
			this.GenomeVersion = baseItem.GenomeVersion;
			this.MapSetName = baseItem.MapSetName;
			this.MapType = baseItem.MapType;
			this.Organism = baseItem.Organism;
			this.OrganismId = baseItem.OrganismId;
			this.RunId = baseItem.RunId;
			this.SourceId = baseItem.SourceId;
			this.ConnectorCount = count;
		}
	}
}
