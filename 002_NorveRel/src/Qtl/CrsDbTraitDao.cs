/*
 * Writes trait ontology data: new trait terms with their synonyms, relations between terms, and
 * the display names of given terms. Every method opens its own writable connection. InsertTrait
 * picks one of two prebuilt INSERT statements depending on whether a color is supplied.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Qualara.Db;

namespace NorveRel.Qtl
{
	public class CrsDbTraitDao : CrsDbDao, ITraitDao
	{
		/// <summary>
		/// {0} takes extra column names and {1} the matching bind parameters. The statement hands
		/// the new term_id back through the numid out parameter termId.
		/// </summary>
		private const string INSERT_BASE = "insert into trait_term   (accession_no, display_name, definition, comment_text, is_obsolete, run_id {0}) values   (:accessionNo, :displayName, :def, :comm, :isObsolete, :runId {1}) returning term_id into :termId<numid,out>";

		/// <summary>
		/// Color variant: adds r, g and b columns with their parameters. It is built once, when the
		/// type is initialized.
		/// </summary>
		private static readonly string INSERT_COLOR = string.Format("insert into trait_term   (accession_no, display_name, definition, comment_text, is_obsolete, run_id {0}) values   (:accessionNo, :displayName, :def, :comm, :isObsolete, :runId {1}) returning term_id into :termId<numid,out>", ", r, g, b", ":r, :g, :b");

		private static readonly string INSERT_NO_COLOR = string.Format("insert into trait_term   (accession_no, display_name, definition, comment_text, is_obsolete, run_id {0}) values   (:accessionNo, :displayName, :def, :comm, :isObsolete, :runId {1}) returning term_id into :termId<numid,out>", "", "");

		public NumId InsertTrait(Qualara.Obo.TermRecord term, NumId runId, Color? color = null)
		{
			string query;
			// The list holds parameter names and values in alternating order, name first. Any
			// extra pair must keep this order.
			List<object> list = new List<object>
			{
				"accessionNo",
				term.Id,
				"displayName",
				term.Name,
				"def",
				term.Def,
				"comm",
				term.Comment,
				"isObsolete",
				term.IsObsolete,
				"runId",
				runId
			};
			// Without a color, the r, g and b pairs are never added, matching INSERT_NO_COLOR,
			// whose placeholders are empty.
			if (!color.HasValue)
			{
				query = CrsDbTraitDao.INSERT_NO_COLOR;
			}
			else
			{
				query = CrsDbTraitDao.INSERT_COLOR;
				list.Add("r");
				list.Add(color.Value.R);
				list.Add("g");
				list.Add(color.Value.G);
				list.Add("b");
				list.Add(color.Value.B);
			}
			using (IQualaraDbConnection crsDB = OpenConnection(readOnly: false))
			{
				// The returned value is the termId out parameter named in the call. It is then
				// used as the foreign key for every synonym inserted below.
				NumId termId = (NumId)QualaraDbHelper.InsertReturningB(crsDB.Db, query, "termId", list.ToArray());
				// A null Synonyms collection means the term is inserted without any synonym rows.
				if (term.Synonyms != null)
				{
					foreach (Qualara.Obo.TermSynonym synonym in term.Synonyms)
					{
						QualaraDbHelper.InsertReturningB(crsDB.Db, "insert into term_synonym   (term_id, display_name, synonym_scope, synonym_type) values  (:termId, :displayName, :synScope, :synType) returning term_synonym_id into :synonymId<numid,out>", "synonymId", "termId", termId, "displayName", synonym.Name, "synScope", synonym.Scope, "synType", synonym.Type);
					}
				}
				return termId;
			}
		}

		public NumId InsertTraitRelation(NumId termId, NumId otherTermId, string type, bool isParent)
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection(readOnly: false))
			{
				// Returns the new term_relation_id. isParent is stored as given, and the direction
				// between termId and otherTermId is decided by the caller.
				return (NumId)QualaraDbHelper.InsertReturningB(qosmicDB.Db, "insert into term_relation   (term_id, related_term_id, relation_type, is_parent) values   (:termId, :relTermId, :relType, :isParent) returning term_relation_id into :relationId<numid,out>", "relationId", "termId", termId, "relTermId", otherTermId, "relType", type, "isParent", isParent);
			}
		}

		public int UpdateSpecificTermNames(ICollection<NumId> termIds)
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection(readOnly: false))
			{
				int updatedCount = 0;
				// SplitInClause breaks the ids into chunks so each IN list stays bounded. The rows
				// changed in each chunk are added up and returned.
				foreach (IEnumerable<NumId> chunk in QueryUtils.SplitInClause(termIds))
				{
					// Appends " [accession]" to the name, for example "Leaf width" with "X:7"
					// becomes "Leaf width [X:7]". Rows whose name already ends in "]" are skipped,
					// so a second run does not append the accession again.
					updatedCount += QualaraDbHelper.DmlB(qosmicDB.Db, "update trait_term set display_name = display_name || ' [' || accession_no || ']' where term_id in (:idList<list(numid)>)   and accession_no is not null   and display_name not like '%]' ", "idList", chunk.ToList());
				}
				return updatedCount;
			}
		}
	}
}
