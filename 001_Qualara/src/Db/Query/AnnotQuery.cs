/*
 * Builds a query rooted at the gdna_annot table that can outer-join annotation qualifiers and
 * restrict them to a named set. The constructor registers the base table and clears the join
 * flags. JoinAnnotQualifiers adds the qualifier table and its two selected columns at most once.
 * IncludeQualifiers relies on that join, adds an OR filter, and stores the name list under the key
 * its bind variable uses.
 */
using System.Linq;

namespace Qualara.Db.Query
{
	public class AnnotQuery : Query
	{
		public const string METHOD = "method";
		public const string RUN_ID = "runId";
		public const string ORGANISM_ID = "organismId";
		public const string IS_ACTIVE = "isActive";
		public const string IS_BEST = "isBest";
		public const string IS_WRONG = "isWrong";
		public const string CHROMOSOME_VERSION = "chromosomeVersion";
		public const string CHROMOSOME_NUMBER = "chromosomeNumber";
		public const string PCT_IDENTITY = "minIdentity";
		public const string ANNOT_QUAL_NAMES = "annotQualNames";

		private bool joinSeq;
		private bool joinGdna;
		private bool joinGenomeDna;
		private bool joinChromosome;
		private bool joinExons;
		private bool joinQualifiers;

		public AnnotQuery()
		{
			AddFromTable("gdna_annot", "gdna_annot");

			joinSeq = joinGdna = joinGenomeDna = joinChromosome = joinExons = joinQualifiers = false;
		}

		public void JoinAnnotQualifiers()
		{
			// The flag stops repeated calls, including those from IncludeQualifiers, from adding
			// the table, join condition and columns a second time.
			if (!joinQualifiers)
			{
				var aq = new Table("genbank_annot_qualifier", "annot_qualifier");
				AddFrom(aq);

				AddWhere("gdna_annot.annot_id = annot_qualifier.annot_id(+)");

				Select("annot_qualifier", "qualifier", "annot_qualifier_name");
				Select("annot_qualifier", "value", "annot_qualifier_value");
				joinQualifiers = true;
			}
		}

		public void IncludeQualifiers(params string[] qualifierNames)
		{
			if (qualifierNames == null || qualifierNames.Length < 1)
			{ return; } // we don't need a where clause in this case
			JoinAnnotQualifiers();

			var cwc = new ComboWhereClause();
			cwc.WhereJoiner = "OR";
			cwc.Add(new SqlPassthroughClause("annot_qualifier.qualifier is null"));
			cwc.Add(new SqlPassthroughClause("annot_qualifier.qualifier in (:annotQualNames<list(varchar)>)"));
			AddWhere(cwc);
			this[ANNOT_QUAL_NAMES] = qualifierNames.ToList();
		}
	}
}
