/*
 * Fetches the latest application and data versions from the API server, using one request type and
 * one typed response for each, and returns the response's Result.
 */
using System.Runtime.Serialization;
using EvtaTo.Rest;
using NorveRel.Version;
using ServiceStack;

namespace EvtaTo.Version
{
    /// <summary>
    /// Asks the API server for the latest application and data versions that its database
    /// records.
    /// </summary>
    public class WebVersionDao : QualaraWebDao, IVersionDao
    {
        public VersionInfo GetLatestVersion()
        {
            return Send<GetLatestVersionResponse, GetLatestVersion>(new GetLatestVersion()).Result;
        }

        public DataVersionInfo GetLatestDataVersion()
        {
            return Send<GetLatestDataVersionResponse, GetLatestDataVersion>(new GetLatestDataVersion()).Result;
        }
    }

    /// <summary>
    /// Carries no fields; the type alone names the request.
    /// </summary>
    [Api("Loads the latest application version recorded in the database.")]
    [DataContract]
    public class GetLatestVersion
    {
    }

    [DataContract]
    public class GetLatestVersionResponse : IApiResponse
    {
        /// <summary>
        /// Order fixes each member's place when serialized; ResponseStatus is the ServiceStack slot
        /// for error details, and Result holds the version.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public VersionInfo Result { get; set; }
    }

    [Api("Loads the latest data versions recorded in the database.")]
    [DataContract]
    public class GetLatestDataVersion
    {
    }

    [DataContract]
    public class GetLatestDataVersionResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Same layout as GetLatestVersionResponse, with DataVersionInfo as the result.
        /// </summary>
        [DataMember(Order = 2)]
        public DataVersionInfo Result { get; set; }
    }
}
