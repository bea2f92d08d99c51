/*
 * Packs a character sequence into a bit stream, optionally wrapped in a Deflate stream, and
 * unpacks it again. The layout is a 32-bit length, an 8-bit alphabet size, the alphabet bytes in
 * ascending order, then one fixed-width index per character. CompressDna and DecompressDna derive
 * the same width from the alphabet size, so the two must be changed together.
 */
using System;
using System.IO;
using System.Text;

using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

using Qualara.Common;
using Qualara.Exceptions;
using Qualara.Compression;

namespace NorveRel.Sequence
{
    public static class SeqCompressionUtils
    {
        public static void CompressDna(string dna, Stream outputStream, bool gzip = true)
        {
            // IsStreamOwner = false keeps the caller's stream open when the deflater is disposed
            // in the finally block.
            var compressedOut = gzip
                ? new DeflaterOutputStream(outputStream) { IsStreamOwner = false }
                : outputStream;

            try
            {
                using (var bitStream = new QualaraOutBitStream(compressedOut, false))
                {
                    bitStream.WriteBits(dna.Length, 32);
                    // An empty input is encoded as just the 32-bit zero length, which the reader
                    // turns back into an empty string.
                    if (dna.Length < 1)
                        return;

                    var levels = 1;
                    var charsSupported = 0;
                    var distinctChars = 0;
                    var freqs = new int[256];

                    #region Figure out the alphabet

                    foreach (char cChar in dna)
                    {
                        // Characters are taken by their low byte, so the alphabet has at most 256
                        // entries.
                        var c = (byte)cChar;

                        if (freqs[c] == 0)
                        {
                            ++distinctChars;

                            // charsSupported ends up as the bit length of the distinct-character
                            // count: 1 character gives 1 bit, 2 or 3 give 2 bits, and 4 to 7 give
                            // 3 bits, so A, C, G, T use 3 bits each.
                            if (distinctChars >= levels)
                            {
                                ++charsSupported;
                                levels <<= 1;
                            }
                        }

                        freqs[c]++;
                    }

                    // exceptional case: invalid? alphabet is empty
                    if (charsSupported == 0)
                        return;

                    // This is reached only when all 256 byte values are present, because that
                    // count needs 9 bits and would not fit the 8-bit alphabet-size field.
                    if (charsSupported > 8)
                        throw new ArgumentException("Input sequence has more than 256 different characters");

                    bitStream.WriteBits(distinctChars, 8);

                    #endregion

                    #region Create the lookup table

                    var lookup = new int[256];
                    var lIdx = 0;
                    for (var i = 0; i < 256; i++)
                    {
                        if (freqs[i] > 0)
                        {
                            bitStream.WriteBits(i, 8);
                            // Indices are assigned in ascending byte order, which matches the
                            // order in which the decoder stores the alphabet.
                            lookup[i] = lIdx++;
                        }
                    }

                    #endregion

                    #region Write sequence

                    foreach (char cBase in dna)
                    {
                        bitStream.WriteBits(lookup[(byte)cBase], charsSupported);
                    }

                    #endregion
                }

            }
            finally
            {
                compressedOut.Flush();

                if(gzip)
                    compressedOut.Dispose();
            }
        }

        public static string DecompressDna(Stream inputStream, bool gzip = true)
        {
            var compressedIn = gzip
                ? new InflaterInputStream(inputStream)
                : inputStream;

            try
            {
                using (var bStream = new QualaraInBitStream(compressedIn, false))
                {
                    var len = bStream.ReadBits(32);
                    if (len == 0)
                        return string.Empty;

                    var distinctChars = bStream.ReadBits(8);

                    // read the alphabet
                    var alphabet = new int[distinctChars];
                    for (var i = 0; i < distinctChars; ++i)
                        alphabet[i] = (byte)bStream.ReadBits(8);


                    var charsSupported = 0;
                    // Recomputes the encoder's width as the bit length of distinctChars.
                    for (var mask = distinctChars; mask > 0; mask >>= 1)
                        ++charsSupported;

                    var sbresult = new StringBuilder();

                    // read the sequence of 
                    for (var i = 0; i < len; ++i)
                    {
                        var ind = (int)bStream.ReadBits(charsSupported);
                        sbresult.Append((char)alphabet[ind]);
                    }

                    return sbresult.ToString();
                }
            }
            finally
            {
                if (gzip)
                    compressedIn.Dispose();
            }
        }
    }
}
