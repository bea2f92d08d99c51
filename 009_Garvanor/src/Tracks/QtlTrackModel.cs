/*
 * Models a QTL track: it holds the QtlMapModel whose QTL mappings it shows, keeps a set of hidden
 * QTL ids on top of each QTL's own IsVisible flag, and builds hover balloons for QTL mappings.
 * Setting the map model, ShowHideQtl and ShowOnlyTheseQtls each update the hidden set under
 * SyncRoot and, after the lock is released, raise QtlVisibilityChanged with the changed ids.
 * MergeTrackData swaps the map model without raising that event.
 */
using Qualara;
using Qualara.Common;
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate;
using NorveRel.QtlModels;
using NorveRel.Tracks;
using NorveRel.Qualifier;
using LandaNor.Balloon;
using LandaNor.Balloon.RenderableItem;
using Garvanor.Common;
using Garvanor.Elements;
using Garvanor.Elements.Balloon.RenderableItem;
using Garvanor.IoC;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Garvanor.Tracks {
	[TrackType(TrackType.QTL_TRACK)]
	public class QtlTrackModel : TrackModel {

		#region QTL MODEL
		private QtlMapModel qtlMapModel;
		public QtlMapModel QtlMapModel {
			get => qtlMapModel;
			// Does nothing for the same instance, by reference. Otherwise the hidden set is
			// rebuilt from the new model, which drops ids hidden by earlier ShowHideQtl or
			// ShowOnlyTheseQtls calls.
			internal set {
				if(qtlMapModel == value) {
					return;
				}
				IList<QtlVisibilityInfo> changedQtls;
				lock(SyncRoot) {
					qtlMapModel = value;
					changedQtls = UpdateHiddenQtls();
				}
				OnQtlVisibilityChanged(changedQtls);
			}
		}
		public IDictionary<NumId, StudyDetails> Studies {
			get; internal set;
		}
		public ICollection<OrganismConfigRow> QualifiersLinks {
			get;
			internal set;
		}
		#endregion

		#region Hidden QTLs
		private LocalizationResourceManager _localizationResourceManager = null;
		/// <summary>
		/// Resolved from the Hades container on first access and then cached; a null result is not
		/// cached, so the next read tries again.
		/// </summary>
		private LocalizationResourceManager LocalizationResourceManager {
			get {
				if(_localizationResourceManager == null) {
					_localizationResourceManager = Hades.Get<LocalizationResourceManager>();
				}
				return _localizationResourceManager;
			}
		}
		private readonly HashSet<NumId> hiddenQtls;
		public IEnumerable<NumId> HiddenQtls => hiddenQtls;

		public event EventHandler<QtlListEventArgs> QtlVisibilityChanged;
		#endregion

		public QtlTrackModel(TrackInfo info, MapModel mapModel) : base(info, mapModel) {
			displayMode = DisplayMode.STACKED;
			hiddenQtls = new HashSet<NumId>();
			TrackType = TrackType.QTL_TRACK;
		}

		/// <summary>
		/// Must run under SyncRoot. The distinct ids of QTLs whose own IsVisible is false become
		/// the whole hidden set, and they are returned as not-visible entries for the event, one
		/// entry per id even when several mappings share it.
		/// </summary>
		private IList<QtlVisibilityInfo> UpdateHiddenQtls() {
			hiddenQtls.Clear();
			var hiddenQtlsList = qtlMapModel.Qtls.Where(qm => !qm.Qtl.IsVisible)
				.Select(qm => qm.Qtl.QtlId).Distinct().Select(qid => new QtlVisibilityInfo(qid, false))
				.ToList();
			hiddenQtls.AddRange(hiddenQtlsList.Select(info => info.QtlId));
			return hiddenQtlsList;
		}

		#region DISPLAY

		public override Balloon CreateBalloon(Point mouseLocation, object dto, Balloon currentBalloon) {
			if(dto is QtlBalloonDto qtlDto) {
				List<BalloonMessage> messages = new List<BalloonMessage>();

				var qtl = qtlDto.QtlMappingModel.Qtl;
				if(!string.IsNullOrEmpty(qtl.QtlName)) {
					messages.Add(new BalloonMessage(qtl.QtlName, LandaNor.Balloon.Balloon.DEFAULT_MESSAGE_BRUSH));
				}
				if(!string.IsNullOrEmpty(qtl.TraitName)) {
					messages.Add(new BalloonMessage(qtl.TraitName.ToTitleCase(), qtlDto.QtlBrush));
				}
				// The LOD line appears only when GetLod returns a value. With LodCode "X" and a
				// value of 3.5 it reads "X(3.5)" after the localized "Controls.LOD Score:" text,
				// or after the plain label when the manager or its lookup gives null.
				var lod = qtlDto.QtlMappingModel.GetLod();
				if(lod != null) {
					string lodString = "LOD Score:";
					string lodValue = lod.Value.ToString();
					if(qtlDto.QtlMappingModel.LodCode != null) {
						lodValue = qtlDto.QtlMappingModel.LodCode + "(" + lodValue + ")";
					}
					messages.Add(new BalloonMessage($"{LocalizationResourceManager?.GetString("Controls." + lodString) ?? lodString} {lodValue}", LandaNor.Balloon.Balloon.DEFAULT_MESSAGE_BRUSH));
				}

				QtlRenderableItem qtlRenderableItem = new QtlRenderableItem(qtlDto.QtlMappingModel) {
					Brush = qtlDto.QtlBrush,
					Pen = qtlDto.QtlPen,
					IsVertical = qtlDto.IsVertical,
					IsInverted = qtlDto.IsInverted,
				};

				return BalloonExtensions.CreateMultiLineMessageBalloon(mouseLocation, new MultiLineMessageBalloonDto(){
					Title = qtlDto.Title,
					Messages = messages,
					Item = qtlRenderableItem
				}, currentBalloon);
			}
			return base.CreateBalloon(mouseLocation, dto, currentBalloon);
		}
		#endregion

		#region LOAD
		public override void MergeTrackData(ITrackData trackData) {
			if(!(trackData is QtlTrackData qtlTrackData)) {
				return;
			}
			// The element count is copied from every QtlTrackData, even one without
			// high-resolution content.
			ElementCount = qtlTrackData.ElementCount;
			if(qtlTrackData.HasHighRes) {
				// This assigns the field, not the property, so the hidden set is not rebuilt here.
				lock(SyncRoot) {
					//This is data for the same track, but it comes fragmented
					qtlMapModel = qtlTrackData.QtlMapModel;
				}
			}
		}

		#endregion

		#region COLOR AND MENUS

		public static Color GetTraitColor(QtlMappingModel qmm) {
			Color result = qmm.Qtl.Color;
			// IsEmpty is true only for Color.Empty, so an explicit black or transparent color is
			// kept; only an unset color falls back to red.
			if (!result.IsEmpty) { return result; }
			return Color.Red;
		}

		#region VISIBILITY
		/// <summary>
		/// Shows or Hides the given <paramref name="qtlModel"/>
		/// </summary>
		public void ShowHideQtl(QtlModel qtlModel, bool toShow) {
			// At most one entry is added because the loop stops at the first match, and no event
			// is raised when nothing changed.
			HashSet<QtlVisibilityInfo> changedQtls = new HashSet<QtlVisibilityInfo>();
			lock (SyncRoot) {
				foreach(var qmm in QtlMapModel.Qtls) {
					var qtl = qmm.Qtl;
					// Only the first mapping with this id is handled; the comparison uses both
					// IsVisible and the hidden set.
					if(qtl.QtlId == qtlModel.QtlId && IsQtlVisible(qtl) != toShow) {
						if(toShow) {
							hiddenQtls.Remove(qtl.QtlId);
						} else {
							hiddenQtls.Add(qtl.QtlId);
						}
						changedQtls.Add(new QtlVisibilityInfo(qtl.QtlId, toShow));
						break;
					}
				}
			};
			if(changedQtls.Count > 0) {
				OnQtlVisibilityChanged(changedQtls);
			}
		}

		/// <summary>
		/// Makes visible all QTLs on the given list, and hides the rest
		/// </summary>
		/// <param name="qtlIds"></param>
		public void ShowOnlyTheseQtls(IEnumerable<NumId> qtlIds) {
			HashSet<QtlVisibilityInfo> changedQtls = new HashSet<QtlVisibilityInfo>();
			// A null qtlIds throws ArgumentNullException here; an empty sequence hides every QTL
			// that is currently visible.
			var qtlIdsHashSet = new HashSet<NumId>(qtlIds);
			lock (SyncRoot) {
				foreach(var qmm in QtlMapModel.Qtls) {
					var qtl = qmm.Qtl;
					// For ids {A} with visible QTLs A and B, A is left alone and B joins the
					// hidden set, giving one change (B, false).
					bool shouldQtlBeVisible = qtlIdsHashSet.Contains(qtl.QtlId);
					if(IsQtlVisible(qtl) != shouldQtlBeVisible) {
						changedQtls.Add(new QtlVisibilityInfo(qtl.QtlId, shouldQtlBeVisible));
						if(shouldQtlBeVisible) {
							hiddenQtls.Remove(qtl.QtlId);
						} else {
							hiddenQtls.Add(qtl.QtlId);
						}
					}
				}
			};
			if(changedQtls.Count > 0) {
				OnQtlVisibilityChanged(changedQtls);
			}
		}

		/// <summary>
		/// A QTL is visible only when its own flag is set and its id is not hidden, so one with
		/// IsVisible false stays hidden whatever the set holds.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsQtlVisible(QtlModel qtl) => qtl.IsVisible && !hiddenQtls.Contains(qtl.QtlId);


		/// <summary>
		/// IsFiltered is true while at least one id remains hidden, and handlers run synchronously
		/// on the calling thread.
		/// </summary>
		protected internal void OnQtlVisibilityChanged(IEnumerable<QtlVisibilityInfo> changedQtls) {
			QtlVisibilityChanged?.Invoke(this, new QtlListEventArgs(changedQtls, hiddenQtls.Count > 0));
		}
		#endregion
		#endregion

	} //end class QtlTrackModel

	/// <summary>
	/// Model to propagate QTL info in a balloon
	/// </summary>
	public class QtlBalloonDto : BalloonDto {
		public QtlMappingModel QtlMappingModel { get; private set; }

		public Brush QtlBrush { get; set; }
		public Pen QtlPen { get; set; }
		public bool IsInverted { get; set; }
		public bool IsVertical { get; set; }
		
		public QtlBalloonDto(String balloonTitle, QtlMappingModel qtlMappingModel) {
			this.Title = balloonTitle;
			QtlMappingModel = qtlMappingModel;
		}
	}

	/// <summary>
	/// ChangedQtls is the same collection the caller passed: a List from the map-model setter and a
	/// HashSet from the show/hide methods.
	/// </summary>
	public class QtlListEventArgs : EventArgs {
		public readonly IEnumerable<QtlVisibilityInfo> ChangedQtls;
		public readonly bool IsFiltered;
		internal QtlListEventArgs(IEnumerable<QtlVisibilityInfo> changedQtls, bool isFiltered) {
			ChangedQtls = changedQtls;
			IsFiltered = isFiltered;
		}
	}


	/// <summary>
	/// This class defines no equality members, so the HashSets in the show/hide methods tell
	/// entries apart by reference, not by id.
	/// </summary>
	public class QtlVisibilityInfo {
		public readonly NumId QtlId;
		public readonly bool IsVisible;
		public QtlVisibilityInfo(NumId qtlId, bool isVisible) {
			QtlId = qtlId;
			IsVisible = isVisible;
		}
	}

}//end namespace
