using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using EvvoLia;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;

namespace Qualara.GenBank
{
	/// <summary>
	///  Adapter class for: http://www.ncbi.nlm.nih.gov/collab/FT/index.html#molinfo
	/// </summary>
	public class GbParser : IGenomeParser
	{
		private static readonly char[] VERSION_SEP = { ' ', '.', ':' };
        private static readonly char[] SPACE_SEP = { ' ' };
        private static readonly char[] DASH_SEP = { '-', '/' };
        private static readonly char[] COMMA_SEP = { ',' };


		/// <summary>
		/// Continuation lines are recognised by these fixed column indents: 12 spaces in the
		/// header, and 21 spaces in the feature table, followed by "/" for a qualifier.
		/// </summary>
		private static readonly string HEADER_SPACER = "            ";
		private static readonly string QUAL_SPACER = "                     /";
		private static readonly string FEATURE_SPACER = "                     ";

		private static readonly IDictionary<string, int> MONTH;

		// Features:
		// http://www.ncbi.nlm.nih.gov/collab/FT/index.html#molinfo
		public const string SOURCE_TAG = "source";
		public const string DB_XREF_TAG = "db_xref";
		public const string TAXON_TAG = "taxon:";
		public const string CHROMOSOME_TAG = "chromosome";

		public const string FEATURES_TAG = "FEATURES";
		public const string ORIGIN_TAG = "ORIGIN";
		public const string LOCUS_TAG = "LOCUS";

		private static readonly Regex RX_DIGIT = new Regex("[0-9]+", RegexOptions.Compiled);
		/// <summary>
		/// Matches any location that contains a digit run, "join", "complement" or "..", so nearly
		/// any feature with a position is turned into a gene.
		/// </summary>
		private static readonly Regex RX_GENE = new Regex("[, ()0-9]+|join|complement|[\\.][\\.]", RegexOptions.Compiled);
		private static readonly Regex RX_VERSION = new Regex("([\\w]+)[\\.]([\\d]+)", RegexOptions.Compiled);
		private static readonly Regex RX_GI = new Regex("GI:([\\d]+)", RegexOptions.Compiled);

        protected QualaraInFile inf;
		private IGenomeParseHandler handler;
		private int geneNo;

		public IGenomeParseHandler Handler
		{
			get
			{
				return handler;
			}
			set
			{
				handler = value;
			}
		}

		static GbParser()
		{
			MONTH = new Dictionary<string, int>();
			MONTH["JAN"] = 1;
			MONTH["FEB"] = 2;
			MONTH["MAR"] = 3;
			MONTH["APR"] = 4;
			MONTH["MAY"] = 5;
			MONTH["JUN"] = 6;
			MONTH["JUL"] = 7;
			MONTH["AUG"] = 8;
			MONTH["SEP"] = 9;
			MONTH["OCT"] = 10;
			MONTH["NOV"] = 11;
			MONTH["DEC"] = 12;
		}

        public GbParser(QualaraInFile inputFile, IGenomeParseHandler handler)
		{
			inf = inputFile;
			this.handler = handler;
			geneNo = 0;
		}

