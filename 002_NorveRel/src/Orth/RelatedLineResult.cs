using System;
using NorveRel.MultiMap;
using JetBrains.Annotations;

namespace NorveRel.Orth {
  /// <summary>
  /// Links a related line with its relation set and, when loaded, the ids of the features linked to
  /// it.
  /// </summary>
  public class RelatedLineResult : ICloneable {

    [NotNull]
    public RelatedLinePair Pair { get; set; }

    [CanBeNull]
    public CompressedTrackRelationSet RelationSet { get; set; }

    [CanBeNull]
    public System.Collections.Generic.IList<Qualara.Db.NumId> LinkedFeatureIds { get; set; }

    public bool Filtered { get; set; }

    /// <summary>
    /// Only used when the set is not in cache. It means that we need to load the collection
    /// of related feature IDs.
    /// </summary>
    public bool NeedLinkedFeatureIds { get; set; }

    public RelatedLineResult() { }

    /// <summary>
    /// LinkedFeatureIds and NeedLinkedFeatureIds keep their defaults here and must be set
    /// separately.
    /// </summary>
    public RelatedLineResult(IVarietyLine line, int? relatedFeatureCount,
                             CompressedTrackRelationSet relationSet,
                             string analysis, bool filtered) {
      this.RelationSet = relationSet;
      this.Pair = new RelatedLinePair {
        Line = line,
        RelatedFeatureCount = relatedFeatureCount,
        Analysis = analysis
      };
      this.Filtered = filtered;
    }

    /// <summary>
    /// Shallow copy; the pair, the relation set and the id list are shared with the original.
    /// </summary>
    public object Clone() {
      return this.MemberwiseClone();
    }
  }
}
