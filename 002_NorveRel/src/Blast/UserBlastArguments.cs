using System;
using System.Collections.Generic;

namespace NorveRel.Blast
{
    /// <summary>
    /// User args used by the blast configuration.
    /// </summary>
    public class UserBlastArguments
    {
        /// <summary>
        /// Maximum allowed number of arguments by blast program.
        /// </summary>
        private const int MaxCount = 10;

        /// <summary>
        /// Gets or sets the blastp arguments.
        /// </summary>
        /// <value>
        /// The blastp arguments.
        /// </value>
        public List<string> BlastPArguments { get; set; }

        /// <summary>
        /// Gets or sets the blastx arguments.
        /// </summary>
        /// <value>
        /// The blastx arguments.
        /// </value>
        public List<string> BlastXArguments { get; set; }

        /// <summary>
        /// Gets or sets the blastn arguments.
        /// </summary>
        /// <value>
        /// The blastn arguments.
        /// </value>
        public List<string> BlastNArguments { get; set; }

        /// <summary>
        /// Gets or sets the tblastn arguments.
        /// </summary>
        /// <value>
        /// The tblastn arguments.
        /// </value>
        public List<string> TBlastNArguments { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserBlastArguments"/> class.
        /// Empty argument lists for the blast configuration are created when the object is initialized.
        /// </summary>
        public UserBlastArguments()
        {
            BlastPArguments = new List<string>();
            BlastXArguments = new List<string>();
            BlastNArguments = new List<string>();
            TBlastNArguments = new List<string>();
        }

        /// <summary>
        /// Gets the argument list.
        /// </summary>
        /// <param name="program">name of the blast program</param>
        /// <returns>List of the string</returns>
        public List<string> GetArgumentsList(string program)
        {
            // Null or empty names throw, while an unknown non-empty name returns null, so callers
            // must handle both.
            if (string.IsNullOrEmpty(program))
            {
                throw new ArgumentException("program is null or empty");
            }

            // Switch statement used the program input to return the apporpriate argument list
            switch (program.ToLower())
            {
                case "blastp":
                    return BlastPArguments;

                case "blastx":
                    return BlastXArguments;

                case "blastn":
                    return BlastNArguments;

                case "tblastn":
                    return TBlastNArguments;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Update the series of arguments of the blast program specified.
        /// </summary>
        /// <param name="program">name of the blast program</param>
        /// <param name="arguments">arguments for the specified blast program</param>
        public void UsedArguments(string program, string arguments)
        {
            List<string> inputArguments = GetArgumentsList(program);
            // An unknown program is silently ignored and nothing is recorded.
            if (inputArguments == null)
            {
                return;
            }
            // Trimming comes before Remove, so " -evalue 1" and "-evalue 1" count as one entry; a
            // null arguments value throws here.
            arguments = arguments.Trim();
            // Remove then Insert moves a repeated entry to the front instead of duplicating it,
            // keeping the list most-recent-first.
            inputArguments.Remove(arguments);
            inputArguments.Insert(0, arguments);
            int curCount = inputArguments.Count;
            // remove the list of arguments that goes over the maximum count
            if (curCount > MaxCount)
            {
                // Only the newest MaxCount entries survive; for example 11 entries become 10 by
                // dropping the one at index 10.
                inputArguments.RemoveRange(MaxCount, curCount - MaxCount);
            }
        }
    }
}