		/// <summary>
		/// Parses the file assigned to this parser.
		/// </summary>
		/// <returns> true if successfull, otherwise false, i.e. with errors.
		/// Note that unparsable genes etc, are not errors </returns>
		public virtual bool Parse()
		{
		    try
		    {
		        var header = ParseHeader();
		        if (header == null) return false;

		        handler.GotHeader(header);
		        // FEATURES is searched for line by line, so if it is missing the search reads
		        // ahead, and ORIGIN is then searched for only from the point where that search
		        // stopped.
		        if (FindHeaderField(FEATURES_TAG, out var tmp))
		        {
		            GbFeature f;
		            while ((f = ParseFeature()) != null)
		            {
		                var gene = ParseGene(f, out var isConsistent);
		                if (gene != null)
		                {
		                    f.Gene = gene;
		                    handler.GotGene(f, gene, isConsistent);
		                }
		                else
		                {
		                    handler.GotFeature(f);
		                }

		                // search for other interesting 'source' fields
		                if (f.Name.Equals(SOURCE_TAG))
		                {
		                    var quals = f.Qualifiers;
		                    var chrName = quals[CHROMOSOME_TAG];
		                    if (chrName != null)
		                    {
		                        header.ChromosomeName = chrName;
		                    }

		                    var s = quals[DB_XREF_TAG];
		                    // Only a first db_xref beginning with "taxon:" is used, for example
		                    // "taxon:9606" gives TaxId 9606; int.Parse throws on a value that is
		                    // not a number.
		                    if (s != null && s.StartsWith(TAXON_TAG)) // taxon is included in db_xref, at least in refseq
		                    {
		                        var taxId = s.Substring(TAXON_TAG.Length);
		                        header.TaxId = int.Parse(taxId);
		                    }
		                }
		            }
		        }

		        if (FindOriginInRecord())
		        {
		            handler.StartSequence(header.ExpectedLength);
		            int actualLength = 0;
		            string line;
		            while ((line = ReadSequenceLine()) != null)
		            {
		                actualLength += line.Length;
		                handler.GotSequenceChunk(line);
		            }
		            handler.EndSequence(actualLength);
		        }
		    }
		    catch (SkipLocusException)
		    {
		        // Don't care, skipping is optional feature and just parses past the '//'
		        // at the end of the locus
		    }
			// The reader always ends up past this record, so the next call starts at the following
			// LOCUS line.
			SkipToEnd();
		    return true;
		}

		// moves to the ORIGIN line, but not past the '//' at the end of the locus
		private bool FindOriginInRecord()
		{
			while (inf.ReadLine() != null)
			{
				if (inf.Line.StartsWith("//"))
				{
					return false;
				}
				if (inf.Line.StartsWith(ORIGIN_TAG))
				{
					return true;
				}
			}
			return false;
		}

		// skips past the '//' at the end of a locus
		protected void SkipToEnd()
		{
			while (true)
			{
				if (inf.Line == null || inf.Line.StartsWith("//"))
				{
					break;
				}
				inf.ReadLine();
			}
		}

		protected AnnotHeader ParseHeader()
		{
			string name, value;
			if (!FindHeaderField(LOCUS_TAG, out value)) // moves to first line with this tag
			{
				return null;
			}
			var head = new AnnotHeader();
            var parts = value.Split(SPACE_SEP, StringSplitOptions.RemoveEmptyEntries);
            // Only difference between the more modern format and the old one is that
            // the old one has no 'circular' field (just linear circular implicit)
            head.Locus = parts[0];
			// The LOCUS fields are read by position: name, length, "bp", type. When there are 7
			// fields, the date is the 7th; otherwise it is the 6th.
			head.ExpectedLength = int.Parse(parts[1]);
			head.LocusType = parts[3];
            var dateParts = parts.Length == 7 ? parts[6].Split(DASH_SEP, StringSplitOptions.RemoveEmptyEntries) : parts[5].Split(DASH_SEP, StringSplitOptions.RemoveEmptyEntries);
            // earlier split parsed date on format 12-APR-2007, but in later versions of GB format, it is writen with / instead of -
			head.DateCreated = new DateTime(int.Parse(dateParts[2]), MONTH[dateParts[1].ToUpper()], int.Parse(dateParts[0]));

			while (ReadHeaderField(out name, out value))
			{
				switch (name)
				{
					case "SOURCE":
						head.Organism = value;
						break;
					case "VERSION":
                        parts = value.Split(VERSION_SEP, StringSplitOptions.RemoveEmptyEntries);
                        // For example, "NC_000001.11 GI:12345" splits into NC_000001, 11, GI,
                        // 12345. When there is no GI part, Gi becomes null.
                        head.Gi = parts.Length < 4 ? null : int.Parse(parts[3]);
						head.Version = int.Parse(parts[1]);
						break;
					case "ACCESSION":
						head.Accession = "unknown".Equals(value) ? null : value;
						break;
					case "DEFINITION":
						head.Definition = value;
						break;
					case "COMMENT":
						head.Comment = value;
						break;
				}
			}

			return head;
		}

		protected bool FindHeaderField(string name, out string value)
		{
			while (inf.ReadLine() != null)
			{
				if (inf.Line.StartsWith(name))
				{
					value = inf.Line.Substring(name.Length).Trim();
					return true;
				}
			}
			value = null;
			return false;
		}

