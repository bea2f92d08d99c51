/*
 * Pairs an organism string with an Organism object and holds no logic of its own.
 */
using EvvoLia;

namespace LandaNor
{
    public class OrganismMatch
    {
        public string OrganismFromFile { get; set; }
        public Organism OrganismFromDb { get; set; }
    }
}
