/*
 * Read-only snapshot of a multi-map view: track type, lines, horizontal offset, options, selected
 * span and pinned features, as taken by IMultiMapController.RestoreBookmark.
 */
using System.Collections.Generic;
using Qualara.Common;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;

namespace NorveRel.MultiMap {
	public interface IMultiMapBookmarkState {

		TrackType SelectedTrackType { get; }
		IList<VarietyLineState> VarietyLines { get; }
		double StageOffsetX { get; }
		MultiMapOptions Options { get; }

		bool ContainsSelectedSpan { get; }
		double SelectedSpanLeft { get; }
		double SelectedSpanRight { get; }

		IList<IItemHighlight> PinnedFeatures { get; }
	}

}
