/*
 * Describes one map track with its interval, identifiers and QTL mappings, plus a comparer that
 * treats maps as equal by MapId alone.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using JetBrains.Annotations;

namespace NorveRel.QtlModels 
{
	public class QtlMapModel
	{
		public IList<QtlMappingModel> Qtls { get; set; }
		public double Start { get; set; }
		public double End { get; set; }
		public string MapName { get; set; }
		public NumId MapId { get; set; }
		public NumId TrackId { get; set; }
		public int OrderNo { get; set; }
		public NumId MapSetId { get; set; }
		public string DistanceUnit { get; set; }
		/// <summary>
		/// Derived on each read, e.g. Start 100 and End 250 give 150.
		/// </summary>
		public double Length => End - Start;
		public string Description { get; set; }

		public QtlMapModel()
		{
			// New maps default to the "bp" unit and an empty, non-null QTL list.
			DistanceUnit = "bp";
			Qtls = new List<QtlMappingModel>();
		}

		public static readonly IEqualityComparer<QtlMapModel> DefaultQtlMapModelEqualityComparer = new QtlMapModelEqualityComparer();

		private class QtlMapModelEqualityComparer : IEqualityComparer<QtlMapModel>
		{
			public bool Equals(QtlMapModel x, QtlMapModel y)
			{
				// Only MapId counts, so maps differing in name or span still match in Distinct or
				// as dictionary keys.
				return x.MapId == y.MapId;
			}

			public int GetHashCode(QtlMapModel obj)
			{
				return obj.MapId.GetHashCode();
			}
		}
	}
}
