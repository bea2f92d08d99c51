/*
 * Pairs a list of chromosome models with a bit array per NumId, holding no logic of its own.
 */
using System.Collections;
using System.Collections.Generic;
using NorveRel.CommonModels;
using JetBrains.Annotations;
using Qualara.Db;

namespace NorveRel.SnpModels {
    public class ContigsWithSnps {
        public IList<NgsBaseChromModel> Contigs { get; set; }

        public IDictionary<NumId, BitArray> Genotypes { get; set; }
    }
}
