using System;
using System.Collections.Generic;
using Qualara.Common;

namespace Qualara.Exceptions
{
    // Helper class to format log messages, usually in exception handling under implicit stack trace message
    public class LineBuffer
    {
        private const int DEFAULT_BUFFER_SIZE = 10;     // number of lines to keep
        private readonly string[] lines;
        private int currentIndex;
        private readonly object syncRoot = new object();

        // Initialize line buffer, with number of lines
        public LineBuffer(int bufferSize = DEFAULT_BUFFER_SIZE)
        {
            // A bufferSize of 0 lets construction succeed, but the first AppendLine then fails on
            // modulo by zero.
            lines = new string[bufferSize];
        }

        private int PostIncrement
        {
            get
            {
                var oldValue = currentIndex;
                // Wraps to 0 after the last slot, so the oldest line is overwritten; with 10
                // slots, the 11th line replaces the first.
                currentIndex = (currentIndex+1)%lines.Length;
                return oldValue;
            }
        }

        private int PostDecrement
        {
            get
            {
                var oldValue = currentIndex;
                // Adding Length before the modulo keeps the result non-negative; from 0 with 10
                // slots it gives 9.
                currentIndex = (currentIndex + lines.Length - 1) % lines.Length;
                return oldValue;
            }
        }

        public void AppendSourceCodeLine(string classAndMethod, int lineNumber)
        {
            AppendLine($"{classAndMethod} line {lineNumber}");
        }

        public void AppendWithInvocationStack(string text, bool skipFirstTraceLine = true)
        {
            AppendLine(text + "\n" + Environment.StackTrace.FilterStackTrace(null, skipFirstTraceLine));
        }

        // Append a line to the buffer ring (so that old lines are overwritten as the buffer wraps around)
        public void AppendLine(string line)
        {
            lock (syncRoot)
            {
                lines[PostIncrement] = line;
            }
        }

        // Get a snapshot copy, latest line first
        public string[] GetLines()
        {
            lock (syncRoot)
            {
                var list = new List<string>();
                // This moves currentIndex to the newest line and keeps the write position in
                // first, so the loop can walk backwards until it comes back to it.
                var first = PostDecrement;

                // If more lines are written, print title
                if (lines[currentIndex] != null)
                    list.Add("Line Buffer:");

                // Null slots mean the ring has not yet been filled once, so the walk stops there.
                while (currentIndex != first && lines[currentIndex] != null)
                    list.Add(lines[PostDecrement]);

                // Restores the write position that the backward walk moved, so the next append
                // goes to the right slot.
                currentIndex = first;

                return list.ToArray();
            }
        }

        // Replay the last count lines, if not already overwritten
        public string[] ReplayLines(int count)
        {
            var output = new List<string>();

            // Traverse the ring
            lock (syncRoot)
            {
                // currentIndex is the next slot to write, so the newest line sits one slot before
                // it, wrapping to the end.
                var index = currentIndex - 1;
                if (index < 0)
                    index = lines.Length - 1;

                var endIndex = index;

                do
                {
                    var line = lines[index];

                    // Any more lines to replay?
                    if (line == null)
                        break;

                    output.Add(line);

                    // A count of 0 or less still returns the newest line, since the check comes
                    // after the first add.
                    if (--count <= 0)
                        break;

                    // Go to the previous line
                    index--;
                    if (index < 0)
                        index = lines.Length - 1;

                } while (index != endIndex);
            }

            return output.ToArray();
        }

        public string Text => QualaraUtil.JoinLines(GetLines());
    }
}
