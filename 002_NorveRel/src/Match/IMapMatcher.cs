using JetBrains.Annotations;

namespace NorveRel.Match {
	//for reasonability sake, only the return type is an interface which 
	//allows all implementations of this interface to be a map matcher
	//This interface forces an implementation to define specific FindMatches and Append methods
	//However the Append function isn't required to actually 'append', it can also write over.
	public interface IMapMatcher<in TArg,TResponse> : IMapMatcherBase where TArg: IMapMatchRequest where TResponse: IMapMatchResult {
		//for reasonability sake, only the return type is an interface which allows all implementations 
		//of this interface to be a map matcher returning an object of a defined interface (TResponse)
		//This interface forces an implementation to define specific FindMatches and Append methods (TArg)
		//However the Append function isn't required to actually 'append', it can also 'modify'
		TResponse FindMatches(TArg request);
		/// <summary>
		/// oldResponse may be null, so implementations must handle a first call with nothing to
		/// combine. The returned value is the result, whether it was appended to or overwritten.
		/// </summary>
		TResponse Append([CanBeNull] TResponse oldResponse, TArg request, TResponse newResponse);
	}

	/// <summary>
	/// NONE is pinned to -1, so the remaining members count up from 0: MAP_ID is 0 and MANUAL is 6.
	/// Inserting or reordering members shifts every value after the change.
	/// </summary>
	public enum MatchCriteria {
		NONE = -1,
		MAP_ID,
		MAP_NAME,
		ACCESSION,
		CHROM_NAME,
		GENOME_DNA_ID,
		ORIGINAL_ID,
		MANUAL,
	}

	/// <summary>
	/// NONE is 0, so a default-initialized MisMatchReason reads as NONE.
	/// </summary>
	public enum MisMatchReason {
		NONE,
		RANGE,
		NAME,
	}

}
