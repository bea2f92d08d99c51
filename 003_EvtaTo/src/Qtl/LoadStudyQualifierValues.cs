/*
 * Declares the request that names a qualifier by QualifierName and receives, keyed by NumId, the
 * collection of string values held under that name.
 */
using Qualara.Db;
using NorveRel.QtlModels;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	[DataContract, Api("Loads all qualifier values for the given QTL, per study.")]
	[Route("/qtl/study/qualifier/values"), Route("/qtl/study/qualifier/values/{QualifierName}")]
	public class LoadStudyQualifierValues
	{
		[DataMember(Order = 1)]
		public string QualifierName { get; set; }
	}

	[DataContract]
	public class LoadStudyQualifierValuesResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		/// <summary>
		/// Values are plain strings rather than QualifierContent, and each key may carry several of
		/// them.
		/// </summary>
		[DataMember(Order = 2)]
		public IDictionary<NumId, ICollection<string>> Results { get; set; }
	}
}
