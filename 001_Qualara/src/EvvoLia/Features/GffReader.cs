using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.BrowserExtensibleData;
using Qualara.Common.ByteString;

namespace EvvoLia.Features
{
    /// <summary>
    /// Reads a GFF3 or GTF file: the "##" directives at its top into a GffHeader, then its feature
    /// lines as blocks. A block holds one top-level feature (a gene, say) first and then every
    /// feature that hangs below it through Parent ids (GTF: through transcript_id), in file order.
    /// Comment lines are skipped and reading stops at "##FASTA".
    /// </summary>
    public sealed class GffReader : IDisposable
    {
        /// <summary>
        /// The attribute that marks top-level features sharing one id on one map, the parts of one
        /// gene: its value is "part K of N".
        /// </summary>
        public const string ATTR_MULTIPART_STR = "MultipartGene";

        private static readonly PosLenLink ATTR_MULTIPART = new PosLenLink(ATTR_MULTIPART_STR);

        private readonly Stream stream;
        private readonly bool closeStream;
        private readonly ByteStringReader reader;

        /// <param name="stream">The file's content</param>
        /// <param name="closeStream">Whether disposing the reader closes the stream</param>
        public GffReader(Stream stream, bool closeStream)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.closeStream = closeStream;
            reader = new ByteStringReader(stream);
        }

        /// <summary>
        /// Read the lines as GTF (attributes "key value;", grouped by transcript_id) instead of GFF3.
        /// </summary>
        public bool IsGtfFormat { get; set; }

        /// <summary>
        /// Mark the top-level features that share an id on one map with the MultipartGene attribute.
        /// </summary>
        public bool MarkDuplicatedRootItems { get; set; }

        public GffHeader Header { get; private set; }

