/*
 * Holds a file's version number, compression format and sample name list.
 */
using Qualara.Common.ByteString;
using Qualara.IO.Block;
using System.Collections.Generic;

namespace NorveRel.VCF
{
    class FileHeader
    {
        public short Version;
        public CompressionFormat Format;
        public IList<ByteString> SampleNames;
    }
}
