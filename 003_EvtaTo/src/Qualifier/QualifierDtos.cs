/*
 * Request and response message types for looking up organism configuration and qualifiers through
 * the REST service. Each request class carries its ServiceStack route, and each response pairs a
 * ResponseStatus with one payload. The DataMember Order values fix each member's position when
 * serialized, so renumbering or reusing an existing order breaks client and server compatibility.
 */
using NorveRel.CommonModels;
using NorveRel.Qualifier;
using Qualara.Db;
using EvtaTo.Rest;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.Common;

namespace EvtaTo.Qualifier {
    // ******************
    //
    // OrganismConfig
    //
    // ******************

	[Api("Fetches the whole organism_config table.")]
    [Route("/oc_table")]
	[DataContract]
    public class FetchOrganismConfig{}

	[DataContract]
    public class FetchOrganismConfigResponse : IApiResponse{

        /// <summary>
        /// In every response here, order 1 holds the status and order 2 holds the payload.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }
		
        [DataMember(Order = 2)]
        public IList<OrganismConfigRow> Results { get; set; }
    }

    [Api("Fetches qualifier information from MAP_QUALIFIER table.")]
    [Route("/MapQualifier/{MapId}")]
    [DataContract]
    public class FetchMapQualifier {
		/// <summary>
		/// ServiceStack fills this property from the {MapId} segment of the route.
		/// </summary>
		[DataMember(Order = 1)]
        public NumId MapId { get; set; }
    }

    [DataContract]
    public class FetchMapQualifierResponse : IApiResponse {
        
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<QualifierContent> Results { get; set; }
    }

    // ******************
    //
    // QualifierTabs
    //
    // ******************
    [Api("Fetches the whole qualifier_tab table.")]
    [Route("/qual_tab_table")]
    [DataContract]
    public class FetchQualifierTabs{}

    [DataContract]
    public class FetchQualifierTabsResponse : IApiResponse {
        
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }
		
        /// <summary>
        /// Unlike the other responses, this payload is a single configuration object rather than a
        /// list of rows.
        /// </summary>
        [DataMember(Order = 2)]
        public QualifierTabConfig Result { get; set; }
    }

    // ******************
    //
    // QualifierInfo
    //
    // ******************
	/// <summary>
	/// For a given list of qualifier names fetches collection of detailed info
    /// </summary>
	[Api("For a given list of qualifier names fetches collection of detailed info")]
	[Route("/qual_info/{qualNames}")]
    [DataContract]
	public class FetchQualifierInfos{
        /// <summary>
        /// The route uses {qualNames} while the property is named QualNames, so route binding
        /// relies on ServiceStack matching names regardless of case.
        /// </summary>
        [DataMember(Order = 1)]
		public IList<string> QualNames { get; set; }

        /// <summary>
        /// If a user knows what type of qualifier he needs info for,
        /// he can specify that here
        /// </summary>
        [DataMember(Order = 2)]
        public QualifierTables? FilterType { get; set; }
	}

    [DataContract]
    public class FetchQualifierInfosResponse : IApiResponse{
        
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

		/// <summary>
		/// This result is a dictionary of QualifierInfo keyed by string, not a list like the other
		/// results.
		/// </summary>
		[DataMember(Order = 2)]
		public IDictionary<string, QualifierInfo> Result { get; set; }
    }
}
