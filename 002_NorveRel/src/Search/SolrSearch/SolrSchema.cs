// norveRel
//
// Solr-related models and structures
//

using System.Collections.Generic;
using System.Runtime.Serialization;

namespace NorveRel.Search.SolrSearch {
    /// <summary>
    /// Schema as translated from managed schema
    /// </summary>
    [DataContract]
    public class SolrSchema {
        /// <summary>
        /// DataMember here has no Name, so the serialized member names are the property names as
        /// written, such as "FieldTypes". SolrField and SolrFieldType map to lowercase keys
        /// instead.
        /// </summary>
        [DataMember]
        public string Name { get; set; }
        
        [DataMember]
        public double Version { get; set; }

        [DataMember]
        public string UniqueKey { get; set; }

        [DataMember]
        public List<SolrFieldType> FieldTypes { get; set; }

        /// <summary>
        /// Fields and DynamicFields use the same SolrField shape.
        /// </summary>
        [DataMember]
        public List<SolrField> Fields { get; set; }

        [DataMember]
        public List<SolrField> DynamicFields { get; set; }
    }
}
