/*
 * Disposable reader over a sequence that reads a range either as a string or as ASCII bytes.
 */
using System;

namespace NorveRel.Sequence
{
    public interface ISequenceReader : IDisposable
    {
        long Length { get; }
        string Read(int offset, int length);
        byte[] ReadAscii(int offset, int length);
    }
}