		private bool ReadHeaderField(out string name, out string value)
		{
			while (inf.ReadLine() != null)
			{
				if (inf.Line.StartsWith(FEATURES_TAG))
				{
					inf.UnReadLine();
					break;
				}
				var line = inf.Line.Trim();
				int i = line.IndexOf(' ');
				// A line with no space uses the whole line as its name; i is then -1, so the value
				// also starts at the beginning of that line.
				if (i < 1)
				{
					name = line;
				}
				else
				{
					name = line.Substring(0, i).Trim();
				}
				// Header values that span several lines are joined with single spaces until a line
				// without the 12-space indent, or a FEATURES line.
				value = CollectMultiLine(line.Substring(i + 1).TrimStart(), HEADER_SPACER, FEATURES_TAG);
				return true;
			}
			name = null;
			value = null;
			return false;
		}

		/// <summary>
		/// Here wewant to collect long lines that take up more than one one. This is done by continueing to read lines that begin all with the spacer string. If the stop argument is
		/// not null further collecting of new lines must stop when a line begins with sstop.
		/// </summary>
		private string CollectMultiLine(string firstLine, string spacer, string stop)
		{
			var buf = new StringBuilder(firstLine);

			// For a quoted value, lines are joined until one ends in a quote, and the indent is
			// the only check; a missing closing quote reads to the end of the file.
			if (firstLine.Contains("\"")) // all qualifiers in a feature has their values within quotes. if there is no quote here, something is wrong, so may not be safe to collect more lines
			{
				if (firstLine.EndsWith("\""))
				{
					return firstLine;
				}
				while (inf.ReadLine() != null)
				{
					if (inf.Line.StartsWith(spacer))
					{
						buf.Append(' ');
						buf.Append(inf.Line.Substring(spacer.Length).Trim());
						if (inf.Line.EndsWith("\""))
						{
							return buf.ToString();
						}
					}
				}
			}

			while (inf.ReadLine() != null)
			{
				// stop must not be null here, or no continuation line is ever joined.
				if (inf.Line.StartsWith(spacer) && stop != null && !inf.Line.StartsWith(stop))
				{
					buf.Append(' ');
					buf.Append(inf.Line.Substring(spacer.Length).Trim());
				}
				else
				{
					inf.UnReadLine();
					return buf.ToString();
				}
			}
			return buf.ToString();
		}

		protected GbFeature ParseFeature()
		{
			GbFeature f = new GbFeature();

			if (inf.ReadLine() == null)
			{
				return null;
			}
			// The first line that does not start with a space ends the feature table, and it is
			// pushed back for the ORIGIN search.
			if (!inf.Line.StartsWith(" "))
			{
				inf.UnReadLine();
				return null;
			}
			string line;
			line = inf.Line.Trim();
			string prochain = "processed_transcript";

			string featureContent;
			// This name is checked by prefix first, before the name is split from the location at
			// the space.
			if (line.StartsWith(prochain))
			{
				f.Name = prochain;
				featureContent = line.Substring(prochain.Length);
			}
			else
			{
                var parts = line.Split(SPACE_SEP, StringSplitOptions.RemoveEmptyEntries);
                // assume there are only two parts in a featurespec line divided by space separator
                f.Name = parts[0];
				featureContent = parts[1];
			}
			f.FeatureLine = CollectMultiLine(featureContent, FEATURE_SPACER, QUAL_SPACER);

			while ((line = inf.ReadLine()) != null)
			{
				if (!line.StartsWith(QUAL_SPACER))
				{
					inf.UnReadLine();
					return f;
				}
				string qline = CollectMultiLine(line.Trim(), FEATURE_SPACER, QUAL_SPACER);
				string qName, qValue;
				if (ParseQualifier(qline, out qName, out qValue))
				{
					f.Qualifiers.Add(qName, qValue);
				}
				else
				{
					throw new GbParseException("Could not parse qualifier line: " + qline);
				}
			}
			return f;
		}

