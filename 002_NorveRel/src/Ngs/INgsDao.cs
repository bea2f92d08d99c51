/*
 * Data-access contracts for next-generation sequencing data: map sets, genotypes, SNP counts and
 * tiles, coverage, association scores and chromosomes. INgsDao is the read surface.
 * INgsDaoInternal adds contig and DNA library lookups, and INgsDaoInsertable builds on that with
 * qualifier inserts. INgsDaoUpdateable adds a MapSetChanged event on top of INgsDao. Two callback
 * delegates carry results together with a count of remaining items.
 */
using JetBrains.Annotations;

using System;
using System.Collections.Generic;
using Qualara.Db;
using Qualara.Common;
using NorveRel.SnpModels;
using NorveRel.CommonModels;



namespace NorveRel.Ngs {
	/// <summary>
	/// Callback for SNP count results; it passes the remaining item count along with each result.
	/// </summary>
	public delegate void GetSnpCountsResultHandler(NumId mapSetId, IList<GenotypeItem> genotypes, IDictionary<NumId, int> result, int itemsRemaining);
	/// <summary>
	/// Declared contravariant in T, so a handler written for a base type can be used where a
	/// handler for a more derived post-processing result is expected.
	/// </summary>
	public delegate void FetchGenotypesResultHandler<in T>(FetchGenotypesResult result, T postProcessResult, int itemsRemaining);

	public interface INgsDaoInternal : INgsDao
	{
		IList<NgsBaseChromModel> LoadContigs(ICollection<NumId> genomeDnaIds);
		IDictionary<string, NumId> GetIdsForDnaLibraryNames(ICollection<string> dnaLibraryNames);
		IList<DnaLibraryQualifierInfo> GetDnaLibraryQualifiersForDnaLibrary(string dnaLibraryName);
		IList<DnaLibraryQualifierInfo> GetDnaLibraryQualifiersForDnaLibrary(NumId dnaLibraryId);
	}

	public interface INgsDaoInsertable : INgsDaoInternal
	{
		void InsertQualifier(QualifierInfo qualifier);
		void InsertDnaLibraryQualifier(NumId dnaLibraryId, string qualifierName, string qualifierValue);
	}

	/// <summary>
	/// Extends INgsDao directly rather than INgsDaoInternal, so listening for map set changes does
	/// not require the internal or insert members.
	/// </summary>
	public interface INgsDaoUpdateable : INgsDao
	{
		event EventHandler<MapSetChangedEventArgs> MapSetChanged;
	}

	public interface INgsDao : IDao {

		IList<NgsMapSet> GetNgsMapSets();

		FetchGenotypesResult FetchGenotypes(NumId mapSetId);

		IDictionary<NumId, int> GetSnpCounts(NumId mapSetId, ICollection<NumId> dnaLibIds);

		LoadTilesResult LoadLowResTiles(NumId genomeDnaId, NumId dnaLibId, bool loadSnps, bool loadCoverage);

		IList<SnpTile> LoadHighResTiles(NumId genomeDnaId, ICollection<NumId> dnaLibIds, int tileStartPos, ICollection<SnpPloidFormat> ploidFormats);

		/// <summary>
		/// Results are keyed by DNA library id, and each value pairs a byte array with a flag,
		/// covering the nucleotide range from startNuc to endNuc.
		/// </summary>
		IDictionary<NumId, Tuple<byte[], bool>> LoadCompressedCoverage(NumId genomeDnaId,
			IEnumerable<NumId> dnaLibraryIds, int startNuc, int endNuc);

		SumMaxBin LoadGlobalMaxCoverage(NumId genomeDnaId, ICollection<NumId> dnaLibraryIds);

		/// <summary>
		/// Loads the contigs for the mapset of the given ID, only contigs with SNP genotypes will be returned.
		/// Genetic map sets will treate DNA Libraries as map set Ids and contigs as chromosome Ids
		/// </summary>
		ContigsWithSnps LoadContigsWithSnps(NumId mapSetId, IList<NumId> dnaLibraryIds);


		LoadScoresResult LoadAssociationScores(NumId genomeDnaId, IEnumerable<NumId> dnaLibraryIds, string qualifierName,
		                                       Type qualifierDataType, int minGenotypesCount, float minPValue, float maxPValue);

		IDictionary<NumId, ICollection<SnpTile>> LoadSnpTilesInRegion(NumId genomeDnaId, [NotNull] Interval region, ICollection<NumId> dnaLibsToSkip = null);

		IEnumerable<KeyValuePair<NumId, SnpTile>> StreamSnpTilesInRegion(NumId genomeDnaId, Interval region, ICollection<NumId> dnaLibsToSkip = null);

		IDictionary<int, ICollection<string>> ExtractVariantsInRegion(NumId genomeDnaId, [NotNull] Interval region, ICollection<NumId> dnaLibsToSkip = null, char deletionSymbol = '-');

		/// <summary>
		/// Returns a list of qualifiers for each genotype in the database
		/// </summary>
		/// <returns></returns>
		IList<QualifierInfo> GetGenotypeQualifiers();

		IList<NgsBaseChromModel> GetChromosomesForMapSet(NumId mapSetId, ICollection<NumId> dnaLibIds = null);
	}


}
