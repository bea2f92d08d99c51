/*
 * Request and response contracts for the properties of one annotation. The two LoadAnnotOptions
 * members choose what to load: the Api text says required ones come from cache or the database,
 * and optional ones only if cached. The answer comes back as a single AnnotProperties.
 */
using System.Runtime.Serialization;
using NorveRel.Annot;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Annot
{
	[Api("Fetches all required annotation properties from cache or database" +
	     " and all optional annotation properties that are cached.")]
	[Route("/annot/properties")]
	[Route("/annot/properties/{RequiredProperties}/{OptionalProperties}/{AnnotId}/{MapId}/{AddGeneName}")]
	[DataContract]
	public class FetchAnnotProperties
	{
		[DataMember(Order = 1)]
		public LoadAnnotOptions RequiredProperties { get; set; }

		[DataMember(Order = 2)]
		public LoadAnnotOptions OptionalProperties { get; set; }

		[DataMember(Order = 3)]
		public NumId AnnotId { get; set; }

		/// <summary>
		/// MapId and MapSetId are nullable, so the request can leave them out. AddGeneName, Extra5
		/// and Extra3 fall back to false and 0 when absent.
		/// </summary>
		[DataMember(Order = 4, IsRequired = false)]
		public NumId? MapId { get; set; }

		[DataMember(Order = 5, IsRequired = false)]
		public bool AddGeneName { get; set; }

		[DataMember(Order = 6, IsRequired = false)]
		public NumId? MapSetId { get; set; }

		/// <summary>
		/// Extra5 and Extra3 share their names with the first two UnsplicedSeqDetails members
		/// mapped in AnnotProto.
		/// </summary>
		[DataMember(Order = 7, IsRequired = false)]
		public int Extra5 { get; set; }

		[DataMember(Order = 8, IsRequired = false)]
		public int Extra3 { get; set; }
	}

	[DataContract]
	public class FetchAnnotPropertiesResponse: Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public AnnotProperties Results { get; set; }
	}
}
