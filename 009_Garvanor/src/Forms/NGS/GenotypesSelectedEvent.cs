/*
 * Carries the list of genotypes picked in GenotypeSearchFormEx to GenotypesSelected handlers.
 */
using System.Collections.Generic;
using NorveRel.SnpModels;

namespace Garvanor.Forms.NGS {
    public class GenotypesSelectedEvent {

        public IList<GenotypeItem> SelectedGenotypes { get; internal set; }

        public GenotypesSelectedEvent(IList<GenotypeItem> selectedGenotypes) {
            SelectedGenotypes = selectedGenotypes;
        }
    }
}
