/*
 * Exposes genotypes, chromosomes and selected genome DNA ids through IVariantConfig, with setters
 * open only inside this assembly.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.SnpModels;

namespace Garvanor.Tiles.Snp {
    internal class VariantConfig : IVariantConfig {
        public IList<GenotypeItem> Genotypes { get; internal set; }

        public IList<NgsBaseChromModel> Chromosomes { get; internal set; }
        public IList<NumId> SelectedGenomeDnaIds { get; internal set; }
    }
}
