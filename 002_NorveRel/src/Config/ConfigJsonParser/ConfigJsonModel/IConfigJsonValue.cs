/*
 * Gives each parsed config JSON value the lexer token where it starts.
 */
using NorveRel.Config.SlyAdapted.Lexer;
using NorveRel.Config.ConfigJsonParser;

namespace NorveRel.Config.ConfigJsonParser.ConfigJsonModel {
    public interface IConfigJsonValue {
        Token<ConfigJsonToken> StartToken {
            get;
        }
    }
}
