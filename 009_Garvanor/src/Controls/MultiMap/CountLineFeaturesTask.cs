/*
 * Holds the data passed between steps that count features on variety lines. ExtraLineInfo pairs a
 * line with a count whose increment stops at the top of the ushort range. The two task types copy
 * the lines they are given into a new list when they are built, and their Equals methods return
 * false, so two tasks never count as equal. LoadFeaturesResult pairs a feature list with features
 * grouped by NumId.
 */
using System.Collections.Generic; using System.Linq; using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap {
   internal struct ExtraLineInfo {
      public readonly IVarietyLine Line; public readonly ushort Count;
      public ExtraLineInfo(IVarietyLine line, ushort count) { Line = line; Count = count; }
      public ExtraLineInfo DecrementCount() { return new ExtraLineInfo(Line, (ushort)(Count - 1)); }
      /// <summary>
      /// At ushort.MaxValue (65535) the same value is returned, so the count stays at 65535 instead
      /// of wrapping to 0.
      /// </summary>
      public ExtraLineInfo IncrementCount() { return Count != ushort.MaxValue ? new ExtraLineInfo(Line, (ushort)(Count + 1)) : this; }
   }

   internal class CountLineFeaturesTask : VarietyLineTask, System.IEquatable<CountLineFeaturesTask> {
      public readonly ICollection<IVarietyLine> Lines;
      public CountLineFeaturesTask(ICollection<IVarietyLine> lines) : base(null, 1, "Load feature count") {
         // The list copy means later changes to the caller's collection do not alter this task's
         // lines.
         Lines = lines.ToList();
      }
      /// <summary>
      /// Equality always answers false, even for the same instance.
      /// </summary>
      public bool Equals(CountLineFeaturesTask other) { return false; }
      public override bool Equals(object obj) { return false; }
      public override int GetHashCode() { return 0; }
      public override string UserText => Lines != null ? $"{Lines.Count} lines" : "";
   }

   internal class CountCommonFeaturesTask : VarietyLineTask, System.IEquatable<CountCommonFeaturesTask> {
      public readonly ICollection<IVarietyLine> NonRefLines;
      public readonly bool IsCustomReference;
      public CountCommonFeaturesTask(IVarietyLine referenceLine, ICollection<IVarietyLine> lines, bool isCustomReference)
        : base(referenceLine, 1, "Count common features") {
         NonRefLines = lines.ToList();
         IsCustomReference = isCustomReference;
      }
      public bool Equals(CountCommonFeaturesTask other) { return false; }
      public override bool Equals(object obj) { return false; }
      public override int GetHashCode() { return base.GetHashCode(); }
      /// <summary>
      /// With three lines the text reads as the reference line followed by " x 3 lines".
      /// </summary>
      public override string UserText => $"{Line} x {NonRefLines?.Count.ToString() ?? "??"} lines";
   }

   internal struct LoadFeaturesResult {
      public readonly IList<ILineFeature> Features; public readonly IDictionary<Qualara.Db.NumId, IEnumerable<ILineFeature>> FeaturesByGlobalId;
      public LoadFeaturesResult(IList<ILineFeature> features, IDictionary<Qualara.Db.NumId, IEnumerable<ILineFeature>> featuresByGlobalId) {
         Features = features; FeaturesByGlobalId = featuresByGlobalId;
      }
   }
}
