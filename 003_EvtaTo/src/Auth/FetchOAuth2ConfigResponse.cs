/*
 * Response contract that returns the OAuth2 providers as a list next to the usual ResponseStatus.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.Auth;
using ServiceStack;

namespace EvtaTo.Auth
{
	[DataContract]
	public class FetchOAuth2ConfigResponse : Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IList<OAuth2Provider> Providers { get; set; }
	}
}
