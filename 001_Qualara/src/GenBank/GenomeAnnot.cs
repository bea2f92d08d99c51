/*
 * Reads one GenBank record into memory by acting as the parser's callback target. ReadNextRecord
 * clears the previous record and hands this instance to a parser. The parser then calls GotHeader,
 * then GotGene or GotFeature for each feature, and then StartSequence, GotSequenceChunk and
 * EndSequence when an ORIGIN section exists. Genes with consistent orientation go to GeneList, and
 * the location text of the others goes to InconsistentCDSs. Header values are exposed through
 * properties that fall back to null, zero or DateTime.MinValue until a header has arrived.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using EvvoLia;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Db;
using Qualara.IO;

namespace Qualara.GenBank
{
	public class GenomeAnnot : Annot, IGenomeParseHandler
	{
		public static readonly string Q_LOCUS_TAG = "locus_tag";
		public static readonly string Q_ORGANELLE = "organelle";
		public static readonly string GENE_CDS = "cds";
		public static readonly string GENE_MRNA = "mrna";
		public static readonly string GENE_RNA = "rna";
		public static readonly string ORGANELLE_CHLOROPLAST = "plastid:chloroplast";

		private const int MAX_SEQUENCE_SIZE = 350 * 1000 * 1000;
		private AnnotHeader header;
		private NameValueCollection qualifiers;
		private StringBuilder dnaBuf;
		/// <summary>
		/// The list is cleared, never replaced, so a reference taken from InconsistentCDSs is
		/// emptied by the next ReadNextRecord.
		/// </summary>
		private readonly IList<string> inconsistentCDSs;

		/// <summary>
		/// Collects sequence chunks in their original case. EndSequence hands this builder to
		/// DnaSeq and starts a fresh one, so the next record never appends to a stored sequence.
		/// </summary>
		private ByteStringBuilder dnaBuilder = new ByteStringBuilder(65536);

		public GenomeAnnot()
		{
			header = null;
			qualifiers = new NameValueCollection();
			inconsistentCDSs = new List<string>();
			dnaBuf = new StringBuilder();
		}

		public bool ReadNextRecord(QualaraInFile inf)
		{
			var parser = new GbParser(inf, this);
			return ReadNextRecord(parser);
		}

		/// <summary>
		/// Clearing first keeps the previous record's header, qualifiers and genes from leaking
		/// into this one. Setting Handler routes the callbacks here even if the parser was built
		/// with another handler. With GbParser, false means no further LOCUS line was found.
		/// </summary>
		public bool ReadNextRecord(IGenomeParser parser)
		{
			Clear();
			GC.Collect();
			parser.Handler = this;
			bool success = parser.Parse();
			GC.Collect();
			return success;
		}

		public virtual void GotHeader(AnnotHeader header)
		{
			this.header = header;
		}

		public virtual void GotFeature(GbFeature f)
		{
			if ("source".Equals(f.Name))
			{
				qualifiers = f.Qualifiers;
			}
		}

		public virtual void GotGene(GbFeature f, Gene g, bool isConsistent)
		{
			if ("source".Equals(f.Name))
			{
				qualifiers = f.Qualifiers;
			}
			// GbParser only calls GotGene with a non-null gene, so the else branch in practice
			// records features whose segments mix orientations. ParseExons flags these as
			// inconsistent and leaves them with an emptied exon list.
			if (isConsistent && g != null)
			{
				GeneList.Add(g);
			}
			else
			{
				inconsistentCDSs.Add(f.FeatureLine);
			}
		}

		public virtual void StartSequence(int expectedLength)
		{
		}

		public virtual void GotSequenceChunk(string chunk)
		{
			dnaBuf.Append(chunk.ToLower());
			dnaBuilder.Append(chunk);
		}

		public virtual void EndSequence(int totalLength)
		{
			DnaSeq = dnaBuilder;
			dnaBuilder = new ByteStringBuilder(65536);
			dnaBuf.Length = 0;
		}

		/// <summary>
		/// Clears all the fields in the class thus ready for new input.
		/// </summary>
		public override void Clear()
		{
			header = null;
			qualifiers = new NameValueCollection();
			inconsistentCDSs.Clear();
			DnaSeq = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();
			base.Clear();
			dnaBuf.Length = 0;
		}

		public NameValueCollection Qualifiers
		{
			get
			{
				return qualifiers;
			}
		}

		public IList<string> InconsistentCDSs
		{
			get
			{
				return inconsistentCDSs;
			}
		}

		public AnnotHeader Header
		{
			get
			{
				return header;
			}
		}

		public string Accession
		{
			get
			{
				if (header != null)
				{
					return header.Accession;
				}
				return null;
			}
		}

		public string Locus
		{
			get
			{
				if (header != null)
				{
					return header.Locus;
				}
				return null;
			}
		}

		public string Type
		{
			get
			{
				if (header != null)
				{
					return header.LocusType;
				}
				return null;
			}
		}

		public DateTime DateCreated
		{
			get
			{
				if (header != null)
				{
					return header.DateCreated;
				}
				return DateTime.MinValue;
			}
		}

		public string Definition
		{
			get
			{
				if (header != null)
				{
					return header.Definition;
				}
				return null;
			}
		}

		public int? Gi
		{
			get
			{
				if (header != null)
				{
					return header.Gi;
				}
				return null;
			}
		}

		public int Version
		{
			get
			{
				if (header != null)
				{
					return header.Version;
				}
				return 0;
			}
		}

		public string Organism
		{
			get
			{
				if (header != null)
				{
					return header.Organism;
				}
				return null;
			}
		}

		public string Comment
		{
			get
			{
				if (header != null)
				{
					return header.Comment;
				}
				return null;
			}
		}
	}
}
