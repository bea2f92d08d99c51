using System.Collections.Generic;
using Qualara.Db;
using WwwShared.Annotation;

namespace WwwShared.Dao
{
    /// <summary>
    /// Details of annotations by id; an id with no annotation gives null, or is left out of a list.
    /// </summary>
    public interface IWwwAnnotDetailsProvider
    {
        WwwAnnotDetails GetWwwAnnotDetails(NumId annotId);

        ICollection<WwwAnnotDetails> GetWwwAnnotDetails(IEnumerable<NumId> annotIds);
    }
}
