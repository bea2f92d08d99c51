/*
 * Plain data holder for a VCF file's path, creation time, database identifiers and version.
 */
namespace NorveRel.Snp
{
	using System;
	using Qualara.Db;

    public class VcfFileInfo
    {
        public string FullPath;
        public DateTime? DateCreated;

        public NumId? MapSetId;
        public NumId? RunId;
        public NumId? VcfId;
        public int Version;
    }
}
