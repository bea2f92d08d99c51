/*
 * Implements IQualifierDao by sending ServiceStack request objects through the inherited Send
 * method and unwrapping each response. Every method replaces a null Results or Result with a new
 * empty list, dictionary or QualifierTabConfig before returning it.
 */
using NorveRel;
using NorveRel.CommonModels;
using NorveRel.Qualifier;
using Qualara.Db;
using System.Collections.Generic;
using System.Security;
using System.Security.Principal;

namespace EvtaTo.Qualifier
{
	public class WebQualifierDao : QualaraWebDao, IQualifierDao
	{

		public IList<NorveRel.Qualifier.OrganismConfigRow> LoadOrganismConfig()
		{
			return Send<FetchOrganismConfigResponse, FetchOrganismConfig>(new FetchOrganismConfig()).Results ?? new List<OrganismConfigRow>();
		}

		/// <summary>
		/// mapId is the sole request field; the qualifiers come back as a list, empty rather than
		/// null when the service sends none.
		/// </summary>
		public IList<QualifierContent> GetMapQualifiers(NumId mapId)
		{
			var resp = Send<FetchMapQualifierResponse, FetchMapQualifier>(new FetchMapQualifier
			{
				MapId = mapId
			});
			return resp.Results ?? new List<QualifierContent>();
		}

		public QualifierTabConfig LoadQualifierTabsInfo()
		{
			var resp = Send<FetchQualifierTabsResponse, FetchQualifierTabs>(new FetchQualifierTabs());
			return resp.Result ?? new QualifierTabConfig();
		}

		public IDictionary<string, QualifierInfo> GetQualifierInfos(IList<string> qualNames, NorveRel.Common.QualifierTables? filterType)
		{
			var resp = Send<FetchQualifierInfosResponse, FetchQualifierInfos>(new FetchQualifierInfos
			{
				QualNames = qualNames
			});
			return resp.Result ?? new Dictionary<string, QualifierInfo>();
		}
	}
}
