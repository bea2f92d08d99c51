/*
 * Serves text to the row layout either from a string held whole or from an ITextProvider through a
 * buffer of up to BufferLength characters. TryGet answers from the buffer; on a miss it starts a
 * background fetch of a window centered on the request and returns false with an empty string.
 * PutRequestedText merges the fetched text, then the completion handler clears WaitForText and
 * refreshes the owning control.
 */
using System;
using System.ComponentModel;
using System.Drawing.Text;

namespace Qualara.GUI.HugeTextBox
{
    public class TextSource
    {
        private bool waitingForText = false;
        public bool WaitForText => waitingForText;
        ITextProvider textProvider;
        int textLength;
        public int TextLength => textLength;
        /// <summary>
        /// Size of the window fetched from a provider; a string given to SetText is buffered whole
        /// regardless.
        /// </summary>
        public int BufferLength = 5000000;
        /// <summary>
        /// Absolute range the buffer covers: buffer[0] is the character at textRange.Start.
        /// </summary>
        readonly TextRange textRange = new TextRange();
        TextRequest textRequest = new TextRequest();
        /// <summary>
        /// Window last asked for; while a miss falls inside it, TryGet waits for that fetch instead
        /// of starting another.
        /// </summary>
        readonly TextRange requestedRange = new TextRange();
        System.Threading.Thread taskGetText;
        [Browsable(false)]
        string buffer = "";
        // The worker thread merges fetched text into buffer and textRange while the UI thread reads
        // them; both sides change or read them only under this lock.
        readonly object bufferLock = new object();
        readonly HugeTextBoxCore hugeTextBox;

        public TextSource(HugeTextBoxCore hugeTextBox)
        {
            this.hugeTextBox = hugeTextBox;
        }

        /// <summary>
        /// Both SetText overloads call this while holding bufferLock.
        /// </summary>
        private void Init()
        {
            requestedRange.Start = requestedRange.End = 0;
            textRange.Start = textRange.End = 0;
            buffer = "";
            if (taskGetText != null)
            {
                taskGetText.Abort();
                taskGetText = null;
            }
            // A fetch still running for the old text is no longer the current request, so its
            // result is dropped.
            textRequest = new TextRequest();
        }

        public void SetText(string text)
        {
            lock (bufferLock)
            {
                Init();
                textLength = text.Length;

                textRange.Start = 0;
                textRange.Length = textLength;

                buffer = text;
            }
        }

        /// <summary>
        /// The buffer starts empty, so ContainAllText is false and the first TryGet starts a fetch,
        /// unless the provider reports a length of 0.
        /// </summary>
        public void SetText(ITextProvider textProvider)
        {
            lock (bufferLock)
            {
                Init();
                this.textProvider = textProvider;
                textLength = this.textProvider.TextLength;
            }
        }


        /// <summary>
        /// Clips start and length to the text: start 90 with length 20 in 100 characters reads 10,
        /// and nothing left to read gives false. A buffer hit maps the absolute start to a buffer
        /// index: with the buffer at 1,000 to 6,000, start 2,500 reads from index 1,500.
        /// </summary>
        public bool TryGet(int start, int length, out string dest)
        {
            if (start < 0)
            {
                start = 0;
            }

            if (start + length > TextLength)
            {
                length = TextLength - start;
            }

            if (length <= 0)
            {
                dest = "";
                return false;
            }

            lock (bufferLock)
            {
                if (start == 0 && length == TextLength && ContainAllText())
                {
                    dest = buffer;
                    return true;
                }

                if (start >= textRange.Start && length + start <= textRange.End)
                {
                    dest = buffer.Substring(start - textRange.Start, length);
                    return true;
                }
            
                dest = "";
                if (start >= requestedRange.Start && start + length <= requestedRange.End)
                {
                    return false;
                }

                NewRequest(start + length / 2);
                return false;
            }
        }

