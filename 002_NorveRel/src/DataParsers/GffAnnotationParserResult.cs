/*
 * Holds the outcome of parsing one GFF parent record and builds its exon and CDS intervals from
 * the parent's child items. GenerateExons first sorts each child list by start and may filter it
 * to the parent's span. It then stitches the UTR and CDS items in genomic order into created
 * exons. Next it splits user-given exon items around the ribosomal frameshift gaps found among
 * those items. Finally it merges both lists and checks them against each other. Each conflict
 * either throws AnnotationException, which makes the annotation invalid and sets ErrorMessage, or,
 * when conflicting lines are ignored, records the line as skipped. Exons and Cds are stored
 * shifted down by one.
 */
using System;
using Qualara.Common.ByteString;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using EvvoLia.Features;
using Qualara.Collections.Generic;
using Qualara.Common;

namespace NorveRel.DataParsers
{
    public class GffAnnotationParserResult
    {
        public string MapName;
        public LightAnnotation Annotation;
        public NameValueCollection Qualifiers;
        public HashSet<GffItem> QualifierItems;
        public int ParentLineIndex;
    }

    public class LightAnnotation
    {
        /// <summary>
        /// When this attribute is on the parent, child items outside the parent's start–end range
        /// are dropped (see FilterDuplicated).
        /// </summary>
        private const string DuplicatedIdQualifier = "MultipartGene";
        /// <summary>
        /// Limit used by IsRibFramPresent for how close the end of one item and the start of the
        /// next may be before they count as a frameshift instead of a conflict.
        /// </summary>
        private const int RIBOSOMAL_FRAMESHIFT_LENGTH = 2;

        private readonly Action<string> warningAction;
        private AbuttingExonsType abuttingExons;
        private bool ignoreConflictingLines;
        public int? CdsMin { get; set; }
        public int? CdsMax { get; set; }
        public bool CdsSpanExist => CdsMin != null && CdsMax != null;
        /// <summary>
        /// Largest exon end, or 0 when there are no exons or Exons is null.
        /// </summary>
        public int ExonMax => Exons?.MaxOrDefault(e => e.End, 0) ?? 0;
        public bool IsValid { get; set; }
        public bool IsEmpty { get; set; }
        /// <summary>
        /// Each gap is stored as (previous end, next start) in the items' own one-based
        /// coordinates, unlike Exons and Cds, which are shifted down by one.
        /// </summary>
        public HashSet<IntLightInterval> RibosomalFrameshift { get; set; }
        public bool Is5UtrTruncated { get; set; }
        public IList<IntLightInterval> Exons { get; set; }
        public IList<IntLightInterval> Cds { get; private set; }
        public StrandType Strand { get; set; }
        public IList<int> SkippedLinesList { get; set; }
        public string ErrorMessage { get; set; }

        public LightAnnotation(AbuttingExonsType abuttingExons, bool ignoreConflictingLines, Action<string> warningAction = null)
        {
            this.abuttingExons = abuttingExons;
            this.ignoreConflictingLines = ignoreConflictingLines;
            this.warningAction = warningAction;
            Exons = new List<IntLightInterval>();
            RibosomalFrameshift = new HashSet<IntLightInterval>();
            Cds = new List<IntLightInterval>();
            IsValid = true;
        }

        /// <summary>
        /// A parent with no children becomes its own CDS when it is a CDS item, and its own exon
        /// otherwise.
        /// </summary>
        public void GenerateExonFromSingleParent(GffItem parentItem)
        {
            if (parentItem.IsCds)
                GenerateExons(new List<GffItem>{parentItem}, new List<GffItem>(), new List<GffItem>(), new List<GffItem>(), parentItem);
            else
                GenerateExons(new List<GffItem>(), new List<GffItem>(), new List<GffItem>(), new List<GffItem> {parentItem}, parentItem);
        }

