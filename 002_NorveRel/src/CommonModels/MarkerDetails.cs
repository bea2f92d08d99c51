/*
 * Combines a marker's basic details and its mapping details behind one flat set of pass-through
 * properties, and also holds a few display fields of its own. The identity of a MarkerDetails is
 * the pair of MapId and MarkerId. Equality, hashing and ToKeyString all use that pair.
 * MergeMarkerDetails fills empty Names and qualifier data from another instance and hands the rest
 * to the two parts' own merge methods. Clone replaces both parts and the qualifier model with the
 * results of their own Clone calls, so the copy does not keep the references that MemberwiseClone
 * copied.
 */
using System;
using System.Drawing;
using JetBrains.Annotations;
using Qualara.Db;
using Qualara.DataStore;
using NorveRel.Qualifier;

namespace NorveRel.CommonModels
{
	/// <summary>
	/// Flattens marker and map data, with support for
	/// displaying marker information and granular editing
	/// </summary>
	public class MarkerDetails : IItemKey, IEquatable<MarkerDetails>, ICloneable
	{
		/// <summary>
		/// The constructor assigns both parts and the setters reject null, so the pass-through
		/// properties can dereference them without checks.
		/// </summary>
		private MarkerBasicDetails _basicDetails;
		private MarkerMappingDetails _mappingDetails;

		[NotNull]
		public MarkerBasicDetails BasicDetails
		{
			get => _basicDetails;
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(BasicDetails));
				}

				_basicDetails = value;
			}
		}

		[NotNull]
		public MarkerMappingDetails MappingDetails
		{
			get => _mappingDetails;
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(MappingDetails));
				}

				_mappingDetails = value;
			}
		}
		
		public NumId MarkerId
		{
			get => BasicDetails.MarkerId;
			// MarkerId is stored in both parts, and this setter writes to both of them so they
			// stay in step; the getter reads only BasicDetails.
			set
			{
				BasicDetails.MarkerId = value;
				MappingDetails.MarkerId = value;
			}
		}
		
		public NumId RunId
		{
			get => BasicDetails.RunId;
			set => BasicDetails.RunId = value;
		}

		public string MarkerType
		{
			get => BasicDetails.MarkerType;
			set => BasicDetails.MarkerType = value;
		}

		public string Description
		{
			get => BasicDetails.Description;
			set => BasicDetails.Description = value;
		}

		public string AssayType
		{
			get => BasicDetails.AssayType;
			set => BasicDetails.AssayType = value;
		}

		public string PrimaryName
		{
			get => BasicDetails.PrimaryName;
			set => BasicDetails.PrimaryName = value;
		}

		public string SourceOrganism
		{
			get => BasicDetails.SourceOrganism;
			set => BasicDetails.SourceOrganism = value;
		}

		public string Source
		{
			get => BasicDetails.Source;
			set => BasicDetails.Source = value;
		}

		public string MapOrganism
		{
			get => MappingDetails.MapOrganism;
			set => MappingDetails.MapOrganism = value;
		}

		public NumId SourceOrganismId
		{
			get => BasicDetails.SourceOrganismId;
			set => BasicDetails.SourceOrganismId = value;
		}

		public NumId MappingId
		{
			get => MappingDetails.MappingId;
			set => MappingDetails.MappingId = value;
		}

		public string MapSetName
		{
			get => MappingDetails.MapSetName;
			set => MappingDetails.MapSetName = value;
		}

		public string MapName
		{
			get => MappingDetails.MapName;
			set => MappingDetails.MapName = value;
		}

		public NumId? MapId
		{
			get => MappingDetails.MapId;
			set => MappingDetails.MapId = value;
		}

		public double? Score
		{
			get => MappingDetails.Score;
			set => MappingDetails.Score = value;
		}

		public double? EndPos
		{
			get => MappingDetails.EndPos;
			set => MappingDetails.EndPos = value;
		}

		public double? StartPos
		{
			get => MappingDetails.StartPos;
			set => MappingDetails.StartPos = value;
		}

		[Obsolete("Use StartPos and EndPos instead")]
		public string Location { get; set; }

		public string Names { get; set; }

		public QualifierFormattingModel MarkerQualifierModel { get; set; }
		
		public Color? Color { get; set; }

		public bool ColorIsEditable { get; set; }

		/// <summary>
		/// Both parts are created first so that the pass-through setters have objects to write to.
		/// This includes the setters called by the other constructor through this().
		/// </summary>
		public MarkerDetails()
		{
			BasicDetails = new MarkerBasicDetails();
			MappingDetails = new MarkerMappingDetails();
		}
		
		/// <summary>
		/// MarkerId goes to both parts and Name becomes PrimaryName in BasicDetails. MappingId,
		/// Start, End and Score go to MappingDetails.
		/// </summary>
		public MarkerDetails(MarkerIntervalModel markerModel) : this()
		{
			MarkerId = markerModel.MarkerId;
			MappingId = markerModel.MappingId;
			StartPos = markerModel.Start;
			EndPos = markerModel.End;
			Score = markerModel.Score;
			PrimaryName = markerModel.Name;
		}
		
		/// <summary>
		/// Fills gaps from other without overwriting values already present. A null other changes
		/// nothing, and Names is taken only when it is empty. The qualifier model is taken only
		/// when this instance has none, or has one whose Qualifiers is null or empty; in that case
		/// the reference from other is shared, not cloned.
		/// </summary>
		public void MergeMarkerDetails(MarkerDetails other)
		{
			if (other == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(Names))
			{
				Names = other.Names;
			}

			if (MarkerQualifierModel?.Qualifiers == null ||
			    MarkerQualifierModel.Qualifiers.Count <= 0)
			{
				MarkerQualifierModel = other.MarkerQualifierModel;
			}
			
			BasicDetails.MergeMarkerBasicDetails(other.BasicDetails);
			MappingDetails.MergeMarkerMappingDetails(other.MappingDetails);
		}
		
		/// <summary>
		/// A null MapId formats as empty, which leaves a key that starts with the colon.
		/// </summary>
		public string ToKeyString()
		{
			return $"{MapId}:{MarkerId}";
		}

		public bool Equals(MarkerDetails other)
		{
			return Equals(MapId, other.MapId) &&
			       Equals(MarkerId, other.MarkerId);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((MarkerDetails) obj);
		}

		public override int GetHashCode()
		{
			// A null MapId contributes 0, and its hash is multiplied by 391 before the XOR so the
			// two ids are not combined symmetrically.
			return ((MapId?.GetHashCode() ?? 0) * 391) ^ MarkerId.GetHashCode();
		}

		public object Clone()
		{
			// MemberwiseClone copies every field, including Names, Color and Location. The part
			// references are replaced below.
			var returnVal = (MarkerDetails) MemberwiseClone();

			returnVal.BasicDetails = (MarkerBasicDetails) BasicDetails.Clone();
			returnVal.MappingDetails = (MarkerMappingDetails) MappingDetails.Clone();
			
			// The null-conditional operator keeps a null qualifier model null in the copy.
			returnVal.MarkerQualifierModel = (QualifierFormattingModel) MarkerQualifierModel?.Clone();

			return returnVal;
		}
	}
}
