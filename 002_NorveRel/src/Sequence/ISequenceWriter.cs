/*
 * Disposable writer that takes sequence fragments and is closed with a commit flag.
 */
using System;

namespace NorveRel.Sequence
{
    public interface ISequenceWriter: IDisposable
    {
        void Write(string fragment);
        void Close(bool commit);
    }
}
