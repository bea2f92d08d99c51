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

        /// <summary>The same map set from two sources (database and VCF files) is one entry of the NGS store's set.</summary>
        public override bool Equals(object obj) => obj is NgsMapSet other && Equals(Id, other.Id);

        public override int GetHashCode() => Id.GetHashCode();

        public override string ToString()
        {
            return Name;
        }
    }
}
