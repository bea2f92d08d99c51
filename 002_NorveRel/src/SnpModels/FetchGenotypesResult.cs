/*
 * Carries the result of a genotype fetch for one map set: the genotype items, the chromosome
 * models, the genotype names that take longest to display, and an optional field tree. It exposes
 * ToString for display and a shallow Clone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NorveRel.CommonModels;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Db;

namespace NorveRel.SnpModels {
    public class FetchGenotypesResult : ICloneable {
        public NumId MapSetId { get; set; }

        public IList<GenotypeItem> Genotypes { get; set; }

        public IList<NgsBaseChromModel> Chromosomes { get; set; }

        /// <summary>
        /// A list of genotype names that takes longest to display
        /// </summary>
        public ICollection<string> LongestGenotypeNames { get; set; }

        public FieldTree FieldTree { get; set; }

        public FetchGenotypesResult(NumId mapSetId, IList<GenotypeItem> genotypes, IList<NgsBaseChromModel> chromosomes, ICollection<string> longestGenotypeNames) {
            MapSetId = mapSetId;
            Genotypes = genotypes;
            Chromosomes = chromosomes;
            LongestGenotypeNames = longestGenotypeNames;
        }

        /// <summary>
        /// Only the two lists are created here. LongestGenotypeNames and FieldTree stay null until
        /// they are assigned.
        /// </summary>
        public FetchGenotypesResult() {
            Genotypes = new List<GenotypeItem>();
            Chromosomes = new List<NgsBaseChromModel>();
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString() {
            // Prints "null" for a missing list instead of throwing. With 3 genotypes and 2
            // chromosomes it ends in "3 Genotypes, 2 Chromosomes". The counts use the invariant
            // culture.
            return $"MapSetId {MapSetId}: {(Genotypes == null ? "null" : Genotypes.Count.ToString(CultureInfo.InvariantCulture))} Genotypes, {(Chromosomes == null ? "null" : Chromosomes.Count.ToString(CultureInfo.InvariantCulture))} Chromosomes";
        }

        /// <summary>
        /// MemberwiseClone copies only references, so the clone shares the same lists, names
        /// collection and field tree with the original.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}
