/*
 * Classifies an HSP set name by whether its first whitespace-delimited token parses as a NumId,
 * and picks a nucleotide or protein external BLAST processor from a run's BLAST type.
 */
using Qualara.Blast;
using Qualara.Db;
using System;

namespace Garvanor.Blast
{
    public static class ExternalBlastProcessorHelper
    {
        public static bool DoesHspSetNameStartWithNumericId(string hspSetName, out string startToken)
        {
            // The name must not be null, because it is trimmed first; -1 means no whitespace was
            // found. For example, "  123 abc " trims to "123 abc", breaks at index 3 and gives the
            // token "123".
            int firstSpace = -1;
            hspSetName = hspSetName.Trim();
            for (int i = 0; i < hspSetName.Length; ++i)
            {
                if (char.IsWhiteSpace(hspSetName[i]))
                {
                    firstSpace = i;
                    break;
                }
            }
            Qualara.Db.NumId hspSetId = default;
            startToken = firstSpace == -1 ? hspSetName : hspSetName.Substring(0, firstSpace);
            // Only the parse result is returned; the parsed id itself is discarded.
            return NumId.TryParse(startToken, out hspSetId);
        }

        /// <summary>
        /// Creates the correct type of external blast processor based on the specified <see cref="Crs.Blast.Blast.BlastTypes"/>
        /// </summary>
        public static ExternalBlastProcessor CreateExternalBlastProcessingFactory(Qualara.Blast.Blast externalBlast)
        {
            // Blastn and Tblastx go to the nucleotide processor, and every other BLAST type falls
            // through to the protein processor.
            if (externalBlast.BlastType == Qualara.Blast.Blast.BlastTypes.Blastn ||
                externalBlast.BlastType == Qualara.Blast.Blast.BlastTypes.Tblastx)
                return new ExternalNucleotideBlastProcessor(externalBlast);

            return new ExternalProteinBlastProcessor(externalBlast);
        }
    }
}
