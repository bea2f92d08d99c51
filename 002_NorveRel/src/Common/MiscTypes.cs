/*
 * Defines a versioned container format. An item is written as a tag, a 16-bit version, a header
 * supplied by the subclass, and a counted list of sections, each an ID byte followed by that
 * section's own payload. Subclasses register their sections in BuildSections, either as
 * ICodecSection objects or as lambda triples wrapped by LambdaCodecSection. Read rebuilds the item
 * by checking the tag and version, creating an empty item from the header, and letting each listed
 * section fill it in stream order. ParsingStatistics is a plain holder of four counters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara;
using Qualara.IO;
using Qualara.IO.Block;

namespace NorveRel.Common
{
    public class ParsingStatistics
    {
        public readonly long ItemCount;
        public readonly long OutOfOrderCount;
        public readonly long DuplicateCount;
        public readonly long BlockCount;

        public ParsingStatistics(long itemCount, long outOfOrderCount, long duplicateCount, long blockCount)
        {
            ItemCount = itemCount;
            OutOfOrderCount = outOfOrderCount;
            DuplicateCount = duplicateCount;
            BlockCount = blockCount;
        }
    }

    public abstract class SectionedCodec<TItem, THeader>: Codec
    {
        /// <summary>
        /// Holds the registered sections. Their IDs are kept unique so that Write and Read can look
        /// a section up by its ID byte alone.
        /// </summary>
        private readonly IList<ICodecSection<TItem>> sections;
        public readonly short VersionNo; //оно же major version, по которому не может быть совместимости
        protected abstract void BuildSections();
        protected abstract void WriteHeader(Stream stream, TItem item);       
        protected abstract THeader ReadHeader(Stream stream);
        protected abstract TItem CreateEmptyItem(THeader customHeader);

        protected SectionedCodec(byte[] tag, short versionNo) : base(tag)
        {
            this.VersionNo = versionNo; 
            // The list must exist before BuildSections runs, because RegisterSection adds to it.
            // BuildSections runs inside the base constructor, before the subclass constructor
            // body, so it can rely only on subclass fields set by field initializers.
            sections = new List<ICodecSection<TItem>>();
            BuildSections();
        }

        protected SectionedCodec(String tag, short versionNo) : 
            this(System.Text.Encoding.ASCII.GetBytes(tag), versionNo) { }

        public void RegisterSection(ICodecSection<TItem> section)
        {
            if (sections.Any(s => section.SectionId == s.SectionId))
            {
                throw new ArgumentException("A section with SectionId " + section.SectionId + " has already been registered", nameof(section));
            }

            sections.Add(section);
        }

        public void RegisterSection(byte index, Action<Stream, TItem> writeItem, Action<Stream, TItem> readItem,
            Func<TItem, bool> canWrite = null)
        {
            RegisterSection(new LambdaCodecSection<TItem>(index, canWrite, writeItem, readItem));
        }

        /// <summary>
        /// By default, every registered section whose CanWrite accepts the item is written, in
        /// registration order.
        /// </summary>
        protected virtual IEnumerable<byte> GetSectionIdsToWrite(TItem item)
        {
            foreach (var section in sections)
            {
                if (section.CanWrite(item))
                {
                    yield return section.SectionId;
                }
            }
        }

        public void Write(Stream stream, TItem item, params byte[] sectionIds)
        {
            stream.WriteBuffer(Tag);
            SerializationUtils.WriteInt16(stream, VersionNo);
            WriteHeader(stream, item);

            // Explicit IDs bypass CanWrite and are written in the given order. An ID with no
            // registered section makes First throw InvalidOperationException after the tag,
            // version and header have already been written.
            IEnumerable<byte> writeSectionIds = sectionIds;
            if (sectionIds == null || sectionIds.Length == 0)
            {
                writeSectionIds = GetSectionIdsToWrite(item);
            }

            var localSections = writeSectionIds.Select(sectionId => sections.First(s => s.SectionId == sectionId)).ToList();

            // The count is a single byte, and Read uses it to know how many ID-and-payload pairs
            // follow.
            SerializationUtils.WriteByte(stream, (byte) localSections.Count);
            foreach (var section in localSections)
            {
                SerializationUtils.WriteByte(stream, section.SectionId);
                section.Write(stream, item);
            }
        }
            
        public TItem Read(Stream stream, bool lenient = false)
        {
            var tagBuffer = new byte[Tag.Length];
            stream.ReadBuffer(tagBuffer);
                
            if (!Tag.SequenceEqual(tagBuffer))
                throw new FormatException("Unsupported file format (tag mismatch)");

            // The version must match exactly; no range of versions is accepted.
            var version = SerializationUtils.ReadInt16(stream);
            if (version != VersionNo)
                throw new FormatException(string.Format("Unsupported file format (version mismatch: expected {0} but got {1}", VersionNo, version));
                
            var customHeader = ReadHeader(stream);
            var item = CreateEmptyItem(customHeader);

            // Sections are applied in stream order, not registration order. Each section's Read
            // must consume exactly its own payload, because no length is stored to locate the next
            // ID byte. With lenient set, an unknown ID is only traced, and the next byte is read
            // as the following section ID.
            var sectionCount = SerializationUtils.ReadByte(stream);
            for (var i = 0; i < sectionCount; ++i)
            {
                var sectionId = SerializationUtils.ReadByte(stream);
                var section = sections.FirstOrDefault(s => s.SectionId == sectionId);
                if (section == null)
                {
                    var message = "Unknown section ID: " + sectionId;
                    if (lenient)
                    {
                        System.Diagnostics.Trace.TraceWarning(message); 
                    }
                    else
                    {
                        throw new FormatException(message);
                    }
                }
                else
                {
                    section.Read(stream, item);
                }
            }

            return item;
        }
    }

    public class LambdaCodecSection<TItem> : ICodecSection<TItem>
    {
        private readonly Func<TItem, bool> canWrite;
        private readonly Action<Stream, TItem> writeItem;
        private readonly Action<Stream, TItem> readItem;

        public LambdaCodecSection(byte sectionId, Func<TItem, bool> canWrite, Action<Stream, TItem> writeItem, Action<Stream, TItem> readItem)
        {
            SectionId = sectionId;
            this.canWrite = canWrite;
            this.writeItem = writeItem;
            this.readItem = readItem;
        }

        public byte SectionId { get; }

        public string Label => "Section_" + SectionId;

        /// <summary>
        /// A null predicate means the section is always written.
        /// </summary>
        public bool CanWrite(TItem item)
        {
            return canWrite?.Invoke(item) ?? true;
        }

        public void Write(Stream outputStream, TItem item)
        {
            writeItem(outputStream, item);
        }

        public void Read(Stream inputStream, TItem item)
        {
            readItem(inputStream, item);
        }
    }
}
