/*
 * Holds the base-pair scaffold mappings of a track. They come either from IAnnotDao at
 * construction, when toFill is set and the track has an id, or from MergeTrackData, which replaces
 * the list or merges fragments. Balloons show a label and a location text, and GetScaffoldsInRange
 * filters the mappings against a sequence interval.
 */
using NorveRel;
using NorveRel.Annot;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate;
using NorveRel.Tracks;
using LandaNor.Balloon;
using Garvanor.IoC;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Qualara.Common;

namespace Garvanor.Tracks {
	[TrackType(TrackType.SCAFFOLD_BP_TRACK)]
	public class ScaffoldBpTrackModel : TrackModel {
		//Bp alignment of the current track
		private IList<ScaffoldBpMapping> scaffolds = null;

		/// <summary>
		/// Cast on a null list throws, so this needs loaded mappings, while GetScaffoldsInRange
		/// returns an empty sequence instead.
		/// </summary>
		public IEnumerable<IScaffoldMapping> Scaffolds => scaffolds.Cast<IScaffoldMapping>();
		public IList<ScaffoldBpMapping> ScaffoldsBp => scaffolds;

		public IAnnotDao AnnotDao { get; set; }

		public ScaffoldBpTrackModel(TrackInfo trackInfo, MapModel mapModel) : this(trackInfo, mapModel, false) { }

		public ScaffoldBpTrackModel(TrackInfo trackInfo, MapModel mapModel, bool toFill) : base(trackInfo, mapModel) {
			// The DAO is resolved even when toFill is false, and the two-argument constructor
			// never fills.
			AnnotDao = Hades.Get<IAnnotDao>();
			if(toFill) {
				if(TrackId.HasValue) {
					scaffolds = AnnotDao.GetMappedBpScaffolds(TrackId.Value);
				}
			}
			TrackType = TrackType.SCAFFOLD_BP_TRACK;
			displayMode = DisplayMode.FLAT; //Using FLAT prevents a fallback to non-existing QtlMapModel to return a NONE displayMode
		}

		public override void MergeTrackData(ITrackData trackData) {
			if(!(trackData is ScaffoldBpTrackData dto)) {
				return;
			}
			ElementCount = dto.ElementCount;
			if(dto.HasHighRes) {
				lock (SyncRoot) {
					// A fragment with no NucRange, or one arriving before anything is loaded,
					// replaces the list.
					if(dto.NucRange == null || this.scaffolds == null) {
						//We got a whole response, replace current
						this.scaffolds = dto.ScaffoldMappings;
					} else {
						//this is data for the same track, but it comes fragmented
						List<ScaffoldBpMapping> merged = this.scaffolds.ToList();

						// Existing mappings win over incoming ones with the same MappingId. With
						// ids {1,2} held and {2,3} arriving, the result holds 1, the existing 2,
						// and 3, sorted by CompareByLeft, in a new list, so a list obtained
						// earlier from ScaffoldsBp is left unchanged.
						var usedIds = new HashSet<Qualara.Db.NumId>(scaffolds.Select(s => s.MappingId));
						merged.AddRange(dto.ScaffoldMappings.Where(sbpm => !usedIds.Contains(sbpm.MappingId)));
						merged.Sort(ScaffoldBpMapping.CompareByLeft);
						this.scaffolds = merged;
					}
				}
			}
		}

		#region DISPLAY
		public override Balloon CreateBalloon(Point mouseLocation, object dto, Balloon currentBalloon) {
			if(!(dto is GenericBpBalloonDto genericBpBalloonDto)) {
				return base.CreateBalloon(mouseLocation, dto, currentBalloon);
			}
			IList<BalloonMessage> Messages = new List<BalloonMessage>();
			if(genericBpBalloonDto.Label != null) {
				Messages.Add(new BalloonMessage(genericBpBalloonDto.Label, null));
			}
			if(genericBpBalloonDto.Interval != null) {
				// The location text uses the map's distance unit, so MapModel.MapItem must be set.
				Messages.Add(new BalloonMessage(ModelUtils.GetLocationText(genericBpBalloonDto.Interval.Start, genericBpBalloonDto.Interval.End, MapModel.MapItem.DistanceUnit), null));
			}
			return BalloonExtensions.CreateMultiLineMessageBalloon(mouseLocation, new MultiLineMessageBalloonDto {
				Title	 = genericBpBalloonDto.Title,
				Messages = Messages
			}, currentBalloon);
		}
		#endregion

		public IEnumerable<ScaffoldBpMapping> GetScaffoldsInRange(Interval seqRange) {
			if(scaffolds == null)
				return Enumerable.Empty<ScaffoldBpMapping>();

			// Each mapping becomes an interval oriented by IsDir and is kept when Touches reports
			// contact with seqRange; filtering runs lazily on enumeration.
			return scaffolds.Where(s => new Interval(s.GetIntStart(), s.GetIntEnd(), s.IsDir ? ORI.DIR : ORI.OPP).Touches(seqRange));
		}

	}//end of class ScaffoldBpTrackModel
}
