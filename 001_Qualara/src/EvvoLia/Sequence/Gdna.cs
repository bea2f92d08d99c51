/*
 * A DNA sequence that also carries a location interval, a numeric id, an organism id and a source
 * id. The constructors that take a name and sequence set the id to -1 and the interval to one of
 * three things: empty, a clone of the caller's interval, or one built from start and end.
 */
using Qualara.Common;
using Qualara.Db;

namespace EvvoLia.Sequence
{
    public class Gdna : Dna
    {
        private Interval globalLocation;
        private NumId gdnaId;
        private int organismId;
        private string sourceId;

        public int CoordinateOffset;

        public Interval GlobalLocation
        {
            get { return globalLocation; }
            set { globalLocation = value; }
        }
        public NumId GdnaId
        {
            get { return gdnaId; }
            set { gdnaId = value; }
        }
        public int OrganismId
        {
            get { return organismId; }
            set { organismId = value; }
        }
        public string SourceId
        {
            get { return sourceId; }
            set { sourceId = value; }
        }
        /// <summary>
        /// This constructor leaves gdnaId and globalLocation null and the other fields at their
        /// defaults.
        /// </summary>
        public Gdna() : base() { }
        public Gdna(string name, string seq) : base(name, seq) 
        {
            gdnaId = new NumId(-1L);
            globalLocation = new Interval();
        }

        public Gdna(string name, string seq, Interval location)
            : base(name, seq)
        {
            gdnaId = new NumId(-1L);
            // This stores the result of location.Clone(), not the caller's object. A null location
            // throws NullReferenceException here.
            globalLocation  = (Interval)location.Clone();
            
        }
        public Gdna(string name, string seq, int start, int end) : this(name, new NumId(-1L), seq, start, end) {}

        /// <summary>
        /// This chains to (name, seq), which first sets gdnaId to -1 and an empty Interval. The
        /// body then overwrites both, so the id passed in and start..end win.
        /// </summary>
        public Gdna(string name, NumId gdnaId, string seq, int start, int end)
            : this(name, seq) 
        {
            globalLocation = new Interval(start, end);
            this.gdnaId = gdnaId;
        }
    }
}
