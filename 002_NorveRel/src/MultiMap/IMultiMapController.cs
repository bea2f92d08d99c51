using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.Statistics.Clustering;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Orth;
using JetBrains.Annotations;
using TrackType = NorveRel.CommonModels.Maps.TrackType;

namespace NorveRel.MultiMap {

    /// <summary>
    /// Controller object for the view that connects multiple lines side by side to show correspondences between markers, QTLs, annotations, and (in the case of Genome View) plate features (and maybe probes?).
    /// </summary>
    /// <remarks>
    /// The reason that this is called MultiMap instead of specifically MultiMapper is because the MultiMapController object will be used for the QTL and Markers MultiMapChart forms, but will not likely be used for the Genome Database view, which is projected to only support comparing QTLs on adjacent map sets and the markers on them.  MultiMapper also might conceivably support features besides Maps, such as Probes, Plate Features, or Spans (or other formally similar objects), but those are projected to be generated with distinct view features for those special features.
    /// </remarks>
    public interface IMultiMapController : IMultiMapControllerBase, IDisposable {
        /// <summary>
        /// The VarietyLine object which is toggled active to show mappings with each of the VarietyLines displayed.  This VarietyLine will also be duplicated to be shown right next to itself in the middle of the other displayed lines.  Consumer views should not keep a direct reference to the variety lines, as implementers may sometimes replace the instances backing the lists when preparing lines for export or copying views.
        /// </summary>
        IVarietyLine ReferenceLine { get; set; }

        /// <summary>
        /// Adds the variety lines in the given list to this view.
        /// </summary>
        /// <param name="lines">Lines to add to the view.</param>
        void AddLines(IEnumerable<IVarietyLine> lines);

        /// <summary>
        /// Removes the variety lines in the given list from this view. The given lines need not already be present in the view; Absence is defined by VarietyLine.Equals
        /// </summary>
        /// <param name="lines">Lines to be removed.</param>
        void RemoveLines(IEnumerable<IVarietyLine> lines);

        /// <summary>
        /// Unlike RemoveLines, this takes an ICollection, so the argument is counted or enumerated
        /// more than once and should not be a lazy query.
        /// </summary>
        void ForgetLines(ICollection<IVarietyLine> linesToForget);

        /// <summary>
        /// The lines currently being displayed
        /// </summary>
        IList<IVarietyLine> DisplayedLines { get; }

        /// <summary>
        /// Swaps the reference line and the displayed lines in one call, rather than using separate
        /// Remove and Add calls.
        /// </summary>
        void ReplaceLines(IVarietyLine newReferenceLine, ICollection<IVarietyLine> newDisplayedLines);

        /// <summary>
        /// The load is handed back through completionHandler rather than returned, so the handler
        /// may run after this method has already returned.
        /// </summary>
        void LoadLineMetadata(Action<IEnumerable<IVarietyLine>> completionHandler, ICollection<NumId> lineIds);

        /// <summary>
        /// Loads the number of features (markers, QTLs, whatever) that each of these lines contain
        /// </summary>
        /// <param name="completionHandler"></param>
        /// <param name="lines"></param>
        void LoadLineFeatureCount(Action<IEnumerable<IVarietyLine>> completionHandler, ICollection<IVarietyLine> lines);

        /// <summary>
        /// Loads the available lines to be displayed.  The NumId result indicates the ID of the MapSet or ProbeSetType that the lines will be associated with or genome id for plates
        /// </summary>
        /// <param name="completionHandler">handler to be called when the lines have been loaded.</param>
        /// <param name="mapSetId">the NumId of the mapSet to which the lines should belong, the ID of a ProbeSetType for fetching probes, or the NumId of a NGS dna library for plates</param>
        /// <param name="trackType"> </param>
        /// <remarks>
        /// (the mapSetId) parameter is required because the only way to obtain lines is to already have a line to set as a reference.  You can't even obtain a map set Id without already having a line.  We need this capability, because tables for a particular track may be ortho, so even though the track name is the same, the map set ID isn't the same.  Also, if the populate operation is asynchronous, the result of the MapSetId needs to be passed back to the operation, because the user may have chosen another reference line in the ten seconds that it takes to retrieve the list. </remarks>
        void LoadAvailableLines(Action<NumId, IEnumerable<IVarietyLine>> completionHandler, NumId mapSetId,
						   TrackType trackType);

