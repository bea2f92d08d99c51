/*
 * Plain data holder for one map set record. It holds source identifiers, a name, an organism, a
 * description, optional numeric and date attributes and a free-form qualifier collection. Each
 * property reads or writes its backing field with no checks.
 */
using System;
using System.Collections.Specialized;

namespace EvvoLia.Markers
{
    public class MapSet
    {
        private int id;
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        private string sourceId;
        public string SourceId
        {
            get { return this.sourceId; }
            set { this.sourceId = value; }
        }

        private int? sourceIdId;
        /// <summary>
        /// Nullable type, cause FK column may be NULL
        /// </summary>
        public int? SourceIdId
        {
            get { return this.sourceIdId; }
            set { this.sourceIdId = value; }
        }

        private int originalId;
        public int OriginalId
        {
            get { return this.originalId; }
            set { this.originalId = value; }
        }

        private string originalAcc;
        public string OriginalAcc
        {
            get { return this.originalAcc; }
            set { this.originalAcc = value; }
        }

        private string name;
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        private Organism organism;
        public Organism Organism
        {
            get { return this.organism; }
            set { this.organism = value; }
        }

        /// <summary>
        /// Nullable, like the other int?, double? and DateTime? fields, so a missing value stays
        /// distinct from zero.
        /// </summary>
        private int? germplasmId;
        public int? GermplasmId
        {
            get { return this.germplasmId; }
            set { this.germplasmId = value; }
        }

        private string description;
        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        private double? totalLength;
        public double? TotalLength
        {
            get { return this.totalLength; }
            set { this.totalLength = value; }
        }

        private DateTime? publishDate;
        public DateTime? PublishDate
        {
            get { return this.publishDate; }
            set { this.publishDate = value; }
        }

        private int? chromVersion;
        public int? ChromVersion
        {
            get { return this.chromVersion; }
            set { this.chromVersion = value; }

        }

        /// <summary>
        /// NameValueCollection allows several values under one key.
        /// </summary>
        private NameValueCollection qualifiers;
        public NameValueCollection Qualifiers
        {
            get { return this.qualifiers; }
            set { this.qualifiers = value; }
        }

        /// <summary>
        /// The parameterless form sets Id to -1 through the int constructor.
        /// </summary>
        public MapSet() : this(-1)
        {
        }

        public MapSet(int id)
        {
            this.id = id;
            // Qualifiers starts empty rather than null so callers can add entries at once,
            // although the setter can still replace it with null.
            this.qualifiers = new NameValueCollection();
        }
    }
}
