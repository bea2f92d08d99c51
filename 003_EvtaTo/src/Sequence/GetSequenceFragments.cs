/*
 * Carries a request for several sequence fragments of one genome DNA record, plus the writer that
 * streams them back. Ranges travel as a list of LightInterval<int>: SetNucRanges fills that list
 * from Interval objects, and GetNucRanges rebuilds Interval objects from it. On the response side,
 * GetSequenceFragmentsStreamResult holds interval and sequence pairs and writes them to the
 * response as an octet stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using ServiceStack;
using ServiceStack.Web;

namespace EvtaTo.Sequence
{
    [Api("Extracts multiple sequence fragments from the given GENOME_DNA")]
    [Route("/genome-dna/frags/{GenomeDnaId}")]
    [DataContract]
    public class GetSequenceFragments : IReturn<Stream>
    {
        [DataMember(Order = 1, IsRequired = true)]
        public NumId GenomeDnaId { get; set; }

        /// <summary>
        /// Serialized form of the ranges; set it through SetNucRanges, not directly.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public ICollection<LightInterval<int>> NucRangesLight { get; set; }

        /// <summary>
        /// Rebuilds each Interval from the light interval's Left and Right. Returns null when no
        /// ranges were set.
        /// </summary>
        public ICollection<Interval> GetNucRanges()
        {
            if (NucRangesLight != null)
                return NucRangesLight.Select(iv => new Interval(iv.Left, iv.Right)).ToList();
            return null;
        }

        public void SetNucRanges(ICollection<Interval> value)
        {
            // Null input gives null. Null entries and entries whose IsValid is false are dropped,
            // so the sent list can be shorter than the input.
            NucRangesLight = value == null ? null : value.Where(iv => iv != null && iv.IsValid).Select(iv => new LightInterval<int>(iv.Start, iv.End, iv.Length)).ToList();
        }
    }

    /// <summary>
    /// ServiceStack response body that writes the fragment pairs straight to the HTTP output
    /// stream.
    /// </summary>
    public class GetSequenceFragmentsStreamResult : IStreamWriter, IHasOptions
    {
        private readonly ICollection<KeyValuePair<Interval, string>> frags;

        public IDictionary<string, string> Options { get; private set; }

        public GetSequenceFragmentsStreamResult(ICollection<KeyValuePair<Interval, string>> frags)
        {
            this.frags = frags;
            // Marks the body as binary so ServiceStack does not try to serialize it.
            Options = new Dictionary<string, string>() { { "Content-Type", "application/octet-stream" } };
        }

        public void WriteTo(Stream responseStream)
        {
            // WebSequenceDao.GetDirectSequenceFragments reads this stream back with
            // SeqFragmentStreamUtils.ReadFragments.
            SeqFragmentStreamUtils.WriteFragments(responseStream, frags);
            responseStream.Flush();
        }
    }
}
