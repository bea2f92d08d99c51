using System.Collections.Generic;
using System.IO;
using System.Text;
using Qualara.Common;

namespace EvtaTo.Sequence
{
    /// <summary>
    /// The octet form of a list of sequence fragments: the number of fragments, then for each its
    /// start and end position and its bases as the byte count and the ASCII bytes. Numbers are
    /// 32-bit little-endian.
    /// </summary>
    public static class SeqFragmentStreamUtils
    {
        public static void WriteFragments(Stream stream, ICollection<KeyValuePair<Interval, string>> fragments)
        {
            var writer = new BinaryWriter(stream, Encoding.ASCII);
            writer.Write(fragments.Count);
            foreach (var fragment in fragments)
            {
                var bases = Encoding.ASCII.GetBytes(fragment.Value ?? string.Empty);
                writer.Write(fragment.Key.Start);
                writer.Write(fragment.Key.End);
                writer.Write(bases.Length);
                writer.Write(bases);
            }
            writer.Flush();
        }

        public static IEnumerable<KeyValuePair<Interval, string>> ReadFragments(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.ASCII);
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var interval = new Interval(reader.ReadInt32(), reader.ReadInt32());
                int length = reader.ReadInt32();
                var bases = reader.ReadBytes(length);
                if (bases.Length < length)
                    throw new EndOfStreamException();
                yield return new KeyValuePair<Interval, string>(interval, Encoding.ASCII.GetString(bases));
            }
        }
    }
}
