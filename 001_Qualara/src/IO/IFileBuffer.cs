using System;
using System.IO;

namespace Qualara.IO
{
    /// <summary>
    /// Storage that is written once and then read back.
    /// </summary>
    public interface IFileBuffer : IDisposable
    {
        Stream OpenWrite();
        Stream OpenRead();
        void Clear();
    }
}
