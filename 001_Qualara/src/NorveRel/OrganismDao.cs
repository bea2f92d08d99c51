/*
 * Resolves organisms from GI numbers, free-text names or numeric ids against the organism tables,
 * memoising every result in process-wide static caches. A GI lookup tries, in order, a name in
 * square brackets in the description, then a name loaded from a GI XML file, then the peptide's
 * organism_id, then the peptide's taxonomy. Name lookups map a few fixed prefixes to set ids and
 * otherwise use a LIKE prefix query. All roads end in GetOrganismById, which also fills the
 * by-name cache. ParseGiXml must run before GetOrganism for its names to serve as fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using EvvoLia;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;

namespace NorveRel
{
	public class OrganismDao
	{
		private static readonly Regex RX_TSEQ_GI = new Regex("<TSeq_gi>([0-9]+)</TSeq_gi>");
		private static readonly Regex RX_TSEQ_ORGNAME = new Regex("<TSeq_orgname>([^<]+)</TSeq_orgname>");
		private static readonly Regex RX_ORG_NAME = new Regex(@"[^\(\)]+", RegexOptions.Compiled);
		private static readonly Regex RX_ORGANISM = new Regex(@"\[([^\]]*)\]", RegexOptions.Compiled);

		/// <summary>
		/// Shared by all callers for the life of the process. The GI and id caches also keep null
		/// results, so repeated misses skip the database.
		/// </summary>
		private static SafeDictionary<string, Organism> organismsByName;
		private static SafeDictionary<int, Organism> organismsByGi;
		private static SafeDictionary<NumId, Organism> organismsById;
		private static SafeDictionary<int, string> namesByGi;

		static OrganismDao()
		{
			organismsByName = new SafeDictionary<string, Organism>((Organism)null);
			organismsByGi = new SafeDictionary<int, Organism>();
			organismsById = new SafeDictionary<NumId, Organism>();
			namesByGi = new SafeDictionary<int, string>();
		}

		protected OrganismDao()
		{
		}

		/// <summary>
		/// Scans line by line rather than parsing XML. Each TSeq_gi line is paired with the next
		/// TSeq_orgname line that follows it.
		/// </summary>
		public static void ParseGiXml(FileInfo fi)
		{
			ProgressReport progressReport = new ProgressReport("Parsing XML file", 50);
			progressReport.Start();
			using (QualaraInFile qualaraInFile = new QualaraInFile(fi))
			{
				string line;
				while ((line = qualaraInFile.ReadLine()) != null)
				{
					Match match = RX_TSEQ_GI.Match(line);
					if (match.Success)
					{
						// Only digits can match, but a value beyond int range still throws on
						// parse.
						int gi = int.Parse(match.Groups[1].Value);

						do
						{
							if ((line = qualaraInFile.ReadLine()) == null)
							{
								// A GI without a later organism name line ends the whole parse
								// with an exception.
								throw new QualaraException("Malformed XML file");
							}
							match = RX_TSEQ_ORGNAME.Match(line);
						}
						while (!match.Success);
						namesByGi.Add(gi, match.Groups[1].Value);
						progressReport.Mark();
					}
				}
			}
			progressReport.Finish();
		}

		/// <summary>
		/// Both the result and organismName are cached per GI as found on the first call. On a
		/// cache hit organismName is the organism's name, or null for a cached miss. nrDesc must
		/// not be null, because the regex throws on it.
		/// </summary>
		public static Organism GetOrganism(QualaraDb db, int giNo, string nrDesc, out string organismName)
		{
			organismName = null;
			Organism organism;

			if (organismsByGi.TryGetValue(giNo, out organism))
			{
				if (organism != null)
				{
					organismName = organism.Name;
				}
				return organism;
			}

			// Takes the first bracketed text, e.g. "hypothetical protein [Zea mays]" gives "Zea
			// mays".
			Match match = RX_ORGANISM.Match(nrDesc);

			if (match.Success)
			{
				organismName = match.Groups[1].Value.Trim();
				organism = GetOrganism(db, organismName);
			}

			if (organism == null)
			{
				// The name from ParseGiXml is only a fallback when the description had no
				// bracketed name.
				if (organismName == null && !namesByGi.TryGetValue(giNo, out organismName))
				{
					organismName = null;
				}

				bool perhapsSpecifiedByPeptide = false;

				using (QualaraResultSet qualaraResultSet = QualaraDbHelper.SelectB(db, @"select p.organism_id
          FROM ncbi_parsed_gi g, peptide p
         WHERE g.peptide_id = p.peptide_id AND g.gi_no = :giNo", new object[] { "giNo", giNo }))
				{
					while (qualaraResultSet.NextRow())
					{
						perhapsSpecifiedByPeptide = true;
						if (!qualaraResultSet.IsDBNull("organism_id"))
						{
							organism = GetOrganismById(db, qualaraResultSet.GetNumId("organism_id"));
						}
						if (organism != null)
						{
							break;
						}
					}

					// This taxonomy join runs only when peptide rows existed but none gave an
					// organism through organism_id.
					if (perhapsSpecifiedByPeptide && organism == null)
					{
						using (QualaraResultSet qualaraResultSet2 = QualaraDbHelper.SelectB(db, @"select o.name
          FROM ncbi_parsed_gi g, peptide p, organism o
         WHERE g.peptide_id = p.peptide_id AND o.taxonomy_num = p.tax_id and g.gi_no = :giNo", new object[] { "giNo", giNo }))
						{
							while (qualaraResultSet2.NextRow())
							{
								organism = GetOrganism(db, qualaraResultSet2.GetString("name"));
								if (organism != null)
								{
									break;
								}
							}
						}
					}
				}
			}

			// The last attempt uses whichever candidate name survived, bracketed or from the GI
			// file.
			if (organism == null && organismName != null)
			{
				organism = GetOrganism(db, organismName);
			}

			// Stored even when null, so an unresolved GI is never queried again.
			organismsByGi.Add(giNo, organism);
			if (organism != null)
			{
				organismName = organism.Name;
			}

			return organism;
		}

		public static Organism GetOrganism(QualaraDb db, string name)
		{
			// Throws on a null name. Lookups use the lowercased text, while GetOrganismById files
			// entries under the name exactly as stored.
			name = name.ToLower();

			if (!organismsByName.TryGetValue(name, out Organism organism))
			{
				organism = null;

				NumId id = default(NumId);
				// These prefixes map straight to fixed ids and skip the LIKE query. Any rice name
				// that does not contain "indica" gets the same id as japonica.
				if (name.StartsWith("oryza sativa"))
				{
					if (name.Contains("indica"))
					{
						id = new NumId(39946L);
					}
					else if (name.Contains("japonica"))
					{
						id = new NumId(311988L);
					}
					else
					{
						id = new NumId(311988L);
					}
				}
				else if (name.StartsWith("zea mays"))
				{
					id = new NumId(311987L);
				}
				else if (name.StartsWith("arabidopsis thaliana"))
				{
					id = new NumId(3769L);
				}
				else if (name.StartsWith("arabidopsis lyrata"))
				{
					id = new NumId(81972L);
				}
				else
				{
					// Keeps the text before the first parenthesis, e.g. "escherichia coli (strain
					// k12)" becomes the pattern "escherichia coli%".
					string descPattern = RX_ORG_NAME.Match(name).Groups[0].Value.Trim() + "%";

					using (QualaraResultSet qualaraResultSet = QualaraDbHelper.SelectB(db, @"select id from organism where lower(name) like :descPattern
                        order by lower(name)", new object[] { "descPattern", descPattern }))
					{
						// Several names can match, and the first in alphabetical order wins.
						if (qualaraResultSet.NextRow())
						{
							id = qualaraResultSet.GetNumId("id");
						}
					}
				}

				if (id.IsValid)
				{
					organism = GetOrganismById(db, id);
				}
			}

			return organism;
		}

		public static Organism GetOrganismById(QualaraDb db, NumId id)
		{
			if (!organismsById.TryGetValue(id, out Organism organism))
			{
				using (QualaraResultSet qualaraResultSet = QualaraDbHelper.SelectB(db, "select name, common_name, taxonomy_num from organism where id=:orgId", new object[] { "orgId", id }))
				{
					if (qualaraResultSet.NextRow())
					{
						organism = new Organism(id, qualaraResultSet.GetInt32("taxonomy_num"), qualaraResultSet.GetString("name"), qualaraResultSet.GetString("common_name"));
					}
				}
				// The result is cached by id even when no row was found.
				organismsById.Add(id, organism);
				// The first organism stored under a name keeps that name entry, and later ones
				// with the same name are not indexed by it.
				if (organism != null && !organismsByName.ContainsKey(organism.Name))
				{
					organismsByName.Add(organism.Name, organism);
				}
			}

			return organism;
		}

		public static Organism GetOrganismByNameOrId(QualaraDb db, string nameOrId)
		{
			Organism organism = null;

			// A numeric string with no matching row is tried again as a name, e.g. "12345" with no
			// such id falls through to the name query.
			if (NumId.TryParse(nameOrId, out NumId id))
			{
				organism = GetOrganismById(db, id);
			}

			return organism ?? GetOrganism(db, nameOrId);
		}

		public static IList<Organism> LoadAllOrganisms(QualaraDb db)
		{
			IList<Organism> list = new List<Organism>(100);

			using (QualaraResultSet qualaraResultSet = QualaraDbHelper.SelectB(db, "select * from organism where is_lims_organism=1 order by name", new object[0]))
			{
				while (qualaraResultSet.NextRow())
				{
					NumId id = qualaraResultSet.GetNumId("id");
					string name = qualaraResultSet.GetString("name");
					// Cached instances are reused, so every caller shares one object per id. New
					// ones carry only id and name, and later id lookups return that reduced
					// object.
					if (!organismsById.TryGetValue(id, out Organism organism))
					{
						organism = new Organism(id, name);
						organismsById.Add(id, organism);
						if (!organismsByName.ContainsKey(name))
						{
							organismsByName.Add(name, organism);
						}
					}
					list.Add(organism);
				}
				return list;
			}
		}
	}
}
