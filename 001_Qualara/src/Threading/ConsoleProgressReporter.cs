/*
 * Renders progress as a console line of prompt plus percentage. It either redraws one line in
 * place with a carriage return or writes each update on its own line. Cancellation is a local flag
 * set by Cancel and read by IsCancelled, with no effect on output.
 */
using System;
using System.Runtime.CompilerServices;

namespace Qualara.Threading
{
    public class ConsoleProgressReporter : CancellableTaskImpl
    {
        public readonly string Prompt;
        public readonly bool Newline;

        /// <summary>
        /// Length of the last in-place line, used to pad over leftover characters when a shorter
        /// line replaces it.
        /// </summary>
        private int lastLineLength;

        private ProgressInfo progress;
        private bool cancelled;

        public ConsoleProgressReporter(string prompt, bool newline = false)
        {
            this.Prompt = prompt ?? string.Empty;
            this.Newline = newline;
            this.cancelled = false;
            this.lastLineLength = 0;
        }

        public override ProgressInfo Progress
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return progress; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set {
                progress = value;
                // A null value or a non-positive maximum is stored but nothing is drawn.
                if ((progress == null) || (progress.Maximum <= 0))
                {
                    return;
                }

                if (!Newline)
                {
                    Console.Write("\r");
                }

                var line = FormatProgress(Prompt, progress);
                // Cut to one less than the buffer width so the cursor doesn't wrap to the next
                // row, which would break the carriage-return redraw; a zero width skips the cut.
                if (!Newline && line.Length > (Console.BufferWidth-1) && Console.BufferWidth>0)
                {
                    line = line.Substring(0, (Console.BufferWidth - 1));
                }
                Console.Write(line);
                if (Newline)
                {
                    Console.WriteLine();
                }
                else
                {
                    // Pads with spaces up to the previous length; for example, going from "Load
                    // 100%" (9 chars) to "Load 5%" (7) writes two spaces. A line containing a
                    // newline skips this and leaves lastLineLength unchanged.
                    if (!line.Contains("\n"))
                    {
                        var length = line.Length;
                        for (var i = length; i < lastLineLength; i++)
                        {
                            Console.Write(' ');
                        }
                        lastLineLength = length;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected virtual string FormatProgress(string prompt, ProgressInfo p)
        {
            // N0 formats the integer percentage with no decimals; override to change the text.
            return string.Format("{0} {1:N0}%", prompt, p.ProgressPercentage);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Cancel()
        {
            cancelled = true;
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool IsCancelled()
        {
            return cancelled;
        }
    }
}
