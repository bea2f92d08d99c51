/*
 * Plain data holders: a qualifier name with its values, each value listed with the NumId values in
 * QtlId.
 */
using Qualara.Db;
using System.Collections.Generic;

namespace NorveRel.Qualifier
{
    public class QtlQualifierModel
    {
        public string QualName { get; set; }
        public List<QtlQualifierInfo> QualifierInfo { get; set; }
    }
    public class QtlQualifierInfo
    {
        public string QualValue { get; set; }
        public List<NumId> QtlId { get; set; }
    }

}