        /// <summary>
        /// customReferenceLine defaults to null. Results come back as RelatedLinePair items through
        /// the handler.
        /// </summary>
        void LoadCommonConnectorCount(Action<ICollection<RelatedLinePair>> completionHandler, ICollection<IVarietyLine> lines, IVarietyLine customReferenceLine = null);

        /// <summary>
        /// The handler receives the reference line and range that were passed in, so the caller can
        /// tell whether the results still match the current view.
        /// </summary>
        void LoadRelatedLines(Action<IVarietyLine, IntervalD, ICollection<RelatedLinePair>> completionHandler, IVarietyLine referenceLine, IntervalD mapRange = null);

        /// <summary>
        /// Returns the connectors between lines, accounting for any orientation
        /// </summary>
        /// <param name="line"></param>
        /// <param name="otherLine"></param>
        /// <returns></returns>
        ConnectorSet GetConnectorsBetween([NotNull] IVarietyLine line, [NotNull] IVarietyLine otherLine);
        /// <summary>
        /// Marked NotNull, so this never returns null; when there are no connectors it is empty.
        /// </summary>
        [NotNull] IEnumerable<ConnectorSet> GetAllConnectors();

        void EnableConnectors(IVarietyLine line, bool enabled);
        void EnableNeighborConnectors(IVarietyLine line, bool enabled);
        /// <summary>
        /// This overload works on a ConnectorSetKey and returns a bool, unlike the line-based
        /// overload, which returns nothing.
        /// </summary>
        bool EnableNeighborConnectors(ConnectorSetKey key, bool enabled);
        /// <summary>
        /// Gets or sets the connectors that should be drawn between the lines.  This always includes all connectors between the main line and each comparison line.
        /// </summary>
        HashSet<ConnectorSetKey> EnabledConnectors { get; }
        /// <summary>
        /// Neighbors are given as connector keys. GetOrientedNeighbors returns them with each from
        /// placed left of its to.
        /// </summary>
        void SetNeighbors(IEnumerable<ConnectorSetKey> neighbors);
        //returns an 'oriented' dictionary of neighbors, so that each key is oriented so that the from is to the left of the to
        IDictionary<ConnectorSetKey, ConnectorSetKey> GetOrientedNeighbors();

        void EnableAllConnectors(bool enabled);
        /// <summary>
        /// Adds connector sets that were built outside the DAO load path.
        /// </summary>
        void InjectConnectors(IEnumerable<ConnectorSet> sets);

        /// <summary>
        /// Returns the current state of the view, ready to be exported into a formatted CSV by the caller
        /// </summary>
        /// <returns></returns>
        MultiMapExportModel PrepareForExport(TrackType trackType);
        /// <summary>
        /// Gets or sets a list of objects that represent features on any of the lines that should be highlighted.  These highlighted features will also not be filtered out of the lines.
        /// </summary>
        ICollection<IItemHighlight> PinnedFeatures { get; set; }
        /// <summary>
        /// Gets the currently selected span, or null if none is selected.
        /// </summary>
        /// <seealso cref="TempSelectedSpan"/>
        IntervalD SelectedSpan { get; }
        /// <summary>
        /// Gets or sets a selected span to not actually store in the viewstate, but to display as a span on the highlighted area.  The intent is to support the transition of the displayed span as selected lines are clicked and dragged.  Only appropriately sized spans will be set as selected spans.
        /// </summary>
        /// <seealso cref="SelectedSpan"/>
        IntervalD TempSelectedSpan { get; set; }
        //sets the currently selected span or clears the selected span if the interval is null.
        void SetSelectedSpan(IntervalD span);
        /// <summary>
        /// Gets the largest allowed span that can be selected.
        /// </summary>
        IntervalD MaxSpan { get; }

        /// <summary>
        /// Returns an int bias used when positioning coordinates.
        /// </summary>
        int GetCoordinateBias();
        bool ZoomOnSelectedSpan { get; set; }
        /// <summary>
        /// Restores the reference line, lines, span, options and pinned features captured in an
        /// IMultiMapBookmarkState.
        /// </summary>
        void RestoreBookmark(IMultiMapBookmarkState state);
    }
}
