/*
 * Wraps a parser that is built once from EbnfHtmlTextParser's rules and uses HtmlTextLexer as its
 * token source. It turns input text into either the parsed tree's HTML rendering or its plain
 * text, and the static helpers route through the shared INSTANCE.
 */
using NorveRel.Config.SlyAdapted.Lexer;
using NorveRel.Config.SlyAdapted.Parser.Generator;
using NorveRel.Config.SlyAdapted.Parser.Parser;
using EvtaTo.HtmlTextParser.HtmlTextModel;
using EvtaTo.HtmlTextParser.Lexer;

namespace EvtaTo.HtmlTextParser
{
    public class HtmlTextConverter
    {
        public static readonly HtmlTextConverter INSTANCE = new HtmlTextConverter();

        private readonly Parser<HtmlTextToken, IHtmlTextElement> parser;

        public HtmlTextConverter()
        {
            EbnfHtmlTextParser parsingProvider = new EbnfHtmlTextParser();
            ParserBuilder<HtmlTextToken, IHtmlTextElement> parserBuilder = new ParserBuilder<HtmlTextToken, IHtmlTextElement>();

            // BuildParser is waited on synchronously via Result, and "root" names the start rule.
            // Setting Lexer afterwards makes Parse tokenize with HtmlTextLexer.
            parser = parserBuilder.BuildParser(parsingProvider, ParserType.EBNF_LL_RECURSIVE_DESCENT, "root").Result;
            parser.Lexer = new HtmlTextLexer();
        }

        public string ConvertText(string input)
        {
            return parser.Parse(input, null).Result.GetHtmlText();
        }

        public string RemoveHtmlTags(string input)
        {
            // Null or empty input returns an empty string before any parse is attempted.
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            return parser.Parse(input, null).Result.GetPlainText();
        }

        public static string HtmlToDevExpress(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            return INSTANCE.ConvertText(input);
        }
        
        public static string HtmlToPlainText(string input)
        {
            return INSTANCE.RemoveHtmlTags(input);
        }
    }
}
