/*
 * Describes one export column as an immutable name, label and kind, where kinds are bit flags that
 * can be combined. Equality and hashing use only Name, so two columns with the same name but
 * different labels or kinds count as equal.
 */
using System;
using JetBrains.Annotations;

namespace NorveRel.Synteny {
   public struct ExportOrthologsColumn: IEquatable<ExportOrthologsColumn> {
      [Flags]
      public enum ColumnKind : byte {
         Basic     = 0b0000_0001,
         Dna       = 0b0000_0010,
         Protein   = 0b0000_0100,
         Qualifier = 0b0000_1000,
         /// <summary>
         /// Sequence is the union of Dna (0b0010) and Protein (0b0100).
         /// </summary>
         Sequence  = 0b0000_0110,
         All       = 0b1111_1111
      }

      [NotNull]   public readonly string Name;
                  public readonly string Label;
                  public readonly ColumnKind Kind;

      public ExportOrthologsColumn([NotNull] string name, string label, ColumnKind kind) {
         Name  = name;
         Label = label;
         Kind  = kind; 
      }

      /// <summary>
      /// The label defaults to the name.
      /// </summary>
      public ExportOrthologsColumn(string name, ColumnKind kind) : this(name, name, kind) {}

      /// <summary>
      /// Label and Kind are ignored here, matching GetHashCode, which hashes only Name.
      /// </summary>
      public bool Equals(ExportOrthologsColumn other) => Name == other.Name;

      public override bool Equals(object obj) {
         return obj is ExportOrthologsColumn s && Equals(s);
      }

      public override int GetHashCode() => Name.GetHashCode();
   }
}
