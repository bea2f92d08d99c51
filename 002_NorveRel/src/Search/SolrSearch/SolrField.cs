// norveRel
//
// Solr-related models and structures
//

using System.Runtime.Serialization;

namespace NorveRel.Search.SolrSearch {
    /// <summary>
    /// Field as translated from managed schema
    /// </summary>
    [DataContract]
    public class SolrField {
        /// <summary>
        /// Member names are the schema JSON keys; a boolean flag absent from the input deserializes
        /// as false.
        /// </summary>
        [DataMember( Name = "name" )]
        public string Name { get; set; }

        [DataMember( Name = "type" )]
        public string Type { get; set; }

        // boolean props
        [DataMember( Name = "indexed" )]
        public bool Indexed { get; set; }
        
        [DataMember( Name = "stored" )]
        public bool Stored { get; set; }
        
        [DataMember( Name = "multiValued" )]
        public bool MultiValued { get; set; }

        [DataMember( Name = "required" )]
        public bool Required { get; set; }
    }
}
