/*
 * Request and response contracts for loading one tile of annotation labels for a track. The
 * response returns the tile as a single compressed byte array, not as label objects.
 */
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Annot
{
	[Api("Loads compressed labels for a single annot track tile")]
	[Route("/annot/label/tile")]
	[Route("/annot/label/tile/{GenomeDnaId}/{Method}")]
	[DataContract]
	public class LoadAnnotLabelsBlock
	{
		[DataMember(Order = 1, IsRequired = false)]
		public NumId GenomeDnaId { get; set; }
		
		[DataMember(Order = 2, IsRequired = false)]
		public string Method { get; set; }
		
		/// <summary>
		/// NucRange is the only member marked required, yet it has no slot on either route. It must
		/// therefore come from the query string or the body, even when GenomeDnaId and Method are
		/// in the path.
		/// </summary>
		[DataMember(Order = 3, IsRequired = true)]
		public IntLightInterval NucRange { get; set; }
		
		[DataMember(Order = 4, IsRequired = false)]
		public NumId TrackId { get; set; }
	}

	[DataContract]
	public class LoadAnnotLabelsBlockResponse: Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public byte[] CompressedBlock { get; set; }
	}
}
