/*
 * Reads a TIGR XML genome assembly through QualaraXmlReader callbacks and passes the header,
 * sequence and gene models to an IGenomeParseHandler. Parse resets state, moves to ASSEMBLY and
 * reads until its end tag clears inAssembly or input ends. Meanwhile StartElement, Characters and
 * EndElement share flags and the current genes. Qualifiers of a transcription unit (TU) gather in
 * headerQuals and those of a model in curFeat.Qualifiers; at the end of each MODEL or PRE-TRNA,
 * SignalGene merges them and hands the gene to the handler. Parse returns whether a sequence
 * element was seen.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using EvvoLia;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.XML;

namespace Qualara.GenBank {
	public class TigrXmlParser : QualaraXmlCallbackImpl, IGenomeParser {

		/// <summary>
		/// Says which gene the next COORDSET's coordinates belong to.
		/// </summary>
		private enum CoordType {
			NONE,
			MRNA,
			CDS,
			RNA,
			UTRS,
			CHROM_LENGTH
		}

		#region Variables

		private QualaraXmlReader xml;
		private IGenomeParseHandler handler;
		private AnnotHeader header;
		private bool inAssembly;
		private bool gotSeq;
		private bool inLastTouched;
		private bool inHeader;
		private bool inCoordSet;
		private bool inRna;
		private bool inTu;
		private bool inModel;
		private bool inFeatHeader;
		private Gene curMrna;
		private Gene curCds;
		private Gene curRna;
		private NameValueCollection headerQuals;
		/// <summary>
		/// Last started element. Characters clears it after use, so only the first text callback
		/// after a start tag is handled.
		/// </summary>
		private string elementName;
		private Interval chromLength;
		private Interval coordSet;
		private CoordType coordType;
		private GbFeature curFeat;
		/// <summary>
		/// Set only in the constructor, so gene numbers keep counting across repeated Parse calls.
		/// </summary>
		private int geneNo;
		private string goType;
		private string goTerm;

		#endregion

		#region Properties

		public IGenomeParseHandler Handler {
			get => handler;
			set => handler = value;
		}

		#endregion

		#region Constructor

		public TigrXmlParser(TextReader text, IGenomeParseHandler handler) {
			xml = new QualaraXmlReader(text, this);
			this.handler = handler;
			geneNo = 0;
		}

		#endregion

		#region Methods

		public bool Parse() {
			inAssembly = false;
			inLastTouched = true;
			curMrna = null;
			curCds = null;
			curRna = null;
			elementName = null;
			inHeader = false;
			inCoordSet = false;
			chromLength = null;
			coordSet = null;
			inModel = false;
			inRna = false;
			// Coordinate sets read before the HEADER end tag are taken as the chromosome length.
			coordType = CoordType.CHROM_LENGTH;
			curFeat = null;
			inFeatHeader = false;
			inTu = false;
			headerQuals = null;
			gotSeq = false;
			inAssembly = true;
			inHeader = true;
			header = new AnnotHeader();
			// If MoveToElement returns false, the loop is skipped and Parse returns false.
			if (xml.MoveToElement("ASSEMBLY", true)) {
				while (inAssembly) {
					if (!xml.Read())
						break;
				}
			}
			return gotSeq;
		}
		/// <summary>
		/// Drops only the reader; the TextReader passed in is not closed here.
		/// </summary>
		public void Dispose() {
			xml = null;
		}

		public override void StartElement(string namespaceUri, string localName, string qName, NameValueCollection attrs) {
			elementName = localName;
			switch (localName) {
				case "ASSEMBLY":
					string chrom = attrs["CHROMOSOME"];
					if (!QualaraUtil.IsStringEmpty(chrom)) 
						header.ChromosomeName = chrom.Trim();
					break;
				case "ASMBL_ID":
					header.Definition = attrs["CLONE_NAME"];
					break;
				case "SEQ_LAST_TOUCHED":
					inLastTouched = true;
					break;
				case "COORDSET":
					inCoordSet = true;
					coordSet = new Interval();
					break;
				// inFeatHeader stays set until MODEL starts, so locus tags and names read before
				// it go to the TU's qualifiers.
				case "TU":
					inTu = true;
					inFeatHeader = true; //header of gene template
					headerQuals = new NameValueCollection();
					break;
				case "COM_NAME":
					//mark the alt tu as is_primary = 'FALSE'
					AddTuQualifier("is_primary", ToBool(attrs["IS_PRIMARY"]));
					break;
				//this is starting point of a typical new gene feature
				case "MODEL":
					inModel = true;
					curMrna = new Gene(new GeneCoords()); //created on default strands Plus, will change accordingly when mRNA coords are encountered
					curCds = new Gene(new GeneCoords());
					curFeat = new GbFeature();
					curFeat.Name = "MODEL";
					AddQualifier("curated", ToBool(attrs["CURATED"]));
					goType = null;
					goTerm = null;
					inFeatHeader = false;
					break;
				case "PRE-TRNA":
					curFeat = new GbFeature();
					curFeat.Name = "PRE-TRNA";
					curRna = new Gene(new GeneCoords());
					inRna = true;
					inFeatHeader = true;
					// Outside a TU the tRNA gets its own header collection, which SignalGene needs
					// for its merge.
					if (!inTu)
						headerQuals = new NameValueCollection();
					goType = null;
					goTerm = null;
					break;
				case "TRNA":
					AddQualifier("anticodon", attrs["ANTICODON"]);
					inFeatHeader = false;
					break;
				case "EXON":
					// Inside a PRE-TRNA, exons belong to the RNA gene rather than the mRNA.
					coordType = inRna ? CoordType.RNA : CoordType.MRNA;
					break;
				case "RNA-EXON":
					coordType = CoordType.RNA;
					break;
				case "CDS":
					coordType = CoordType.CDS;
					break;
				case "UTRS":
					coordType = CoordType.UTRS;
					break;
				case "GO_ID":
					// Clears the pair so an entry missing its type or term adds nothing when GO_ID
					// ends.
					goType = null;
					goTerm = null;
					break;
			}
		}

		public override void EndElement(string namespaceUri, string localName, string qName) {
			switch (localName) {
				case "ASSEMBLY":
					inAssembly = false;
					return;
				case "SEQ_LAST_TOUCHED":
					inLastTouched = false;
					return;
				case "HEADER":
					inHeader = false;
					// From here on, coordinate sets no longer set chromLength.
					coordType = CoordType.NONE;
					handler.GotHeader(header);
					return;
				case "COORDSET":
					inCoordSet = false;
					// Under NONE or UTRS the coordinate set is discarded.
					switch (coordType) {
						case CoordType.MRNA:
							curMrna.GeneCoords.AddExonOnly(new Exon(coordSet.Start, coordSet.End));
							curMrna.GeneCoords.ReorderExons();
							break;
						case CoordType.CDS:
							curCds.GeneCoords.AddExonOnly(new Exon(coordSet.Start, coordSet.End));
							curCds.GeneCoords.ReorderExons();
							break;
						case CoordType.RNA:
							curRna.GeneCoords.AddExonOnly(new Exon(coordSet.Start, coordSet.End));
							curRna.GeneCoords.ReorderExons();
							break;
						case CoordType.CHROM_LENGTH:
							chromLength = coordSet;
							break;
					}
					coordSet = null;
					return;
				case "TU":
					inTu = false;
					return;
				case "MODEL":
					inModel = false;
					SignalGene(curMrna, GenomeAnnot.GENE_MRNA);
					GbFeature feat = new GbFeature();//will use this for cds, also avoids changing the FeatureLine in GotGene
					feat.Name = curFeat.Name;
					feat.FeatureLine = curFeat.FeatureLine;
					// The copy shares the same qualifier collection, so both genes see the same
					// qualifiers.
					feat.Qualifiers = curFeat.Qualifiers;
					curFeat = feat;
					SignalGene(curCds, GenomeAnnot.GENE_CDS);
					curMrna = null;
					curCds = null;
					curFeat = null;
					return;
				case "PRE-TRNA":
					inRna = false;
					SignalGene(curRna, GenomeAnnot.GENE_RNA);
					curRna = null;
					curFeat = null;
					return;
				case "EXON":
				case "RNA-EXON":
				case "CDS":
				case "LEFT_UTR":
				case "RIGHT_UTR":
				case "TRNA":
				case "UTRS":
					// Resets the target so coordinate sets outside these elements are discarded.
					coordType = CoordType.NONE;
					return;
				case "GO_ID":
					// Example: GO_TYPE P with a term gives qualifier go_p holding that term.
					if (goType != null && goTerm != null) 
						AddTuQualifier(goType, goTerm);
					return;
			}

		}

		public override void Characters(System.Xml.XmlNodeType type, string buf) {
			switch (elementName) {
				case "ASMBL_ID":
					header.Accession = buf;
					break;
				case "ORGANISM":
					header.Organism = buf;
					break;
				case "LINEAGE":
					header.Comment = buf;
					break;
				case "END5":
					if (inCoordSet)
						coordSet.Start = int.Parse(buf);
					break;
				case "END3":
					if (inCoordSet)
						coordSet.End = int.Parse(buf);
					break;
				case "DATE":
					if (inHeader) 
						header.DateCreated = DateTime.Parse(buf);
					break;
				//in an xml record, both tu and the models it encompasses can have their own locus tag
				case "PUB_LOCUS":
					// Case is ignored, so LOC_12 is stored as 12.
					string locusTag = buf.StartsWith("Loc_", StringComparison.CurrentCultureIgnoreCase) 
						? buf.Substring(4) : buf; //strip the "Loc_"
					if (inFeatHeader) //if a TU feature's header
						AddTuQualifier("locus_tag_tu", locusTag);
					else
						AddQualifier(GenomeAnnot.Q_LOCUS_TAG, locusTag);
					break;
				case "COM_NAME":
					AddTuQualifier("product", buf);
					break;
				case "COMMENT":
					AddTuQualifier("note", buf);
					break;
				case "PUB_COMMENT":
					AddTuQualifier("pub_comment", buf);
					break;
				case "FEAT_NAME":
					if (inFeatHeader) //TU
						AddTuQualifier("tigr_model_tu", buf);
					else
						AddQualifier("tigr_model", buf);
					break;
				case "IS_PSEUDOGENE":
					// Values other than 0 or 1 map to null and are not stored.
					AddTuQualifier("pseudo", ToBool(buf));
					break;
				case "ASSEMBLY_SEQUENCE":
					// The whole text of the first callback is sent as one chunk. StartSequence
					// takes its length from the header coordinate set, which must have been read
					// first.
					gotSeq = true;
					handler.StartSequence(chromLength.Length);
					handler.GotSequenceChunk(buf);
					handler.EndSequence(buf.Length);
					break;
				case "GO_TYPE":
					goType = "go_" + buf.ToLower(); //type is P, F or C, meaning one of these 3 properties
					break;
				case "GO_TERM":
					goTerm = buf;
					break;
			}//switch
			elementName = null;
		}

		/// <summary>
		/// Rejects genes whose span is invalid, takes the model's qualifiers and fills in TU
		/// qualifiers only where the model has none, then numbers the gene. A one-base exon whose
		/// orientation differs from the gene's is turned to match. Any longer mismatched exon sets
		/// exonsAreIntronic false, so exon numbers are not assigned and the handler is told.
		/// Example: on a minus-strand gene, a one-base plus exon is flipped but a 50-base one is
		/// not.
		/// </summary>
		private void SignalGene(Gene g, string method) {
			if (!g.GeneCoords.Span.IsValid) 
				throw new QualaraException("Invalid gene submitted for feature "+curFeat);
			g.Qualifiers = curFeat.Qualifiers;
			foreach (string qual in headerQuals) {
				if (g.Qualifiers[qual] == null)
					g.Qualifiers[qual] = headerQuals[qual];
			}
			g.GeneCoords.Method = method;
			// Pre-increment, so the first gene is number 1.
			g.GeneCoords.GeneNo = new NumId(++geneNo);
			bool exonsAreIntronic = true;
			foreach (Exon e in g.GeneCoords.Exons) {
				if (e.Ori != g.GeneCoords.Span.Ori) {
					if (e.Length == 1)
						e.Ori = g.GeneCoords.Span.Ori; //to avoid invalid intron
					else {
						exonsAreIntronic = false;
						break;
					}
				}
			}
			if (exonsAreIntronic) 
				g.GeneCoords.assignExonNo();
			curFeat.Gene = g;
			handler.GotGene(curFeat, g, exonsAreIntronic);
		}

		/// <summary>
		/// Maps 0 and 1 to FALSE and TRUE; anything else, including null, gives null.
		/// </summary>
		private static string ToBool(string buf) {
			switch (buf) {
				case "0": return "FALSE";
				case "1": return "TRUE";
				default: return null;
			}
		}

		/// <summary>
		/// Null or empty values are skipped, and a repeated name overwrites the earlier value.
		/// </summary>
		private void AddQualifier(NameValueCollection q, string name, string value) {
			if (!QualaraUtil.IsStringEmpty(value))
				q[name] = value;
		}
		private void AddQualifier(string name, string value) {
			AddQualifier(curFeat.Qualifiers, name, value);
		}
		private void AddTuQualifier(string name, string value) {
			AddQualifier(headerQuals, name, value);
		}
		#endregion
	}
}
