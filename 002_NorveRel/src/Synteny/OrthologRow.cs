/*
 * Models one ortholog pairing. An OrthologSubRow holds a gene id, a track id and a start and end
 * position for one side. An OrthologRow pairs two sub-rows, X and Y, reachable by enumeration in
 * X-then-Y order or by index 0 or 1. Both are value types that compare field by field and build
 * hashes by multiplying by 397 and XOR-ing.
 */
using System.Collections.Generic;
using Qualara.Db;

namespace NorveRel.Synteny {

   public struct OrthologSubRow : System.IEquatable<OrthologSubRow> {
      public readonly NumId GeneId;
      public readonly NumId TrackId;
      public readonly int Start, End;

      public OrthologSubRow(NumId geneId, NumId trackId, int start, int end) {
         GeneId  = geneId;
         TrackId = trackId;
         Start   = start;
         End     = end;
      }

      public bool Equals(OrthologSubRow other) => GeneId.Equals(other.GeneId) && TrackId.Equals(other.TrackId) && Start == other.Start && End == other.End;

      public override bool Equals(object obj)   => obj is OrthologSubRow s && Equals(s);
      /// <summary>
      /// Fields are folded in a fixed order, so swapping Start and End usually gives a different
      /// hash.
      /// </summary>
      public override int  GetHashCode()        => ((GeneId.GetHashCode()*397 ^ TrackId.GetHashCode())*397 ^ Start)*397 ^ End;
   }

   /// <summary>A synteny is given as two rows, one for each track.</summary>
   public struct OrthologRow: System.IEquatable<OrthologRow> {
      public readonly OrthologSubRow X, Y;

      public OrthologRow(OrthologSubRow x, OrthologSubRow y) {
         X = x;
         Y = y;
      }

      /// <summary>
      /// Each enumeration yields X first, then Y.
      /// </summary>
      public IEnumerable<OrthologSubRow> SubRows        { get { yield return X; yield return Y; } }

      public OrthologSubRow this[int i] {
         get {
            switch (i) {
               case 0: return X;
               case 1: return Y;
            }
            // Any other index, including negative ones, throws.
            throw new System.IndexOutOfRangeException("Index must be 0 or 1, was " + i);
         }
      }

      public bool Equals(OrthologRow other) => X.Equals(other.X) && Y.Equals(other.Y);

      public override bool Equals(object obj)   => obj is OrthologRow s && Equals(s);
      public override int  GetHashCode()        => X.GetHashCode()*397 ^ Y.GetHashCode();
   }
}
