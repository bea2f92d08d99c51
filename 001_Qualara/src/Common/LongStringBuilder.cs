using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Qualara.Common
{
    /// <summary>
    /// This class accomplishes what StringBuilder does, but stores potentially
    /// very long strings in fixed-size chunks. Although it does not provide all the
    /// functionalities of StringBuilder, it contains a subset of String and StringBuilder
    /// methods that are used in scenarios common to Qualara.
    /// </summary>
    public class LongStringBuilder : IEnumerable<char>
    {
        /// <summary>
        /// Chunks are keyed by the index of their first character: 0, ChunkSize, 2*ChunkSize and so
        /// on. Only the last chunk can be partly filled.
        /// </summary>
        private readonly Dictionary<int, StringBuilder> stringBuilders = new Dictionary<int, StringBuilder>();
        private int ChunkSize = 10000;
        private int lastIndex = 0;
        /// <summary>
        /// It gets initialized to @-1@ so that the first call to indexer triggers getting the proper chunk.
        /// </summary>
        private int lastKey = -1;
        private StringBuilder currentBuilder;
        /// <summary>
        /// It gets initialized to <c>null</c> because the last call can also be to Append that invalidates the last string.
        /// </summary>
        private string lastString = null;

        public LongStringBuilder()
        {
            this.Initialize(10000);
        }

        public LongStringBuilder(int chunkSize)
        {
            this.Initialize(chunkSize);
        }

        private void Initialize(int chunkSize)
        {
            this.ChunkSize = chunkSize;
            // Capacity and maximum capacity both equal ChunkSize, so appending past ChunkSize to a
            // chunk throws instead of growing it.
            this.currentBuilder = new StringBuilder(this.ChunkSize, this.ChunkSize);
            this.stringBuilders[this.lastIndex] = this.currentBuilder;
        }

        public void Append(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (value.Length == 0)
            {
                return;
            }

            // invalidate the last key and value in the indexer
            this.Reset();

            // The comparison is strict, so a value that would exactly fill the chunk takes the
            // splitting path. That closes the chunk and opens an empty new one.
            if (this.currentBuilder.Length + value.Length < this.ChunkSize)
            {
                this.Length += value.Length;
                this.currentBuilder.Append(value);
                return;
            }

            // else, fill up the current builder with the first part of the value
            int firstStringChunckSize = this.ChunkSize - this.currentBuilder.Length;

            this.currentBuilder.Append(value.Substring(0, firstStringChunckSize));
            this.Length += firstStringChunckSize;
            // lastIndex advances by a full chunk, so the next key is a multiple of ChunkSize,
            // which GetKeyFromIndex relies on.
            this.lastIndex += this.currentBuilder.Length;

            this.currentBuilder = new StringBuilder(this.ChunkSize, this.ChunkSize);

            // the string is left with some chunk remaining, 
            // so append it to a new string builder and append this to strings
            if (value.Length > firstStringChunckSize)
            {
                // determine the sb size so that it doesn't exceed ChunkSize
                int currSBSize = Math.Min(this.ChunkSize, value.Length - firstStringChunckSize);
                this.currentBuilder.Append(value.Substring(firstStringChunckSize, currSBSize));
                this.Length += currSBSize;
            }

            // The new chunk is registered even when it is empty, so every key up to the end
            // exists.
            this.stringBuilders[this.lastIndex] = this.currentBuilder;

            // if there is anything remaining from the previous string, append it in the same fashion as above
            if ((firstStringChunckSize + this.ChunkSize) < value.Length)
            {
                // Text beyond one extra chunk is appended recursively. Each call handles up to two
                // chunks.
                this.Append(value.Substring(firstStringChunckSize + this.ChunkSize));
            }
        }

        public int Length { get; private set; }

        public string Substring(int startIndex, int length)
        {
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }

            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length");
            }

            // track the index of the current string builder
            int trackingIndex = this.GetKeyFromIndex(startIndex);

            StringBuilder builder;
            this.stringBuilders.TryGetValue(trackingIndex, out builder);
            if (builder == null)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }

            // The chunk key is the absolute index of the chunk's first character, so subtracting
            // it gives the offset within that chunk.
            int relativeIndex = startIndex - trackingIndex;

            // if the current builder itself can build a string, build it
            string retStr;
            if ((builder.Length - relativeIndex) >= length)
            {
                retStr = builder.ToString(relativeIndex, length);
            }
            else
            {
                // else, build partial strings and concatenate them
                StringBuilder stringBuilder = new StringBuilder();
                // first append the remaining string from the current builder
                stringBuilder.Append(builder.ToString().Substring(relativeIndex));

                // Whole chunks are appended until enough characters are collected, and the result
                // is then cut to length. A range running past the last chunk throws.
                while (stringBuilder.Length < length)
                {
                    trackingIndex += this.ChunkSize;
                    this.stringBuilders.TryGetValue(trackingIndex, out builder);
                    if (builder == null)
                    {
                        throw new ArgumentOutOfRangeException("length");
                    }

                    // append the full chunk into the string and continue the process
                    stringBuilder.Append(builder.ToString());
                }

                // now the stringBuilder has all necessary characters
                retStr = stringBuilder.ToString(0, length);
            }

            return retStr;
        }

        public override string ToString()
        {
            return this.Substring(0, this.Length);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<char> GetEnumerator()
        {
            // Chunks are yielded in dictionary enumeration order. They are only ever added with
            // growing keys and never removed, which is what keeps the characters in order.
            foreach (KeyValuePair<int, StringBuilder> sbuilder in this.stringBuilders)
            {
                string s = sbuilder.Value.ToString();
                for (int i = 0; i < s.Length; i++)
                {
                    char character = s[i];
                    yield return character;
                }
            }
        }

        private int GetKeyFromIndex(int index)
        {
            // This rounds the index down to a multiple of ChunkSize. For example, with ChunkSize
            // 10000, index 23456 maps to key 20000.
            return (index / this.ChunkSize) * this.ChunkSize;
        }

        /// <summary>
        /// Invalidates the precomputed last cached values in the indexer.
        /// </summary>
        public void Reset()
        {
            this.lastKey = -1;
            this.lastString = null;
        }

        /// <summary>
        /// Provides access to individual characters.
        /// </summary>
        /// <param name="index">Index of the character we are interested in.</param>
        public char this[int index]
        {
            get
            {
                if (index < 0 || index > this.Length - 1)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                // track the index of the current string builder
                int trackingIndex = this.GetKeyFromIndex(index);

                string val;
                // Repeated reads within one chunk reuse its string instead of calling ToString on
                // the builder again. Append clears this cache through Reset.
                if (trackingIndex == this.lastKey)
                {
                    val = this.lastString;
                }
                else
                {
                    StringBuilder builder;
                    this.stringBuilders.TryGetValue(trackingIndex, out builder);
                    if (builder == null)
                    {
                        throw new NullReferenceException();
                    }

                    val = builder.ToString();
                    this.lastString = val;
                    this.lastKey = trackingIndex;
                }

                int ind = index - trackingIndex;

                // The bounds were already checked against Length, so the offset lies inside the
                // chunk.
                return val[ind];
            }
        }
    }
}
