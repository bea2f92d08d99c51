/*
 * Bundles a gene coordinate record with a dictionary of int-keyed strings so both travel together
 * as one value.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Utf8Json;
using log4net;
using EvvoLia;
using System.Runtime;

namespace NorveRel
{
	namespace DataStore
	{

        public struct SplitProteinResult
        {
            public readonly EvvoLia.Annotation.GeneCoords GeneCoords;
            public readonly IDictionary<int, string> ExonSeqs;

            public SplitProteinResult(EvvoLia.Annotation.GeneCoords geneCoords, IDictionary<int, string> exonSeqs)
            {
                this.GeneCoords = geneCoords;
                // The dictionary is stored by reference, not copied, so changes the caller makes
                // later still show through despite the readonly field.
                this.ExonSeqs = exonSeqs;
            }
        }

    }
}
