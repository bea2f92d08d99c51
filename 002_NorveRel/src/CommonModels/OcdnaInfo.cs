/*
 * Turns stored SAM bytes into a SamRecord on first use and then, together with ReferenceSeq, into
 * an OCDNARecord. The two alignment-line getters prefer that record and fall back to
 * OcdnaAlignment's text when the record cannot be built.
 */
using Qualara.Blast;
using NorveRel.Bam;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// Holds information about a region of a match that aligns to another sequence not in the CRS system.
    /// </summary>
    public class OcdnaInfo
    {
        public double Identity { get; set; }
        public Qualara.Db.NumId TranscriptId { get; set; }
        public string TranscriptType { get; set; }
        public bool IsTranscriptComplement { get; set; }

        public OcdnaAlignment OcdnaAlignment { get; set; }
        private SamRecord _samRecord;

        public byte[] SamRecordBinary
        {
            get => _samRecordBinary;
            set => _samRecordBinary = value;
        }

        public string ReferenceSeq { get; set; }

        public SamRecord SamRecord
        {
            // Decodes once and caches the result. A null or invalid result leaves the cache empty,
            // so the next access decodes again. An exception clears the bytes instead, so later
            // reads return null at once. Setting SamRecordBinary does not drop a record that is
            // already cached.
            get
            {
                if (_samRecordBinary == null) return null;

                if (_samRecord == null)
                {
                    try
                    {
                        _samRecord = SamRecordCodec.Decompress.Invoke(SamRecordBinary);
                        if (_samRecord == null || !_samRecord.IsValid) _samRecord = null;
                    }
                    catch
                    {
                        _samRecordBinary = null;
                    }
                }

                return _samRecord;
            }
        }

        private OCDNARecord _OCDNARecord;
        private byte[] _samRecordBinary;

        public OCDNARecord OCDNARecord
        {
            get
            {
                if (_OCDNARecord != null)
                    return _OCDNARecord;
                // Built only when both the decoded record and ReferenceSeq exist. Otherwise it
                // returns null without caching, so it is tried again on the next access.
                if (SamRecord == null || ReferenceSeq == null)
                    return null;
                _OCDNARecord = new OCDNARecord(SamRecord, ReferenceSeq);
                return _OCDNARecord;
            }
        }


        /// <summary>
        /// GetWholeLine(true) gives the top line here; GetBottomAlign passes false for the bottom
        /// line.
        /// </summary>
        public string GetTopAlign()
        {
            if (OCDNARecord != null) return OCDNARecord.GetWholeLine(true);
            if (OcdnaAlignment!=null) return OcdnaAlignment.TopAlign;
            return null;
        }
        public string GetBottomAlign()
        {
            if (OCDNARecord != null) return OCDNARecord.GetWholeLine(false);
            if (OcdnaAlignment!=null) return OcdnaAlignment.BottomAlign;
            return null;
        }
    }
}
