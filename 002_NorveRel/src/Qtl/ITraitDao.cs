/*
 * Writes trait terms and the relations between them, with an optional colour per trait, and
 * updates specific term names for a set of term ids.
 */
using Qualara.Db;
using Qualara.Obo;
using System.Collections.Generic;
using System.Drawing;

namespace NorveRel.Qtl
{
    public interface ITraitDao : IDao
    {
        NumId InsertTrait(TermRecord term, NumId runId, Color? color = null);
        NumId InsertTraitRelation(NumId termId, NumId otherTermId, string type, bool isParent);
        int UpdateSpecificTermNames(ICollection<NumId> termIds);
    }
}
