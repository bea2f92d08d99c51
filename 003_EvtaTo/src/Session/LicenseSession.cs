using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.CommonModels;
using NorveRel.Session;
using EvtaTo.Rest;
using EvtaTo.Util;
using Qualara.Db;
using ServiceStack;
using System.Collections;

namespace EvtaTo.Session
{

/// <summary>
/// Retrieves a new server session or a session token
/// </summary>
    [Api("Retreive a session information.")]
    [Route("/session/{Command}")]
    [DataContract]
    public class ManageLicenseSession
    {
        /// <summary>
        /// Required; it selects which of the remaining fields matter for this call.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        [ApiMember(Description="One of the values of enum CrsSessionCommand, such as login, keepalive, logout, etc.", IsRequired = true)]
        public CrsSessionCommand Command { get; set; }

        [DataMember(Order = 2)]
        [ApiMember(Description="The signature of the client license which is used to identify the client")]
        public string LicenseSignature { get; set; }        

        [DataMember(Order = 3)]
        [ApiMember(Description="User name for login command")]
        public string UserName { get; set; }

        [DataMember(Order = 4)]
        [ApiMember(Description="After successful login used for consequent operations.")]
        public NumId SessionId { get; set; }

        /// <summary>
        /// A file containing server settings and client licensed database keys.
        /// </summary>
        [DataMember(Order = 5)]
        [ApiMember(Description="Encrypted user license, used for login only.")]
        public char[] UserLicense { get; set; }

        /// <summary>
        /// Environment variables on the client machine.
        /// </summary>
        [DataMember(Order = 6)]
        [ApiMember(Description="Optional environment variables on the client side")]
        public IDictionary<string, string> EnvironmentVars { get; set; }

        /// <summary>
        /// Data types that the database supports
        /// </summary>
        [DataMember(Order = 7)]
        [ApiMember(Description="List of data types that the database supports")]
        public string[] SupportedData { get; set; }

        /// <summary>
        /// Initialized from DB or moved to the specified value.
        /// </summary>
        [DataMember(Order = 8)]
        [ApiMember(Description="The current working status for the session")]
        public LicenseStatus WorkingStatus { get; set; }
    }

    [DataContract]
    public class ManageLicenseSessionResponse : IApiResponse
    {
        /// <summary>
        /// Hides the inherited ResponseStatus member with new.
        /// </summary>
        [DataMember(Order=1)]
        public new ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// "command" determines the conent. It can be a full response to login/new session.
        /// Or a few fields documented in <see cref="ManageLicenseSession"/>
        /// Commands logout and takeover lead to null response.
        /// </summary>
        [DataMember(Order=2)]
        public LicenseSession Session { get; set; }

        /// <summary>
        /// Time which expires at the proper logout moment.
        /// </summary>
        [DataMember(Order=3)]
        public DateTime ExpirationTime { get; set; }
    }


    /// <summary>
    /// Registers the protobuf field layout of the session and logging types.
    /// </summary>
    internal class SessionProto : ProtoConfigurator
    {
        public override void Configure(global::ProtoBuf.Meta.RuntimeTypeModel model)
        {
            // Types reached from the fields below, but not listed, are added with default
            // handling.
            model.AutoAddMissingTypes = true;
            model.AllowParseableTypes = true;
            var session = model.Add(typeof(LicenseSession), true);
            // Field numbers are the wire identity for persisted or exchanged sessions; keep them
            // stable.
            session.AddField(1, "SessionId").IsRequired = true;
            session.AddField(2, "StartTime").IsRequired = true;
            session.AddField(3, "LicenseStatus").IsRequired = true;
            session.AddField(4, "ErrorMessage").IsRequired = false;
            session.AddField(5, "ErrorStackTrace").IsRequired = false;

            var token = model.Add(typeof(LicenseToken), true);
            token.AddField(1, "LicenseSession").IsRequired = true;
            token.AddField(2, "UserName").IsRequired = true;
            token.AddField(3, "UserLicense").IsRequired = true;
            // All token fields are marked required, so each one is always written, even when it
            // holds a default value.
            token.AddField(4, "EnvironmentVars").IsRequired = true;

            var ie = model.Add(typeof(UserEvent), true);
            // Only Type is mandatory; the event text is optional.
            ie.AddField(1, "Type").IsRequired = true;
            ie.AddField(2, "ObjectText").IsRequired = false;

            var ee = model.Add(typeof (ExceptionLogItem), true);
            ee.AddField(1, "Reason").IsRequired = false;
            ee.AddField(2, "StackTop").IsRequired = false;
            ee.AddField(3, "StackTrace").IsRequired = false;
            ee.AddField(4, "ErrorMessage").IsRequired = false;
            ee.AddField(5, "TimeStamp").IsRequired = false;

            var pi = model.Add(typeof (PerformanceItem), true);
            pi.AddField(1, "Operation").IsRequired = true;
            pi.AddField(2, "UserText").IsRequired = false;
            pi.AddField(3, "ConnectionKey").IsRequired = false;
            pi.AddField(4, "ApiServerUrl").IsRequired = false;
            pi.AddField(5, "StartTime").IsRequired = false;
            pi.AddField(6, "ElapsedMillis").IsRequired = false;

        }
    }
}
