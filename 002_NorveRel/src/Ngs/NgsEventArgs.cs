/*
 * Defines event payloads for VCF notifications: deletion of several VCF meta records, a change to
 * one record, progress on one record, and a batch of VCF updates. It also defines a parse result
 * that wraps one record. Each payload is fixed at construction in readonly fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.CommonModels;
using NorveRel.Snp;

namespace NorveRel.Ngs
{
    public class VcfsDeletedEventArgs : EventArgs
    {
        public readonly IList<VcfMetaRecord> DeletedVcfs;
        public VcfsDeletedEventArgs(IList<VcfMetaRecord> deletedVcfs)
        {
            this.DeletedVcfs = deletedVcfs;
        }
        /// <summary>
        /// Copies the array into a new list with ToList. Calling it with no arguments gives an
        /// empty list, while a null array makes ToList throw.
        /// </summary>
        public VcfsDeletedEventArgs(params VcfMetaRecord[] deletedVcfs) : this(deletedVcfs.ToList())
        {
        }

    }

    public class VcfMetaChangedEventArgs : EventArgs {
        public readonly VcfMetaRecord VcfMetaRecord;
        public VcfMetaChangedEventArgs(VcfMetaRecord vcfMetaRecord)
        {
            this.VcfMetaRecord = vcfMetaRecord;
        }
    }

    /// <summary>
    /// Inherits the single-record change args, so the base constructor sets the record and handlers
    /// of the base type also accept progress events.
    /// </summary>
    public class VcfProgressEventArgs : VcfMetaChangedEventArgs
    {
        public readonly Qualara.Threading.ProgressInfo Progress;
        public VcfProgressEventArgs(VcfMetaRecord vcfMetaRecord, Qualara.Threading.ProgressInfo progress) : base(vcfMetaRecord)
        {
            this.Progress = progress;
        }
    }

    /// <summary>
    /// This event args type is used when there has been a change to the VCF Meta Records in the database.
    /// </summary>
    public class VcfsChangedEventArgs : EventArgs
    {
        public readonly IList<VcfUpdate> Vcfs;
        public readonly string RecentlyAddedFilename;

        public VcfsChangedEventArgs(IList<VcfUpdate> vcfs, string recentlyAddedFilename)
        {
            this.Vcfs = vcfs;
            this.RecentlyAddedFilename = recentlyAddedFilename;
        }
    }

    /// <summary>
    /// Result of parsing one or more lines in a VCF.
    /// </summary>
    public class VcfParseResult
    {
        public readonly VcfMetaRecord VcfMeta;
        
        public VcfParseResult(VcfMetaRecord vcfMeta)
        {
            VcfMeta = vcfMeta;
        }
    }

}
