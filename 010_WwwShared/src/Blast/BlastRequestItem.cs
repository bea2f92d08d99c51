/*
 * Carries the settings of one BLAST request: the mapset id, genome DNA ids with an exclude flag,
 * annotation methods, a flag for non-chromosome maps and the BLAST database folder.
 */
using System.Collections.Generic;

namespace WwwShared.Blast {
  public class BlastRequestItem {
    public string MapSetId { set; get; }
    public IList<string> GenomeDnaIds { get; set; }
    public bool IsExcludeList { get; set;}
    public bool IncludeAllNonChromosomeMaps { set; get; }
    public IList<string> Methods { set; get; }
    public string BlastDbFolder { set; get; }

    /// <summary>
    /// Builds a short log form such as "ms:12,mt:[a,b],dna:[3]". Null or empty lists are left out.
    /// </summary>
    public override string ToString() {
      string s = "ms:" + MapSetId;
      
      if (Methods != null && Methods.Count > 0) {
        s += ",mt:[" + string.Join(",", Methods) + "]";
      }
      
      if (GenomeDnaIds != null && GenomeDnaIds.Count > 0) {
        s += ",dna:[" + string.Join(",", GenomeDnaIds) + "]";
      }
      
      return s;
    }
  }
}
