using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Config.SlyAdapted.BuildResult
{
    /// <summary>A problem found while building a parser from its grammar.</summary>
    public class InitializationError
    {
        public ErrorLevel Level { get; }
        public string Message { get; }

        public InitializationError(ErrorLevel level, string message)
        {
            Level = level;
            Message = message;
        }

        public override string ToString() => $"{Level}: {Message}";
    }

    /// <summary>
    /// What building a parser gives: the parser, and the problems found. It is an error when
    /// any problem is worse than a warning.
    /// </summary>
    public class BuildResult<T>
    {
        public T Result { get; set; }
        public List<InitializationError> Errors { get; } = new List<InitializationError>();
        public bool IsError => Errors.Any(e => e.Level != ErrorLevel.WARN);
    }
}
