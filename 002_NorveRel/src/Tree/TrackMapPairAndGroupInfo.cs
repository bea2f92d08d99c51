using System;
using System.Collections.Generic;
using static NorveRel.CommonModels.Maps;
using JetBrains.Annotations;

namespace NorveRel.Tree
{
	public class TrackMapPair
	{
		public Qualara.Db.NumId TrackId { get; set; }
		public Qualara.Db.NumId MapId { get; set; }
	}

	public class GroupInfo
	{
		/// <summary>
		/// GK, for "group key".
		/// </summary>
		public const string GROUP_KEY = "GK";

		[NotNull]
		public string Name { get; set; }

		public IList<TrackMapPair> TrackMapPairs { get; set; }

		public int OrderNo { get; set; }

		public Qualara.Db.NumId? NodeId { get; set; }

		/// <summary>
		/// The parent node identifier.
		/// </summary>
		/// <value>The parent node identifier.</value>
		public Qualara.Db.NumId? ParentNodeId { get; set; }

		public bool IsPulsing { get; set; }

		public bool? IsShownFirst { get; set; }

		public TrackType? TrackType { get; set; }

		/// <summary>
		/// Default constructor for GroupInfo.
		/// </summary>
		public GroupInfo()
		{
			// Starts with an empty list so callers can add pairs without a null check.
			this.TrackMapPairs = new List<TrackMapPair>();
		}

		/// <summary>
		/// Standard constructor for the GroupInfo class.
		/// </summary>
		/// <param name="name">The name value</param>
		/// <param name="nodeId">The node identifier.</param>
		/// <param name="parentNodeId">The parent node identifier.</param>
		/// <param name="orderNo">The sort order number</param>
		/// <param name="isShownFirst">IsShownFirst value</param>
		/// <param name="trackTypeName">Track type name</param>
		public GroupInfo([NotNull] string name, Qualara.Db.NumId? nodeId, Qualara.Db.NumId? parentNodeId, int orderNo, bool? isShownFirst = null, string trackTypeName = null)
			: this()
		{
			// Enforced at run time as well, since the NotNull annotation alone does not stop a
			// null.
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}

			this.Name = name;
			this.NodeId = nodeId;
			this.ParentNodeId = parentNodeId;
			this.OrderNo = orderNo;
			this.IsShownFirst = isShownFirst;

			// An unknown track type name leaves TrackType null instead of failing construction;
			// Enum.Parse is case-sensitive here.
			if (trackTypeName != null)
			{
				try
				{
					this.TrackType = ((TrackType)Enum.Parse(typeof(TrackType), trackTypeName));
				}
				catch
				{
					this.TrackType = null;
				}
			}
		}

		public override string ToString()
		{
			return $"{{{nameof(Name)}: {Name}, {nameof(NodeId)}: {NodeId}, {nameof(ParentNodeId)}:{ParentNodeId}, {nameof(OrderNo)}: {OrderNo}}}";
		}
	}
}
