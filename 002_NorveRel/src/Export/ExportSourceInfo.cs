/*
 * Describes where an export draws its rows from: a map set with a track name, a single track with
 * an optional region, or an explicit identifier list. It also defines equality, hashing and
 * validation for that description. Equality, hashing and Matches look only at the fields that
 * matter for the SourceType, so two sources of the same type can differ in other properties and
 * still compare equal. The class's Equals and GetHashCode delegate to static helpers, so any
 * IExportSourceInfo gets the same rules, and Validate enforces each type's required fields.
 */
using System;
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.Common;
using static NorveRel.CommonModels.Maps;
using JetBrains.Annotations;


namespace NorveRel.Export
{
	public class ExportSourceInfo : IExportSourceInfo, ICloneable, IEquatable<IExportSourceInfo>
	{
		public DistanceUnitTypes DistanceUnit { get; set; }
		/// <summary>
		/// Because a new instance defaults to MAP_SET, Validate requires MapSetId and TrackName
		/// unless the type is changed.
		/// </summary>
		public ExportSourceType SourceType { get; set; } = ExportSourceType.MAP_SET;
		public NumId MapSetId { get; set; }
		public string TrackName { get; set; }
		public NumId TrackId { get; set; }
		public NumId MapId { get; set; }
		public string Method { get; set; }
		public IntervalD MapRegion { get; set; }
		public IList<dynamic> IdentifierList { get; set; }


		/// <summary>
		/// Copies all nine properties into a new instance, with the given list in place of
		/// IdentifierList. The other values are assigned, not rebuilt, so reference-typed ones such
		/// as MapRegion are shared with this instance.
		/// </summary>
		public IExportSourceInfo ReplaceIdentifierList(IList<dynamic> identifierList)
		{
			return new ExportSourceInfo
				   {
					   IdentifierList = identifierList,
					   TrackName = TrackName,
					   MapRegion = MapRegion,
					   SourceType = SourceType,
					   MapSetId = MapSetId,
					   MapId = MapId,
					   Method = Method,
					   TrackId = TrackId,
					   DistanceUnit = DistanceUnit,
				   };
		}


		public static ExportSourceInfo ExportMapSet(NumId mapSetId, string trackName)
		{
			return new ExportSourceInfo
				   {
					   MapSetId = mapSetId,
					   TrackName = trackName,
					   SourceType = ExportSourceType.MAP_SET
				   };
		}
		/// <summary>
		/// A null region is allowed and passes Validate; only a region that is given must be valid.
		/// </summary>
		public static ExportSourceInfo ExportMapRegion(NumId trackId, IntervalD mapRegion = null)
		{
			return new ExportSourceInfo
				   {
					   TrackId = trackId,
					   MapRegion = mapRegion,
					   SourceType = ExportSourceType.SINGLE_TRACK
				   };
		}
		public static ExportSourceInfo ExportIdList(IList<dynamic> idList)
		{
			return new ExportSourceInfo
				   {
					   IdentifierList = idList,
					   SourceType = ExportSourceType.ID_LIST
				   };
		}
		/// <summary>
		/// The params array itself becomes the list, so the resulting IdentifierList is fixed-size
		/// like any array.
		/// </summary>
		public static ExportSourceInfo ExportIdList(params dynamic[] idList)
		{
			return ExportIdList((IList<dynamic>)idList);
		}


		#region IClonable

		/// <summary>
		/// Passes the current IdentifierList reference through, so the clone and the original share
		/// one list instance.
		/// </summary>
		public object Clone()
		{
			return ReplaceIdentifierList(IdentifierList);
		}

		#endregion

		#region IEquatable

		public bool Equals(IExportSourceInfo other)
		{
			return ExportSourceInfoExtensions.Equals(this, other);
		}

		/// <summary>
		/// Accepts any IExportSourceInfo, not only this class, and applies the same field rules as
		/// the static helpers.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			return obj is IExportSourceInfo && Equals((IExportSourceInfo)obj);
		}

		public override int GetHashCode()
		{
			return ExportSourceInfoExtensions.GetHashCode(this);
		}

