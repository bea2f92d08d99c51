using Qualara.Db;

namespace NorveRel.Highlight
{
    /// <summary>
    /// The group that an annotation belongs to, highlighted as a whole: the group's id and the
    /// annotation through which it was found.
    /// </summary>
    public class AnnotGroupInfo : IItemHighlight
    {
        public NumId GroupId { get; set; }
        public NumId PrimaryAnnotId { get; set; }

        public AnnotGroupInfo()
        {
        }

        public AnnotGroupInfo(NumId groupId, NumId primaryAnnotId)
        {
            GroupId = groupId;
            PrimaryAnnotId = primaryAnnotId;
        }

        public NumId GlobalId => GroupId;
    }
}
