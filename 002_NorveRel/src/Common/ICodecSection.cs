/*
 * Describes one identified, labelled codec section that checks, writes and reads an item.
 */
using System.IO;

namespace NorveRel.Common {
    public interface ICodecSection<TItem> {
        byte SectionId { get; }
        string Label { get; }

        bool CanWrite(TItem item);
        void Write(Stream outputStream, TItem item);
        void Read(Stream inputStream, TItem item);
    }
}
