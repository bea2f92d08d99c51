/*
 * Builds track queries by appending parameter-bound filters to a base select, which must define
 * the ms, o and t aliases these filters use.
 */
using Qualara.Db.Query;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Annot
{
    /// <summary>
    /// Simple query builder class for track related queries.
    /// </summary>
    class AnnotTrackQuery : SimpleQueryBuilder
    {
        /// <summary>
        /// A trailing space is added to select when missing, so it stays separated from the clauses
        /// appended later.
        /// </summary>
        public AnnotTrackQuery(string select, string where) 
            : base(select.EndsWith(" ") ? select : (select + " "))
        {
            AddWhere(where);
        }

        #region Public methods

        public void SetTrackClause([CanBeNull] string organismName, [CanBeNull] string mapSetAccession, [CanBeNull] string trackName)
        {
            // A map set accession overrides the organism name, which is then ignored; with neither
            // given, no map set or organism filter is added.
            if (!string.IsNullOrEmpty(mapSetAccession))
                AddWhere(" ms.accession_no = :mapSetAcc ", "mapSetAcc", mapSetAccession);
            else if (!string.IsNullOrEmpty(organismName))
                AddWhere(" o.name = :orgName ", "orgName", organismName);

            if (!string.IsNullOrEmpty(trackName))
                AddWhere(" t.track_name = :trackName ", "trackName", trackName);
        }

        public void SetTrackClause(NumId mapSetId, [CanBeNull]string trackName)
        {
            AddWhere(" ms.map_set_id = :mapSetId ", "mapSetId", mapSetId);
            if (!string.IsNullOrEmpty(trackName))
                AddWhere(" t.track_name = :trackName ", "trackName", trackName);
        }

        #endregion
    }
}
