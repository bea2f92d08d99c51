using NorveRel.Blast;
using NorveRel.Plate;
using JetBrains.Annotations;
using Qualara.Common;
using Qualara.Db;

namespace EvtaTo.Blast
{
    /// <summary>
    /// Sends each lookup as one web request and returns the payload member of the response.
    /// </summary>
    public class WebBlastRunTrackDao : QualaraWebDao, IBlastRunTrackDaoInternal
    {
        #region get BlastHitDetails

        /// <summary>
        /// Gets the blast hit details by BLAST run, map set, and sequence Ids.
        /// </summary>
        /// <remarks>Obtains all detail information.</remarks>
        /// <returns>The BLAST hit details; <c>null</c> if information not found.</returns>
        public BlastHitDetails GetBlastHitDetails(NumId blastRunId, NumId mapSetId, NumId alignedSequenceId)
        {
            // All items are required and none are optional.
            return GetBlastHitDetails(blastRunId, mapSetId, alignedSequenceId, BlastHitDetails.Items.All,
                BlastHitDetails.Items.None);
        }

        /// <summary>
        /// Gets the blast hit details by BLAST run, map set, and sequence Ids.
        /// </summary>
        /// <returns>The BLAST hit details; <c>null</c> if information not found.</returns>
        public BlastHitDetails GetBlastHitDetails(NumId blastRunId, NumId mapSetId, NumId alignedSequenceId, BlastHitDetails.Items requiredItems, BlastHitDetails.Items optionalItems)
        {
            // The response is dereferenced with no null check.
            return Send<GetBlastHitDetailsResponse, GetBlastHitDetails>(new GetBlastHitDetails
                {
                    AlignedSequenceId = alignedSequenceId,
                    BlastRunId = blastRunId,
                    MapSetId = mapSetId,
                    OptionalItems = optionalItems,
                    RequiredItems = requiredItems
                }).Result;
        }

        #endregion

        #region GetAlignedSequenceText that takes BlastRun object

        /// <summary>
        /// Gets the aligned sequence text.
        /// </summary>
        /// <param name="blastRun">The BLAST run.</param>
        /// <param name="alignedSequenceAccession">The aligned sequence accession.</param>
        /// <returns>System.String.</returns>
        public string GetAlignedSequenceText(BlastRun blastRun, string alignedSequenceAccession)
        {
            // An empty accession returns null before blastRun is used, so blastRun may then be
            // null.
            if (string.IsNullOrEmpty(alignedSequenceAccession))
            {
                return null;
            }

            // Past the check above, blastRun must not be null.
            return GetAlignedSequenceText(blastRun.AlignedSeqUrl, blastRun.AlignedSeqViewName, alignedSequenceAccession);
        }

        #endregion
        #region GetAlignedSequenceText

        /// <summary>
        /// Gets the aligned sequence text.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetAlignedSequenceText(string urlFormat, string viewName, string seqAccession)
        {
            // urlFormat and viewName are passed through unchanged, for the server to use.
            return Send<GetAlignedSequenceTextResponse, GetAlignedSequenceText>(
                new GetAlignedSequenceText
                {
                    Url = urlFormat,
                    ViewName = viewName,
                    SequenceAccession = seqAccession
                }).Sequence;
        }

        /// <summary>
        /// Returns the raw bytes, for callers that store them or decompress them later.
        /// </summary>
        public byte[] GetCompressedHspAlignment(NumId blastHspId)
        {
            return Send<GetHspAlignmentResponse, GetHspAlignment>(
                new GetHspAlignment
                {
                    HspId = blastHspId
                }).CompressedAlignment;
        }

        /// <summary>
        /// Gets the HSP alignment if available.
        /// </summary>
        /// <param name="blastHspId">The BLAST hsp id.</param>
        /// <returns>System.String.</returns>
        public string GetHspAlignment(NumId blastHspId)
        {
            // The decompression input is the value returned by GetCompressedHspAlignment.
            return QualaraUtil.DecompressText(GetCompressedHspAlignment(blastHspId));
        }

        #endregion
    }
}
