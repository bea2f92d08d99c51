/*
 * Reads trait term details from the database. GetTraitTermDetails combines synonyms with parent,
 * child and other term relations, and adds cross-references only when the caller asks for them.
 * Each part comes from a private helper that opens its own connection, runs one QtlDb query and
 * disposes the connection. SupportsTermXRefs reports whether the database has a cross-reference
 * table.
 */
using System.Collections.Generic;
using Qualara.Db;
using Qualara.Obo;
using NorveRel.Qtl;
using NorveRel.TO;

namespace NorveRel.Term {

    public class QualaraDbTraitTermDao : CrsDbDao, ITraitTermDao {

        public TraitTermDetails GetTraitTermDetails(NumId traitTermId, bool loadXRefs = false) {
            // Four queries run one after another, each on its own connection, in argument order:
            // synonyms, parents, children, others.
            var ttd = new TraitTermDetails(GetSynonyms(traitTermId), GetParentTermRelation(traitTermId), GetChildTermRelation(traitTermId), GetOtherTermRelation(traitTermId));
            // Cross-references cost a fifth connection. When loadXRefs is false, TermXrefs is not
            // assigned here.
            if (loadXRefs)
                ttd.TermXrefs = GetTraitTermXRefs(traitTermId);
            return ttd;
        }

        #region Private db helper methods 

        private IList<TraitTermXRef> GetTraitTermXRefs(NumId traitTermId) {
            // The using block disposes the connection as soon as the QtlDb call returns its list.
            using (var conn = OpenConnection(true))
                return QtlDb.GetTraitTermDbXRefs(conn.Db, traitTermId);
        }

        private IList<TraitTermRelation> GetChildTermRelation(NumId parentTermId) {
            using (var conn = OpenConnection(true))
                return QtlDb.GetChildTermRelation(conn.Db, parentTermId);
        }

        private IList<TraitTermRelation> GetParentTermRelation(NumId childTermId) {
            using (var conn = OpenConnection(true))
                return QtlDb.GetParentTermRelation(conn.Db, childTermId);
        }

        private IList<TraitTermRelation> GetOtherTermRelation(NumId termId) {
            using (var conn = OpenConnection(true))
                return QtlDb.GetOtherTermRelation(conn.Db, termId);
        }

        private IList<TermSynonym> GetSynonyms(NumId termId) {
            using (var conn = OpenConnection(true))
                return QtlDb.GetTermSynonyms(conn.Db, termId);
        }

        /// <summary>
        /// Checks whether the cross-reference table exists, so a caller can find out before
        /// requesting details with loadXRefs.
        /// </summary>
        public bool SupportsTermXRefs() {
            using (var dc = OpenConnection(true))
                return QtlDb.HasTermXrefTable(dc.Db);
        }

        #endregion
    }
}
