/*
 * A trait entry with its own node id and parent node id, plus display data such as sort key,
 * colour and image; it displays as "id: name".
 */
using System.Drawing;
using Qualara.Db;


namespace NorveRel.TO
{
    public class TraitNode
    {
        public NumId NodeId { get; set; }
        public NumId ParentNodeId { get; set; }
        public NumId TraitId { get; set; }
        public string Name { get; set; }
        public string SortKey { get; set; }
        public string Description { get; set; }
        public Color Color { get; set; }
        public Image TraitBrowserImage { get; set; }

        public override string ToString()
        {
            return $"{TraitId}: {Name}";
        }
    }
}
