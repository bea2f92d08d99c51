using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;

namespace EvtaTo.SearchEngine
{
    /// <summary>
    /// Splits text only on whitespace and lowercases every token, so punctuation stays attached to
    /// words.
    /// </summary>
    public class CaseInsensitiveWhitespaceAnalyzer : Analyzer
    {
        public override TokenStream TokenStream(string fieldName, TextReader reader)
        {
            return new LowerCaseFilter(new WhitespaceTokenizer(reader));
        }
    }
}
