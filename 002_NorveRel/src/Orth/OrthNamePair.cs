/*
 * Mutable value pairing a from-side name with a to-side name.
 */
namespace NorveRel.Orth
{
    public struct OrthNamePair
    {
        public string NameFrom { get; set; }
        public string NameTo { get; set; }
    }
}
