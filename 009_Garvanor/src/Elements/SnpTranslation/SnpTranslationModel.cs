/*
 * Keeps the state behind a translated view of one selected gene annotation across several sample
 * lanes, where SNP and indel calls come from tiles that cover TranslationRegion. UpdateSnps runs
 * when a tile touching the region becomes ready, or when the selected lane, annotation or allele
 * choices change. It splices the annotation out of RegionSequence, cuts the CDS, aligns that
 * reference against each lane's chosen indel alleles, and hands the result to every non-base lane.
 * The base lane then receives the selected lane's BaseSeqArray. Views listen to the four events
 * and convert between pixels and nucleotides through PixIntervals, set by UpdatePixIntervals. The
 * constructor subscribes to the tile provider, and Dispose must be called to unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using NorveRel.SnpModels;
using Qualara.Common;
using Qualara.Common.ByteString;
using EvvoLia.Annotation;
using EvvoLia.Sequence;
using Qualara.Collections.Generic;
using Qualara.Db;
using LandaNor;
using LandaNor.Balloon;
using Garvanor.Controls.Collapse;
using Garvanor.Forms;
using Garvanor.Tiles;
using Garvanor.Tiles.Snp;

namespace Garvanor.Elements.SnpTranslation
{
	using Balloon = LandaNor.Balloon.Balloon;
	public class SnpTranslationModel : IDisposable
	{
		public readonly SnpTileProvider TileProvider;
		public readonly Interval TranslationRegion;

		public string BaseDna
		{
			get;
			internal set;
		}

		private string CdsDna
		{
			get;
			set;
		}

		public string RegionSequence
		{
			get;
			internal set;
		}

		/// <summary>
		/// Cuts the annotation span out of RegionSequence, relative to TranslationRegion.Left, and
		/// complements it on the reverse strand. Example: region Left 1000 and span Left 1200 with
		/// Length 500 give Substring(200, 500). The span must lie inside the region.
		/// </summary>
		private string UnsplicedSequence
		{
			get
			{
				Interval annotSpan = SelectedAnnot.Span;
				int startPos = annotSpan.Left - TranslationRegion.Left;
				string ret = RegionSequence.Substring(startPos, annotSpan.Length);
				if (!annotSpan.IsDir)
				{
					ret = Dna.Complement(ret);
				}
				return ret;
			}
		}

		private TranslatedSnpLaneModel selectedLane;

		private GeneCoords selectedAnnot;

		/// <summary>
		/// Starts at -1, so the first assignment of 0 by the SelectedAnnot setter counts as a
		/// change and raises OffsetChanged.
		/// </summary>
		private int _offsetX = -1;

		public const char DELETION_SYMBOL = '-';
		public const char INSERTION_START_SYMBOL = '[';
		public const char INSERTION_END_SYMBOL = ']';

		public event EventHandler<TranslationEventArgs> TranslationChanged;
		public event EventHandler OffsetChanged;
		public event EventHandler SnpsChanged;
		public event EventHandler HighlightedNucChanged;

		public int? SelectedSnpPos
		{
			get;
			private set;
		}

		public SnpTranSnpLaneElement PanelWithSelectedSnp
		{
			get;
			private set;
		}

		public SnpTranSnpLaneElement PanelUnderMouse
		{
			get;
			internal set;
		}

		public SnpTranslationElement ElementWithHighlightedSnp
		{
			get;
			internal set;
		}

		public TranslatedSnpLaneModel SelectedLane
		{
			get { return selectedLane;	}
			// Equality is by lane id; an instance with the same id is ignored. Highlight and
			// selected-SNP panel are cleared before recomputing so that no element keeps pointing
			// at the old lane's SNPs.
			internal set
			{
				if (SelectedLaneId == value.LaneId)
				{
					return;
				}
				selectedLane = value;
				ElementWithHighlightedSnp = null;
				PanelWithSelectedSnp = null;
				UpdateSnps();
				OnTranslationChanged(true);
			}
		}

		public NumId SelectedLaneId
		{
			get
			{
				return SelectedLane?.LaneId ?? NumId.INVALID_ID;
			}
		}

		public GeneCoords SelectedAnnot
		{
			get
			{
				return selectedAnnot;
			}
			// Compared by GeneNo, so null versus null is a no-op. A new annotation also scrolls
			// the view back to offset 0.
			internal set
			{
				if (!Equals(SelectedAnnotId, value?.GeneNo))
				{
					selectedAnnot = value;
					OffsetX = 0;
					ElementWithHighlightedSnp = null;
					PanelWithSelectedSnp = null;
					UpdateSnps();
					OnTranslationChanged(true);
				}
			}
		}

		public NumId? SelectedAnnotId
		{
			get
			{
				return SelectedAnnot?.GeneNo;
			}
		}

		public bool AnnotIsDir
		{
			get
			{
				return SelectedAnnot.Span.IsDir;
			}
		}

		public int OffsetX
		{
			get
			{
				return _offsetX;
			}
			set
			{
				if (_offsetX == value)
				{
					return;
				}
				_offsetX = value;
				OnOffsetChanged();
			}
		}

		private Interval SelectedCdsSpan
		{
			// Order matters: an explicit CDS span wins. A cDNA-method annotation without a CDS
			// gets an empty Interval, and UpdateSnps only treats a span as a CDS when it IsValid.
			// Any other annotation uses its whole span.
			get
			{
				if (SelectedAnnot.CdsSpan != null)
				{
					return SelectedAnnot.CdsSpan;
				}
				if (IsCdnaMethod(SelectedAnnot.Method))
				{
					return new Interval();
				}
				return SelectedAnnot.Span;
			}
		}

		public double PixPerNuc
		{
			get;
			internal set;
		}

		private int translationWidth;

		public IList<Interval> BusyRanges
		{
			get;
			internal set;
		}

		public bool IsValid
		{
			get
			{
				return TranslationRegion != null && TranslationRegion.IsValid;
			}
		}

		public bool IsModified
		{
			// True when any SNP of the selected lane has a chosen allele index that differs from
			// its highest-dosage allele; ResetAllSnps returns the lane to that state.
			get
			{
				return SelectedSnps != null	&& SelectedSnps.Any(snp => (SelectedLane.SnpsIndexes[snp.Pos] != snp.Snp.GetHighestDosageAlleleIndex(true)));
			}
		}

		public List<TranslatedSnpModel> SelectedSnps
		{
			get
			{
				return SelectedLane?.Snps;
			}
		}

		public IDictionary<string, bool> CdnaMethods
		{
			get;
			internal set;
		}

		public int TranslationCode
		{
			get;
			set;
		}

		public IList<GeneRendering.ExonPixelInterval> PixIntervals
		{
			get;
			private set;
		}

		public bool HighlightPhaseSet = true;
		public int HighlitedPos = 0;
		public bool HideUselessSwitcher = false;
		public bool HideUselessSnps = false;
		public bool ShowFullSampleNames = false;
		/// <summary>
		/// Transcript coordinate of the CDS start. It is updated only when the CDS span is valid,
		/// and otherwise keeps its previous value.
		/// </summary>
		public int CdsOffset;

		/// <summary>
		/// Keyed by lane id; AddLane replaces any lane already stored under the same id.
		/// </summary>
		public readonly IDictionary<NumId, TranslatedSnpLaneModel> TranLanes;
		public readonly TranslatedSnpLaneModel BaseSequenceModel;

		public SnpTranslationModel(SnpTileProvider tileProvider, Interval translationRegion)
		{
			TileProvider = tileProvider;
			TranslationRegion = translationRegion;
			TranLanes = new Dictionary<NumId, TranslatedSnpLaneModel>();
			// The base lane is registered here, and UpdateSnps skips it when distributing tile
			// SNPs.
			BaseSequenceModel = AddLane("Base", SnpTranslationForm.BASE_LANE_ID);
			BusyRanges = new List<Interval>();
			TileProvider.AnyTileReady += tileProvider_AnyTileReady;
		}

		public TranslatedSnpLaneModel AddLane(string name, NumId laneId, string fullName = null)
		{
			TranslatedSnpLaneModel res = new TranslatedSnpLaneModel(this, name, laneId, fullName);
			TranLanes[res.LaneId] = res;
			return res;
		}

		public void RemoveLane(NumId laneId)
		{
			TranLanes.Remove(laneId);
		}

		/// <summary>
		/// Only tiles whose range touches the region trigger work, and the change is reported as
		/// partial (fullChanged false).
		/// </summary>
		private void tileProvider_AnyTileReady(object sender, TileReadyEventArgs e)
		{
			if (TranslationRegion == null)
			{
				return;
			}
			if (e.Tile.NucRange.Touches(TranslationRegion))
			{
				UpdateSnps();
				OnTranslationChanged(false);
			}
		}

		/// <summary>
		/// Busy ranges are refreshed even before an annotation, sequence or lane is selected, so
		/// loading state is shown early. GetSplicedCds can return null or an empty string;
		/// GetTranslatedSequence then yields an empty array.
		/// </summary>
		public void UpdateSnps()
		{
			if (TranslationRegion == null)
			{
				return;
			}
			List<SnpTrackTile> tiles = TileProvider.GetTiles(TranslationRegion).ToList();
			UpdateBusyRanges(tiles);
			if (SelectedAnnot == null || RegionSequence == null || SelectedLane == null)
			{
				return;
			}
			BaseDna = SelectedAnnot.SpliceSequence(UnsplicedSequence);
			if (SelectedCdsSpan != null && SelectedCdsSpan.IsValid)
			{
				CdsDna = GetSplicedCds(BaseDna);
			}
			else
			{
				CdsDna = BaseDna;				
			}			
			if (SelectedCdsSpan != null && SelectedCdsSpan.IsValid)
			{
				CdsOffset = SelectedAnnot.MapGenomeCoordinateToTranscript(SelectedCdsSpan.Start, GeneCoords.TranscriptPositionRoundMode.ROUND_TO_NEXT_EXON_START);
			}
			UpdateSnps(tiles);
		}

		/// <summary>
		/// Position is shown 1-based, so pos 0 reads "POS : 1". For the old diploid format, the
		/// reference nucleotide comes from the base lane and is complemented on the reverse strand.
		/// </summary>
		public Balloon CreateBalloon(HighlightedTransNuc highlightedTransNuc)
		{
			if (!highlightedTransNuc.IsValid)
			{
				return null;
			}
			int pos = highlightedTransNuc.Pos;
			string title = "";
			List<BalloonMessage> messages = new List<BalloonMessage> { new BalloonMessage("POS : " + (pos + 1).ToString("N0"), Brushes.Black) };
			TranslatedSnpModel curSnp = SelectedLane.GetSnpByPos(pos);
			if (curSnp != null)
			{
				if (curSnp.Snp.IsValid)
				{
					messages.Add(new BalloonMessage(" ", Brushes.Black));
					SnpModel snp = curSnp.Snp;
					char? chomoseq = null;
					if (snp.IsOldDiploidFormat)
					{
						chomoseq = BaseSequenceModel.BaseSeqArray.FirstOrDefault(n => n.Pos == pos).Nuc;
						if (!AnnotIsDir)
						{
							chomoseq = Dna.ComplementNuc(chomoseq.Value);
						}
					}
					title = snp.IsIndel ? "Indel" : "SNP";
					if (curSnp.IsPhased)
					{
						title += " (Phased)";
					}
					messages.AddRange(CollapseSnpLane.ListHighlightedAlleles(snp, snp.IsIndel ? SelectedLane.Indels[snp.Pos] : null, true, !AnnotIsDir, chomoseq));
				}
			}
			return BalloonExtensions.CreateMultiLineMessageBalloon(new Point(-20, -20), new MultiLineMessageBalloonDto
			{
				Title = title, 
				Messages = messages, 
				NoShift = true,
				Font = BalloonExtensions.FontMonospace
			}, null);
		}

		/// <summary>
		/// Clips each not-yet-ready tile to the region. Example: region [1000,2000] and tile
		/// [1500,2500] give busy [1500,2000].
		/// </summary>
		private void UpdateBusyRanges(IEnumerable<SnpTrackTile> tiles)
		{
			BusyRanges.Clear();
			var busy = tiles.Where(t => !t.IsReady);
			foreach (var i in busy)
			{
				BusyRanges.Add(new Interval(Math.Max(TranslationRegion.Left, i.NucRange.Left), Math.Min(TranslationRegion.Right, i.NucRange.Right)));
			}
		}

		/// <summary>
		/// Only ready tiles contribute. The indel allele table is built only if some SNP is an
		/// indel, and its keys must be unique across tiles because ToDictionary is used. The base
		/// lane is filled last from SelectedLane.BaseSeqArray, which the loop has just rebuilt.
		/// </summary>
		private void UpdateSnps(IList<SnpTrackTile> tiles)
		{
			foreach (TranslatedSnpLaneModel lane in TranLanes.Values.Where(l => l.LaneId != SnpTranslationForm.BASE_LANE_ID))
			{
				var snps = tiles.Where(t => t.IsReady).Select(t => (SnpTileLane)t.GetLane(lane.LaneId)).Where(l => l != null).Select(l => l.GetSnps(TranslationRegion)).SelectMany(s => s);
				Dictionary<int, ByteString[]> indels = null;
				if (snps.Any(snp => snp.IsIndel))
				{
					indels = tiles.Where(t => t.IsReady).Select(t => (SnpTileLane) t.GetLane(lane.LaneId)).Where(l => l != null).Select(l => l.Indels).SelectMany(s => s).ToDictionary(kv => kv.Key, kv => kv.Value);
				}
				bool limitAtTheEnd;
				IEnumerable<int> possibleSnpPositionsList;
				lane.SetSnps(AlignRefBySelectedLane(tiles, lane, out limitAtTheEnd, out possibleSnpPositionsList), snps, indels, possibleSnpPositionsList, limitAtTheEnd);
			}
			BaseSequenceModel.SetSnps(SelectedLane.BaseSeqArray);
			OnSnpsChanged();
		}

		public void HighlightExonByPos(int pos)
		{
			HighlitedPos = pos;
			OnHighlightedNucChanged();
		}

		public void HighlightExonByPos(HighlightedTransNuc highlightedTransNuc)
		{
			HighlightExonByPos(highlightedTransNuc.Pos);
		}

		/// <summary>
		/// Builds the reference column layout for one lane. The lane's stored allele choice is
		/// taken for each indel at a CDS position, or the highest-dosage allele is picked and
		/// stored. Each chosen allele string longer than one symbol then rewrites the reference at
		/// its position.
		/// </summary>
		private TransNuc[] AlignRefBySelectedLane(IList<SnpTrackTile> tiles, TranslatedSnpLaneModel lane, out bool limitAtTheEnd, out IEnumerable<int> possibleSnpPositionsList)
		{
			TransNuc[] transNucs = GetTranslatedSequence();
			var possibleSnpPositions = transNucs.Select(tn => tn.Pos);
			possibleSnpPositionsList = possibleSnpPositions;
			limitAtTheEnd = false;
			Dictionary<int, ByteString> shortIndelsChosenAlleles = new Dictionary<int, ByteString>();
			var indels = tiles.Where(t => t.IsReady)
											  .Select(t => (SnpTileLane)t.GetLane(lane.LaneId))
											  .Where(l => l != null)
											  .Select(l => l.GetSnps(TranslationRegion))
											  .SelectMany(s => s)
											  .Where(s => s.IsIndel)
											  .Where(s => possibleSnpPositions.Contains(s.Pos));
			if (indels.Any())
			{
				Dictionary<int, ByteString[]> variables = tiles.Where(t => t.IsReady)
														   .Select(t => (SnpTileLane)t.GetLane(lane.LaneId))
														   .Where(l => l != null)
														   .Select(l => l.Indels)
														   .SelectMany(s => s)
														   .ToDictionary(kv => kv.Key, kv => kv.Value);
				foreach (var indel in indels)
				{
					int selectedLaneAlleleIndex;
					// The default choice is written back into SnpsIndexes, so later passes and
					// IsModified see the same allele.
					if (!(lane.SnpsIndexes.Any() && lane.SnpsIndexes.TryGetValue(indel.Pos, out selectedLaneAlleleIndex)))
					{
						selectedLaneAlleleIndex = lane.SnpsIndexes[indel.Pos] = indel.GetHighestDosageAlleleIndex(true);
					}
					// VariablesIndex maps the allele index to an entry in the indel's allele
					// string table. Single-symbol alleles leave the reference unchanged.
					var chosenVariable = variables[indel.Pos][indel.VariablesIndex[selectedLaneAlleleIndex]];
					if (chosenVariable.Length > 1)
					{
						shortIndelsChosenAlleles[indel.Pos] = chosenVariable;
					}
				}
			}
			List<TransNuc> transNucList = new List<TransNuc>();
			// Example: allele "A[CG]" at position 100. 'A' consumes one reference nucleotide, then
			// 'C' and 'G' each add a DELETION_SYMBOL placeholder at position 100, giving three
			// columns for that position. Setting i to startPos - 1 makes the outer loop resume
			// after the consumed nucleotides.
			for (int i = 0; i < transNucs.Length; i++)
			{
				int transPos = transNucs[i].Pos;
				if (shortIndelsChosenAlleles.ContainsKey(transPos) && shortIndelsChosenAlleles[transPos] != null)
				{
					ByteString shortIndel = shortIndelsChosenAlleles[transPos];
					bool insertionFlag = false;
					int startPos = i;
					for (int j = 0; j < shortIndel.Length; j++)
					{
						byte symbol = shortIndel[j];
						if (insertionFlag)
						{
							if (symbol == INSERTION_END_SYMBOL)
							{
								insertionFlag = false;
							}
							else
							{
								transNucList.Add(new TransNuc(transPos, DELETION_SYMBOL, transNucs[startPos].IsOddExon, false, false));
							}
						}
						else
						{
							if (symbol == INSERTION_START_SYMBOL)
							{
								insertionFlag = true;
							}
							else
							{
								if (startPos < transNucs.Length)
								{
									// A consumed reference nucleotide whose genome position lies
									// farther than the allele length from the indel position is
									// skipped rather than emitted.
									if (transNucs[startPos].Pos - transPos <= shortIndel.Length)
									{
										transNucList.Add(new TransNuc(transPos, transNucs[startPos].Nuc, transNucs[startPos].IsOddExon, false, false));
									}
								}
								else
								{
									// The allele runs past the end of the CDS array; the flag is
									// set only for forward-strand annotations.
									limitAtTheEnd = AnnotIsDir;
									break;
								}
								startPos++;
							}
						}
					}
					i = startPos - 1;
				}
				else
				{
					transNucList.Add(transNucs[i]);
				}
			}
			if (AnnotIsDir)
			{
				return transNucList.ToArray();
			}
			// On the reverse strand the columns are emitted in reverse order with each nucleotide
			// complemented.
			TransNuc[] transNucsComplement = new TransNuc[transNucList.Count];
			for (int i = transNucList.Count - 1, j = 0; i >= 0; i--)
			{
				transNucsComplement[j] = new TransNuc(transNucList[i].Pos, Dna.ComplementNuc(transNucList[i].Nuc), transNucList[i].IsOddExon, false, false);
				j++;
			}
			return transNucsComplement;
		}

		/// <summary>
		/// Assigns a genome position to each CDS nucleotide by walking the exons. The walk starts
		/// at the CDS Left and jumps to the next exon's Left (or the CDS Left, if larger) once past
		/// the current exon's Right. Example, forward strand: exons [100,110] and [200,220] with
		/// CDS Left 105 give 105..110, then 200 onward. The exon index parity becomes IsOddExon.
		/// </summary>
		private TransNuc[] GetTranslatedSequence()
		{
			string cdsDna = AnnotIsDir ? CdsDna : Dna.Complement(CdsDna);
			if (string.IsNullOrEmpty(cdsDna))
			{
				return new TransNuc[0];
			}
			
			TransNuc[] transNucs = new TransNuc[cdsDna.Length];
			int exonPos = AnnotIsDir ? 0 : SelectedAnnot.Exons.Count - 1;
			int nucPos = SelectedCdsSpan.Left;
			for (int i = 0; i < cdsDna.Length; )
			{
				if (nucPos > SelectedAnnot.Exons[exonPos].Right)
				{
					if (AnnotIsDir)
					{
						exonPos++;
					}
					else
					{
						exonPos--;
					}
					nucPos = Math.Max(SelectedAnnot.Exons[exonPos].Left, SelectedCdsSpan.Left);
					continue;
				}
				transNucs[i] = new TransNuc(nucPos, cdsDna[i], exonPos % 2 == 0, false, false);
				i++;
				nucPos++;
			}

			return transNucs;
		}

		/// <summary>
		/// A method that is missing from the table, or a null table, counts as not cDNA.
		/// </summary>
		private bool IsCdnaMethod(string method)
		{
			if (CdnaMethods == null)
			{
				return false;
			}
			bool res;
			CdnaMethods.TryGetValue(method, out res);
			return res;
		}

		/// <summary>
		/// Clips each overlapping exon to the CDS span. Example: exon [100,150] and CDS [120,300]
		/// give [120,150]; exons outside the span are dropped.
		/// </summary>
		public List<Interval> MappingExonByCdsSpan()
		{
			List<Interval> res = new List<Interval>();
			var cdsSpan = SelectedCdsSpan;
			foreach (Exon curExon in SelectedAnnot.Exons)
			{
				if (curExon.Right >= cdsSpan.Left && curExon.Left <= cdsSpan.Right)
				{
					var start = Math.Max(curExon.Left, cdsSpan.Left);
					var end = Math.Min(curExon.Right, cdsSpan.Right);
					res.Add(new Interval(start, end));
				}
			}
			return res;
		}

		/// <summary>
		/// Maps both CDS ends into transcript coordinates, and the end is inclusive. Example: start
		/// 10 and end 39 give 30 characters. A negative or inverted mapping gives null.
		/// </summary>
		private string GetSplicedCds(string splicedTranscript)
		{
			if (!SelectedCdsSpan.IsValid)
			{
				return "";
			}
			int start = SelectedAnnot.MapGenomeCoordinateToTranscript(SelectedCdsSpan.Start, GeneCoords.TranscriptPositionRoundMode.ROUND_TO_NEXT_EXON_START);
			int end = SelectedAnnot.MapGenomeCoordinateToTranscript(SelectedCdsSpan.End, GeneCoords.TranscriptPositionRoundMode.ROUND_TO_NEXT_EXON_START);
			if ((start < 0) || (end < 0))
			{
				return null;
			}
			if (start > end)
			{
				return null;
			}
			return splicedTranscript.Substring(start, end - start + 1);
		}

		public void SelectSnp(SnpTranSnpLaneElement panel, int pos)
		{
			SelectedSnpPos = pos;
			PanelWithSelectedSnp = panel;
		}

		/// <summary>
		/// Each display toggle only stores its flag and requests a full redraw.
		/// </summary>
		public void HideSwitchers(bool checkBoxChecked)
		{
			HideUselessSwitcher = checkBoxChecked;
			OnTranslationChanged(true);
		}

		public void HideHomeSnps(bool checkBoxChecked)
		{
			HideUselessSnps = checkBoxChecked;
			OnTranslationChanged(true);
		}

		public void ShowFullNames(bool checkBoxChecked)
		{
			ShowFullSampleNames = checkBoxChecked;
			OnTranslationChanged(true);
		}

		public void HighlightVisiblePhaseSet(bool checkBoxChecked)
		{
			HighlightPhaseSet = checkBoxChecked;
			OnTranslationChanged(true);
		}

		/// <summary>
		/// Writes the highest-dosage allele index back for every SNP of the selected lane, then
		/// recomputes, which clears IsModified.
		/// </summary>
		public void ResetAllSnps()
		{
			var currentSnpsIndices = SelectedLane.SnpsIndexes;
			foreach (var snp in SelectedSnps)
			{
				currentSnpsIndices[snp.Pos] = snp.Snp.GetHighestDosageAlleleIndex(true);
			}
			UpdateSnps();
			OnTranslationChanged(true);
		}

		/// <summary>
		/// Both this event and OffsetChanged are suppressed until RegionSequence is set.
		/// </summary>
		public virtual void OnTranslationChanged(bool fullChanged = false)
		{
			if (RegionSequence == null)
			{
				return;
			}
			if (TranslationChanged != null)
			{
				TranslationChanged(this, new TranslationEventArgs(fullChanged));
			}
		}

		protected virtual void OnOffsetChanged()
		{
			if (RegionSequence == null)
			{
				return;
			}
			if (OffsetChanged != null)
			{
				OffsetChanged(this, EventArgs.Empty);
			}
		}

		protected virtual void OnSnpsChanged()
		{
			if (SnpsChanged != null)
			{
				SnpsChanged(this, EventArgs.Empty);
			}
		}

		protected virtual void OnHighlightedNucChanged()
		{
			if (HighlightedNucChanged != null)
			{
				HighlightedNucChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Produces two FASTA-style records. Protein strings carry one residue every three
		/// characters, so only indices 0, 3, 6 and so on are read, and output stops after the first
		/// '*'. Example: "M..K..*.." gives "MK*".
		/// </summary>
		public string GetProteinString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(">" + SelectedAnnot.Method + " (base translation)");
			for (int i = 0; i < SelectedLane.BaseProtein.Length; i++)
			{
				if (i % 3 == 0)
				{
					char cur = SelectedLane.BaseProtein[i];
					sb.Append(cur);
					if (cur == '*')
					{
						break;
					}
				}				
			}
			sb.AppendLine();
			sb.AppendLine(">" + SelectedLane.Name);
			for (int i = 0; i < SelectedLane.Protein.Length; i++)
			{
				if (i % 3 == 0)
				{
					char cur = SelectedLane.Protein[i];
					sb.Append(cur);
					if (cur == '*')
					{
						break;
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Unsubscribes the handler added in the constructor so the tile provider stops calling
		/// into this model.
		/// </summary>
		public void Dispose()
		{
			TileProvider.AnyTileReady -= tileProvider_AnyTileReady;
		}

		public int GetExonPixelPositionByNucPosition(int nucPos)
		{
			// On the reverse strand pixels are mirrored against the translation width. Example:
			// width 800 and computed pixel 120 give 680.
			return AnnotIsDir ? (int)GeneRendering.ConvertNucPositionToPixel(PixIntervals, nucPos) : translationWidth - (int)GeneRendering.ConvertNucPositionToPixel(PixIntervals, nucPos);
		}
		/// <summary>
		/// Mirrors on the reverse strand, then interpolates linearly inside the pixel interval that
		/// contains the pixel. Example: pixel Left 0 and Length 100 with nucleotide Left 1000 and
		/// Length 200 map pxPos 50 to 1100.
		/// </summary>
		public int GetNucPositionByPixelPosition(int pxPos)
		{		
			var translationRegionStart = TranslationRegion.Start;
			if (!AnnotIsDir)
			{
				pxPos = translationWidth - pxPos;
			}
			var info = PixIntervals.Count;
			for(int i = 0; i < PixIntervals.Count; i ++)
			{
				if (PixIntervals[i].PixelInterval.Left > pxPos)
				{
					info = i;
					break;
				}
				else if(PixIntervals[i].PixelInterval.Right >= pxPos)
				{
					return (int)(PixIntervals[i].NucInterval.Left + PixIntervals[i].NucInterval.Length * ((pxPos - PixIntervals[i].PixelInterval.Left) / (double)PixIntervals[i].PixelInterval.Length));
				}
			}
			// Outside every interval: before the first one, the first interval's ratio
			// extrapolates leftward. After the last one, the last interval's ratio extrapolates
			// rightward. In a gap, the position is interpolated between the previous Right and the
			// next Left.
			if (info == 0)
			{
				double koeff = (double)PixIntervals[info].NucInterval.Length / PixIntervals[info].PixelInterval.Length;
				return PixIntervals[info].NucInterval.Left - (int)((PixIntervals[info].PixelInterval.Left - pxPos) * koeff);
			}
			else if (info == PixIntervals.Count)
			{
				double koeff = (double)PixIntervals[info - 1].NucInterval.Length / PixIntervals[info - 1].PixelInterval.Length;
				return (int)(PixIntervals[info - 1].NucInterval.Right + (pxPos - PixIntervals[info - 1].PixelInterval.Right) * koeff);
			}
			else
			{
				double koeff = (double)(PixIntervals[info].NucInterval.Left - PixIntervals[info - 1].NucInterval.Right) / 
							    (PixIntervals[info].PixelInterval.Left - PixIntervals[info - 1].PixelInterval.Right);
				return (int)((pxPos - PixIntervals[info - 1].PixelInterval.Right) * koeff) + PixIntervals[info - 1].NucInterval.Right;
			}
		}

		public void UpdatePixIntervals(IList<GeneRendering.ExonPixelInterval> exonPixelIntervals, int width)
		{
			PixIntervals = exonPixelIntervals;
			translationWidth = width;
		}

		/// <summary>
		/// Insertion columns share one genome position, so this walks back to the first column with
		/// that position and counts the columns. Example: positions 99,100,100,100,101 with the
		/// coordinate on the third 100 give the first 100's index and a count of 3.
		/// </summary>
		public HighlightedTransNuc GetHighlightedNuc(int transcriptCoord)
		{
			var transNuc = SelectedLane.GetTransNucByTransCoord(transcriptCoord);
			if (!transNuc.IsValid)
			{
				return new HighlightedTransNuc();
			}
			int currentSnpPos = SelectedLane.SeqArray[transcriptCoord].Pos;
			var snpsWithSameRefPos = SelectedLane.SeqArray.Count(s => s.Pos == currentSnpPos);
			int startTransPos = transcriptCoord;
			for (int i = transcriptCoord - 1; i >= 0; i--)
			{
				if (SelectedLane.SeqArray[i].Pos != currentSnpPos)
				{
					break;
				}
				startTransPos--;
			}
			return new HighlightedTransNuc(startTransPos, currentSnpPos, snpsWithSameRefPos);
		}
	}
}