		#endregion
	}


	public static class ExportSourceInfoExtensions
	{
		public static bool Equals(IExportSourceInfo obj1, IExportSourceInfo obj2)
		{
			if (ReferenceEquals(null, obj1))
			{
				return ReferenceEquals(null, obj2);
			}
			return !ReferenceEquals(null, obj2) && obj1.Matches(obj2);
		}
		/// <summary>
		/// Mixes in only the fields that Matches compares for the source type, so sources that
		/// match get equal hashes. MapRegion, Method, MapId and DistanceUnit never contribute, and
		/// for a type not listed here the hash is just the SourceType hash.
		/// </summary>
		public static int GetHashCode(IExportSourceInfo obj)
		{
			unchecked
			{
				int hashCode = obj.SourceType.GetHashCode();
				switch (obj.SourceType)
				{
					case ExportSourceType.ID_LIST:
						// Order-independent hash, since Matches compares lists by content
						// regardless of element order.
						hashCode = (hashCode * 397) ^ ((obj.IdentifierList == null) ? 0 : GetUnorderedHashCode(obj.IdentifierList));
						break;
					case ExportSourceType.MAP_SET:
						hashCode = (hashCode * 397) ^ obj.MapSetId.GetHashCode();
						hashCode = (hashCode * 397) ^ (obj.TrackName ?? string.Empty).GetHashCode();
						break;
					case ExportSourceType.SINGLE_TRACK:
						hashCode = (hashCode * 397) ^ obj.TrackId.GetHashCode();
						break;
				}
				return hashCode;
			}
		}
		/// <summary>
		/// Sums the hashes of distinct non-null items, so order has no effect. For example, [a, b,
		/// a] and [b, a] both give hash(a)+hash(b), and null entries add nothing.
		/// </summary>
		private static int GetUnorderedHashCode(IList<dynamic> list)
		{
			var seen = new HashSet<object>();
			int hash = 0;
			foreach (object item in list)
			{
				if (item != null && seen.Add(item))
				{
					hash = unchecked(hash + item.GetHashCode());
				}
			}
			return hash;
		}
		/// <summary>
		/// Throws InvalidOperationException at the first missing requirement for the source type.
		/// An empty IdentifierList is accepted; only a null one is rejected.
		/// </summary>
		public static void Validate(this IExportSourceInfo source)
		{
			if (source.SourceType == ExportSourceType.SINGLE_TRACK)
			{
				if (!source.TrackId.IsValid)
				{
					throw new InvalidOperationException("ExportSourceInfo Validation: You asked to export Track Range but did not provide valid TrackId: '" + source.TrackId + "'");
				}
				if (source.MapRegion != null && !source.MapRegion.IsValid)
				{
					throw new InvalidOperationException("ExportSourceInfo Validation: You asked to export Track Region but did provide invalid region: '" + source.MapRegion + "'");
				}
			}
			else if (source.SourceType == ExportSourceType.MAP_SET)
			{
				if (!source.MapSetId.IsValid)
				{
					throw new InvalidOperationException("ExportSourceInfo Validation: You asked to export Map Set but did not provide valid MapSetId: '" + source.MapSetId + "'");
				}
				if (string.IsNullOrEmpty(source.TrackName))
				{
					throw new InvalidOperationException("ExportSourceInfo Validation: You asked to export Map Set but did not provide valid TrackName: '" + source.TrackName + "'");
				}
			}
			else if (source.SourceType == ExportSourceType.ID_LIST)
			{
				if (source.IdentifierList == null)
				{
					throw new InvalidOperationException("ExportSourceInfo Validation: You asked to export Identifier List but did not provide IdentifierList itself (IdentifierList is null)");
				}
			}
			else
			{
				throw new InvalidOperationException("ExportSourceInfo Validation: Not supported export source type '" + source.SourceType + "'");
			}
		}
		/// <summary>
		/// With respectIds false, two ID_LIST sources match on type alone, whatever their lists
		/// hold. For a type outside the three cases below, an equal SourceType is enough to return
		/// true.
		/// </summary>
		public static bool Matches(this IExportSourceInfo a, IExportSourceInfo b, bool respectIds = true)
		{
			if (a == null)
			{
				return b == null;
			}
			if (a.SourceType != b.SourceType)
			{
				return false;
			}
			switch (a.SourceType)
			{
				case ExportSourceType.ID_LIST:
					if (respectIds)
					{
						if (a.IdentifierList == null)
						{
							if (b.IdentifierList != null)
							{
								return false;
							}
						}
						else
						{
							if (b.IdentifierList == null)
							{
								return false;
							}
							if (!a.IdentifierList.ContainsSameElementsFast(b.IdentifierList))
							{
								return false;
							}
						}
					}
					break;
				case ExportSourceType.MAP_SET:
					if (a.MapSetId != b.MapSetId || !string.Equals(a.TrackName, b.TrackName))
					{
						return false;
					}
					break;
				// Only TrackId is compared, so two single-track sources with different MapRegion
				// values still match.
				case ExportSourceType.SINGLE_TRACK:
					if (a.TrackId != b.TrackId)
					{
						return false;
					}
					break;
			}
			return true;
		}
	}
}
