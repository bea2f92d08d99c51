/*
 * Request and response contracts for formatted annotation names. The single form takes one NumId,
 * either in the path or in the body, and returns the name as a string. The list form takes many
 * IDs and returns a dictionary from each NumId to its name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Annot
{
    [Api("Fetches formatted annotation name for an annotation id.")]
	[Route("/annot/name")]
	[Route("/annot/name/{AnnotId}")]
	[DataContract]
	public class FetchAnnotName
	{
		[DataMember(Order = 1)]
		public NumId AnnotId { get; set; }
	}

	[DataContract]
	public class FetchAnnotNameResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		
		[DataMember(Order = 2)]
		public string Results { get; set; }
	}
	
	/// <summary>
	/// Declares its own route, apart from those of the single-name request, as WebAnnotDao's copy does.
	/// </summary>
	[Api("Fetches formatted annotation name for an annotation id.")]
	[Route("/annots/names")]
	[DataContract]
	public class FetchAnnotNameList
	{
		/// <summary>
		/// The /annots/names path has no placeholder, so the IDs come from the request body or the
		/// query string.
		/// </summary>
		[DataMember(Order = 1)]
		public IList<NumId> AnnotIds { get; set; }
	}

	[DataContract]
	public class FetchAnnotNameListResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		
		[DataMember(Order = 2)]
		public IDictionary<NumId,string> Results { get; set; }
	}
}
