/*
 * Plain data holder pairing TaxNum and OrganismId with an organism's Name and CommonName.
 */
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class OrganismLookupItem
    {
        public NumId TaxNum;
        public NumId OrganismId { get; set; }
        public string Name { get; set; }
        public string CommonName { get; set; }
    }
}
