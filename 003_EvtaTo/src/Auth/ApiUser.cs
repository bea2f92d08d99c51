namespace EvtaTo.Auth
{
	/// <summary>
	/// A user of the API server as the user resolvers hold it: name, secret and whether it may
	/// sign requests.
	/// </summary>
	public class ApiUser : IApiUser
	{
		public string Name { get; set; }
		public string Secret { get; set; }
		public bool IsEnabled { get; set; }
	}
}
