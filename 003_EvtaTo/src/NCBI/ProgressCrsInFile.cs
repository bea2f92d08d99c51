using System.IO;
using Qualara.IO;

namespace EvtaTo.NCBI
{
    /// <summary>
    /// Reads the lines of a downloaded text stream whose length is given, or -1 when the length
    /// is not known.
    /// </summary>
    public class ProgressCrsInFile : QualaraInFile
    {
        public ProgressCrsInFile(Stream stream, long length) : base(stream)
        {
            Length = length;
        }

        public long Length { get; }
    }
}