        public void GenerateExons(IList<GffItem> cdsList, IList<GffItem> utr5List, IList<GffItem> utr3List, IList<GffItem> exonList, GffItem parentItem)
        {
            try
            {
                // These are set first because CheckItemStrand compares every child with Strand,
                // and WarnError appends to SkippedLinesList during the whole build.
                Strand = parentItem.Strand;
                SkippedLinesList = new List<int>();

                // The order matters. PopulateExonList compares each item only with the last stored
                // exon, and ValidateAndUpdateWithExistedExons walks both lists the way a merge
                // does.
                cdsList.Sort((a, b) => a.Start - b.Start);
                utr5List.Sort((a, b) => a.Start - b.Start);
                utr3List.Sort((a, b) => a.Start - b.Start);
                exonList.Sort((a, b) => a.Start - b.Start);

                var filteredCdsList = FilterDuplicated(cdsList, parentItem);
                var filteredUtr5List = FilterDuplicated(utr5List, parentItem);
                var filteredUtr3List = FilterDuplicated(utr3List, parentItem);
                var filteredExonList = FilterDuplicated(exonList, parentItem);

                var resultingExonList = GenerateExonList(filteredCdsList, filteredUtr5List, filteredUtr3List, filteredExonList);
                if (!resultingExonList.Any())
                {
                    IsEmpty = true;
                    throw new AnnotationException("Parent item has no possible exons");
                }
                foreach (var item in resultingExonList)
                {
                    // Shifts one-based GFF coordinates down by one, so 1..300 becomes 0..299.
                    Exons.Add(new IntLightInterval(item.Start - 1, item.End - 1));
                }

                if (Cds.Any())
                {
                    // The span covers every CDS piece still recorded after population, with the
                    // same shifted coordinates.
                    CdsMin = Cds.Min(c => c.Start);
                    CdsMax = Cds.Max(c => c.End);
                    
                    // A nonzero phase on the 5'-most CDS piece means coding does not start at that
                    // piece's first base. On the positive strand that piece is the first by start,
                    // so CdsMin moves right by the phase. Otherwise it is the last piece, so
                    // CdsMax moves left. For example, Offset2 with CdsMin 99 gives 101.
                    if (Strand == StrandType.Positive)
                    {
                        var firstCdsItem = filteredCdsList.FirstOrDefault();
                        switch (firstCdsItem?.Phase)
                        {
                        case FrameMode.Offset1:
                            CdsMin += 1;
                            Is5UtrTruncated = true;
                            break;
                        case FrameMode.Offset2:
                            CdsMin += 2;
                            Is5UtrTruncated = true;
                            break;
                        }
                    }
                    else
                    {
                        var lastCdsItem = filteredCdsList.LastOrDefault();
                        switch (lastCdsItem?.Phase)
                        {
                        case FrameMode.Offset1:
                            CdsMax -= 1;
                            Is5UtrTruncated = true;
                            break;
                        case FrameMode.Offset2:
                            CdsMax -= 2;
                            Is5UtrTruncated = true;
                            break;
                        }
                    }
                }
                else
                {
                    CdsMax = CdsMin = null;
                }
            }
            catch (AnnotationException e)
            {
                // Catches only AnnotationException, which comes from WarnError when conflicts are
                // not ignored or from the empty result above. The exception does not propagate;
                // the annotation is marked invalid and the message cites the parent's line.
                ErrorMessage = "Inconsistent records: " + e.Message +
                    $" (parent item: {parentItem.Type} with {Strand.ToString().ToLower()} strand at line: {parentItem.LineIndexAttr})";
                IsValid = false;
            }
        }

        private IList<GffItem> FilterDuplicated(IList<GffItem> gffItems, GffItem parentItem)
        {
            // Without this attribute the list is returned as is. With it, only items overlapping
            // the parent's range are kept: a parent at 100..500 keeps 450..600 but drops 600..700.
            if (!parentItem.ContainsAttribute((PosLenLink)DuplicatedIdQualifier))
                return gffItems;
            var filteredGffItems = new List<GffItem>();
            foreach (var item in gffItems)
            {
                if (item.End >= parentItem.Start && item.Start <= parentItem.End)
                    filteredGffItems.Add(item);
            }
            return filteredGffItems;
        }


