/*
 * Splits text only at whitespace and lowercases every token with Lucene 4.8 behaviour, so
 * punctuation stays inside tokens while matching ignores letter case.
 */
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Util;

namespace EvtaTo.SearchEngine
{
    public class CaseInsensitiveWhitespaceAnalyzer : Analyzer
    {
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            var tokenizer = new WhitespaceTokenizer(LuceneVersion.LUCENE_48, reader);
            return new TokenStreamComponents(tokenizer, new LowerCaseFilter(LuceneVersion.LUCENE_48, tokenizer));
        }
    }
}