        /// <summary>
        /// Picks a BufferLength window centered on centerPos and pushes it back inside the text at
        /// either end. When the buffer overlaps one end of that window, only the part not yet
        /// buffered is fetched. Example with 5,000,000: window 2,000,000 to 7,000,000 with 0 to
        /// 5,000,000 buffered fetches 5,000,000 to 7,000,000.
        /// </summary>
        private void NewRequest(int centerPos)
        {
            requestedRange.Start = Math.Max(centerPos - BufferLength / 2, 0);
            requestedRange.Length = BufferLength;

            if (requestedRange.End > TextLength)
            {
                requestedRange.End = TextLength;
                requestedRange.Start = Math.Max(requestedRange.End - BufferLength, 0);
            }

            var sending = (TextRange)requestedRange.Clone();
            if (sending.IsCrossing(textRange))
            {
                if (sending.Start < textRange.End && textRange.End < sending.End)
                {
                    sending.Start = textRange.End;
                }
                else if (sending.Start < textRange.Start && textRange.Start < sending.End)
                {
                    sending.End = textRange.Start;
                }
            }

            if (taskGetText != null)
            {
                taskGetText.Abort();
                taskGetText = null;
            }

            BackgroundWorker bw = new BackgroundWorker();
            // Each request has its own object, so an earlier fetch still running keeps its own
            // range and provider and PutRequestedText can tell its result from this one's.
            textRequest = new TextRequest();
            textRequest.TextProvider = textProvider;
            textRequest.TextRange = sending;
            textRequest.PutRequestedText = PutRequestedText;
            bw.DoWork += textRequest.DoRequest;
            // Runs after DoWork returns, so after PutRequestedText has merged the text, and the
            // refresh finds it in the buffer.
            bw.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs e) => 
            {
                waitingForText = false;
                hugeTextBox.Refresh();
            };
            waitingForText = true;
            bw.RunWorkerAsync(textRequest);
        }

        /// <summary>
        /// Merges fetched text into the buffer. Results of a request that is no longer the current
        /// one, and results whose length does not match their range, are dropped. Text that starts
        /// at the requested start and ends where the buffer begins is prepended. Anything else is
        /// appended, trimming the buffer from the opposite side to the requested length.
        /// </summary>
        public void PutRequestedText(TextRange range, string text)
        {
            if (text == null)
            {
                return;
            }

            if (range == null)
            {
                return;
            }

            if (text.Length != range.Length)
            {
                return;
            }

            lock (bufferLock)
            {
                // Compares references, so a stale request with identical bounds still counts as
                // stale.
                if (range != textRequest.TextRange)
                {
                    return;
                }

                if (range.Equals(requestedRange))
                {
                    textRange.Start = requestedRange.Start;
                    textRange.End = requestedRange.End;
                    buffer = text;
                }
                else if (range.Start == requestedRange.Start && range.End == textRange.Start)
                {
                    // Prepending may exceed the window length, so the buffer's tail is cut:
                    // 3,000,000 fetched before a 5,000,000 buffer keeps that buffer's first
                    // 2,000,000.
                    if (text.Length + buffer.Length > requestedRange.Length)
                    {
                        buffer = text + buffer.Remove(requestedRange.Length - text.Length);
                    }
                    else
                    {
                        buffer = text + buffer;
                    }

                    textRange.Start = requestedRange.Start;
                    textRange.Length = buffer.Length;
                }
                else
                {
                    // Appending keeps the buffer's last part: 2,000,000 appended to a buffer at 0
                    // to 5,000,000 drops its first 2,000,000, leaving 2,000,000 to 7,000,000.
                    if (buffer.Length + text.Length > requestedRange.Length)
                    {
                        buffer = buffer.Substring(buffer.Length + text.Length - requestedRange.Length) + text;
                    }
                    else
                    {
                        buffer += text;
                    }
                    textRange.End = range.End;
                    textRange.Start = range.End - buffer.Length;
                }
            }
        }

        /// <summary>
        /// True when the buffer covers position 0 through TextLength.
        /// </summary>
        public bool ContainAllText()
        {
            lock (bufferLock)
            {
                return textRange.Start == 0 && (textRange.Length == TextLength);
            }
        }

        /// <summary>
        /// Returns the buffer as it stands, which is the whole text only when ContainAllText is
        /// true.
        /// </summary>
        public string GetText()
        {
            return buffer;
        }
    }
}
