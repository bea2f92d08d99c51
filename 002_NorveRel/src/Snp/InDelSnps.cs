/*
 * Result bundle that every SNP provider returns: the SNP sequence, a classification value, and two
 * int-keyed dictionaries of byte-string lists for indels. Snps can be a lazy query or a live list,
 * depending on the provider.
 */
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Common.ByteString;
using JetBrains.Annotations;
using NorveRel.SnpModels;

namespace NorveRel.Snp
{
    public class InDelSnps
    {
        #region Enums and Structs

        public enum Results
        {
            NotDefined,
            ComplexInsertion,
            IsReference,
            SimpleSNP,
            HeteroSNP,
            HomoInsertions
        }

        #endregion

        #region Properties

        public Results Result;
        /// <summary>
        /// May be a deferred query, so enumerating it more than once can repeat the decoding or
        /// filtering work.
        /// </summary>
        public IEnumerable<SnpModel> Snps;

        public QualaraDictionary<int, IList<ByteString>> InDels1 = new QualaraDictionary<int, IList<ByteString>>();

        public QualaraDictionary<int, IList<ByteString>> InDels2 = new QualaraDictionary<int, IList<ByteString>>();

        #endregion
    }
}
