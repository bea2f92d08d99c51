/*
 * Immutable snapshot of a launch search that the controller hands to its views. It records whether
 * the search is running, its raw and parsed arguments, the query, the result and any exception or
 * error details.
 */
using System;
using System.Collections.Generic;
using NorveRel.Common;
using NorveRel.Search;

namespace Garvanor.Launch
{
	public struct LaunchSearchStatus
	{
		public readonly bool SearchRunning;
		public readonly string RawArguments;
		public readonly IList<KeyValuePair<string, string>> ParsedArguments;
		public readonly SearchQuery Query;
		public readonly ISearchResult SearchResult;
		public readonly Exception Error;
		public readonly ErrorDetails ErrorDetails;

		/// <summary>
		/// All fields are readonly, so a view cannot alter the status it receives.
		/// </summary>
		public LaunchSearchStatus( bool searchRunning, string rawArguments, IList<KeyValuePair<string, string>> parsedArguments, SearchQuery query, ISearchResult searchResult, Exception error, ErrorDetails errorDetails )
		{
			SearchRunning = searchRunning;
			RawArguments = rawArguments;
			ParsedArguments = parsedArguments;
			Query = query;
			SearchResult = searchResult;
			Error = error;
			ErrorDetails = errorDetails;
		}
	}
}
