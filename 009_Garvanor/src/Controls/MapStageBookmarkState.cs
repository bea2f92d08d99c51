using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Bookmarks;
using ServiceStack.Text;
using Garvanor.Controls.Bookmarks;
using Garvanor.Tracks;

namespace Garvanor.Controls
{
	/// <summary>A point or size in floats, as a bookmark stores it: a class, as the JSON serializer writes a struct as its type name.</summary>
	public class Point2DF
	{
		public Point2DF(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float X { get; set; }
		public float Y { get; set; }

		public static explicit operator PointF(Point2DF point) => new PointF(point.X, point.Y);
	}

	/// <summary>
	/// One plate of a bookmarked stage: its map, the tracks shown and how, its place and size as
	/// fractions of the visible stage, and the range it was zoomed to.
	/// </summary>
	public class PlateBookmarkState
	{
		public NumId MapId { get; set; }
		public IList<TrackKey> TrackList { get; set; }
		public IList<TrackProperties> TrackPropertiesList { get; set; }
		public float ScaleY { get; set; }
		public Point2DF StageRelativeLocation { get; set; }
		public Point2DF StageRelativeSize { get; set; }
		public Interval<float> VisibleRange { get; set; }
		public bool IsInverted { get; set; }
	}

	/// <summary>
	/// The map stage as a bookmark keeps it: where the stage was scrolled to, when known, and
	/// its plates. Stored as JSON.
	/// </summary>
	public class MapStageBookmarkState : IBookmarkState, IStreamSerializable
	{
		public Point2DF StageLocation { get; set; }
		public IList<PlateBookmarkState> PlateStates { get; set; }

		public void WriteBytes(Stream outputStream)
		{
			JsonSerializer.SerializeToStream(this, outputStream);
		}

		public void ReadBytes(Stream inputStream)
		{
			var state = JsonSerializer.DeserializeFromStream<MapStageBookmarkState>(inputStream);
			if (state != null)
			{
				StageLocation = state.StageLocation;
				PlateStates = state.PlateStates;
			}
		}

		/// <summary>A deep copy, made by writing the state out and reading it back.</summary>
		public object Clone()
		{
			using (var stream = new MemoryStream())
			{
				WriteBytes(stream);
				stream.Position = 0;
				var copy = new MapStageBookmarkState();
				copy.ReadBytes(stream);
				return copy;
			}
		}
	}
}
