using JetBrains.Annotations;
using NorveRel.Auth;
using NorveRel.CommonModels;
using NorveRel.Search.SearchIndex;
using NorveRel.Tracks;
using NorveRel.Version;
using ProtoBuf.Meta;
using Qualara.Cache;
using Qualara.Cache.Object;

namespace EvtaTo.Util
{
    /// <summary>
    /// Protobuf layout of the types that the API server's answers carry and that have no data
    /// contract of their own: their members are numbered from 1 in the order they are declared.
    /// Numbers are wire tags, so changing or reusing one breaks data already serialized.
    /// </summary>
    [UsedImplicitly]
    public class AnswerTypesProto : ProtoConfigurator
    {
        public override void Configure(RuntimeTypeModel model)
        {
            Add(model, typeof(VersionInfo), "Version", "LatestProcessRun", "ApplicationUpdateUrl");
            Add(model, typeof(ProcessRun), "RunId", "Description", "DateCreated").AddSubType(10, typeof(GdnaProcessRun));
            Add(model, typeof(GdnaProcessRun), "OrganismName", "SourceId", "OrganismId");
            Add(model, typeof(DataVersionInfo), "Supported", "DataVersions");
            Add(model, typeof(DataVersion), "MapSetId", "Category", "Key", "DateModified");
            Add(model, typeof(SearchOptions), "Id", "TrackName", "MapSetId", "Options");
            Add(model, typeof(TrackSearchOptions), "SkipIndexing", "EnableWildcard");
            Add(model, typeof(UpdateSearchIndexResult), "Success", "Message", "TotalItems", "ProcessedItems", "UpdatedItems",
                "UpdateSeconds", "SecondsLeft", "ErrorDetails");
            Add(model, typeof(OAuth2Provider), "Name", "Type", "ConfigUrl", "Tenant", "ClientId", "ClientSecret", "Scopes");
            Add(model, typeof(CacheSchemaStats), "SchemaTables", "SchemaColumns");
            Add(model, typeof(DiskBackedCacheStats), "DiskUsageBytes", "WastedSpaceBytes", "EntryCount", "CategoryVersions");
        }
    }
}