        private IList<GffItem> GenerateExonList(IList<GffItem> cdsList, IList<GffItem> utr5List, IList<GffItem> utr3List, IList<GffItem> exonList)
        {
            var createdExonList = new List<GffItem>();
            // Lists are added in coordinate order. On the negative strand the order is UTR3, CDS,
            // UTR5; otherwise it is UTR5, CDS, UTR3.
            PopulateExonList(createdExonList, Strand == StrandType.Negative ? utr3List : utr5List);
            PopulateExonList(createdExonList, cdsList, true);
            PopulateExonList(createdExonList, Strand == StrandType.Negative ? utr5List : utr3List);

            var existedExonList = new List<GffItem>();
            PopulateExonList(existedExonList, exonList);
            existedExonList = SplitExistedExonsIfNeeded(createdExonList, existedExonList);
            // Created exons may widen or slot between exon items only when the record has no UTR
            // items at all.
            return ValidateAndUpdateWithExistedExons(createdExonList, existedExonList,
                !(utr5List.Any() || utr3List.Any()));
        }
        
        private void PopulateExonList(IList<GffItem> exons, IList<GffItem> gffItems, bool isCdsList = false)
        {
            for (int i = 0; i < gffItems.Count; i++)
            {
                var gffItem = gffItems[i];
                if (!CheckItemStrand(gffItem))
                    continue;

                // The CDS interval is recorded before the overlap checks run. If WarnError later
                // skips this item, RemoveCdsItem takes the interval out again.
                if (isCdsList)
                    AddCdsItem(gffItem);
                if (exons.Any())
                {
                    var previousGffItem = exons.Last();
                    // Only the first item of a list can merge into an abutting exon left by the
                    // previous list. This joins a UTR to the adjoining CDS: UTR 1..99 followed by
                    // CDS 100..300 becomes one exon 1..300.
                    if (i == 0 && Contact(previousGffItem, gffItem))
                    {
                        ExpandExonByGffItem(previousGffItem, gffItem);
                        continue;
                    }

                    // Each list is sorted, so this fires for equal starts within one list, or for
                    // a later list that starts no later than the exon already placed.
                    if (previousGffItem.Start >= gffItem.Start)
                        WarnError(gffItem, isCdsList, $"(items overlap) in line[{gffItem.LineIndexAttr}] and line[{previousGffItem.LineIndexAttr}]");

                    // A frameshift gap is recorded and the item is still added as its own exon.
                    // For abutting items, Error reports the item, Merge widens the previous exon,
                    // and any other setting keeps the item as a separate exon.
                    if (IsRibFramPresent(previousGffItem, gffItem))
                        RibosomalFrameshift.Add(new IntLightInterval(previousGffItem.End, gffItem.Start));
                    else if (IsAbuttingPresent(previousGffItem, gffItem))
                    {
                        switch (abuttingExons)
                        {
                        case AbuttingExonsType.Error:
                            WarnError(gffItem, isCdsList, $"(items overlap or contact (abut)) in line[{gffItem.LineIndexAttr}] and line[{previousGffItem.LineIndexAttr}]");
                            continue;
                        case AbuttingExonsType.Merge:
                            ExpandExonByGffItem(previousGffItem, gffItem);
                            continue;
                        }
                    }
                    else if (Intersect(previousGffItem, gffItem))
                        WarnError(gffItem, isCdsList, $"(items overlap) in line[{gffItem.LineIndexAttr}] and line[{previousGffItem.LineIndexAttr}]");
                }
                exons.Add(gffItem.Copy());
            }
        }

