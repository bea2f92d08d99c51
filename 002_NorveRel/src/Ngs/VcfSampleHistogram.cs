/*
 * Holds one sample's variant counts in fixed-width position bins, split by dosage: HistogramB
 * counts reference calls, HistogramG mixed calls and HistogramR every other dosage. CreateFromSnps
 * builds one from a SNP list, ReSampleHistogram maps it onto another span and bin width, and a
 * static EncoderDecoderLight registered for version 1 reads and writes it. The stored form is
 * three plain Int32 header values followed by one deflate block holding the R, G and B arrays back
 * to back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.IO;
using NorveRel.SnpModels;

namespace NorveRel.Ngs
{
    public class VcfSampleHistogram : ISizeAware
    {
        private const int CURRENT_ENCODING_VERSION = 1;

        public const int DEFAULT_STEP = 100;

        /// <summary>
        /// Bin i covers Step positions beginning at Start + i * Step. Count is the number of bins
        /// and the length each histogram array must have.
        /// </summary>
        public int Start;
        public int Count;
        public int Step;
        public int[] HistogramR;
        public int[] HistogramG;
        public int[] HistogramB;

        private static readonly EncoderDecoderLight<VcfSampleHistogram> EncoderDecoder;

        public int EstimatedSizeBytes
        {
            get
            {
                // Twelve bytes for the three Int32 header fields, plus four bytes per element of
                // each array. Null arrays add nothing.
                return 12 + (HistogramR?.Length ?? 0) * 4 +
                       (HistogramG?.Length ?? 0) * 4 +
                       (HistogramB?.Length ?? 0) * 4;
            }
        }

        public void WriteToStream(Stream stream)
        {
            EncoderDecoder.Encode(stream, this, -1);
        }

        public static VcfSampleHistogram ReadFromStream(Stream stream)
        {
            var result = new VcfSampleHistogram();
            EncoderDecoder.Decode(stream, result, false);
            return result;
        }

        public VcfSampleHistogram ReSampleHistogram(Interval nucSpan, int step)
        {
            // Integer division drops a trailing partial bin, so a span of 250 with step 100 yields
            // 2 bins.
            var length = nucSpan.Length / step;

            var result = new VcfSampleHistogram()
            {
                Start = nucSpan.Start, Step = step, Count = length,
                HistogramR = new int[length],
                HistogramG = new int[length],
                HistogramB = new int[length],
            };

            // The fast path applies when the bin width matches and both grids share the same
            // phase. The bins then line up one to one and a slice can be copied.
            if (step == Step && nucSpan.Start % step == Start % step)
            {
                // With Start 0, a span start of 300 and step 100, copying begins at source bin 3
                // and takes at most Count - 3 bins. Target bins past the source end stay zero.
                var offset = (nucSpan.Start - Start) / step;
                var count = Math.Min(length, Count - offset);
                if (count > 0)
                {
                    Array.Copy(HistogramR, offset, result.HistogramR, 0, count);
                    Array.Copy(HistogramG, offset, result.HistogramG, 0, count);
                    Array.Copy(HistogramB, offset, result.HistogramB, 0, count);
                }
            }
            else
            {
                for (var i = 0; i < length; i++)
                {
                    var start = i * step + nucSpan.Start;
                    var end = start + step - 1;

                    // Selects the source bins that overlap the target range, clamped to the bins
                    // that exist.
                    var minIdx = Math.Max((start - Start) / Step, 0);
                    var maxIdx = Math.Min((end - Start) / Step, Count - 1);

                    for (int j = minIdx; j <= maxIdx; j++)
                    {
                        var realStart = Math.Max(Start + j * Step, start);
                        // The fraction of source bin j that lies inside the target bin. With
                        // source Step 100 from 0 and target step 150 from 0, target bin 0 takes
                        // all of bin 0 (coef 1) and half of bin 1 (50 / 100 = 0.5). Each share is
                        // truncated to int separately.
                        var coef = (float) (Math.Min(Start + (j + 1) * Step - 1, end) - realStart + 1) / Step;
                        result.HistogramR[i] += (int) (HistogramR[j] * coef);
                        result.HistogramG[i] += (int) (HistogramG[j] * coef);
                        result.HistogramB[i] += (int) (HistogramB[j] * coef);
                    }
                }
            }

            return result;
        }

        public static VcfSampleHistogram CreateFromSnps(int histogramStart, int histogramStep,
            IList<Dao.Ngs.SnpModelIndel> snps)
        {
            if (snps.Count == 0)
                return null;

            // The arrays are sized from the last SNP, so the list must end with its largest Pos.
            // Any entry with a larger Pos would index past the arrays. With start 0, step 100 and
            // last Pos 250, length is 251 / 100 + 1 = 3.
            var length = (snps[snps.Count - 1].Pos + 1 - histogramStart) / histogramStep + 1;

            var result = new VcfSampleHistogram()
            {
                Start =  histogramStart, Step = histogramStep, Count = length,
                HistogramR = new int[length],
                HistogramG = new int[length],
                HistogramB = new int[length],
            };

            foreach (var snp in snps)
            {
                // Pos + 1 shifts the bin edges: with start 0 and step 100, Pos 98 lands in bin 0
                // and Pos 99 in bin 1.
                var histIndex = (snp.Pos + 1 - histogramStart) / histogramStep;

                if (snp.Dosage == SnpModel.DosageType.Reference)
                    result.HistogramB[histIndex]++;
                else if (snp.Dosage ==  SnpModel.DosageType.Mix)
                    result.HistogramG[histIndex]++;
                else
                    result.HistogramR[histIndex]++;
            }

            return result;
        }

        static VcfSampleHistogram()
        {
            EncoderDecoder = new EncoderDecoderLight<VcfSampleHistogram>(CURRENT_ENCODING_VERSION, "VHSG");
            EncoderDecoder.Register(1, EncodeToStream, DecodeFromStream, null);
        }

        private static void EncodeToStream(Stream stream, VcfSampleHistogram instance, int version)
        {
            SerializationUtils.WriteInt32(stream, instance.Start);
            SerializationUtils.WriteInt32(stream, instance.Step);
            SerializationUtils.WriteInt32(stream, instance.Count);
            // leaveOpen is true, so disposing the deflate stream ends the compressed block without
            // closing the caller's stream.
            using (var deflateStream = new DeflateStream(stream, CompressionMode.Compress, true))
            {
                var buffer = new byte[instance.Count * 4 * 3];
                Buffer.BlockCopy(instance.HistogramR, 0, buffer, 0, instance.Count * 4);
                Buffer.BlockCopy(instance.HistogramG, 0, buffer, instance.Count * 4, instance.Count * 4);
                Buffer.BlockCopy(instance.HistogramB, 0, buffer, instance.Count * 4 * 2, instance.Count * 4);
                deflateStream.Write(buffer, 0, buffer.Length);
            }
        }

        private static void DecodeFromStream(Stream stream, VcfSampleHistogram instance, int version)
        {
            // Reads the header in the same Start, Step, Count order that EncodeToStream wrote it.
            var start = SerializationUtils.ReadInt32(stream);
            var step = SerializationUtils.ReadInt32(stream);
            var count = SerializationUtils.ReadInt32(stream);

            instance.Start = start;
            instance.Count = count;
            instance.Step = step;
            instance.HistogramR = new int[count];
            instance.HistogramG = new int[count];
            instance.HistogramB = new int[count];

            using (var deflateStream = new DeflateStream(stream, CompressionMode.Decompress, true))
            {
                var buffer = new byte[count * 3 * 4];
                int bytesRead = 0;
                // Read may return fewer bytes than asked, so it loops until the buffer is full or
                // the stream ends.
                while (bytesRead < buffer.Length)
                {
                    var read = deflateStream.Read(buffer, bytesRead, buffer.Length - bytesRead);
                    if (read == 0)
                        break;
                    bytesRead += read;
                }

                if (bytesRead < buffer.Length)
                    throw new QualaraException("Failed to read requested amount of bytes from stream");

                Buffer.BlockCopy(buffer, 0, instance.HistogramR, 0, count * 4);
                Buffer.BlockCopy(buffer, count * 4, instance.HistogramG, 0, count * 4);
                Buffer.BlockCopy(buffer, count * 4 * 2, instance.HistogramB, 0, count * 4);
            }
        }
    }
}
