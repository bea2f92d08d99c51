/*
 * Represents a highlight identified only by its global NumId.
 */
using Qualara.Db;

namespace NorveRel.Highlight
{
    public interface IItemHighlight
    {
        NumId GlobalId { get; }
    }
}
