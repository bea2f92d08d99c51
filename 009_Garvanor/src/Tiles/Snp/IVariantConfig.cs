/*
 * Variant configuration that lists genotypes, chromosomes and the selected genome DNA ids.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.SnpModels;

namespace Garvanor.Tiles.Snp
{
    public interface IVariantConfig
    {
        IList<GenotypeItem> Genotypes { get; }
        IList<NgsBaseChromModel> Chromosomes { get; }
        IList<NumId> SelectedGenomeDnaIds { get; }
    }
}
