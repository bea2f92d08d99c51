/*
 * Colours each console message by its MessageType and restores the previous foreground colour
 * afterwards; the maximum line length it reports comes from the console window.
 */
using System;

namespace Qualara.IO
{
    /// <summary>
    /// Writes messages to the console in a colour chosen by their type, and puts the previous
    /// colour back after each one.
    /// </summary>
    public class ConsoleColoredMessageLogger : MessageLoggerImpl
    {
        public override int MaxLineLength
        {
            get
            {
                try
                {
                    // Redirected output has no window, so 80 is used; otherwise the width is one
                    // less than the window width, but at least 20 (a 120-column window gives 119).
                    // An IOException from the console also falls back to 80.
                    return Console.IsOutputRedirected ? 80 : Math.Max(20, Console.WindowWidth - 1);
                }
                catch (System.IO.IOException)
                {
                    return 80;
                }
            }
        }

        protected override void Write(MessageType type, bool newLine, string str)
        {
            var oldColor = Console.ForegroundColor;
            // Message types with no case here keep the current colour.
            switch (type)
            {
                case MessageType.Fail: Console.ForegroundColor = ConsoleColor.Magenta; break;
                case MessageType.Error: Console.ForegroundColor = ConsoleColor.Red; break;
                case MessageType.Warning: Console.ForegroundColor = ConsoleColor.Yellow; break;
                case MessageType.Success: Console.ForegroundColor = ConsoleColor.Green; break;
                case MessageType.Suggestion: Console.ForegroundColor = ConsoleColor.Cyan; break;
                case MessageType.Debug:
                case MessageType.Verbose: Console.ForegroundColor = ConsoleColor.DarkGray; break;
            }
            if (newLine)
                Console.WriteLine(str);
            else
                Console.Write(str);
            Console.ForegroundColor = oldColor;
        }
    }
}
