/*
 * Models a Solr analyzer definition as a tokenizer plus an ordered list of filters, each described
 * by a class and a pattern. Value equality lets two definitions be compared member by member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.XPath;

namespace NorveRel.Search.SolrSearch
{
    [DataContract]
    public class SolrTokenizer : System.IEquatable<SolrTokenizer>
    {
        /// <summary>
        /// The data member names set the serialized keys, so these properties read and write
        /// "class" and "pattern".
        /// </summary>
        [DataMember (Name = "class")]
        public string Class { get; set; }
        [DataMember (Name = "pattern")]
        public string Pattern { get; set; }

        public bool Equals(SolrTokenizer other)
        {
            // Static String.Equals is ordinal and treats two nulls as equal, so a tokenizer
            // without a pattern matches another without one.
            return System.String.Equals(Class, other.Class) && System.String.Equals(Pattern, other.Pattern);
        }
    }

    /// <summary>
    /// Crazy enough, but this is really what is required to compare analyzers in Solr when the API is not implemented so far.
    /// </summary>
    [DataContract]
    public class SolrAnalyzer : System.IEquatable<SolrAnalyzer>
    {
        [DataMember (Name = "tokenizer")]
        public SolrTokenizer Tokenizer { get; set; }
        [DataMember (Name = "filters")]
        public List<SolrTokenizer> Filter { get; set; }

        public bool Equals(SolrAnalyzer other)
        {
            // The tokenizer is compared first, and it must be non-null on this instance.
            var equalz = Tokenizer.Equals(other.Tokenizer);

            if (equalz)
            {
                // Two null filter lists count as equal, and a single null list makes the analyzers
                // differ.
                if (Filter != null && other.Filter != null)
                {
                    equalz = equalz && (Filter.Count == other.Filter.Count);
                }
                else
                {
                    equalz = equalz && Filter == null && other.Filter == null;
                }
            }

            if (equalz && Filter != null)
            {
                // This loop runs only once the counts agree. It compares filters position by
                // position, so [A, B] and [B, A] differ.
                for (var i = 0; i < Filter.Count; ++i)
                {
                    equalz = equalz && Filter[i].Equals(other.Filter[i]);
                }
            }
            
            return equalz;
        }
    }
}
