/*
 * Describes one GET request to the NCBI efetch.fcgi endpoint as a ServiceStack DTO, carrying the
 * database, the UID list, the record type and the return format. The format goes on the wire as
 * the string RetModeString, and the RetMode property converts between that string and the RetMode
 * enum through the RET_MODES table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace EvtaTo.NCBI
{
	/// <summary>
	/// These services mirror those listed at: http://www.ncbi.nlm.nih.gov/corehtml/query/static/eutils_help.html, with 1 extra convenience
	/// method of retrieving sequences.
	/// </summary>
	[DataContract]
	[Route("efetch.fcgi")]
	[Api("Loads sequences from NCBI.")]
	public class EFetch
	{
		/// <summary>
		/// Pairs each wire string with its RetMode value, for example "asn.1" with asn_1, because a
		/// C# enum member name cannot contain a dot. Both accessors of RetMode search this table in
		/// order.
		/// </summary>
		private static readonly KeyValuePair<string, RetMode> [] RET_MODES =
		{
			new KeyValuePair<string, RetMode>("asn.1", EvtaTo.NCBI.RetMode.asn_1),
			new KeyValuePair<string, RetMode>("text", EvtaTo.NCBI.RetMode.text),
			new KeyValuePair<string, RetMode>("xml", EvtaTo.NCBI.RetMode.xml)
		};

		[ApiMember(Name = "db", Description = "Specifies the DB we want to query, as a unique identifier. For more information, " +
											  "see http://www.ncbi.nlm.nih.gov/books/NBK25497/table/chapter2.T._entrez_unique_identifiers_ui?report=objectonly",
			IsRequired = true)]
		[DataMember(Order = 1, IsRequired = true)]
		public NcbiDb Db { get; set; }

		[ApiMember(Name = "id", Description = "The list of UIDs we want to retrieve; all of the IDs must belong to the given database.",
			IsRequired = true)]
		[DataMember(Order = 2, IsRequired = true)]
		public IList<string> Id { get; set; }

		[ApiMember(Name = "rettype", Description = "The kind of data that we want; db-specific.",
			IsRequired = false)]
		[DataMember(Order = 3, IsRequired = false)]
		public RetType RetType { get; set; }

		[ApiMember(Name = "retmode", Description = "The format we want to retrieve; usually, text or xml.",
			IsRequired = false)]
		[DataMember(Order = 4, IsRequired = false)]
		public string RetModeString { get; set; }

		/// <summary>
		/// The serializer ignores this property, so only RetModeString is sent and RetMode is a
		/// typed view over it.
		/// </summary>
		[IgnoreDataMember]
		public RetMode? RetMode
		{
			get
			{
				// A null or empty string means no format was chosen and gives null. Otherwise only
				// an exact, case-sensitive match such as "xml" selects its enum value.
				if(!string.IsNullOrEmpty(RetModeString))
					return RET_MODES.FirstOrDefault(kvp => Equals(kvp.Key, RetModeString)).Value;
				return null;
			}
			set
			{
				// Setting null clears the string so no retmode is sent, and setting RetMode.asn_1
				// stores "asn.1".
				RetModeString = !value.HasValue ? null : RET_MODES.FirstOrDefault(kvp => Equals(kvp.Value, value.Value)).Key;
			}
		}
	}
}
