namespace Qualara.GenBank
{
    /// <summary>
    /// Reads one FASTA record per Parse call and streams its sequence lines to the handler.
    /// </summary>
    public class FastaParser : IGenomeParser
    {
        private readonly Qualara.IO.QualaraInFile inf;
        private IGenomeParseHandler handler;
        #region IGenomeParser Members


        public IGenomeParseHandler Handler
        {
            get { return handler; }
            set { handler = value; }
        }

        public FastaParser(Qualara.IO.QualaraInFile inputFile, IGenomeParseHandler handler)
        {
            this.inf = inputFile;
            this.handler = handler;
        }

        /// <summary>
        /// Skips lines up to the next '&gt;' header. Returns false only at end of file, so callers
        /// loop until it returns false.
        /// </summary>
        public bool Parse()
        {
            string tmp;

            do
            {
                tmp = inf.ReadLine();
                if (tmp == null)
                    return false;
            } while (!tmp.StartsWith(">"));
            // The header text after '>' is used as both accession and definition.
            string accession = tmp.Substring(1).Trim();//12.July.2014: Sometimes there are two geene names: one is an accession, and the other is a chromosome number. Single blast at run-time won't know what to use. So, this is hack that adds a definition just so the single blast has something to use as an accession.
            
            AnnotHeader header = new AnnotHeader();
            header.Accession = accession;
            header.Definition = accession;
            handler.GotHeader(header);
            int totalSeqLength = 0;
            // -1 is passed because the length is unknown until the record ends.
            handler.StartSequence(-1);
            while ((tmp = inf.ReadLine()) != null)
            {
                if (tmp.StartsWith(">"))
                {
                    // Pushes the next header back so the following Parse call starts on it.
                    inf.UnReadLine();
                    break;
                }
                string seq = tmp.Trim();
                int len = seq.Length;
                // Blank lines are neither counted nor passed on.
                if (len > 0)
                {
                    totalSeqLength += len;
                    handler.GotSequenceChunk(seq);
                }
            }
            handler.EndSequence(totalSeqLength);
            return true;
        }
        #endregion
    }
}
