/*
 * Holds the multimap view state that a bookmark restores: track type, variety lines, stage offset,
 * options, selected span and pinned highlights. Saving writes the whole object to the stream as
 * JSON. Loading reads a fresh instance and copies its members onto this one, so holders of this
 * object see the restored values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.Cache.Object;
using Qualara.Common;
using NorveRel.Bookmarks;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using ServiceStack.Text;

namespace Garvanor.Controls.MultiMap
{
	public class MultiMapBookmarkState : IBookmarkState, IStreamSerializable, ICloneable, IMultiMapBookmarkState
	{
		public TrackType SelectedTrackType { get; set; }
		public IList<VarietyLineState> VarietyLines { get; set; }

		public double StageOffsetX { get; set; }
		public double StageOffsetY { get; set; }
		public MultiMapOptions Options { get; set; }

		public double SelectedSpanLeft { get; set; }
		public double SelectedSpanRight { get; set; }

		public IList<IItemHighlight> PinnedFeatures { get; set; }

		public MultiMapBookmarkState()
		{
			// The span edges start at 0, not NaN, so a new state reports ContainsSelectedSpan as
			// true.
			SelectedTrackType = TrackType.MARKER_TRACK;
		}

		public void WriteBytes(Stream outputStream)
		{
			JsonSerializer.SerializeToStream(this, outputStream);
		}

		public void ReadBytes(Stream inputStream)
		{
			var chromoState = JsonSerializer.DeserializeFromStream<MultiMapBookmarkState>(inputStream);
			// When deserialization yields null, this instance keeps its current values.
			if (chromoState != null)
				ReflectionUtils.MemberwiseCopy(this, chromoState);
		}

		/// <summary>
		/// Gets a value indicating whether both edges of the selected span are set.
		/// </summary>
		public bool ContainsSelectedSpan
		{
			get { return !double.IsNaN(SelectedSpanLeft) && !double.IsNaN(SelectedSpanRight); }
		}

		public object Clone()
		{
			// MemberwiseClone shares Options and the list items. The two lists are copied so
			// adding or removing entries in the clone leaves the original's lists alone. Null
			// lists stay null.
			var result = (MultiMapBookmarkState)MemberwiseClone();
			result.VarietyLines = VarietyLines?.ToList();
			result.PinnedFeatures = PinnedFeatures?.ToList();
			return result;
		}
	}
}
