/*
 * Describes which details of a BLAST search to retrieve and combines several such requests into
 * one. Merge ORs the Items flags, unions the id collections and picks one value for each
 * single-valued field. It also gathers every input's busy disposables, so disposing the merged
 * request disposes all of them. Equality and hashing look only at Items, AlignedSeqIds and MapIds,
 * so requests that differ only in other fields compare equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Qualara.Blast;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Blast
{
    /// <summary>
    /// This class is used for constraining what (details) we would like to retrieve.
    /// In case of equal occurances for sets, results will be merged, e.g. AlignedSeqIds.
    /// For flags there is an implicit OR operator.
    /// If both a and b is null, then the result is null.
    /// If a is null, then result is b.
    /// If b is null, then result is a.
    /// </summary>
    public class BlastDetailsRequest : ICloneable, IDisposable
    {
        /// <summary>
        /// Disposables handed in at construction or inherited through Merge, each released by
        /// Dispose. It never holds null, since the constructor skips a null argument and Merge only
        /// copies lists built that way.
        /// </summary>
        private readonly IList<IDisposable> busyDisposables;

        public Item Items { get; set; }
        public ICollection<NumId> AlignedSeqIds { get; set; }
        public ICollection<NumId> MapIds { get; set; }
        public ICollection<NumId> AnnotIds { get; set; }
        public ICollection<NumId> GenomeDnaIds { get; set; }
        public NumId? MapSetId { get; set; }
        public NumId? SelectedMapId { get; set; }

        public string BlastFilePath { get; set; }

        /// <summary>
        /// Each member is a separate bit, so flags combine with |; for example SequenceText (0x02)
        /// | Annots (0x10) gives 0x12.
        /// </summary>
        [Flags]
        public enum Item
        {
            None = 0x00,
            SequenceMetadata = 0x01,
            SequenceText = 0x02,
            SequenceQualifiers = 0x04,
            SequenceHits = 0x08,
            Annots = 0x10,
            GenomeDna = 0x20,
            MapsWithHits = 0x40,
            MapSetMetadata = 0x80,
            File = 0x100
        }

        public BlastDetailsRequest()
            : this(null)
        {
        }
        public BlastDetailsRequest(IDisposable busyDisposable)
        {
            busyDisposables = new List<IDisposable>();
            if (busyDisposable != null)
                busyDisposables.Add(busyDisposable);
        }

        /// <summary>
        /// Only Items, AlignedSeqIds and MapIds take part; AnnotIds, GenomeDnaIds, MapSetId,
        /// SelectedMapId and BlastFilePath are ignored, matching GetHashCode.
        /// </summary>
        protected bool Equals(BlastDetailsRequest other)
        {
            return Items == other.Items 
                && AlignedSeqIds.ContainsSameElements(other.AlignedSeqIds) 
                && MapIds.ContainsSameElements(other.MapIds);
        }
        /// <summary>
        /// Ignores busyDisposables!
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((BlastDetailsRequest)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The id collections use unordered hashes, so their element order does not change
                // the result; unchecked lets the multiplication by 397 wrap on overflow.
                return ((int)Items * 397) 
                    ^ (AlignedSeqIds != null ? AlignedSeqIds.GetUnorderedHashCode() : 0) 
                    ^ (MapIds != null ? MapIds.GetUnorderedHashCode() : 0);
            }
        }

        public object Clone()
        {
            // MemberwiseClone is shallow: the clone shares the id collections and the
            // busyDisposables list with this instance.
            return MemberwiseClone();
        }

        public static BlastDetailsRequest Merge(BlastDetailsRequest a, BlastDetailsRequest b)
        {
            if (a == null)
                return b;
            if (b == null)
                return a;

            // For the single values, BlastFilePath keeps a's value when it is set, while
            // SelectedMapId and MapSetId prefer b's and fall back to a's.
            var result = new BlastDetailsRequest
            {
                Items = a.Items | b.Items,
                AlignedSeqIds = MergeSets(a.AlignedSeqIds, b.AlignedSeqIds),
                AnnotIds = MergeSets(a.AnnotIds, b.AnnotIds),
                BlastFilePath = a.BlastFilePath ?? b.BlastFilePath,
                GenomeDnaIds = MergeSets(a.GenomeDnaIds, b.GenomeDnaIds),
                MapIds = MergeSets(a.MapIds, b.MapIds),
                SelectedMapId = b.SelectedMapId ?? a.SelectedMapId,
                MapSetId = b.MapSetId ?? a.MapSetId
            };
            // The result takes over both inputs' disposables, a's first, so disposing it disposes
            // those held by a and by b.
            result.busyDisposables.AddRange(a.busyDisposables);
            result.busyDisposables.AddRange(b.busyDisposables);
            return result;
        }

        private static ICollection<T> MergeSets<T>(ICollection<T> a, ICollection<T> b)
        {
            // A null or empty side returns the other collection itself rather than a copy, so the
            // result may share an instance with an input. Otherwise the HashSet drops duplicates:
            // {1,2} and {2,3} give {1,2,3}.
            if (a == null || a.Count == 0)
                return b;
            if (b == null || b.Count == 0)
                return a;
            var res = new HashSet<T>(a);
            res.AddRange(b);
            return res;
        }

        public override string ToString()
        {
            var s = new StringBuilder("BlastDetailsRequest: {");
            s.Append("Items=").Append(Items);
            s.AppendCollection(" AlSeq", AlignedSeqIds);
            s.AppendCollection(" Map", MapIds);
            s.AppendCollection(" GenomeDna", GenomeDnaIds);
            s.AppendCollection(" Annot", AnnotIds);
            s.AppendCollection(" MapSet", MapSetId);
            s.AppendCollection(" SelMap", SelectedMapId);
            s.AppendCollection(" File", BlastFilePath);
            s.Append("}");
            return s.ToString();
        }

        public void Dispose()
        {
            // Disposes in the order the disposables were added.
            foreach (var disposable in busyDisposables)
            {
                disposable.Dispose();
            }
        }
    }
}
