/*
 * Describes what an export should start from: a map set, a single map with optional bounds and
 * selected region, a list of identifiers with their subject types, elements already resolved and
 * grouped by subject type, or any source type carrying user data. Each constructor sets SourceType
 * and only the properties its source needs, leaving the rest at their defaults. Equals and
 * GetHashCode branch on SourceType and compare only the identity of that source, so two requests
 * for the same map are equal even when their names, bounds or regions differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Common;
using NorveRel.Export;

namespace Garvanor.Export
{

  public class ExportInitRequest : IEquatable<ExportInitRequest>
  {
    public ExportSourceType SourceType { get; }

    public NumId MapSetId { get; }
    public string MapSetName { get; }

    public NumId MapId { get; }
    public string MapName { get; }
    public IntervalD MapBounds { get; }
    public IntervalD MapRegion { get; }

    public string SelectedTrackName { get; }

    public ICollection<String> Identifiers { get; }
    public readonly IDictionary<SubjectTypes, ICollection<ResolvedExportElement>> ResolvedElementsBySubjectType;
    public readonly Object UserData;
    public SubjectTypes SubjectTypes { get; }

    /// <summary>
    /// Map-set request: rejects an invalid ID and a null or empty name, while the selected track
    /// name may be null.
    /// </summary>
    public ExportInitRequest(NumId mapSetId, string mapSetName, string selectedTrackName = null)
    {
      if (NumId.INVALID_ID == mapSetId)
        throw new ArgumentException("mapSetId must be a valid ID");
      if (mapSetName == null)
        throw new ArgumentNullException(nameof(mapSetName));
      if (mapSetName.Equals(string.Empty))
        throw new ArgumentException("mapSetName is empty.");
      MapSetId = mapSetId;
      MapSetName = mapSetName;
      SelectedTrackName = selectedTrackName;

      SourceType = ExportSourceType.MAP_SET;
    }

    /// <summary>
    /// Map request: nothing is validated here, and the map-set name, track name, bounds and region
    /// are all optional.
    /// </summary>
    public ExportInitRequest(NumId mapId,
                             string mapName,
                             string mapSetName = null,
                             string selectedTrackName = null,
                             IntervalD mapBounds = null,
                             IntervalD selectMapRegion = null)
    {
      MapId = mapId;
      MapName = mapName;
      MapRegion = selectMapRegion;
      MapSetName = mapSetName;
      MapBounds = mapBounds;
      SelectedTrackName = selectedTrackName;

      SourceType = ExportSourceType.MAP;
    }

    /// <summary>
    /// Identifier-list request: the collection is stored by reference without a null check.
    /// </summary>
    public ExportInitRequest(ICollection<String> identifiers, SubjectTypes subjectTypes)
    {
      Identifiers = identifiers;
      SubjectTypes = subjectTypes;

      SourceType = ExportSourceType.ID_LIST;
    }

    public ExportInitRequest(IDictionary<SubjectTypes, ICollection<ResolvedExportElement>> resolvedElementsBySubjectType)
    {
      if (resolvedElementsBySubjectType == null)
      {
        throw new ArgumentNullException(nameof(resolvedElementsBySubjectType));
      }

      if (resolvedElementsBySubjectType.Count == 0)
      {
        throw new ArgumentException($"{nameof(resolvedElementsBySubjectType)} must contain at least one object.");
      }

      ResolvedElementsBySubjectType = resolvedElementsBySubjectType;
      // SubjectTypes becomes the bitwise OR of every key, so keys A and B leave it as A | B.
      foreach (var st in resolvedElementsBySubjectType.Keys)
      {
        SubjectTypes |= st;
      }

      SourceType = ExportSourceType.ID_LIST;
    }

    /// <summary>
    /// Request for any other source type, where only SourceType and UserData are set and UserData
    /// plays no part in equality.
    /// </summary>
    public ExportInitRequest(ExportSourceType sourceType, Object userData)
    {
      SourceType = sourceType;
      UserData = userData;
    }

    public override bool Equals(Object obj)
    {
      if (obj is null)
        return false;
      if (obj == this)
        return true;
      return obj is ExportInitRequest && this.Equals((ExportInitRequest)obj);
    }

    public bool Equals(ExportInitRequest other)
    {
      if (other is null)
        return false;
      if (ReferenceEquals(other, this))
        return true;
      // The branch is chosen by this instance's SourceType, and each branch also requires the
      // other request to have the same SourceType.
      switch (SourceType)
      {
        case ExportSourceType.MAP:
          // Only the map ID counts here; names, bounds, region and track are ignored.
          return other.SourceType == ExportSourceType.MAP && MapId == other.MapId;
        case ExportSourceType.MAP_SET:
          return other.SourceType == ExportSourceType.MAP_SET && MapSetId == other.MapSetId;
        case ExportSourceType.ID_LIST:
          if (other.SourceType != ExportSourceType.ID_LIST)
            return false;
          if (ResolvedElementsBySubjectType != null)
          {
            if (other.ResolvedElementsBySubjectType == null)
              return false;
            // Equal key flags do not imply equal key sets, so each key is looked up in the other
            // dictionary.
            if (SubjectTypes != other.SubjectTypes || ResolvedElementsBySubjectType.Count != other.ResolvedElementsBySubjectType.Count)
              return false;
            foreach (var kvp in ResolvedElementsBySubjectType)
            {
              // A key missing from the other dictionary makes the requests differ, even though the
              // flags and counts matched.
              if (!other.ResolvedElementsBySubjectType.TryGetValue(kvp.Key, out var otherElements))
                return false;
              if (kvp.Value.Count != otherElements.Count)
                return false;
              if (!kvp.Value.ContainsSameElementsFast(otherElements))
                return false;
            }
            return true;
          }
          else
          {
            if (Identifiers == null)
              return other.Identifiers == null;
            if (other.Identifiers == null)
              return false;
            if (Identifiers.Count() == other.Identifiers.Count() && Identifiers.Any() == false)
              return false;
            // Order matters, so ["a", "b"] and ["b", "a"] are not equal.
            return Identifiers.SequenceEqual(other.Identifiers);
          }
        // Requests of this source type equal only themselves, through the reference check above.
        case ExportSourceType.BLAST_HSPS:
          return false;
        default:
          // Reached for any source type not handled above, for example one passed to the user-data
          // constructor.
          throw new InvalidOperationException($"SourceType \"{SourceType}\" not a valid type.");
      }
    }

    // override object.GetHashCode
    public override int GetHashCode()
    {
      // Hashes only what Equals compares for the source type, so equal requests get equal hashes.
      int hashCode = this.SourceType.GetHashCode();
      switch (SourceType)
      {
        case ExportSourceType.MAP:
          hashCode = (hashCode * 397) ^ MapId.GetHashCode();
          break;
        case ExportSourceType.MAP_SET:
          hashCode = (hashCode * 397) ^ MapSetId.GetHashCode();
          break;
        case ExportSourceType.ID_LIST:
          // Combines the identifiers' hashes in order, matching Equals; resolved-element
          // requests all get the same value per SourceType.
          if (Identifiers != null)
            foreach (var id in Identifiers)
              hashCode = (hashCode * 397) ^ (id?.GetHashCode() ?? 0);
          break;
      }
      return hashCode;
    }
  }
}
