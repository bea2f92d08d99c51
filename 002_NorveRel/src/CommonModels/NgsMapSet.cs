using Qualara.Db;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// A map set that holds NGS (variant or expression) data, as listed for the user to pick.
    /// </summary>
    public class NgsMapSet
    {
        public NumId Id { get; set; }
        public string Name { get; set; }

        public NgsMapSet()
        {
        }

        public NgsMapSet(NumId id, string name)
        {
            Id = id;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
