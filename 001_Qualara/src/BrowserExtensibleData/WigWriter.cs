using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Qualara.BrowserExtensibleData
{
    public sealed class WigWriter : IDisposable
    {
        /// <summary>
        /// One item tagged with the distance to the next item's start, so items can be grouped into
        /// sections with one step and span.
        /// </summary>
        internal class FixedStepWigItem : WigItem
        {
            public int Step { get; private set; }
            public FixedStepWigItem(string mapName, int start, int end, int step, float value)
                : base(mapName, start, end, value)
            {
                this.Step = step;
            }
        }

        private readonly StreamWriter sw;

        /// <summary>
        /// Initializes a new instance of the WigWriter class for the specified stream, using the specified encoding and buffer size.
        /// </summary>
        /// <param name="stream">
        /// The stream to write to.
        /// </param>
        /// <param name="encoding">
        /// The character encoding to use.
        /// </param>
        /// <param name="bufferSize">
        /// The buffer size, in bytes.
        /// </param>
        public WigWriter(Stream stream, Encoding encoding, int bufferSize)
        {
            sw = new StreamWriter(stream, encoding, bufferSize);
        }

        /// <summary>
        /// Initializes a new instance of the WigWriter class for the specified stream, using the specified encoding and the default buffer size.
        /// </summary>
        /// <param name="stream">
        /// The stream to write to.
        /// </param>
        /// <param name="encoding">
        /// The character encoding to use.
        /// </param>
        public WigWriter(Stream stream, Encoding encoding)
            : this(stream, encoding, 1024)//StreamWriter.DefaultBufferSize
        {

        }

        /// <summary>
        /// Initializes a new instance of the WigWriter class for the specified stream, using the default encoding and the default buffer size.
        /// </summary>
        /// <param name="stream">
        /// The stream to write to.
        /// </param>
        public WigWriter(Stream stream)
            : this(stream, Encoding.Default, 1024)//StreamWriter.DefaultBufferSize
        {

        }

        /// <summary>
        /// Initializes a new instance of the WigWriter class for the specified file using the specified
        /// encoding and buffer size. If the file exists, it can be either overwritten or appended to.
        /// If the file does not exist, this constructor creates a new file.
        /// </summary>
        /// <param name="path">
        /// The complete file path to write to.
        /// </param>
        /// <param name="append">
        /// true to append data to the file; false to overwrite the file. If the specified file does not exist, this parameter has no effect, and the constructor creates the file.
        /// </param>
        /// <param name="encoding">
        /// The character encoding to use.
        /// </param>
        /// <param name="bufferSize">
        /// The buffer size, in bytes.
        /// </param>
        public WigWriter(string path, bool append, Encoding encoding, int bufferSize)
        {
            sw = new StreamWriter(path, append, encoding, bufferSize);
        }

        /// <summary>
        /// Initializes a new instance of the WigWriter class for the specified file using the specified
        /// encoding and with the default buffer size. If the file exists, it can be either overwritten
        /// or appended to. If the file does not exist, this constructor creates a new file.
        /// </summary>
        /// <param name="path">
        /// The complete file path to write to.
        /// </param>
        /// <param name="append">
        /// true to append data to the file; false to overwrite the file. If the specified file does not exist, this parameter has no effect, and the constructor creates the file.
        /// </param>
        /// <param name="encoding">
        /// The character encoding to use.
        /// </param>
        public WigWriter(string path, bool append, Encoding encoding)
            : this(path, append, encoding, 1024)// StreamWriter.DefaultBufferSize
        {

        }

        /// <summary>
        /// Initializes a new instance of the WigWriter class for the specified file using the default encoding
        /// and with the default buffer size. If the file exists, it can be either overwritten or appended
        /// to. If the file does not exist, this constructor creates a new file.
        /// </summary>
        /// <param name="path">
        /// The complete file path to write to.
        /// </param>
        public WigWriter(string path, bool append)
            : this(path, append, Encoding.Default, 1024)//StreamWriter.DefaultBufferSize
        {

        }

        /// <summary>
        /// Initializes a new instance of the WigWriter class for the specified file using the default
        /// encoding and with the default buffer size. If the file exists, it is overwritten. If the file
        /// does not exist, this constructor creates a new file.
        /// </summary>
        /// <param name="path">
        /// The complete file path to write to.
        /// </param>
        public WigWriter(string path)
            : this(path, false, Encoding.Default, 1024)//StreamWriter.DefaultBufferSize
        {

        }

        /// <param name="wigItems"></param>
        /// <param name="wigformat"></param>
        /// <param name="numberFormat">
        /// Format for numeric fields, e.g. "#.####" for a decimal with maximum 4 decimal digits.
        /// </param>
        public void Write(IEnumerable<WigItem> wigItems, WigFormat wigformat= WigFormat.BedGraph, string numberFormat="")
        {
            if (wigItems == null) throw new ArgumentNullException("wigItems");

            // Materialises the input once, so grouping and ordering do not enumerate the source
            // more than once.
            var items = wigItems as IList<WigItem> ?? wigItems.ToList();   // run only once
            switch (wigformat)
            {
                case WigFormat.FixedStep:
                    {
                        foreach (var itemsPerMap in items.GroupBy(x => x.MapName).OrderBy(x => x.Key))
                        {
                            var mapName = itemsPerMap.Key;
                            var sortedItems = itemsPerMap.OrderBy(x => x.Start).ToList();
                            var count = sortedItems.Count;
                            var fixedStepWigItems = new List<FixedStepWigItem>();
                            WigItem next = count == 1 ? sortedItems[0] : null;
                            var step = count == 1 ? sortedItems[0].Length : 0;
                            // The step is the gap between an item's start and the next item's
                            // start. For example, starts 100, 150 and 200 give steps 50, 50 and
                            // then 50 for the last item.
                            for (var i = 0; i <= count - 2; i++)
                            {
                                var current = sortedItems[i];
                                next = sortedItems[i + 1];
                                step = next.Start - current.Start;
                                fixedStepWigItems.Add(new FixedStepWigItem(current.MapName, current.Start, current.End, next.Start - current.Start, current.Value));
                            }
                            // The last item reuses the previous step. A map with a single item
                            // uses its length as the step.
                            if (next != null)
                                fixedStepWigItems.Add(new FixedStepWigItem(next.MapName, next.Start, next.End, step, next.Value));   // add last record

                            // Consecutive items sharing a step and length form one section. Each
                            // section is written from its lowest start.
                            var sections = new List<List<FixedStepWigItem>>();
                            foreach (var fixedItem in fixedStepWigItems)
                            {
                                var last = sections.Count > 0 ? sections[sections.Count - 1] : null;
                                if (last != null && last[0].Step == fixedItem.Step && last[0].Length == fixedItem.Length)
                                    last.Add(fixedItem);
                                else
                                    sections.Add(new List<FixedStepWigItem> { fixedItem });
                            }
                            foreach (var section in sections)
                            {
                                step = section[0].Step;
                                var len = section[0].Length;

                                fixedStepWigItems = section.OrderBy(x => x.Start).ToList();
                                var start = fixedStepWigItems[0].Start;   // first value

                                // The span key is written only when the length differs from 1,
                                // since span defaults to 1 when read.
                                if (len == 1)
                                    sw.WriteLine("fixedStep chrom={0} start={1} step={2}", mapName, start, step);
                                else
                                    sw.WriteLine("fixedStep chrom={0} start={1} step={2} span={3}", mapName, start, step, len);

                                foreach (var item in fixedStepWigItems)
                                    sw.WriteLine(item.Value.ToString(numberFormat));
                            }
                        }

                    }
                    break;
                case WigFormat.VariableStep:
                    {
                        foreach (var itemsPerMap in items.GroupBy(x => x.MapName).OrderBy(x => x.Key))
                        {
                            var mapName = itemsPerMap.Key;
                            // One variableStep header is written per distinct length within a map,
                            // because the span applies to a whole section.
                            foreach (var itemsPerSpan in itemsPerMap.GroupBy(x => x.Length))
                            {
                                var len = itemsPerSpan.Key;

                                if (len == 1)
                                    sw.WriteLine("variableStep chrom={0}", mapName);
                                else
                                    sw.WriteLine("variableStep chrom={0} span={1}", mapName, len);

                                // Starts are written as stored, with no adjustment for the
                                // one-based shift applied on reading.
                                foreach (var item in itemsPerSpan.OrderBy(x => x.Start))
                                    sw.WriteLine("{0}\t{1}", new object[] { item.Start, item.Value.ToString(numberFormat, System.Globalization.CultureInfo.InvariantCulture) });
                            }
                        }
                    }
                    break;
                // Any format other than fixed or variable step is written as four columns in input
                // order.
                default:    //WigFormat.BedGraph
                    foreach (var item in items)
                        sw.WriteLine("{0}\t{1}\t{2}\t{3}", new object[] { item.MapName, item.Start, item.End, item.Value.ToString(numberFormat) });
                    break;
            }
        }

        /// <summary>
        /// Each section is written through its own string conversion.
        /// </summary>
        public void WriteFixedStepWigItemSections(IEnumerable<FixedStepWigItemSection> fixedStepWigItemSections)
        {
            foreach (var section in fixedStepWigItemSections)
                sw.WriteLine(section);
        }

        public void WriteVariableStepWigItemSections(IEnumerable<VariableStepWigItemSection> variableStepWigItemSections)
        {
            foreach (var section in variableStepWigItemSections)
                sw.WriteLine(section);
        }

        /// <summary>
        /// Close and Dispose both close the writer, which flushes buffered text to the underlying
        /// stream.
        /// </summary>
        public void Close()
        {
            sw.Close();
        }

        public void Dispose()
        {
            sw.Dispose();
        }
    }
}
