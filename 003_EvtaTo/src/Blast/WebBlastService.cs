/*
 * Defines the ServiceStack request and response DTOs for the BLAST web API. Each request type is
 * bound to URLs by Route attributes, and a {Name} path segment fills the property of the same
 * name. DataMember Order sets the contract order of members. Every response implements
 * IApiResponse with ResponseStatus first and the payload after it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel.Blast;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.Tree;
using WwwShared.Dao;
using ServiceStack;

namespace EvtaTo.Blast {
	/// <summary>
	/// The route segment {BlastDbNameType} matches the property name BlastDbNameType, so the path
	/// value binds to it.
	/// </summary>
	[Api("Loads a list of the BlastGenome items in real time.")]
	[Route("/blast/genome/{BlastDbNameType}")]
	[DataContract]
	public class GetBlastGenome {
		/// <summary>
		/// The enum is written fully qualified through Qualara.Blast.Blast and is filled from the
		/// path segment.
		/// </summary>
		[DataMember(Order = 1)]
		public Qualara.Blast.Blast.BlastDbNameTypes BlastDbNameType { get; set; }
	}

	[DataContract]
	public class GetBlastGenomeResponse : EvtaTo.Rest.IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IList<BlastGenome> Results { get; set; }

		[DataMember(Order = 3)]
		public bool BlastDbNameContainsMapSetAccession { get; set; }
	}

	/// <summary>
	/// Both routes reach the same request type. Without the path segment, MaxMapItemsToRetrieve
	/// stays at its default of 0 unless supplied some other way.
	/// </summary>
	[Api("Loads a list of the BlastDbItem in real time.")]
	[Route("/blast/itemlist")]
	[Route("/blast/itemlist/{MaxMapItemsToRetrieve}")]
	[DataContract]
	public class GetBlastItemList {
		[DataMember(Order = 1)]
		public int MaxMapItemsToRetrieve { get; set; }
	}

	[DataContract]
	public class GetBlastItemListResponse : EvtaTo.Rest.IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IList<BlastDbItem> Result { get; set; }
	}

	// AlignedSeq
	[Api("Loads the aligned sequence itself, either by URL or by looking it up in an internal view.")]
	[Route("/blast/seq")]
	[Route("/blast/seq/{SequenceAccession}")]
	[DataContract]
	public class GetAlignedSequenceText {
		/// <summary>
		/// Url and ViewName are alternative sources for the sequence. Only the accession is marked
		/// required in the contract, and the bare /blast/seq route leaves it to be supplied outside
		/// the path.
		/// </summary>
		[DataMember(Order = 1, IsRequired = false)]
		public string Url { get; set; }
		[DataMember(Order = 2, IsRequired = false)]
		public string ViewName { get; set; }
		[DataMember(Order = 3, IsRequired = true)]
		public string SequenceAccession { get; set; }
	}

	[DataContract]
	public class GetAlignedSequenceTextResponse : EvtaTo.Rest.IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public string Sequence { get; set; }
	}

	[Api("Loads a list of the BlastGenomeDna items using provided list of the distinct GenomeDnaIds.")]
	[Route("/blast/dna")]
	[DataContract]
	public class GetGenomeDnaInfoForDnaId {
		/// <summary>
		/// The ids to look up arrive in the request itself, since this route has no path segments.
		/// </summary>
		[DataMember(Order = 1)]
		public IList<NumId> GenomeDnaIds { get; set; }
	}

	[DataContract]
	public class GetGenomeDnaInfoForDnaIdResponse : EvtaTo.Rest.IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IList<BlastGenomeDnaInfo> Results { get; set; }
	}

	[Api("Loads a list of the BlastAnnotationInfo items using provided list of the distinct AnnotIds.")]
	[Route("/blast/annot")]
	[DataContract]
	public class GetAnnotInfoForAnnotId {
		[DataMember(Order = 1)]
		public IList<NumId> AnnotIds { get; set; }
	}

	[DataContract]
	public class GetAnnotInfoForAnnotIdResponse : EvtaTo.Rest.IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public List<BlastAnnotationInfo> Results { get; set; }
	}

	// BlastHit/BlastRun
	[Api("Loads details for the blast hit details form.")]
	[Route("/blast/details")]
	[Route("/blast/details/{BlastRunId}/{AlignedSequenceId}")]
	[DataContract]
	public class GetBlastHitDetails {
		[DataMember(Order = 1)]
		public NumId BlastRunId { get; set; }
		[DataMember(Order = 2)]
		public NumId MapSetId { get; set; }
		[DataMember(Order = 3)]
		public NumId AlignedSequenceId { get; set; }
		/// <summary>
		/// RequiredItems and OptionalItems use the BlastHitDetails.Items flag type, and only the
		/// optional set is marked not required.
		/// </summary>
		[DataMember(Order = 4)]
		public BlastHitDetails.Items RequiredItems { get; set; }
		[DataMember(Order = 5, IsRequired = false)]
		public BlastHitDetails.Items OptionalItems { get; set; }
	}

	[DataContract]
	public class GetBlastHitDetailsResponse : EvtaTo.Rest.IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public BlastHitDetails Result { get; set; }
	}
}