        // use ribosomal frameshift mapped exons provided from CDS items to split user provided exons
        private List<GffItem> SplitExistedExonsIfNeeded(IList<GffItem> createdExons, List<GffItem> existedExons)
        {
            if (createdExons.Count == 0 || existedExons.Count == 0 || RibosomalFrameshift.Count == 0)
                return existedExons;
            
            var filteredExons = new List<GffItem>();

            for (int i = 0; i < existedExons.Count; i++)
            {
                var existedExon = existedExons[i];
                var interval = new Interval(existedExon.Start, existedExon.End);

                var exonNeedToSplit = false;
                foreach (var ribFrameshift in RibosomalFrameshift)
                {
                    // The exon needs splitting only when both ends of some frameshift gap fall
                    // inside it.
                    if (interval.Contains(ribFrameshift.Start) && interval.Contains(ribFrameshift.End))
                    {
                        exonNeedToSplit = true;
                        break;
                    }
                }

                if (!exonNeedToSplit)
                {
                    filteredExons.Add(existedExon);
                }
                else
                {
                    // Each containing gap is taken away from every piece made so far with
                    // Interval.Minus. That way, several gaps in one exon all carve it up.
                    var splitIntervals = new HashSet<Interval> {interval};
                    foreach (var ribFrameshift in RibosomalFrameshift)
                    {
                        if (interval.Contains(ribFrameshift.Start) && interval.Contains(ribFrameshift.End))
                        {
                            var newSplitIntervals = new HashSet<Interval>();
                            foreach (var splitInterval in splitIntervals)
                            {
                                newSplitIntervals.AddRange(splitInterval.Minus(
                                    new Interval(ribFrameshift.Start, ribFrameshift.End)));
                            }
                            splitIntervals = newSplitIntervals;
                        }
                    }
                    foreach (var splitInterval in splitIntervals)
                    {
                        // Each piece is a copy of the original exon item carrying the piece's
                        // bounds.
                        var newExon = existedExon.Copy();
                        newExon.Start = splitInterval.Start;
                        newExon.End = splitInterval.End;
                        filteredExons.Add(newExon);
                    }
                }
            }
            return filteredExons;
        }

        private IList<GffItem> ValidateAndUpdateWithExistedExons(IList<GffItem> createdExons, IList<GffItem> existedExons, bool exonCanExpandItem)
        {
            // When either side is empty, the other side is returned without the ValidateExons pass
            // at the end.
            if (!createdExons.Any())
                return existedExons;
            if (!existedExons.Any())
                return createdExons;

            var result = new List<GffItem>();
            var i = 0; // createdExons
            var j = 0; // existedExons
            // Two-pointer walk over both start-sorted lists. Every branch appends at least one
            // item and advances at least one index, so the loop always ends.
            while (i < createdExons.Count || j < existedExons.Count)
            {
                var createdExon = i < createdExons.Count ? createdExons[i] : null;
                var existedExon = j < existedExons.Count ? existedExons[j] : null;
                if (createdExon == null)
                {
                    result.Add(existedExon);
                    j++;
                    continue;
                }
                
                if (existedExon == null)
                {
                    result.Add(createdExon);
                    i++;
                    continue;
                }

                if (Equals(createdExon, existedExon))
                {
                    result.Add(existedExon);
                    i++;
                    j++;
                    continue;
                }

                // A created exon lies inside an exon item, and the exon item is kept in both
                // cases. When widening is allowed and the created exon is first or last,
                // ExpandExonByGffItem runs; since the created exon is already inside, only
                // LineIndexAttr changes. Otherwise the created exon counts as an overlap conflict.
                if (Contains(existedExon, createdExon))
                {
                    if (exonCanExpandItem && (i == 0 || i == createdExons.Count - 1))
                        ExpandExonByGffItem(existedExon, createdExon);
                    else
                        WarnError(createdExon, false, $"(items overlap) in line[{createdExon.LineIndexAttr}] and line[{existedExon.LineIndexAttr}]");
                    result.Add(existedExon);
                    i++;
                    j++;
                    continue;
                }

                // Items separated by a frameshift gap are both kept, with the created exon first.
                if (IsRibFramPresent(createdExon, existedExon))
                {
                    result.Add(createdExon);
                    result.Add(existedExon);
                    i++;
                    j++;
                    continue;
                }

                // Any other overlap keeps the exon item and reports the created exon.
                if (Intersect(createdExon, existedExon))
                {
                    WarnError(createdExon, false, $"(items overlap) in line[{createdExon.LineIndexAttr}] and line[{existedExon.LineIndexAttr}]");
                    result.Add(existedExon);
                    i++;
                    j++;
                    continue;
                }

                if (Contact(createdExon, existedExon))
                {
                    WarnError(createdExon, false, $"(items contact (abut)) in line[{createdExon.LineIndexAttr}] and line[{existedExon.LineIndexAttr}]");
                    result.Add(existedExon);
                    i++;
                    j++;
                    continue;
                }

                // Here the two neither overlap nor touch. The one lying earlier is emitted and
                // only its index advances: created 10..50 against exon 100..200 emits the created
                // exon first.
                if (exonCanExpandItem)
                {
                    if (createdExon.Start < existedExon.End)
                    {
                        result.Add(createdExon);
                        i++;
                        continue;
                    }
                    else
                    {
                        result.Add(existedExon);
                        j++;
                        continue;
                    }
                }
                
                // With UTRs present, a created exon at an unmatched position is a mismatch. Only
                // the exon item is added, and both indexes advance.
                WarnError(createdExon, false, $"(items mismatch) (check line[{createdExon.LineIndexAttr}] or line[{existedExon.LineIndexAttr}])");
                result.Add(existedExon);
                i++;
                j++;
            }
            // ValidateExons returns a filtered list, which is what is returned here.
            return ValidateExons(result);
        }

