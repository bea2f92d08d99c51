/*
 * Parses an input string into a typed ConfigParseResult, with a Lenient switch.
 */
using System;


namespace NorveRel.Config.ConfigParser
{
    public interface IConfigParser<TResult>
    {
        Boolean Lenient { get; set; }
        ConfigParseResult<TResult> Parse(String input);
    }
}
