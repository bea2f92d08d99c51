/*
 * Holds a track's scaffold mappings, which MergeTrackData replaces wholesale when it gets
 * ScaffoldTrackData with high-resolution content.
 */
using System.Collections.Generic;
using System.Linq;

using NorveRel.Plate;
using NorveRel.CommonModels;
using NorveRel.Tracks;
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Tracks {
	/// <summary>
	/// Contains the info of a scaffold track
	/// </summary>
	[TrackType(TrackType.SCAFFOLD_TRACK)]
	public class ScaffoldTrackModel : TrackModel {
		//Info of the current track
		private IList<ScaffoldMapping> scaffolds;

		/// <summary>
		/// Throws until a merge has set the list, since Cast runs on the field.
		/// </summary>
		public IEnumerable<IScaffoldMapping> Scaffolds => scaffolds.Cast<IScaffoldMapping>();

		public ScaffoldTrackModel(TrackInfo info, MapModel mapModel) : base(info, mapModel) {
			TrackType = TrackType.SCAFFOLD_TRACK;
		}


		public override void MergeTrackData(ITrackData trackData) {
			if(!(trackData is ScaffoldTrackData dto)) {
				return;
			}
			ElementCount = dto.ElementCount;
			if(dto.HasHighRes) {
				lock (SyncRoot) {
					this.scaffolds = dto.Scaffolds;
				}
			}
		}
	}

}//end namespace