        private void ExpandExonByGffItem(GffItem exon, GffItem gffItem)
        {
            // Widens the exon to cover both items and points its line reference at the absorbed
            // item, so later messages cite that line.
            exon.Start = Math.Min(exon.Start, gffItem.Start);
            exon.End = Math.Max(exon.End, gffItem.End);
            exon.LineIndexAttr = gffItem.LineIndex.ToString();
        }

        
        private void WarnError(GffItem gffItem, bool removeCdsItem, string errorMessage)
        {
            // When conflicts are ignored, the item's line is logged as skipped, and a CDS item
            // also loses its recorded interval. Whether the item itself is then kept depends on
            // the caller. Otherwise the exception ends GenerateExons, which turns it into
            // ErrorMessage.
            if (ignoreConflictingLines)
            {
                SkippedLinesList.Add(gffItem.LineIndex);
                warningAction?.Invoke($"    Skipping line: {gffItem.LineIndex}.");
                if (removeCdsItem)
                    RemoveCdsItem(gffItem);
            }
            else
                throw new AnnotationException(errorMessage);
        }
        
        private IList<GffItem> ValidateExons(IList<GffItem> exons)
        {
            if (exons.Count <= 1)
                return exons;

            var newExons = new List<GffItem>();
            var previousExon = exons[0];
            newExons.Add(previousExon);
            for (int i = 1; i < exons.Count; i++)
            {
                var gffItem = exons[i];
                // Each item is checked against the last exon kept, not the previous raw item.
                // Overlapping items are reported and left out.
                if (Intersect(previousExon, gffItem))
                {
                    WarnError(gffItem, false, $"(items overlap) (check lines[{previousExon.LineIndexAttr} and {gffItem.LineIndexAttr}]");
                    continue;
                }
                if (Contact(previousExon, gffItem) && !IsAbuttingPresent(previousExon, gffItem))
                {
                    WarnError(gffItem, false, $"(items located very close) (check lines[{previousExon.LineIndexAttr} and {gffItem.LineIndexAttr}]");
                    continue;
                }
                newExons.Add(gffItem);
                previousExon = gffItem;
            }
            return newExons;
        }

        private void AddCdsItem(GffItem cds)
        {
            // Stored shifted down by one, the same way as Exons.
            var start = cds.Start - 1;
            var end = cds.End - 1;
            Cds.Add(new IntLightInterval(start, end));
        }

