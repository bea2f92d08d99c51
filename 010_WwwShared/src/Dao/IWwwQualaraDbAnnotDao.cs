using System.Collections.Generic;
using EvvoLia.Annotation;
using Qualara.Db;

namespace WwwShared.Dao
{
    /// <summary>
    /// Annotation methods and gene models of a map set, as the BLAST database export reads them.
    /// </summary>
    public interface IWwwQualaraDbAnnotDao
    {
        ICollection<string> GetAllMethods(NumId mapSetId);

        bool IsMethodCDS(string method);

        IList<GeneCoords> GetAllAnnots(NumId mapSetId, string method, bool withCdsOnly = false);
    }
}
