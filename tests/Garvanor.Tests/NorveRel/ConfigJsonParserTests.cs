/*
 * Builds the config JSON parser from its EBNF grammar with the LL recursive-descent generator,
 * attaches the config lexer, and checks what parsing yields. An object keeps its keys in
 * first-seen order and takes the last value of a repeated key. A trailing comma in a list adds no
 * element. A comment ends the value before it. A missing colon gives a single unexpected-token
 * error. The last test goes through ConfigParser, which turns an object's __type text into an
 * instance only when that full type name was registered.
 */
using System.Linq;
using NorveRel.Config;
using NorveRel.Config.ConfigJsonParser;
using NorveRel.Config.ConfigJsonParser.ConfigJsonModel;
using NorveRel.Config.ConfigParser;
using NorveRel.Config.SlyAdapted.Parser.Generator;
using NorveRel.Config.SlyAdapted.Parser.Parser;
using Qualara.Config;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// The config file's JSON grammar, read by its lexer and parsed as ConfigParser joins them.
    /// </summary>
    public class ConfigJsonParserTests
    {
        /// <summary>
        /// Each test gets a fresh parser. If the grammar fails to build, the test fails here,
        /// before any input is parsed.
        /// </summary>
        private static Parser<ConfigJsonToken, IConfigJsonValue> CreateParser()
        {
            // The grammar's start rule is named root. The built result carries either errors or
            // the parser.
            var built = new ParserBuilder<ConfigJsonToken, IConfigJsonValue>()
                .BuildParser(new EbnfConfigJsonParser(), ParserType.EBNF_LL_RECURSIVE_DESCENT, "root");
            Assert.False(built.IsError);
            var parser = built.Result;
            // The lexer's characters are passed in this order: list open and close, item
            // separator, key separator, object open and close, string start and end quote, then
            // the escape character.
            parser.Lexer = new ConfigJsonLexer('[', ']', ',', ':', '{', '}', '"', '"', '\\');
            return parser;
        }

        [Fact]
        public void ReadsObjectsListsAndLiterals_TrailingCommaDropped_RepeatedKeyKeepsLast()
        {
            // The input holds the key name twice, a list that ends in a comma, and a null. The
            // expected result has three keys in first-seen order, name equal to db2, and three
            // list items.
            var result = CreateParser().Parse("{\"name\": \"db1\", \"ports\": [1, 2.5, true,], \"name\": \"db2\", \"none\": null}");

            Assert.False(result.IsError);
            var root = Assert.IsType<ConfigJsonObject>(result.Result);
            Assert.Equal(new[] { "name", "ports", "none" }, root.Keys.ToArray());
            Assert.Equal("db2", ((ConfigJsonLiteral) root["name"]).StringValue);
            var ports = Assert.IsType<ConfigJsonList>(root["ports"]);
            Assert.Equal(3, ports.Count);
            Assert.Equal(1, ((ConfigJsonLiteral) ports[0]).IntValue);
            Assert.Equal(2.5, ((ConfigJsonLiteral) ports[1]).DoubleValue);
            Assert.Equal(true, ((ConfigJsonLiteral) ports[2]).BoolValue);
            Assert.IsType<ConfigJsonNull>(root["none"]);
        }

        [Fact]
        public void CommentsAfterValues_EndThemAndKeepWhatFollows()
        {
            var result = CreateParser().Parse("{\"a\": 1 /* one */, \"b\": null // none\n}");

            Assert.False(result.IsError);
            var root = Assert.IsType<ConfigJsonObject>(result.Result);
            Assert.Equal(1, ((ConfigJsonLiteral) root["a"]).IntValue);
            Assert.IsType<ConfigJsonNull>(root["b"]);
        }

        [Fact]
        public void MissingColon_IsReportedAtTheTokenWithWhatWasExpected()
        {
            var result = CreateParser().Parse("{\n  \"a\" 1\n}");

            Assert.True(result.IsError);
            var error = Assert.IsType<UnexpectedTokenSyntaxError<ConfigJsonToken>>(Assert.Single(result.Errors));
            Assert.Equal("1", error.UnexpectedToken.Value);
            Assert.Equal(1, error.Line);
            Assert.Equal(new[] { ConfigJsonToken.ValueSeperator }, error.ExpectedTokens.ToArray());
        }

        [Fact]
        public void AFullTypeNameIsReadOnlyForARegisteredType()
        {
            var parser = new ConfigParser<object>();
            // Registering maps the full type name to the type. The parser reads __type texts only
            // against these registrations.
            parser.RegisterType(new TypeCodeInfo("Db", typeof(DbResourceConfig).FullName, typeof(DbResourceConfig)));

            Assert.IsType<DbResourceConfig>(parser.Parse("{\"__type\": \"NorveRel.Config.DbResourceConfig\"}").Result);
            // A real framework type that was not registered gives an error and no instance, so a
            // __type text cannot name just any type.
            var unregistered = parser.Parse("{\"__type\": \"System.Text.StringBuilder\"}");
            Assert.True(unregistered.Error);
            Assert.Null(unregistered.Result);
        }
    }
}
