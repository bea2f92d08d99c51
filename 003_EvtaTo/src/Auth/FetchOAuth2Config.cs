using System.Runtime.Serialization;
using ServiceStack;

namespace EvtaTo.Auth
{
	/// <summary>
	/// Request with no parameters: asks the API server for the OAuth2 providers that users sign
	/// in with; answered by <see cref="FetchOAuth2ConfigResponse"/>.
	/// </summary>
	[Api("Fetches the OAuth2 providers that users sign in with.")]
	[Route("/auth/oauth2/config")]
	[DataContract]
	public class FetchOAuth2Config : IReturn<FetchOAuth2ConfigResponse>
	{
	}
}
