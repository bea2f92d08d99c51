/*
 * Keys an organism configuration by a map set id or, when that is absent, by organism id and
 * genome version. GetHashCode hashes only the parts that Equals compares in each case, so equal
 * keys hash alike.
 */
using System;
using System.Text;
using Qualara.Db;
using Qualara.DataStore;

namespace NorveRel.Qualifier
{
  public class OrganismConfigKey : IItemKey, IEquatable<OrganismConfigKey>
  {
    public NumId? MapSetId { get; private set; }
    public NumId? OrganismId { get; private set; }
    public int? GenomeVersion { get; private set; }

    private OrganismConfigKey()
    {
      MapSetId      = null;
      GenomeVersion = null;
      OrganismId    = null;
    }

    /// <summary>
    /// Chains to the parameterless constructor, so MapSetId stays null and matching falls to
    /// organism and genome.
    /// </summary>
    public OrganismConfigKey(NumId? organismId, int? genomeVersion) : this()
    {
      OrganismId    = organismId;
      GenomeVersion = genomeVersion;
    }

    public OrganismConfigKey(NumId? mapSetId, NumId? organismId, int? genomeVersion)
    {
      MapSetId      = mapSetId;
      OrganismId    = organismId;
      GenomeVersion = genomeVersion;
    }

    public string ToKeyString()
    {
      var buff = new StringBuilder();
      buff.Append("OC_");
      // Missing parts are written as "N", for example "OC_N_<organism>_N".
      buff.Append(MapSetId!=null? MapSetId.ToString() : "N");
      buff.Append("_");
      buff.Append(OrganismId!=null? OrganismId.ToString() : "N");
      buff.Append("_");
      buff.Append(GenomeVersion!=null? GenomeVersion.ToString() : "N");
      return buff.ToString();
    }
    
    public bool Equals(OrganismConfigKey other)
    {
      if(other == null)
      {
        return false;
      }

      // A key is equal in three cases: both map set ids are equal, ignoring the rest; both map set
      // ids are null, the organism ids are equal and the genomes are equal or both null; or both
      // map set and organism ids are null. A key with a map set never equals one without.
      if((MapSetId != null && other.MapSetId != null && MapSetId.Value == other.MapSetId.Value)
      || (MapSetId == null && other.MapSetId == null && OrganismId != null && other.OrganismId != null && OrganismId.Value == other.OrganismId.Value
      && ((GenomeVersion != null && other.GenomeVersion != null && GenomeVersion.Value == other.GenomeVersion.Value)
        || (GenomeVersion == null && other.GenomeVersion == null)))
      || (MapSetId == null && other.MapSetId == null && OrganismId == null && other.OrganismId == null))
      {
        return true;
      }

      return false;
    }

    public override bool Equals(object obj)
    {
      if(ReferenceEquals(null, obj))
      {
        return false;
      }
      if(ReferenceEquals(this, obj))
      {
        return true;
      }
      if(obj.GetType() != GetType())
      {
        return false;
      }
      return Equals((OrganismConfigKey)obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // The seed is 17*23, which is 391. A keyed map set adds its hash here, and the next two
        // steps then multiply by 23 and add 0.
        int result = 17*23 + (MapSetId != null ? MapSetId.GetHashCode() : 0);
        result = (result*23) + (MapSetId == null && OrganismId != null ? OrganismId.GetHashCode() : 0);
        result = (result*23) + (MapSetId == null && OrganismId != null && GenomeVersion != null ? GenomeVersion.GetHashCode() : 0);
        return result;
      }
    }
  }
}