        /// <summary>
        /// Reads the "##" directive lines that start the file, up to the first other line.
        /// </summary>
        public GffHeader ReadHeader()
        {
            var header = new GffHeader { IsGtfFormat = IsGtfFormat };
            ByteString line;
            while ((line = reader.ReadLine()) != null)
            {
                var text = line.ToString().Trim();
                if (text.Length == 0)
                    continue;
                if (!text.StartsWith("##") || text.StartsWith("###") || text.StartsWith("##FASTA"))
                {
                    reader.UnReadLine();
                    break;
                }
                var parts = text.Substring(2).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2)
                    continue;
                switch (parts[0])
                {
                    case "gff-version":
                    case "gtf-version":
                        header.IsGtfFormat |= parts[0] == "gtf-version";
                        if (int.TryParse(parts[1].Split('.')[0], out var version))
                            header.Version = version;
                        break;
                    case "sequence-region":
                        if (parts.Length >= 4 && int.TryParse(parts[2], out var start) && int.TryParse(parts[3], out var end))
                            header.MapRegions.Add(new MapRegion(parts[1], start, end));
                        break;
                    case "feature-ontology":
                        header.FeatureOntologyUri = ToUri(parts[1]);
                        break;
                    case "attribute-ontology":
                        header.AttributeOntologyUri = ToUri(parts[1]);
                        break;
                    case "source-ontology":
                        header.SourceOntologyUri = ToUri(parts[1]);
                        break;
                    case "species":
                        header.SpeciesUri = ToUri(parts[1]);
                        break;
                    case "genome-build":
                        header.BuildInfo = new GffBuildInfo(parts[1], parts.Length > 2 ? string.Join(" ", parts.Skip(2)) : string.Empty);
                        break;
                }
            }
            return Header = header;
        }

        private static Uri ToUri(string text)
        {
            return Uri.TryCreate(text, UriKind.RelativeOrAbsolute, out var uri) ? uri : null;
        }

        /// <summary>
        /// Reads the rest of the file as blocks of features.
        /// </summary>
        /// <param name="parentTypes">Types whose features start a block of their own even when they
        /// name a parent</param>
        /// <param name="sources">When given, only features whose column 2 is one of these are read</param>
        public IEnumerable<IList<GffItem>> ReadBlocks(string[] parentTypes = null, string[] sources = null)
        {
            var items = ReadItems(sources);
            var ownBlockTypes = new HashSet<string>(parentTypes ?? new string[0]);

            var itemsById = new Dictionary<PosLenLink, GffItem>();
            foreach (var item in items)
            {
                if (item.IsIdNonEmpty && !itemsById.ContainsKey(item.Id))
                    itemsById.Add(item.Id, item);
            }

            // A block is keyed by map and the id of its top-level feature; features without an id
            // and without a parent get a block each, under their line number.
            var blocks = new Dictionary<string, List<GffItem>>();
            var roots = new Dictionary<string, List<GffItem>>();
            var order = new List<string>();
            foreach (var item in items)
            {
                var rootId = FindRootId(item, itemsById, ownBlockTypes, out var isRoot);
                var key = (string)item.MapName + "\t" + (rootId.IsEmpty ? "#" + item.LineIndex : (string)rootId);
                if (!blocks.TryGetValue(key, out var block))
                {
                    blocks.Add(key, block = new List<GffItem>());
                    roots.Add(key, new List<GffItem>());
                    order.Add(key);
                }
                (isRoot ? roots[key] : block).Add(item);
            }

            foreach (var key in order)
            {
                var rootItems = roots[key];
                if (MarkDuplicatedRootItems && rootItems.Count > 1)
                {
                    for (var i = 0; i < rootItems.Count; i++)
                        rootItems[i].SetAttribute(ATTR_MULTIPART, new PosLenLink($"part {i + 1} of {rootItems.Count}"));
                }
                yield return rootItems.Concat(blocks[key]).ToList();
            }
        }

        /// <summary>
        /// The id of the top-level feature above the item: the item's own id when it names no
        /// parent or is of a type that starts a block (isRoot), or when it names itself as GTF lines
        /// do; else the top of its first parent's line, or that parent's id when the file lacks it.
        /// </summary>
        private static PosLenLink FindRootId(GffItem item, IDictionary<PosLenLink, GffItem> itemsById, ISet<string> ownBlockTypes, out bool isRoot)
        {
            var visited = new HashSet<PosLenLink>();
            var current = item;
            isRoot = true;
            while (true)
            {
                var parent = current.Parents?.FirstOrDefault(p => !p.IsEmpty) ?? default(PosLenLink);
                if (parent.IsEmpty || ownBlockTypes.Contains((string)current.Type))
                    return current.Id;
                if (parent.Equals(current.Id))
                {
                    isRoot = false;
                    return current.Id;
                }
                if (current.IsIdNonEmpty)
                    visited.Add(current.Id);
                isRoot = false;
                if (!itemsById.TryGetValue(parent, out var parentItem) || visited.Contains(parent))
                    return parent;
                current = parentItem;
            }
        }

        private List<GffItem> ReadItems(string[] sources)
        {
            var sourceSet = sources != null && sources.Length > 0 ? new HashSet<string>(sources) : null;
            var items = new List<GffItem>();
            ByteString line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length == 0 || line[0] == '#')
                {
                    if (line.StartsWith("##FASTA"))
                        break;
                    continue;
                }
                if (line.Trim().Length == 0)
                    continue;

                GffItem item;
                try
                {
                    item = IsGtfFormat ? GtfItem.CreateGtfFromLine(line) : GffItem.CreateGffFromLine(line);
                }
                catch (FormatException e)
                {
                    throw new FormatException($"Line {reader.LineNumber}: {e.Message}", e);
                }
                item.LineIndex = reader.LineNumber;
                if (sourceSet != null && !sourceSet.Contains((string)item.Source))
                    continue;
                items.Add(item);
            }
            return items;
        }

        public void Dispose()
        {
            if (closeStream)
                stream.Dispose();
        }
    }
}
