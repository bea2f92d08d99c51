/*
 * Request and response contracts for the orthologs of one annotation, returned as a list of
 * Ortholog. On the longer route, AnnotId, MaxRank and LoadOnlyAnnotIds all come from the path.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.CommonModels;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Annot
{
	[Api("Fetches orthologs for an annotation id.")]
	[Route("/annot/orthologs")]
	[Route("/annot/orthologs/{AnnotId}/{MaxRank}/{LoadOnlyAnnotIds}")]
	[DataContract]
	public class FetchOrthologs
	{
		[DataMember(Order = 1)]
		public NumId AnnotId { get; set;}

		[DataMember(Order = 2)]
		public int MaxRank { get; set; }

		/// <summary>
		/// A missing flag binds as false and a missing MaxRank as 0, because neither is nullable.
		/// </summary>
		[DataMember(Order = 3)]
		public bool LoadOnlyAnnotIds { get; set; }
	}

	[DataContract]
	public class FetchOrthologsResponse: Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IList<Ortholog> Results { get; set; }
	}
}
