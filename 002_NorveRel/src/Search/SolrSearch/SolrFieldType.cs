// norveRel
//
// Solr-related models and structures
//

using System.Runtime.Serialization;

namespace NorveRel.Search.SolrSearch {
    /// <summary>
    /// Field type as translated from managed schema
    /// </summary>
    [DataContract]
    public class SolrFieldType : System.IEquatable<SolrFieldType> {
        /// <summary>
        /// Name takes part in Equals, along with every other data member.
        /// </summary>
        [DataMember( Name = "name" )]
        public string Name { get; set; }

        [DataMember( Name = "class" )]
        public string Class { get; set; }

        [DataMember( Name = "autoGeneratePhraseQueries" )]
        public bool AutoGeneratePhraseQueries { get; set; }

        [DataMember( Name = "positionIncrementGap" )]
        public int PositionIncrementGap { get; set; }

        /// <summary>
        /// The two analyzers are compared through SolrAnalyzer.Equals. Null on both sides counts as
        /// equal.
        /// </summary>
        [DataMember( Name = "indexAnalyzer" )]
        public SolrAnalyzer IndexAnalyzer { get; set; }

        [DataMember( Name = "queryAnalyzer" )]
        public SolrAnalyzer QueryAnalyzer { get; set; }

        // boolean props
        [DataMember( Name = "multiValued" )]
        public bool MultiValued { get; set; }

        [DataMember( Name = "indexed" )]
        public bool Indexed { get; set; }

        [DataMember( Name = "stored" )]
        public bool Stored { get; set; }

        [DataMember( Name = "docValues" )]
        public bool DocValues { get; set; }

        /// <summary>
        /// Equals compares every data member: the strings with string.Equals, which accepts nulls,
        /// and the rest by value. Example: two types that differ only in DocValues are not equal.
        /// The other value must not be null, since its members are read directly.
        /// </summary>
        public bool Equals( SolrFieldType other ) {
            return string.Equals( Name, other.Name ) && 
                   string.Equals( Class, other.Class ) &&
                   this.AutoGeneratePhraseQueries == other.AutoGeneratePhraseQueries &&
                   this.PositionIncrementGap == other.PositionIncrementGap &&
                   ( this.IndexAnalyzer == null ? other.IndexAnalyzer == null : this.IndexAnalyzer.Equals( other.IndexAnalyzer ) ) && 
                   ( this.QueryAnalyzer == null ? other.QueryAnalyzer == null : this.QueryAnalyzer.Equals( other.QueryAnalyzer ) ) &&
                   this.MultiValued == other.MultiValued &&
                   this.Indexed == other.Indexed &&
                   this.Stored == other.Stored &&
                   this.DocValues == other.DocValues;
        }
    }
}
