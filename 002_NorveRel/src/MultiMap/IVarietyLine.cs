using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Orth;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.MultiMap {
	/// <summary>
	/// Defines a track-to-track sync object that shows a line of data points continuously connected along significant locations on a chromosome/map
	/// </summary>
	/// <remarks>
	/// One way that this class could remain independent is that it should avoid referencing MapSetInfo (which includes an actual chromosome object, which is subclassed).  It should only hold data that comes from the track or map set tables themselves.
	/// </remarks>
	public interface IVarietyLine : IEquatable<IVarietyLine>, ICloneable {
		/// <summary>
		/// Gets the ID number of the record from the TrackInfo table corresponding to this row in the dataGridView.
		/// </summary>
		NumId LineId { get; }
		/// <summary>
		/// Gets the Map Set ID from the Track if this dataGridView row is a track set row, or the the Map Set ID from the Chromosome if this dataGridView row is a chromosomeset row.
		/// </summary>
		NumId MapSetId { get; }
		/// <summary>
		/// Nullable, so a line can exist without a map id.
		/// </summary>
		NumId? MapId { get; }
		string MapSetName { get; }
		string OrganismName { get; }
		string MapName { get; }
		string TrackName { get; }
		TrackType TrackType { get; }
		/// <summary>
		/// Unlike most properties on this interface, TrackMethod and ShowTrackName are settable.
		/// </summary>
		string TrackMethod { get; set; }
		bool ShowTrackName { get; set; }
		/// <summary>
		/// The unit in which Length and MinCoord are expressed.
		/// </summary>
		DistanceUnitTypes DistanceUnit { get; }
		//This returns the trackInfo track name if this row is not the first in the track group, and the chromosome name followed by the trackName if this dataGridView row is the first row in the track group.
		/// <summary>
		/// Gets the name displayed on the row in the design mode (otherwise empty string)
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Gets whether the VarietyLines are loaded with values
		/// </summary>
		int? FeatureCount { get; }

		/// <summary>
		/// Gets the length of the line in the track's map units
		/// </summary>
		/// <remarks>if this is a view of a map set, instead of a track, the length should be that of the map set, which will be the end coordinate of the C.</remarks>
		double Length { get; }
		/// <summary>
		/// Together with Length this gives the extent of the line. For example, a MinCoord of 10
		/// and a Length of 90 give an extent from 10 to 100 if Length is measured from MinCoord.
		/// </summary>
		double MinCoord { get; }

		/// <summary>
		/// The number of connectors between features on this line and another line that has been chosen as the 'other' line, for instance the other line for display marker to marker ortholog comparisons
		/// </summary>
		int? CommonFeatureCount { get; }

		/// <summary>
		/// Used to represent items on this line which may be highlighted by the user, or need to be toggled on and off in the data view for a particular track.  The items displayed don't have to perfectly match the actual features loaded on the line.
		/// </summary>
		IList<ILineFeature> Features { get; }

		/// <summary>
		/// Gets or sets whether connectors should be drawn for both the track connected to this track and the all of the valid neighbors.
		/// </summary>
		bool EnableConnectors { get; }

		/// <summary>
		/// Settable here, while EnableConnectors is read-only.
		/// </summary>
		bool EnableNeighborConnectors { get; set; }

		/// <summary>
		/// Inverted is settable directly on the line, and the controller also changes it through
		/// SetInverted.
		/// </summary>
		bool Inverted { get; set; }
		/// <summary>
		/// Shown for all map set tracks to show which features in the reference map aren't included on this track
		/// </summary>
		IList<ILineFeature> MissingFeatures { get; }

		/// <summary>
		/// Legacy lines are ortholog tracks, and the allowLegacy parameters decide whether they are
		/// included.
		/// </summary>
		bool IsLegacy { get; set; }

		/// <summary>
		/// Nullable, so a line may have no order number.
		/// </summary>
		int? OrderNo { get; set; }
	}

	/// <summary>
	/// Simple convenience getter for simple loading of info
	/// </summary>
	internal interface IVarietyLineLoader {
		/// <summary>
		/// The track types that this loader handles.
		/// </summary>
		ICollection<TrackType> SupportedTrackTypes { get; }
		/// <summary>
		/// A settable store that callers assign.
		/// </summary>
		MultiMapStore MultiMapStore { get; set; }

		/// <summary>
		/// compress defaults to false and loadFeatureNames defaults to true. A null mapRange means
		/// no range was given.
		/// </summary>
		IList<LoadLineFeaturesResult> LoadLineFeatures(ICollection<VarietyLineKey> lines, IntervalD mapRange = null,
			bool compress = false, bool loadFeatureNames = true, bool isMultiMap = true);
		/// <summary>
		/// Returns only the ids of the features in mapRange.
		/// </summary>
		ICollection<NumId> LoadFeatureIds(VarietyLineKey line, IntervalD mapRange);


		/// <summary>
		/// allowLegacy has no default in this overload and must be passed explicitly.
		/// </summary>
		ICollection<IVarietyLine> LoadAvailableLines(NumId mapSetId, ICollection<string> trackNames,
			bool allowLegacy);


		/// <summary>
		/// Keyed by NumId, with one count per line.
		/// </summary>
		IDictionary<NumId, int> LoadLineFeatureCount(ICollection<VarietyLineKey> lines);


		//load the structure of the track tree, without loading any of the associated data
		IList<MapSetTreeNode> GetTreeHierarchy(ICollection<string> includedOrganismNames,
			ICollection<string> includedTrackNames);


		/// <summary>
		/// includeLobs and includeRelatedFeatures both default to false, so callers must opt in to
		/// those extra results.
		/// </summary>
		ICollection<RelatedLineResult> LoadRelatedLines(VarietyLineKey referenceLine,
			DistanceUnitTypes referenceDistanceUnit, ICollection<string> organismNames, ICollection<string> trackNames,
			IntervalD mapRange = null, ICollection<IItemHighlight> featuresInMapRange = null, bool includeLobs = false, bool includeRelatedFeatures = false);
		/// <summary>
		/// Returns a dictionary keyed by VarietyLinePair, unlike the DAO's collection of key-value
		/// pairs.
		/// </summary>
		IDictionary<VarietyLinePair, CompressedTrackRelationSet> LoadCompressedLineConnectors(ICollection<VarietyLinePair> linePairs, bool allowLegacy);
		/// <summary>
		/// Looks features up by GlobalId.
		/// </summary>
		IList<ILineFeature> LoadLineFeaturesByGlobalId(ICollection<NumId> ids);

		//checks all other maps for tracks that are at all related to this one
		ICollection<TrackConnectorCountInfo> CountAllTrackConnectors(NumId trackId, ICollection<NumId> mapSetIds, bool allowLegacy);
		/// <summary>
		/// allowLegacy defaults to false.
		/// </summary>
		IDictionary<NumId, int> CountConnectors(NumId referenceTrackId, ICollection<NumId> otherTrackIds, bool allowLegacy = false);
		/// <summary>
		/// The result is directional, from fromLine to toLine.
		/// </summary>
		ITrackRelationSet LoadConnectedFeatures(VarietyLineKey fromLine, VarietyLineKey toLine);
		//get total count of connectors between this track and all other related track
		MultiConnectedTrackInfo GetConnectorCountByMapSet(TrackInfo trackInfo, bool enableMultiMap = true, ICollection<IMapSetItem> mapSets = null);

	}

	/// <summary>
	/// Combine values with |. Test for a value with &amp;, never with ==, because All has every bit
	/// set.
	/// </summary>
	[Flags]
	public enum MultiMapUpdate : uint {
		None = 0,
		/// <summary>
		/// Indicates that the view needs to redraw the connections when the TempSelectedSpan property or SelectedSpan property has changed.
		/// </summary>
		/// <seealso cref="IMultiMapController.TempSelectedSpan"/>
		/// <seealso cref="IMultiMapController.SelectedSpan"/>
		SelectedSpan = 1 << 10,
		/// <summary>
		/// TempSelectedSpan has its own bit, so a drag update can be told apart from a committed
		/// SelectedSpan change.
		/// </summary>
		TempSelectedSpan = 1 << 11,
		/// <summary>
		/// Indicates that the connector drawing for the view needs to be updated.  This can be due to a change in the connector display mode, which connectors are enabled, or changes to the larger mathematical structure of the view's matrix. Connectors are actual connections made between features. A Connector on a map set connects an assigned mapping feature to both of the two orthologous markers
		/// </summary>
		Connectors = 1 << 4,
		/// <summary>
		/// Indicates that the controller does not have any further exceptions to be processed. Note that the change notification always returns with this flag, so if you want to detect errors, you must include this flag AND return it erroneously using the OR Boolean operator.
		/// </summary>
		Error = 1 << 5,
		/// <summary>
		/// Indicates that the view needs to update its progress indicator
		/// </summary>
		Progress = 1 << 6,
		/// <summary>
		/// Indicates that the MultiMapController has added some lines to the list of available lines
		/// </summary>
		AvailableLines = 1 << 7,
		/// <summary>
		/// Indicates that the MultiMapController is busy with a potentially time intensive operation. Note that this flag does not indicate choices in the UI concerning whether a given function is available
		/// </summary>
		Busy = 1 << 8,
		/// <summary>
		/// Indicates that the reference line in the view has been updated (to a different map set)
		/// </summary>
		Reference = 1 << 0,
		/// <summary>
		/// Indicates that the displayed lines in the tableview have been updated
		/// </summary>
		DisplayedLines = 1 << 1,
		/// <summary>
		/// Bits 0 to 20 are assigned. A new flag needs a free bit to avoid colliding with an
		/// existing one.
		/// </summary>
		LineProperties = 1 << 2,
		/// <summary>
		/// Indicates that the view needs to refresh the tick marks on all lines during the next call to synchronize
		/// </summary>
		Features = 1 << 3,
		/// <summary>
		/// Indicates that the MultiMapController has set the PinnedFeatures property causing tick marks to be highlighted and selected
		/// </summary>
		PinnedFeatures = 1 << 9,
		/// <summary>
		/// Indicates that the current options (zoom to selection view options, selected organisims or tracks) have been changed
		/// </summary>
		Config = 1 << 12,
		/// <summary>
		/// Reports a change to the order of the lines.
		/// </summary>
		SortOrder = 1 << 13,
		/// <summary>
		/// Indicates that ribbons have been toggled on or of.  In this case, all of the other ribbon stuff isn't necessary to refresh
		/// </summary>
		Ribbons = 1 << 14,
		/// <summary>
		/// RibbonOptions and PinnedRibbons use separate bits from Ribbons.
		/// </summary>
		RibbonOptions = 1 << 15,
		PinnedRibbons = 1 << 16,
		/// <summary>
		/// Raised after the neighbor connector keys change.
		/// </summary>
		Neighbors = 1 << 17,
		/// <summary>
		/// The list of maps available for the X and Y axis in the view
		/// </summary>
		AvailableAxisMaps = 1 << 18,
		/// <summary>
		/// AxisPrefixes shares bit 18 with AvailableAxisMaps, so a test for either one matches
		/// both.
		/// </summary>
		AxisPrefixes = 1 << 18,

		Inverted = 1 << 19,
		/// <summary>
		/// Bit 20 is the highest single bit in use.
		/// </summary>
		MissingFeatures = 1 << 20,
		/// <summary>
		/// Indicates that most or all of the state variables have been modified (possibly not including the available lines), so the entire display should be rebuilt.
		/// </summary>
		All = uint.MaxValue
	}


}