		private static bool ParseQualifier(string qLine, out string qName, out string qValue)
		{
			// qLine still starts with "/", which is why names begin at index 1. For example,
			// /gene="abc" gives gene and abc, and /pseudo gives pseudo and "".
			int splitAt = qLine.IndexOf('=');
			if (splitAt == -1)
			{
				qName = qLine.Substring(1);
				qValue = "";
			}
			else if (splitAt == qLine.Length - 1)
			{
				qName = qLine.Substring(1, qLine.Length - 2);
				qValue = "";
			}
			else
			{
				qName = qLine.Substring(1, splitAt - 1);

				if (qLine[splitAt + 1] == '"' && qLine.EndsWith("\""))
				{
					qValue = qLine.Substring(splitAt + 2, qLine.Length - splitAt - 3);
				}
				else
				{
					qValue = qLine.Substring(splitAt + 1, qLine.Length - splitAt - 1);
				}
			}
			return true;
		}

		private static GeneCoords ParseExons(string cdsline, out bool consistentOri)
		{
			var res = new GeneCoords();
			consistentOri = true;

			ORI ori;
			ORI expectedOri = ORI.NO;
			// Only one leading join or complement is removed. A location written as
			// complement(join(...)) keeps "join" in its parts, and they are then treated as
			// complemented.
			if (cdsline.StartsWith("join"))
			{
				ori = ORI.DIR;
				cdsline = cdsline.Substring("join".Length);
			}
			else if (cdsline.StartsWith("complement"))
			{
				ori = ORI.OPP;
				cdsline = cdsline.Substring("complement".Length);
			}
			else
			{
				ori = ORI.DIR;
			}

            ORI curOri;
            var exons = new List<Interval>();
            foreach (string part in cdsline.Split(COMMA_SEP))
            {
                if (part.Contains("complement"))
                {
                    if (ori == ORI.DIR)
                    {
                        curOri = ORI.OPP;
                    }
                    else
                    {
                        curOri = ORI.DIR;
                    }
                }
                else
                {
                    curOri = ori;
                }
				// The first part fixes the strand. Any later part on the other strand clears the
				// exons and marks the gene as inconsistent.
				if (expectedOri == ORI.NO)
				{
					expectedOri = curOri; // Remember the first ori (and then check if consitency in the others)
				}
				else if (expectedOri != curOri)
				{
				    consistentOri = false;
				    res.Exons.Clear();
				    return res;
				}
				var m = RX_DIGIT.Match(part);
				if (!m.Success)
				{
					throw new GbParseException("Could not find exon coords in \"" + cdsline + "\"");
				}

				int a = int.Parse(m.Value);
                m = m.NextMatch();
				int b = m.Success ? int.Parse(m.Value) : a; // solitary exon coords is single location of intron

				if (curOri == ORI.DIR)
				{
					// File coordinates start at 1 and are changed to start at 0. For example,
					// "complement(5..9)" gives Interval(8, 4, OPP).
					exons.Add(new Interval(a - 1, b - 1, ORI.DIR));
				}
				else
				{
					exons.Add(new Interval(b - 1, a - 1, ORI.OPP));
				}
			}

			res.AssignExons(exons);
			return res;
		}

		protected Gene ParseGene(GbFeature f, out bool isConsistent)
		{
			if (RX_GENE.IsMatch(f.FeatureLine))
			{
			    var gene = new Gene(ParseExons(f.FeatureLine, out isConsistent));
				// Each new Gene takes the next value of the parser's own geneNo counter.
				gene.GeneCoords.GeneNo = new NumId(++geneNo);
				gene.GeneCoords.Method = f.Name;
				gene.Qualifiers = f.Qualifiers;
				return gene;
			}
			isConsistent = false;
			return null;
		}

		private string ReadSequenceLine()
		{
			var line = inf.ReadLine();
			if (line == null || line.Equals("//"))
			{
				return null;
			}
			// read the sequence part of the line
            var seqBuf = new StringBuilder(line.Length - 10);
			for (int i = "    xxxxx ".Length; i < line.Length; i++) // skip line numbering at beginning
			{
				char c = line[i];
				if (c != ' ') // ignore spaces
				{
					seqBuf.Append(c);
				}
			}
			return seqBuf.ToString();
		}
	}
}
