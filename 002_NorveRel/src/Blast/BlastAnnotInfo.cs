/*
 * Holds one annotation's id, method, gene name, genome DNA start and end, and map id; ToString
 * prints the method and then the id, separated by a space.
 */
using JetBrains.Annotations;
using Qualara.Db;
namespace NorveRel.Blast
{
    public class BlastAnnotInfo
    {
        public NumId AnnotId { get; set; }
        public string AnnotMethod { get; set; }
        public string GeneName { get; set; }
        public int GenomeDnaStart { get; set; }
        public int GenomeDnaEnd { get; set; }
        public NumId MapId { get; set; }

        public override string ToString()
        {
            return $"{AnnotMethod} {AnnotId}";
        }
    }
}
