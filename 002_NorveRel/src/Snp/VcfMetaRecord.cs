/*
 * Describes one VCF file for display and caching: its database id, size, timestamp, assigned map
 * set, SNP count, parse progress and a status message. The cache keeps its own copies and hands
 * out clones, so a record held by a caller is a snapshot that changes only when a cache method
 * writes back into it. SetMessage derives the status text from the record's state, so it has to be
 * called again after Exception, MapSetId or AllContigsMatched change.
 */
namespace NorveRel.Snp
{
    using System;
    using System.IO;
    using System.ComponentModel;
    using Qualara.Db;
    using Qualara.Common;
    using JetBrains.Annotations;
    using NorveRel.CommonModels;

    public class VcfMetaRecord: VcfFile, ICloneable, IEquatable<VcfMetaRecord>
    {
        public const string ASSIGN_MESSAGE = "Please assign Map Set";
        public const string CONTIGS_ASSIGN_MESSAGE = "Not all maps found";

        /// <summary>
        /// Shows only the last path segment, falling back to FileKey when Filename is null.
        /// </summary>
        [UsedImplicitly]
        public string File {
            get {
                return Path.GetFileName(Filename ?? FileKey);
            }
        }

        [Browsable(false)]
        public long VcfId { get; set; }

        [Browsable(false)]
        public long FileLength { get; set; }

        public DateTime TimeStamp { get; set; }

        [Browsable(false)]
        public long MapSetId { get; set; }

        public string MapSetName { get; set; }
        public int SnpCount { get; set; }

        public int Version { get; set; }

        public int? Progress { get; set; }

        public string Message { get; private set; }

        public Exception Exception { get; set; }
        
        public bool AllContigsMatched { get; set; }


        public VcfMetaRecord(long vcfId, string filename, long fileLength, DateTime timeStamp, 
            long mapSetId, string mapSetName, int version = 1, int nSnps = 0) : base(filename)
        {
            VcfId = vcfId;
            FileLength = fileLength;
            TimeStamp = timeStamp;
            MapSetId = mapSetId;
            MapSetName = mapSetName;
            SnpCount = nSnps;
            Progress = null;
            Message = null;
            AllContigsMatched = false;
            Version = version;
        }

        /// <summary>
        /// Shallow copy: the Exception reference and strings are shared, but value fields such as
        /// Progress can then change independently.
        /// </summary>
        public VcfMetaRecord Clone() => (VcfMetaRecord)MemberwiseClone();

        object ICloneable.Clone() => Clone();

        public bool Equals(VcfMetaRecord other) => base.Equals(other);

        public Origin ToOrigin() => new Origin( FileKey, new NumId(VcfId) );

        /// <summary>
        /// Picks the first case that applies: a non-empty override, the exception text, a missing
        /// map set (MapSetId zero or negative), unmatched contigs, else "Ready". For example, with
        /// no override or exception and MapSetId 0, the message is ASSIGN_MESSAGE even if all
        /// contigs matched.
        /// </summary>
        public void SetMessage(string messageOverride = null) {
            if (!string.IsNullOrEmpty(messageOverride)) {
                Message = messageOverride;
            } else if (Exception != null) {
                Message = "ERROR: " + Exception.Message;
            } else if (MapSetId <= 0) {
                Message = ASSIGN_MESSAGE;
            } else if (!AllContigsMatched) {
                Message = CONTIGS_ASSIGN_MESSAGE;
            } else {
                Message = "Ready";
            }
        }
    }
}