        private void RemoveCdsItem(GffItem cds)
        {
            // Rebuilds the interval exactly as AddCdsItem does, because List.Remove finds entries
            // through Equals.
            Cds.Remove(new IntLightInterval(cds.Start - 1, cds.End - 1));
        }

        private bool CheckItemStrand(GffItem gffItem)
        {
            // Reversed coordinates, or a strand that differs from the parent's, make the item
            // unusable. The method returns false when conflicts are ignored; otherwise WarnError
            // throws first.
            if (gffItem.Start > gffItem.End)
            {
                WarnError(gffItem, false, $"item {gffItem.Type} (line: {gffItem.LineIndexAttr}) has no valid start / end.");
                return false;
            }
            
            if (gffItem.Strand != Strand)
            {
                WarnError(gffItem, false, $"parent item and item {gffItem.Type} (line: {gffItem.LineIndexAttr}) have different strand");
                return false;
            }

            return true;
        }

        private bool Equals(GffItem gffItem1, GffItem gffItem2)
        {
            return gffItem1.Start == gffItem2.Start && gffItem1.End == gffItem2.End;
        }

        private bool Intersect(GffItem gffItem1, GffItem gffItem2)
        {
            // Frameshift and abutting cases are excluded. So 1..100 and 99..200 do not intersect,
            // while 1..100 and 90..200 do.
            return gffItem1.Start <= gffItem2.End && gffItem2.Start <= gffItem1.End
                && !IsRibFramPresent(gffItem1, gffItem2) && !IsAbuttingPresent(gffItem1, gffItem2);
        }

        private bool Contact(GffItem gffItem1, GffItem gffItem2)
        {
            return IsAbuttingPresent(gffItem1, gffItem2);
        }
        

        private bool Contains(GffItem exon, GffItem gffItem)
        {
            // The exon's bounds are put in order in case its start exceeds its end. The item must
            // then lie wholly inside them.
            int iStart = Math.Min(exon.Start, exon.End);
            int iEnd = Math.Max(exon.Start, exon.End);
            return iStart <= gffItem.Start && iStart <= gffItem.End && gffItem.Start <= iEnd && gffItem.End <= iEnd;
        }

        private bool IsRibFramPresent(GffItem gffItem1, GffItem gffItem2)
        {
            // Takes the smaller end minus the larger start, in either direction. 1..100 and
            // 99..200 give |100 - 99| = 1, a frameshift. 1..100 and 102..200 give |100 - 102| = 2,
            // also a frameshift. 1..100 and 101..200 abut and are excluded.
            return Math.Abs(Math.Min(gffItem1.End, gffItem2.End) - Math.Max(gffItem1.Start, gffItem2.Start)) <= RIBOSOMAL_FRAMESHIFT_LENGTH
                && !IsAbuttingPresent(gffItem1, gffItem2);
        }

        private bool IsAbuttingPresent(GffItem gffItem1, GffItem gffItem2)
        {
            // True when one item starts exactly one past the other's end, in either order: 1..100
            // and 101..200.
            return gffItem2.Start == gffItem1.End+1 || gffItem1.Start == gffItem2.End+1;
        }

        public void ReorderExons()
        {
            // Takes a snapshot first, because AssignExons replaces the Exons list.
            var interLightIntervals = Exons.ToArray();
            AssignExons(interLightIntervals);
        }

        public void AssignExons(ICollection<IntLightInterval> exonList)
        {
            if (exonList.Count == 0)
                return;

            // Builds new intervals sorted by Left, ascending on the positive strand and descending
            // on any other. An empty input returns early and leaves Exons unchanged.
            Exons =
            (
                from iv in exonList
                select new IntLightInterval(iv.Start, iv.End)
                into exon
                orderby (Strand == StrandType.Positive ? e => e.Left : (Func<IntLightInterval, int>) (e => -e.Left))(exon)
                select exon
            ).ToList();
        }
    }
}
