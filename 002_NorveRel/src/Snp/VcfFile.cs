using System;

namespace NorveRel.Snp
{
    /// <summary>
    /// A VCF file that the program tracks, named by its path. The path is also its key, and two
    /// VcfFiles are equal when their keys are.
    /// </summary>
    public class VcfFile : IEquatable<VcfFile>
    {
        public string Filename { get; }
        public string FileKey { get; }

        public VcfFile(string filename)
        {
            Filename = filename;
            FileKey = filename;
        }

        public bool Equals(VcfFile other)
        {
            return other != null && string.Equals(FileKey, other.FileKey);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VcfFile);
        }

        public override int GetHashCode()
        {
            return FileKey?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return FileKey;
        }
    }
}
