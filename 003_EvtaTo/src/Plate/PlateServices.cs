/*
 * Declares the ServiceStack request and response DTOs for filling in a track connector ribbon's
 * details. WebPlateDao.UpdateTrackConnectorDetails sends the request with the id and the current
 * details, and reads Details back from the response.
 */
using System.Runtime.Serialization;
using NorveRel.Plate;
using Qualara.Db;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.Plate
{
	#region Link synteny connector ribbons
	/// <summary>
	/// With two routes, TrackConnectorId can come either from the path segment or from the request
	/// body or query.
	/// </summary>
	[DataContract]
	[Route("/link/ribbons/details")]
	[Route("/link/ribbons/details/{TrackConnectorId}")]
	[Api("Retrieves any missing details for a track connector ribbon")]
	public class UpdateTrackConnectorDetails
	{
		[DataMember(Order = 1, IsRequired = true)]
		public NumId TrackConnectorId { get; set; }

		[DataMember(Order = 2, IsRequired = false)]
		public TrackConnectorRibbonDetails Details { get; set; }
	}

	[DataContract]
	public class UpdateTrackConnectorDetailsResponse : IApiResponse, IHasResponseStatus
	{
		/// <summary>
		/// Through IHasResponseStatus, server-side errors are reported in ResponseStatus instead of
		/// Details.
		/// </summary>
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public TrackConnectorRibbonDetails Details { get; set; }
	}
	#endregion
}
