/*
 * Holds the light metadata of a BLAST search, meaning queries, subject, parameters and type, which
 * is enough to run the search again without the hit data. InitializeFromData fills the queries,
 * type and parameters from a BlastResultData, and GetQuery joins the queries into one FASTA-style
 * text. EqualsByContent compares only what defines the search, while Equals also requires the same
 * Name, Temporary flag and CreationTime. The derived class adds a list of map set ids to copying,
 * comparison and hashing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Blast;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Blast
{
    /// <summary>This is the non-heavy part of a blast result: only metadata and query string, which are sufficient to re-run a search</summary>
    public class BlastResultMeta
    {
        /// <summary>
        /// Cache for GetQuery. Once it is set, it is returned as is, and MemberwiseClone carries it
        /// over to copies.
        /// </summary>
        private string _queryString;

        public string Name { get; set; }
        public bool Temporary { get; set; }
        public IDictionary<string, string> Queries { get; set; }
        public DateTime CreationTime { get; set; }
        public NumId SubjectOrganismId { get; set; }
        public NumId? SubjectMapSetId { get; set; }
        public string SubjectDisplayName { get; set; }
        public string Parameters { get; set; }
        public Qualara.Blast.Blast.BlastTypes BlastType { get; set; }
        /// <summary>Sum of the queries' HSP counts. To be saved only, for fast retrieval</summary>
        public int TotalHSPs { get; set; }

        public string GetQuery()
        {
            // Each entry becomes ">name" and a newline before its sequence, or just the sequence
            // when the name is empty, and entries are joined by newlines; {"q1": "ACGT"} gives
            // ">q1" with "ACGT" on the next line. Null Queries yields and caches an empty string.
            return _queryString ?? (_queryString = string.Join(Environment.NewLine, 
                     Queries?.Select(kv => (kv.Key.Length > 0 ? ">" + kv.Key + Environment.NewLine : string.Empty) + kv.Value)
                     ?? Enumerable.Empty<string>()));
        }

        public virtual BlastResultMeta DeepCopy()
        {
            var copy = (BlastResultMeta) MemberwiseClone();
            // Only the Queries dictionary is copied; strings are immutable and the ids are
            // structs, so the copy is otherwise independent.
            if (Queries != null) copy.Queries = new Dictionary<string, string>(Queries);
            return copy;
        }

        public virtual BlastResultMeta ShallowCopy()
        {
            return (BlastResultMeta) MemberwiseClone();
        }

        public bool EqualsByContent(BlastResultMeta other)
        {
            // Name, Temporary, CreationTime, SubjectDisplayName and TotalHSPs are left out, so two
            // runs of the same search compare equal here.
            return QualaraUtil.DisctionariesEqual(Queries, other.Queries) 
                && Equals(SubjectOrganismId, other.SubjectOrganismId)
                && Equals(SubjectMapSetId, other.SubjectMapSetId)
                && Equals(Parameters, other.Parameters)
                && Equals(BlastType, other.BlastType);
        }

        protected bool Equals(BlastResultMeta other)
        {
            return object.Equals(Name, other.Name) 
                && Temporary.Equals(other.Temporary)  
                && CreationTime.Equals(other.CreationTime)  
                && EqualsByContent(other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((BlastResultMeta) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same fields that Equals compares; SubjectDisplayName and TotalHSPs
                // are left out of both.
                int hashCode = ((((((((QualaraUtil.GetHashCode(Name) * 397) 
                    ^ Temporary.GetHashCode()) * 397) 
                    ^ CreationTime.GetHashCode()) * 397) 
                    ^ QualaraUtil.GetHashCode(Queries)) * 397) 
                    ^ SubjectOrganismId.GetHashCode()) * 397;
                hashCode = (hashCode ^ QualaraUtil.GetHashCode(SubjectMapSetId)) * 397;
                hashCode = (hashCode ^ QualaraUtil.GetHashCode(Parameters)) * 397;
                hashCode = (hashCode ^ BlastType.GetHashCode());
                return hashCode;
            }
        }

        public void InitializeFromData(BlastResultData blastData)
        {
            if (blastData == null || blastData.BlastList == null)
                return;
            // Replaces any earlier queries. For an empty list, Queries becomes empty while
            // BlastType and Parameters keep their old values.
            Queries = new Dictionary<string, string>();
            var first = true;
            foreach (var blast in blastData.BlastList)
            {
                // BlastType and the "param" post argument are read from the first blast only and
                // taken to hold for the whole search.
                if (first)
                {
                    first = false;
                    BlastType = blast.BlastType;
                    string param = null;
                    blast.PostArguments?.TryGetValue("param", out param);
                    Parameters = param;
                }

                string seq = null;
                blast.PostArguments?.TryGetValue("seq", out seq);
                // A blast with no "seq" argument gets an empty sequence; two blasts with the same
                // QueryName make Dictionary.Add throw an ArgumentException.
                Queries.Add(blast.QueryName, seq ?? string.Empty);
            }
        }
    }

    public class BlastVsMultipleTargetsResultMeta : BlastResultMeta
    {
        public IList<NumId> MapSetIds { get; set; }

        public override BlastResultMeta DeepCopy()
        {
            var copy = (BlastVsMultipleTargetsResultMeta)base.DeepCopy();
            // Copies the list so changes to it do not reach the original.
            if (MapSetIds != null) copy.MapSetIds = new List<NumId>(MapSetIds);
            return copy;
        }

        public override BlastResultMeta ShallowCopy()
        {
            return (BlastResultMeta)MemberwiseClone();
        }

        public bool EqualsByContent(BlastVsMultipleTargetsResultMeta other)
        {
            // Map set ids must match in the same order.
            return base.EqualsByContent(other) && MapSetIds.SequencesEqual(other.MapSetIds);
        }

        protected bool Equals(BlastVsMultipleTargetsResultMeta other)
        {
            // Adds the map set ids to the base comparison of name, flag, time and search content.
            return base.Equals(other) && EqualsByContent(other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((BlastVsMultipleTargetsResultMeta) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (base.GetHashCode() * 397) ^ QualaraUtil.GetHashCode(MapSetIds);
                return hashCode;
            }
        }
    }
}
