/*
 * Reads a GFF or GTF stream block by block and turns it into GffAnnotationParserResult records,
 * each holding one LightAnnotation plus its qualifiers. Parse drops blocks whose map name is
 * absent from MapDict and looks up the map length in MapRegions. It then either emits every item
 * of the configured ItemTypes on its own, or finds parent items and builds their exons through
 * CreateAnnotation. CreateAnnotation also adds child items to the qualifier set, so ReadQualifiers
 * runs after it. Invalid parents are warned about, recorded in ErrorGeneLineNumberList, or abort
 * parsing, depending on SkipInconsistentRecords and TestMode. Add holds back results for a new map
 * until the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using EvvoLia.Features;
using Qualara.Db;
using Qualara.BrowserExtensibleData;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Exceptions;
using log4net;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.DataParsers
{
  /// <summary>Parses GFF and GTF files</summary>
  public class AnnotParser : BackgroundStreamParser<GffAnnotationParserResult>
  {
    /// <summary>
    /// Warning action used by LightAnnotation to parse 
    /// </summary>
    public Action<string> WarningAction { get; }

    /// <summary>
    /// Set to true to report warnings and stop parsing instead of raising exceptions
    /// </summary>
    public bool TestMode { get; }

    /// <summary>
    /// Sorted list of qualifiers to be parsed
    /// </summary>
    public IList<GffQualifierName> AnnotationQualifiers { get; }

    /// <summary>
    /// Qualifier types to be read
    /// </summary>
    public string[] QualifierTypes { get; }

    /// <summary>
    /// Specifies the type of the file
    /// </summary>
    public bool IsGtfFormat { get; }

    /// <summary>
    /// Types of items to be read as exons and attributed as qualifiers and displayed on tracks
    /// </summary>
    public string[] ItemTypes { get; }

    /// <summary>
    /// Parent types for which a single record should be read (e.g. ncrna)
    /// </summary>
    public string[] ParentTypes { get; }

    /// <summary>
    /// Parent types for which a single record will only be displayed when zoomed in (e.g. transposable_element)
    /// </summary>
    public string[] MaskedParentTypes { get; }

    /// <summary>
    /// Indicates if parser should ignore inconsistent records, continue processing or throw
    /// </summary>
    public SkipType SkipInconsistentRecords { get; }

    /// <summary>
    /// Indicate how to treat two neighboring exons with no strand
    /// </summary>
    public AbuttingExonsType AbuttingExons { get; }

    /// <summary>
    /// Gets the dictionary containing Map names and GenomeDnaIds from MapTable
    /// </summary>
    public IDictionary<string, MapDetails> MapDict { get; }

    /// <summary>
    /// Gets the list of Parent gene line number in case of an error
    /// </summary>
    public List<int> ErrorGeneLineNumberList { get; private set; }
    /// <summary>
    /// Gets the list of all skipped line number of annotation
    /// </summary>
    public List<int> TotalSkippedLinesList { get; private set; }

    /// <summary>
    /// Gets the set of map names that were not found in the map dictionary
    /// </summary>
    public HashSet<string> UnknownMaps { get; set; }

    /// <summary>
    /// Gets mapId and other MapRegion information
    /// </summary>
    public IDictionary<NumId, MapRegion> MapRegions { get; }

    /// <summary>Initializes a new instance</summary>
    /// <param name="stream">The input stream</param>
    /// <param name="column2">A set of Column2 value to be read</param>
    public AnnotParser(Stream stream, Action<string> warningAction, bool testMode, SkipType skipInconsistentRecords, AbuttingExonsType abuttingExons, bool isGtfFormat, string[] itemTypes, string[] qualifierTypes, IList<GffQualifierName> annotationQualifiers, string[] parentTypes, string[] maskedParentTypes, string[] column2, IDictionary<string, MapDetails> mapsDetails, HashSet<string> unknownMaps1, IDictionary<NumId, MapRegion> mapRegions)
      : base(stream)
    {
      // Arguments are stored unchecked. A null MapDict disables map filtering, and a null
      // MapRegions leaves the map length at -1. Null QualifierTypes or ParentTypes count as empty,
      // and null ItemTypes gets defaults in CreateAnnotation.
      WarningAction = warningAction;
      TestMode = testMode;
      SkipInconsistentRecords = skipInconsistentRecords;
      AbuttingExons = abuttingExons;
      IsGtfFormat = isGtfFormat;
      ItemTypes = itemTypes;
      QualifierTypes = qualifierTypes;
      AnnotationQualifiers = annotationQualifiers;
      ParentTypes = parentTypes;
      MaskedParentTypes = maskedParentTypes;
      Column2 = column2;
      MapDict = mapsDetails;
      UnknownMaps = unknownMaps1;
      MapRegions = mapRegions;
    }

    ///<summary> Set of Column2 values to be read</summary> 
    public string[] Column2;
    /// <summary>
    /// Keys written into the qualifier collection of a result when the annotation reports skipped
    /// lines or a ribosomal frameshift.
    /// </summary>
    private const string IncompleteGffRecordQualifier = "IncompleteGffRecord";
    private const string RibosomalFrameshiftQualifier = "RibosomalFrameshift";
    ///<summary> Id for truncated</summary> 
    public const string TruncatedQualifier = "Truncated";
    ///<summary> Id for duplication</summary> 
    public const string DuplicatedIdQualifier = "MultipartGene";
    ///<summary> Splits multiple values</summary> 
    public const string QUALIFIER_MULTI_VALUE_SEPARATOR = ";";
    /// <summary>
    /// Map name of the last result passed to Add. It starts null, so the first result is treated as
    /// a map change.
    /// </summary>
    private string prevMapName;
    /// <summary>
    /// Runs lazily as an iterator, so the two line-number lists are only reset once enumeration
    /// starts.
    /// </summary>
    protected override IEnumerable<GffAnnotationParserResult> Parse()
    {
      var testMode = TestMode;
      var hasParentTypes = ParentTypes != null && ParentTypes.Length != 0;
      // Parent type names are converted to PosLenLink once, so the Contains test at 221 compares
      // values of the item type directly.
      var parentTypes = hasParentTypes ? ParentTypes.Select(x => new PosLenLink(x)).ToArray() : new PosLenLink[0];

      // A null QualifierTypes becomes an empty array, so each later Contains test is plainly false
      // rather than null.
      var trackQualifierTypes = QualifierTypes == null ? new PosLenLink[0] : QualifierTypes.Select(x => new PosLenLink(x)).ToArray();
      var trackAnnotationQualifiers = AnnotationQualifiers;
      var trackItemTypes = ItemTypes;
      var trackParentTypes = MaskedParentTypes;
      var lineColumn2 = Column2;

      this.ErrorGeneLineNumberList = new List<int>();
      this.TotalSkippedLinesList = new List<int>();
      using (var reader = new GffReader(stream, false))
      {
        reader.MarkDuplicatedRootItems = true;
        var stopParsing = false;
        reader.IsGtfFormat = IsGtfFormat;
        reader.ReadHeader();
        // The first item of each block is used as its root: it supplies the map name, the type
        // tested against QualifierTypes, and the strand checked in CreateAnnotation.
        foreach (var block in reader.ReadBlocks(trackParentTypes, lineColumn2))
        {
          // The break at 265 only leaves the parent loop, so this check is what ends the block
          // loop after a test-mode failure.
          if (stopParsing)
          {
            break;
          }

          var firstItem = block.First();

          var mapName = firstItem.MapName;
          var parentType = firstItem.Type;

          // When MapDict is given, blocks on unlisted maps are skipped whole and their name is
          // recorded. When MapDict is null, every block is kept.
          if (MapDict != null && !MapDict.ContainsKey((string)mapName))
          {
            UnknownMaps?.Add((string)mapName);
            continue;
          }

          NumId mapId = NumId.INVALID_ID;
          if (MapDict != null)
          {
            mapId = MapDict[(string)mapName].GenomeDnaId ?? NumId.INVALID_ID;
          }

          var mapRegions = MapRegions;
          MapRegion mapRegion;
          // Stays -1 when no region is found. Then the `End < mapLength` test in CreateAnnotation
          // is never true, and only a parent starting after position 1 triggers the span check.
          int mapLength = -1;
          if (mapRegions != null && mapRegions.TryGetValue(mapId, out mapRegion))
          {
            mapLength = mapRegion.Length;
          }
          // Item-type mode applies when no parent types are set but item types are. Each matching
          // item becomes its own annotation, built by GenerateExonFromSingleParent from that item
          // alone, and its validity is not examined.
          if (!hasParentTypes && trackItemTypes != null && trackItemTypes.Length != 0)
          {
            foreach (var type in trackItemTypes)
            {
              // A type listed twice in ItemTypes yields its items twice.
              foreach (var parentItem in block.Where(g => g.Type == (PosLenLink)type))
              {
                var qualifierItems = new HashSet<GffItem>();
                if (trackQualifierTypes?.Contains(parentType) == true)
                {
                  qualifierItems.Add(firstItem);
                }
                if (trackQualifierTypes?.Contains(parentItem.Type) == true)
                {
                  qualifierItems.Add(parentItem);
                }
                // With AnnotationQualifiers only the configured qualifiers are read; without it
                // every attribute of the qualifier items is copied.
                var trackQualifiers = trackAnnotationQualifiers != null
                  ? ReadQualifiers(qualifierItems, trackAnnotationQualifiers)
                  : ReadQualifiers(qualifierItems);
                var singleParentAnnotation = new LightAnnotation(AbuttingExons, SkipInconsistentRecords == SkipType.SkipLine, null);
                singleParentAnnotation.GenerateExonFromSingleParent(parentItem);
                yield return new GffAnnotationParserResult()
                {
                  MapName = (string)mapName,
                  Annotation = singleParentAnnotation,
                  Qualifiers = trackQualifiers,
                  QualifierItems = qualifierItems,
                  ParentLineIndex = parentItem.LineIndex,
                };
              }
            }

            // Move on to the next block; the parent-based processing below is not used in this
            // mode.
            continue;
          }

          IEnumerable<GffItem> parentItems;
          if (hasParentTypes)
          {
            // With parent types set, every item of those types is a parent, whether or not it has
            // children.
            parentItems = block.Where(x => parentTypes.Contains(x.Type));
          }
          else
          {
            // Otherwise parents are the items whose Id is named in the Parents of some CDS or
            // exon. For example, exons and a CDS with Parent=t1 make only the item with Id t1 a
            // parent, not its gene.
            var parentIds = new HashSet<PosLenLink>();
            foreach (var item in block)
            {
              if (item.IsCds || item.IsExon)
              {
                parentIds.AddRange(item.Parents);
              }
            }
            parentItems = block.Where(x => parentIds.Any(pid => pid.Equals(x.Id)));
          }

          foreach (var parentItem in parentItems)
          {
            var qualifierItems = new HashSet<GffItem>();

            if (trackQualifierTypes?.Contains(parentType) == true)
            {
              qualifierItems.Add(firstItem);
            }

            if (trackQualifierTypes?.Contains(parentItem.Type) == true)
            {
              qualifierItems.Add(parentItem);
            }

            LightAnnotation annotation = CreateAnnotation(block, trackQualifierTypes, trackItemTypes, parentItem, qualifierItems, mapLength);
            // An empty parent is only warned about. Any other failure throws unless SkipMRNA is
            // chosen, or in test mode warns and stops parsing. Under SkipMRNA the parent is
            // skipped and its line is recorded.
            if (!annotation.IsValid)
            {
              if (annotation.IsEmpty)
              {
                this.WarningAction(annotation.ErrorMessage);
                continue;
              }
              if (SkipInconsistentRecords != SkipType.SkipMRNA)
              {
                if (testMode)
                {
                  this.WarningAction("    Failed to add annotation: " + annotation.ErrorMessage);
                  // stop parsing the remaining blocks
                  stopParsing = true;
                  break;
                }
                else
                {
                  throw new QualaraException(annotation.ErrorMessage);
                }

              }
              this.WarningAction("    Skipping: " + annotation.ErrorMessage);
              ErrorGeneLineNumberList.Add(parentItem.LineIndex);
              continue;
            }

            // Qualifiers are read only now because CreateAnnotation may have added CDS or exon
            // items to qualifierItems.
            var qualifiers = trackAnnotationQualifiers != null
              ? ReadQualifiers(qualifierItems, trackAnnotationQualifiers)
              : ReadQualifiers(qualifierItems);
            var mrnaLines = annotation.SkippedLinesList;
            if (mrnaLines != null && mrnaLines.Any())
            {
              TotalSkippedLinesList.AddRange(mrnaLines);
              qualifiers[IncompleteGffRecordQualifier] = $"warning: skipped conflicting line #{string.Join(", ", mrnaLines)} of GFF file.";
            }

            if (annotation.RibosomalFrameshift.Any())
            {
              // Frameshifts (100,101) and (200,201) give " 100-101, 200-201", so the qualifier
              // reads "Ribosomal frameshift occurs at positions: 100-101, 200-201."
              var str = string.Join(",", annotation.RibosomalFrameshift.Select(f => $" {f.Left}-{f.Right}"));
              qualifiers[RibosomalFrameshiftQualifier] = $"Ribosomal frameshift occurs at positions:{str}.";
            }

            if (annotation.Is5UtrTruncated)
            {
              qualifiers[TruncatedQualifier] = "5' truncated";
            }

            PosLenLink result = default(PosLenLink);
            // The parent's own MultipartGene attribute value is passed on as a qualifier under the
            // same key.
            if (parentItem.TryGetAttribute((PosLenLink)DuplicatedIdQualifier, out result, true))
            {
              qualifiers[DuplicatedIdQualifier] = (string)result;
            }

            yield return new GffAnnotationParserResult()
            {
              MapName = (string)mapName,
              Annotation = annotation,
              Qualifiers = qualifiers,
              QualifierItems = qualifierItems,
              ParentLineIndex = parentItem.LineIndex,
            };
          }
        }
      }
    }

    /// <summary>
    /// Returns an annotation whose IsValid and ErrorMessage report the first failing check: strand
    /// mismatch, no children, span mismatch, or a failure from exon generation. IsEmpty marks the
    /// two no-children cases, which Parse only warns about. Adds CDS or exon items to
    /// qualifierItems as a side effect.
    /// </summary>
    private LightAnnotation CreateAnnotation(IEnumerable<GffItem> block, PosLenLink[] qualifierTypes, string[] itemTypes, GffItem parentItem, HashSet<GffItem> qualifierItems, int mapLength)
    {
      var annotation = new LightAnnotation(AbuttingExons, SkipInconsistentRecords == SkipType.SkipLine, null);
      // The strand check only applies when the block root is positive or negative; a root with any
      // other strand accepts any parent strand.
      var firstItem = block.First();

      // first, check the consistency of the block
      if ((firstItem.Strand != parentItem.Strand) &&
          ((firstItem.Strand == StrandType.Positive) || (firstItem.Strand == StrandType.Negative)))
      {
        annotation.ErrorMessage = $"{parentItem.Type} (line: {parentItem.LineIndex}) and {firstItem.Type} (line: {firstItem.LineIndex}) have different strands.";
        annotation.IsValid = false;
        return annotation;
      }

      // Only direct children count. A gene whose exons hang under an mRNA gets just the mRNA here,
      // and then fails the exon or CDS check at 375 as empty.
      var items = block.Where(x => x.Parents.Contains(parentItem.Id)).ToList();

      // L12943 is an example where an mRNA entry doesn't have exons, only CDS entries
      if (!items.Any())
      {
        annotation.IsEmpty = true;
        annotation.IsValid = false;
        annotation.ErrorMessage = $"Skipping parent item '{parentItem.Type}' (line: {parentItem.LineIndex}) with no child elements";
        return annotation;
      }

      // Each test below treats "exon" and "SO:0000147" alike, and "CDS" and "SO:0000316" alike.
      if (itemTypes == null)
      {
        itemTypes = new[] { "exon", "CDS", "SO:0000147", "SO:0000316" };
      }

      // When the parent's own type is an item type, the parent itself is turned into the exons;
      // children only had to exist.
      if (itemTypes.Contains((string)parentItem.Type))
      {

        if (qualifierTypes != null && qualifierTypes.Contains((PosLenLink)(string)parentItem.Type))
        {
          qualifierItems.Add(parentItem);
        }

        var parentAnnotation = new LightAnnotation(AbuttingExons, SkipInconsistentRecords == SkipType.SkipLine, WarningAction);
        parentAnnotation.GenerateExonFromSingleParent(parentItem);

        annotation.SkippedLinesList = parentAnnotation.SkippedLinesList;
        annotation.IsValid = parentAnnotation.IsValid;
        annotation.ErrorMessage = parentAnnotation.ErrorMessage;
        annotation.Strand = parentAnnotation.Strand;
        if (annotation.IsValid)
        {
          AddItemsToAnnotation(annotation, parentAnnotation.Exons);
        }
        return annotation;
      }

      var cds = items.Where(x => x.IsCds).ToList();
      var exons = items.Where(x => x.IsExon).ToList();
      var five_prime_utr = items.Where(x => x.Is5Utr).ToList();
      var three_prime_utr = items.Where(x => x.Is3Utr).ToList();

      if (!cds.Any() && !exons.Any())
      {
        annotation.IsValid = false;
        annotation.IsEmpty = true;
        annotation.ErrorMessage = $"Skipping parent item '{parentItem.Type}' (line: {parentItem.LineIndex}) with no child records of type 'exon' or 'CDS'";
        return annotation;
      }

      // Bounds become 0-based by subtracting 1, and a missing kind gets MaxValue or MinValue so it
      // never wins the min or max below.
      var minCds = cds.Any() ? cds.Min(e => e.Start) - 1 : int.MaxValue;
      var maxCds = cds.Any() ? cds.Max(e => e.End) - 1 : int.MinValue;
      var min5Utr = five_prime_utr.Any() ? five_prime_utr.Min(e => e.Start) - 1 : int.MaxValue;
      var max5Utr = five_prime_utr.Any() ? five_prime_utr.Max(e => e.End) - 1 : int.MinValue;
      var min3Utr = three_prime_utr.Any() ? three_prime_utr.Min(e => e.Start) - 1 : int.MaxValue;
      var max3Utr = three_prime_utr.Any() ? three_prime_utr.Max(e => e.End) - 1 : int.MinValue;
      var minExon = exons.Any() ? exons.Min(e => e.Start) - 1 : int.MaxValue;
      var maxExon = exons.Any() ? exons.Max(e => e.End) - 1 : int.MinValue;

      // we check about the presence of DuplicatedIdQualifier
      // in-order to avoid these type of records e.g. L12692, AGAP008597-B, P61334, dukkha
      if (!parentItem.ContainsAttribute((PosLenLink)DuplicatedIdQualifier))
      {

        // The parent item represents the whole gene, so it has to coincide with the maximum boundaries of the child items
        if (parentItem.Start > 1 || parentItem.End < mapLength)
        {
          // Skipped for MultipartGene parents and for a parent that spans the whole map. For
          // example, CDS 11..50 and exon 1..60 give start 0 and end 59, which matches a parent at
          // 1..60.
          var start = Math.Min(Math.Min(minCds, min5Utr), Math.Min(min3Utr, minExon));
          var end = Math.Max(Math.Max(maxCds, max5Utr), Math.Max(maxExon, max3Utr));

          if (parentItem.Start - 1 != start || parentItem.End - 1 != end)
          {
            annotation.ErrorMessage = $"Inconsistent records in {parentItem.Type} (line: {parentItem.LineIndex}). Parent's span {parentItem.Start}:{parentItem.End} does not match the sum of all spans covered by child items";
            annotation.IsValid = false;
            return annotation;
          }
        }
      }

      // if parent is an mRNA or ncRNA, then it typically consists of exons and CDS records,
      // and we want to draw CDS-only tracks without exons.
      // However, some mRNA records consist of exons only, so we draw exon tracks in that case
      if ((itemTypes.Contains("CDS") || itemTypes.Contains("SO:0000316")) && !itemTypes.Contains("exon") && !itemTypes.Contains("SO:0000147"))
      {
        // CDS-only mode: only CDS is drawn, so exons and UTRs are dropped. When both kinds or
        // neither are listed, all four lists are kept.
        exons = new List<GffItem>();
        five_prime_utr = new List<GffItem>();
        three_prime_utr = new List<GffItem>();
      }

      if (!itemTypes.Contains("CDS") && !itemTypes.Contains("SO:0000316") && (itemTypes.Contains("exon") || itemTypes.Contains("SO:0000147")))
      {
        // Exon-only mode: CDS and UTRs are dropped.
        cds = new List<GffItem>();
        five_prime_utr = new List<GffItem>();
        three_prime_utr = new List<GffItem>();
      }

      if (qualifierTypes != null)
      {
        if (qualifierTypes.Contains((PosLenLink)"CDS") || qualifierTypes.Contains((PosLenLink)"SO:0000316"))
        {
          if (cds.Any())
          {
            qualifierItems.AddRange(cds);
          }
        }

        if (qualifierTypes.Contains((PosLenLink)"exon") || qualifierTypes.Contains((PosLenLink)"SO:0000147"))
        {
          // Exon qualifiers fall back to the CDS items when no exons remain, for example in
          // CDS-only mode or for an mRNA with only CDS children.
          if (exons.Any())
          {
            qualifierItems.AddRange(exons);
          }
          else if (cds.Any())
          {
            qualifierItems.AddRange(cds);
          }
        }
      }

      // The intermediate annotation carries the warning action; its outcome and flags are copied
      // onto the returned annotation.
      var finalAnnotation = new LightAnnotation(AbuttingExons, SkipInconsistentRecords == SkipType.SkipLine, WarningAction);
      finalAnnotation.GenerateExons(cds, five_prime_utr, three_prime_utr, exons, parentItem);
      annotation.RibosomalFrameshift = finalAnnotation.RibosomalFrameshift;
      annotation.SkippedLinesList = finalAnnotation.SkippedLinesList;
      annotation.IsValid = finalAnnotation.IsValid;
      annotation.ErrorMessage = finalAnnotation.ErrorMessage;
      annotation.Strand = finalAnnotation.Strand;
      annotation.Is5UtrTruncated = finalAnnotation.Is5UtrTruncated;

      if (itemTypes.Contains("CDS") || itemTypes.Contains("SO:0000316"))
      {
        // CDS bounds are only copied when CDS is an item type, so in exon-only mode they keep
        // their defaults.
        annotation.CdsMin = finalAnnotation.CdsMin;
        annotation.CdsMax = finalAnnotation.CdsMax;
      }

      if (annotation.IsValid)
      {
        // In CDS-only mode the CDS intervals become the drawn exons; otherwise the generated exons
        // do. They are then reordered.
        AddItemsToAnnotation(annotation, (itemTypes.Contains("CDS") || itemTypes.Contains("SO:0000316")) && !itemTypes.Contains("exon") && !itemTypes.Contains("SO:0000147") ? finalAnnotation.Cds : finalAnnotation.Exons);
        annotation.ReorderExons();
      }

      return annotation;
    }

    /// <summary>
    /// Appends a new interval with the same start and end for each item to annotation.Exons,
    /// without clearing what is already there.
    /// </summary>
    private void AddItemsToAnnotation(LightAnnotation annotation, IEnumerable<IntLightInterval> items)
    {
      items.ForEach(item =>
      {
        annotation.Exons.Add(new IntLightInterval(item.Start, item.End));
      });
    }

    /// <summary>
    /// For each item and each configured qualifier present on it, the value is taken. When a
    /// conversion regex is set, only its first group is kept, and items whose value does not match
    /// are skipped. Repeated names are numbered, so three values of "note" become "note", "note_1"
    /// and "note_2".
    /// </summary>
    private NameValueCollection ReadQualifiers(IEnumerable<GffItem> qualifierItems, IEnumerable<GffQualifierName> trackAnnotationQualifiers)
    {
      NameValueCollection qualifiers = new NameValueCollection();
      var keys = new Dictionary<string, int>();
      PosLenLink v = default(PosLenLink);
      foreach (GffItem qItem in qualifierItems)
      {
        foreach (var option in trackAnnotationQualifiers.Where(q => IsQualifierPresentInItem(qItem, q)))
        {
          var attr = option.Info.Name;
          // The result is ignored because IsQualifierPresentInItem has already confirmed that the
          // attribute exists.
          qItem.TryGetAttribute((PosLenLink)option.AttributeKeyOrGffType, out v, true);

          if (option.Info.Conversion?.ConversionRegex != null)
          {
            var match = option.Info.Conversion?.ConversionRegex.Match((string)v);
            if (!match.Success)
              continue;

            v = (PosLenLink)match.Groups[1].Value;
          }

          // The counter is keyed by the bare name and the test uses the bare key, so the first
          // occurrence stays unnumbered and later ones count up from 1.
          if (qualifiers.Get(attr) != null)
          {
            keys[attr] += 1;
          }
          else
          {
            keys[attr] = 0;
          }
          var key = keys[attr] == 0 ? attr : $"{attr}_{keys[attr]}";
          qualifiers[key] = (string)v;
        }
      }

      return qualifiers;
    }

    /// <summary>
    /// Same numbering as above, but every attribute of each item is copied unfiltered.
    /// </summary>
    private NameValueCollection ReadQualifiers(IEnumerable<GffItem> qualifierItems)
    {
      NameValueCollection qualifiers = new NameValueCollection();
      var keys = new Dictionary<string, int>();
      foreach (GffItem qItem in qualifierItems)
      {
        foreach (var kvp in qItem.GetAttributes(true))
        {
          PosLenLink k = kvp.Key;
          PosLenLink v = kvp.Value;


          if (qualifiers.Get((string)k) != null)
          {
            keys[(string)k] += 1;
          }
          else
          {
            keys[(string)k] = 0;
          }
          var key = keys[(string)k] == 0 ? k.ToString() : $"{k}_{keys[(string)k]}";
          qualifiers[key] = (string)v;
        }
      }

      return qualifiers;
    }

    /// <summary>
    /// A qualifier applies when the item has the attribute and, if AttributeItemName is set, the
    /// item type equals it exactly.
    /// </summary>
    private bool IsQualifierPresentInItem(GffItem item, GffQualifierName qualifier) =>
  (item.ContainsAttribute((PosLenLink)qualifier.AttributeKeyOrGffType) &&
    (qualifier.AttributeItemName == null ||
      qualifier.AttributeItemName.Equals((string)item.Type)));

    protected override bool Add(GffAnnotationParserResult result)
    {
      // On a change of map name this spins in 1 ms sleeps until QueueIsEmpty is true. Results for
      // the new map are therefore only added once every earlier result has left the queue.
      if (!result.MapName.Equals(prevMapName))
      {
        while (!QueueIsEmpty)
        {
          System.Threading.Thread.Sleep(1);
        }
        this.prevMapName = result.MapName;

      }

      return base.Add(result);
    }
  }
}
