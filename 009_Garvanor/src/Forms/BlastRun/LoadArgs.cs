/*
 * Two immutable structs that bundle the inputs of a load request and compare field by field, so
 * equal requests hash and compare as equal.
 */
using System;
using Qualara.Db;

namespace Garvanor.Forms.BlastRun
{
  internal struct LoadSeqTextArgs : IEquatable<LoadSeqTextArgs>
  {
    public readonly NorveRel.Plate.BlastRun BlastRun;
    public readonly string Accession;

    public LoadSeqTextArgs(NorveRel.Plate.BlastRun blastRun, string accession)
    {
      BlastRun = blastRun;
      Accession = accession;
    }

    public bool Equals(LoadSeqTextArgs other)
    {
      // BlastRun goes through object.Equals, so two null runs are equal; the accession is compared
      // ordinally and case-sensitively.
      return Equals(BlastRun, other.BlastRun)
        && string.Equals(Accession, other.Accession);
    }

    public override bool Equals(object obj)
    {
      if(obj == null)
        return false;
      // A boxed struct of another type, or null, is never equal.
      return obj is LoadSeqTextArgs && Equals((LoadSeqTextArgs)obj);
    }

    public override int GetHashCode()
    {
      // unchecked lets the multiply wrap on overflow instead of throwing.
      unchecked
      {
        // A null field hashes as 0, consistent with Equals treating two nulls as equal;
        // multiplying by 397 before the XOR makes swapped field values unlikely to hash alike.
        return ((BlastRun != null ? BlastRun.GetHashCode() : 0) * 397)
          ^ (Accession != null ? Accession.GetHashCode() : 0);
      }
    }
  }

  internal struct LoadDetailsArgs : IEquatable<LoadDetailsArgs>
  {
    public readonly NumId BlastRunId;
    public readonly NumId MapSetId;
    public readonly NumId AlignedSequenceId;

    public LoadDetailsArgs(NumId blastRunId, NumId mapSetId, NumId alignedSequenceId)
    {
      BlastRunId = blastRunId;
      MapSetId = mapSetId;
      AlignedSequenceId = alignedSequenceId;
    }

    public bool Equals(LoadDetailsArgs other)
    {
      return BlastRunId.Equals(other.BlastRunId)
        && MapSetId.Equals(other.MapSetId)
        && AlignedSequenceId.Equals(other.AlignedSequenceId);
    }

    public override bool Equals(object obj)
    {
      if(obj == null)
        return false;
      return obj is LoadDetailsArgs && Equals((LoadDetailsArgs)obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Same scheme over the three ids: the running hash is multiplied by 397 and XOR-ed with
        // the next id's hash.
        var hashCode = BlastRunId.GetHashCode();
        hashCode = (hashCode * 397) ^ MapSetId.GetHashCode();
        hashCode = (hashCode * 397) ^ AlignedSequenceId.GetHashCode();
        return hashCode;
      }
    }
  }
}
