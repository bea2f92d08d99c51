/*
 * Left-click handlers open a details form for a clicked marker or annotation feature and report
 * the click as handled. Highlight resolvers filter or convert highlighted items by type. Each
 * click handler keeps the map stage and owning MultiMapStage and lists the track types it serves.
 * SimpleHighlightResolver<T> passes single items through unchanged and keeps only items of type T
 * in batches. MappingHighlightResolver instead turns mapping items into marker items through
 * MultiMapStore, which must be assigned before Resolve is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using Garvanor.Forms.Annot;
using Garvanor.Forms;

namespace Garvanor.Controls.MultiMap
{
	/// <summary>
	/// Subclasses pass their track types through the params array, and each subclass shown passes
	/// exactly one.
	/// </summary>
	public abstract class FeatureClickHandlerImpl : IFeatureClickHandler
	{
		protected readonly MultiMapStage Parent;
		protected readonly IMapStage MapStage;

		public ICollection<TrackType> TrackTypes { get; }

		protected FeatureClickHandlerImpl(IMapStage mapStage, MultiMapStage parent,
			params TrackType[] trackTypes)
		{
			MapStage = mapStage;
			Parent = parent;
			TrackTypes = trackTypes;
		}

		public abstract bool HandleLeftClick(IVarietyLine line, ILineFeature feature);
	}

	public class MarkerFeatureClickHandler : FeatureClickHandlerImpl
	{
		public MarkerFeatureClickHandler(IMapStage mapStage, MultiMapStage parent)
			: base(mapStage, parent, TrackType.MARKER_TRACK)
		{
		}

		/// <summary>
		/// Ids, name and Left/Right positions come from the feature, and the map and map set
		/// details come from the line. A line without a MapId is given NumId.INVALID_ID.
		/// </summary>
		public override bool HandleLeftClick(IVarietyLine line, ILineFeature feature)
		{
			// The marker (its global id), its mapping and place on the line's map, and the map set.
			MarkerDetailsForm.ShowForm(
				new MarkerDetails { MarkerId = feature.GlobalId, MappingId = feature.Id, PrimaryName = feature.DisplayName, MapId = line.MapId, StartPos = feature.Left, EndPos = feature.Right },
				new MapItem { MapId = line.MapId ?? NumId.INVALID_ID, MapName = line.MapName, MapSet = new MapSetItem { MapSetId = line.MapSetId, DistanceUnit = Maps.ToString(line.DistanceUnit) } },
				MapStage, this.Parent);

			return true;
		}
	}

	public class AnnotFeatureClickHandler : FeatureClickHandlerImpl
	{
		public AnnotFeatureClickHandler(IMapStage mapStage, MultiMapStage parent)
			: base(mapStage, parent, TrackType.ANNOT_TRACK)
		{
		}

		public override bool HandleLeftClick(IVarietyLine line, ILineFeature feature)
		{
			// The feature's GlobalId is the first argument to the annotation details form.
			var clusterEnd = feature.GlobalId;
			AnnotDetailsForm.ShowForm(clusterEnd, line.MapId ?? NumId.INVALID_ID, line.MapSetId, line.TrackMethod, MapStage, Parent);

			return true;
		}
	}

	/// <summary>
	/// SupportedType is fixed to typeof(T) in the constructor.
	/// </summary>
	public abstract class SimpleHighlightResolver<T> : IItemHighlightResolver
		where T : class, IItemHighlight
	{
		public MultiMapStore MultiMapStore { get; set; }
		public System.Type SupportedType { get; protected set; }

		public virtual IItemHighlight ResolveImmediately(IItemHighlight item)
		{
			return item;
		}

		public virtual ICollection<IItemHighlight> Resolve(IEnumerable<IItemHighlight> items)
		{
			// OfType drops nulls and items of other types. Given a MarkerInfo and an AnnotInfo, a
			// MarkerHighlightResolver returns only the MarkerInfo.
			return new List<IItemHighlight>(items.OfType<T>());
		}

		protected SimpleHighlightResolver()
		{
			SupportedType = typeof (T);
		}
	}

	public class MarkerHighlightResolver : SimpleHighlightResolver<MarkerInfo>
	{
	}

	public class AnnotGroupHighlightResolver : SimpleHighlightResolver<AnnotGroupInfo>
	{
	}

	public class AnnotHighlightResolver : SimpleHighlightResolver<AnnotInfo>
	{
		/// <summary>
		/// Both overrides only call the base, so this behaves exactly like
		/// SimpleHighlightResolver&lt;AnnotInfo&gt;.
		/// </summary>
		public override IItemHighlight ResolveImmediately(IItemHighlight item)
		{
			return base.ResolveImmediately(item);
		}

		public override ICollection<IItemHighlight> Resolve(IEnumerable<IItemHighlight> items)
		{
			return base.Resolve(items);
		}
	}

	public class MappingHighlightResolver : SimpleHighlightResolver<MappingInfo>
	{
		public override IItemHighlight ResolveImmediately(IItemHighlight item)
		{
			// We can't convert MappingInfo into MarkerInfo, we just don't know marker
			// for the mapping.
			return null;
		}

		public override ICollection<IItemHighlight> Resolve(IEnumerable<IItemHighlight> items)
		{
			// Only MappingInfo items are looked up, by MappingId, and any other items are ignored.
			var markerByMapping = MultiMapStore.LoadMarkerIdsForMappings(
				items.OfType<MappingInfo>().Select(mi => mi.MappingId).ToList());
			// A null result from the store is passed on as null rather than as an empty list.
			if (markerByMapping == null)
			{
				return null;
			}

			// Only the dictionary values are used, so two mappings of the same marker yield two
			// equal MarkerInfo entries.
			return markerByMapping.Values.Select(markerId => (IItemHighlight)new MarkerInfo(markerId)).ToList();
		}
	}
}
