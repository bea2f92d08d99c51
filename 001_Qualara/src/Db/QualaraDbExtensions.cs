/*
 * Collects every MEF export of the connection provider, command helper and LOB provider contracts
 * once a composition container fills its ImportMany properties.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Qualara.Db {
	public sealed class QualaraDbExtensions {
		[ImportMany(typeof (IQualaraDbConnectionProvider))] 
		public IEnumerable<IQualaraDbConnectionProvider> ConnectionProviders { get; set; }

		[ImportMany(typeof(IQualaraDbCommandHelper))]
		public IEnumerable<IQualaraDbCommandHelper> CommandHelpers { get; set; }

		[ImportMany(typeof(IQualaraDbLobProvider))]
		public IEnumerable<IQualaraDbLobProvider> LobProviders { get; set; }
	}
}
