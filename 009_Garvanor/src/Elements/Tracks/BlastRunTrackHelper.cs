/*
 * Works out which BLAST HSP elements of a track fall in the visible nucleotide range, groups them
 * by hit, stacks the groups, and pushes transparency, highlight and hover state back to the
 * elements. GetElementsToRender is the main entry point. It narrows a cached index window over the
 * element list and re-stacks only when the window, the pitch or the elements change. It returns
 * null when too many or too few elements would show. The hover methods track the hit and HSP under
 * the mouse and update the status text. ShowHitDetails opens a details view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Highlight;
using NorveRel.Plate;
using EvtaTo;
using Garvanor.Blast;
using Garvanor.Controls;
using Garvanor.Elements.Collapse;
using Garvanor.Forms.BlastRun;
using Garvanor.Tracks;

namespace Garvanor.Elements.Tracks
{
	public static class BlastRunUtils
	{
		public static double GetMinIdentity(BlastRun run)
		{
			return GetMinIdentity(run.SequenceType);
		}

		/// <summary>
		/// Gives the identity floor for the alpha scale. Any other sequence type gives 0, which
		/// makes ScaleByIdentity scale over the full 0–100 range.
		/// </summary>
		public static double GetMinIdentity(SequenceType sequenceType)
		{
			switch (sequenceType) {
				case SequenceType.Nucleotide:
					return 30;
				case SequenceType.Protein:
					return 75;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Maps identity linearly from [minIdentity, 100] onto [0, budget], then clamps to [min,
		/// max]. With protein floor 75 and budget 255: identity 90 gives (90-75)*255/25 = 153, and
		/// identity 60 gives a negative value that clamps to min. With nucleotide floor 30,
		/// identity 100 gives 255, which clamps to max.
		/// </summary>
		public static int ScaleByIdentity(double identityPct, int budget, double minIdentity, int min, int max)
		{
			if (minIdentity <= 0) {
			    return Math.Max(min, Math.Min(max, (int) (identityPct * budget / 100D)));
			}
			return Math.Max(min, Math.Min(max, (int)((identityPct-minIdentity) * budget / (100D-minIdentity))));
		}
	}

	public class BlastRunTrackHelper<T> where T : class, IBlastHspElement
	{
		/// <summary>
		/// These are the clamp bounds for GetAlpha, so the weakest hit still draws at 32 and the
		/// strongest stops at 220 instead of 255.
		/// </summary>
		public const int MIN_ALPHA = 32, MAX_ALPHA = 220;

		public readonly BlastRunTrackModel Model;

		public BlastHit HitUnderMouse;
		public BlastHspBase HspUnderMouse;

		private	IList<T> elements;

		/// <summary>
		/// Groups the on-screen elements of one hit into a single HitInterval. It is rebuilt on
		/// every re-level and cleared by Reset.
		/// </summary>
		private readonly IDictionary<BlastHit, HitInterval> hitMap;

		/// <summary>
		/// Holds the same intervals as hitMap, sorted by Left, in the order they are given to the
		/// distributor.
		/// </summary>
		private readonly IList<HitInterval> sortedHitIntervals;


		private readonly IItemHighlightManager itemHighlightManager;

		private readonly bool useNewBlastForm;


		/// <summary>
		/// The nucleotide range of the last render call. Reset sets it to -1 so the next call
		/// always recomputes the window.
		/// </summary>
		private int lastTopNuc, lastBottomNuc;

		/// <summary>
		/// A half-open window [topIndex, bottomIndex) into elements. A value of -1 means no window
		/// yet, and GetElementsOnScreen then yields nothing.
		/// </summary>
		private int topIndex, bottomIndex;

		/// <summary>
		/// When true, the next GetElementsToRender regroups and restacks the on-screen hits.
		/// </summary>
		private bool reLevel;

		private readonly int minVisibleElements, maxVisibleElements;

		private int hspMargin, hspPitch;

		private double minIdentity;

		private IHasStatusText statusHost;

		private IDictionary<NumId, BlastAlignedSequence> seqMap;
		private string mapNamePrefix;

		private readonly INucCoordTransformer parent;

		/// <summary>
		/// Set by highlight events and cleared once the highlight flags have been reapplied to the
		/// on-screen elements.
		/// </summary>
		private bool highlightDirty;



		public bool IsEmpty
		{
			get { return elements == null;}
		}

		/// <summary>
		/// Calls UpdateModel before Reset, so minIdentity and the map-name prefix are ready and the
		/// index window starts empty. When no RealtimeBlast is registered, useNewBlastForm stays
		/// false.
		/// </summary>
		public BlastRunTrackHelper(INucCoordTransformer parent, BlastRunTrackModel model, 
			int minVisibleElements, int maxVisibleElements,
			int hspMargin, int hspPitch)
		{
			this.parent = parent;
			Model = model;
			highlightDirty = false;

			itemHighlightManager = IoC.Hades.Get<IItemHighlightManager>();

			var blastControl = IoC.Hades.TryGet<RealtimeBlast>(null);
			useNewBlastForm = blastControl?.Config?.UseNewBlastForm ?? false;

			if (itemHighlightManager != null) {
				itemHighlightManager.ItemHighlightChanged += manager_ItemHighlightChanged;
			}

			elements = null;

			hitMap = new LinkedDictionary<BlastHit, HitInterval>();

			sortedHitIntervals = new List<HitInterval>();

            this.minVisibleElements = minVisibleElements;
			this.maxVisibleElements = maxVisibleElements;
			this.hspMargin = hspMargin;
			this.hspPitch = hspPitch;

			minIdentity = 0;
			UpdateModel();
			Reset();
		}

		/// <summary>
		/// Repainting the parent lets the next render pass reapply highlights lazily, instead of
		/// touching the elements inside the event.
		/// </summary>
		private void manager_ItemHighlightChanged(object sender, HighlightEventArgs e)
		{
			highlightDirty = true;
			parent.InvalidateAll();
		}

		public void UpdateModel()
		{
			seqMap = Model.AlignedSequenceMap;
			UpdateAlpha(Model.Run);
			UpdateMapName(Model.MapItem);
		}

		/// <summary>
		/// Builds a "MapSetName MapName: " prefix; for example, set "A" and map "B" give "A B: ".
		/// When both names are empty, the prefix becomes null. A null mapItem keeps the previous
		/// prefix.
		/// </summary>
		private void UpdateMapName(IMapItem mapItem)
		{
			if (mapItem == null) {
				return;
			}
			mapNamePrefix = null;
			var sb = new StringBuilder();
			if (!string.IsNullOrEmpty(mapItem.MapSetName)) {
				sb.Append(mapItem.MapSetName);
			}
			if (!string.IsNullOrEmpty(mapItem.MapName)) {
				if (sb.Length > 0) {
					sb.Append(" ");
				}
				sb.Append(mapItem.MapName);
			}
			if (sb.Length > 0) {
				sb.Append(": ");
				mapNamePrefix = sb.ToString();
			}
		}

		public void UpdateStatusHost(IHasStatusText newStatusHost)
		{
			statusHost = newStatusHost;
		}

		/// <summary>
		/// A null run keeps the previous floor.
		/// </summary>
		private void UpdateAlpha(BlastRun run)
		{
			if (run != null) {
				minIdentity = BlastRunUtils.GetMinIdentity(run);
			}
		}

		public int GetAlpha(double identityPct)
		{
			return BlastRunUtils.ScaleByIdentity(identityPct, 255, minIdentity, MIN_ALPHA, MAX_ALPHA);
		}

		public void SetElementPitch(int margin, int pitch)
		{
			this.hspMargin = margin;
			this.hspPitch = pitch;
			reLevel = true;
		}

		/// <summary>
		/// Copies the input into a list. The optional sort orders it by left start, the order the
		/// window search relies on. Reset discards the old indices because they referred to the
		/// previous list.
		/// </summary>
		public void SetElements(IEnumerable<T> newElements, bool sort=false)
		{
			this.elements = newElements.ToList();
			if (sort) {
				this.elements.Sort((e1, e2) => e1.NucSpan.Left.CompareTo(e2.NucSpan.Left));
			}
			Reset();
		}

		public void ForceReLevel()
		{
			reLevel = true;
		}

		/// <summary>
		/// Returns the subset of elements to be rendered for the current scroll position in the screen,
		/// or null if there are too many or too few elements to render
		/// </summary>
		[JetBrains.Annotations.CanBeNull]
		public IEnumerable<T> GetElementsToRender(Rectangle parentScreenRect, int topNuc, int bottomNuc)
		{
			// Starts from the cached window, so an unchanged range reuses it without searching.
			var newTopIndex = topIndex;
			var newBottomIndex = bottomIndex;

			if (topNuc != lastTopNuc || bottomNuc != lastBottomNuc) {
				lastTopNuc = topNuc;
				lastBottomNuc = bottomNuc;

				if (!parent.IsInverted) {
					// Binary search on each element's right end finds the first index for topNuc.
					// A forward scan then stops at the first element whose left end lies past
					// bottomNuc.
					newTopIndex = elements.BinarySearch(topNuc, el => el.NucSpan.Right);

					newBottomIndex = elements.Count;
					for (int e = newTopIndex; e < elements.Count; e++) {
						if (elements[e].NucSpan.Left > bottomNuc) {
							newBottomIndex = e;
							break;
						}
					}
				}
				else {
					// When the view is inverted, coordinates are mirrored as mapLength - x. For
					// example, with mapLength 1000 and bottomNuc 800 the search key is 200,
					// matched against mirrored left ends. The scan then ends at the first element
					// starting after topNuc.
					double mapLength = Model.MapModel.Length;
					newTopIndex = elements.BinarySearch(mapLength - bottomNuc, el => mapLength-el.NucSpan.Left, reverse: true);

					newBottomIndex = elements.Count;
					for (int e = newTopIndex; e < elements.Count; e++) {
						if (elements[e].NucSpan.Left > topNuc) {
							newBottomIndex = e;
							break;
						}
					}
				}
			}

			// Any change to the window makes the existing stacking stale.
			if (newTopIndex != topIndex) {
				topIndex = newTopIndex;
				reLevel = true;
			}
			if (newBottomIndex != bottomIndex) {
				bottomIndex = newBottomIndex;
				reLevel = true;
			}

			// Crowded ranges are rejected before any scaling or stacking work is done.
			if (bottomIndex - topIndex > maxVisibleElements) {
				return null;
			}

			// The scale and offset must be applied before stacking and before ScreenRect is read
			// below.
			var scale = parent.GetScale();
			foreach (var hit in GetElementsOnScreen()) {
				hit.UpdateScale(scale, parentScreenRect);
			}
			if (reLevel) {
				int maxY;
				// The comparer ranks hit intervals by descending mean identity.
				var distributor = new StackedLocusDistributor((el1, el2) => ((HitInterval) el2).PercentIdentity.CompareTo(((HitInterval) el1).PercentIdentity))
					{IgnorePointElements = false};
				hitMap.Clear();
				sortedHitIntervals.Clear();

				// Collects all HSPs of a hit into one interval so they share one stack position.
				// The setters in HitInterval copy that position to every element.
				foreach (var hit in GetElementsOnScreen()) {
					HitInterval hitInterval;
					if (!hitMap.TryGetValue(hit.Hit, out hitInterval)) {
						hitInterval = new HitInterval();
						hitMap[hit.Hit] = hitInterval;
						sortedHitIntervals.Add(hitInterval);
					}
					hitInterval.Add(hit);
				}
				sortedHitIntervals.Sort((iv1, iv2) => iv1.Left.CompareTo(iv2.Left));

				distributor.ArrangeElements(sortedHitIntervals.Cast<IStackableElement>(), hspMargin, hspPitch, out maxY);

				reLevel = false;
				// Tells the parent the stacked extent so it can size its content.
				parent.UpdateContentSize(maxY);
			}
			// Caches each rectangle for hit testing and counts only elements with a non-zero
			// height.
			int countInScreen = 0;
			foreach (var el in GetElementsOnScreen()) {
				var rect = el.ScreenRect;
				el.CachedScreenRect = rect;
				if (rect.Height > 0) {
					countInScreen++;
				}
			}
			// An empty window skips this check and returns an empty sequence rather than null.
			if (countInScreen < minVisibleElements && bottomIndex > topIndex) {
				return null;
			}

			// Highlight flags are recomputed only after a highlight event. A null predicate leaves
			// the flags as they are but still clears the dirty mark.
			if (itemHighlightManager != null && highlightDirty) {
				var predicate = itemHighlightManager.GetHighlightedItems<HitInfo>();

				if (predicate != null) {
					var set = new HashSet<NumId>(predicate.Select(it => it.HitId));
					foreach (var hit in GetElementsOnScreen()) {
						hit.IsHighlighted = set.Contains(hit.Hit.Id);
					}
				}

				highlightDirty = false;
			}

			return GetElementsOnScreen();
		}

		/// <summary>
		/// Yields the window lazily. After Reset (topIndex -1), it yields nothing.
		/// </summary>
		public IEnumerable<T> GetElementsOnScreen()
		{
			if (topIndex < 0 || bottomIndex > elements.Count) {
				yield break;
			}

			for (int i = topIndex; i < bottomIndex; i++) {
				yield return elements[i];
			}
		}

		private void Reset()
		{
			lastTopNuc = -1;
			lastBottomNuc = -1;
			topIndex = -1;
			bottomIndex = -1;
			reLevel = true;

			hitMap.Clear();
			sortedHitIntervals.Clear();
		}

		public void Invert()
		{
			Reset();
		}

		#region	**** Handling the currently hovered element ****

		/// <summary>
		/// The status text changes only when the HSP changes and a status host exists. The method
		/// returns true and repaints only when the hit changes, so moving between HSPs of the same
		/// hit does not repaint.
		/// </summary>
		public bool UpdateCurrentHit(BlastHit hit, BlastHspBase hsp)
		{
			if (statusHost != null && !Equals(HspUnderMouse, hsp)) {
				HspUnderMouse = hsp;
				statusHost.SetStatusText(GetStatusText(hit, hsp));
			}

			if (!Equals(HitUnderMouse, hit)) {
				HitUnderMouse = hit;

				if (parent != null) {
					parent.InvalidateAll();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns an empty string for missing input and null when the aligned sequence is not in
		/// the map. The name falls back to the accession.
		/// </summary>
		string GetStatusText(BlastHit hit, BlastHspBase hsp)
		{
			if (hit == null || hsp == null || seqMap == null) {
				return string.Empty;
			}
			BlastAlignedSequence alignedSeq;
			if (!seqMap.TryGetValue(hit.AlignedSequenceId, out alignedSeq)) {
				return null;
			}
			
			return string.Format("{0}:{1} aligned to {2}", alignedSeq.Name ?? alignedSeq.Accession, 
					ConcatInterval(hsp.AlignedSequenceSpan), 
					ConcatInterval(hsp.GenomeSpan));
		}

		public BlastAlignedSequence GetAlignedSequence(BlastHit hit)
		{
			if (hit != null && seqMap != null) {
				BlastAlignedSequence alignedSeq;
				if (seqMap.TryGetValue(hit.AlignedSequenceId, out alignedSeq)) {
					return alignedSeq;
				}
			}
			return null;
		}

		/// <summary>
		/// A null or invalid interval yields an empty string, so it is left out of the text.
		/// </summary>
		private static string ConcatInterval(Qualara.Common.Interval iv)
		{
			return iv != null && iv.IsValid ? " " + iv : "";
		}

		/// <summary>
		/// Clears the hover only when the given hit is the current one, so a late leave from an
		/// earlier element cannot wipe a newer hover.
		/// </summary>
		public bool ClearCurrentHit(BlastHit hit)
		{
			if (Equals(HitUnderMouse, hit)) {
				HitUnderMouse = null;
				HspUnderMouse = null;
				if (statusHost != null) {
					statusHost.SetStatusText(string.Empty);
				}
				if (parent != null) {
					parent.InvalidateAll();
				}
				return true;
			}
			return false;
		}


		#endregion


		/// <summary>
		/// Does nothing when the hit's aligned sequence is unknown. The new form is used only when
		/// it is configured and a details model exists. Otherwise a modal dialog opens, and the hit
		/// stays highlighted while it is shown.
		/// </summary>
		public void ShowHitDetails(BlastHit hit, BlastHspBase hsp, IMapItem mapItem, Control parentControl, bool isHorizontal)
		{
			if (Model == null || Model.AlignedSequenceMap == null) {
				return;
			}
			BlastAlignedSequence alignedSequence;
			if (!Model.AlignedSequenceMap.TryGetValue(hit.AlignedSequenceId, out alignedSequence)) {
				return;
			}

			if (useNewBlastForm && Model.BlastDetailsModel != null) {
				var launcher = IoC.Hades.Get<BlastResultsFormExLauncher>();
				launcher.ShowRealTimeBlast(Model.BlastDetailsModel, hsp?.Id ?? NumId.INVALID_ID, MainForm.MainFormInstance, 
					null, isHorizontal, true);
			}
			else {
				using (
						var f = new BlastHitDetailsForm(Model.Run, mapItem.MapSetId, alignedSequence, mapItem, hit,
								null))
				{
					HitInfo highlight = null;
					if (itemHighlightManager != null) {
						highlight = new HitInfo(hit.Id);
						itemHighlightManager.SetHighlighted(highlight, true);
					}
					f.SelectHit(mapItem, hit, hsp);
					f.ShowDialog(parentControl);
					if (itemHighlightManager != null) {
						itemHighlightManager.SetHighlighted(highlight, false);
					}
				}
			}
		}

		#region	**** Inner class ****

		/// <summary>
		/// Covers the union span of one hit's HSPs and keeps their mean identity.
		/// </summary>
		class HitInterval : Qualara.Common.IntervalD, IStackableElement
		{
			public readonly IList<T> Elements;

			private double identitySum;
			private int identityCount;

			public HitInterval()
			{
				Elements = new List<T>();
			}

			public void Add(T element)
			{
				Elements.Add(element);
				base.GrowOri(new Qualara.Common.IntervalD(element.NucSpan.Left, element.NucSpan.Right));
				identitySum += element.PercentIdentity;
				identityCount++;
			}

			public double PercentIdentity
			{
				// Intervals are only created immediately before an Add, so identityCount is at
				// least 1 here.
				get { return identitySum/identityCount; }
			}


			private int _stackedCoordinate;
		
			/// <summary>
			/// The setter forwards the stack position to every element of the hit, which is how
			/// stacking reaches the drawn elements.
			/// </summary>
			public int StackedCoordinate
			{
				get { return _stackedCoordinate; }
				set
				{
					_stackedCoordinate = value;
					foreach (var hit in Elements) {
						hit.StackedCoordinate = value;
					}
				}
			}

			
			private short _level2;
			public short Level2
			{
				get { return _level2; }
				set
				{
					_level2 = value;
					foreach (var hit in Elements) {
						hit.Level2 = value;
					}
				}
			}

			public Qualara.Common.IntervalD Span
			{
				get { return this; }
			}
		}

		#endregion
	}
}
