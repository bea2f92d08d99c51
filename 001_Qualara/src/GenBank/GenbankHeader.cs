/*
 * Holds GenBank record header fields and fills the unset ones with defaults, throwing
 * ArgumentException when the definition, organism name or source span is missing or invalid.
 */
using System;
using EvvoLia.Slim;
using Qualara.Db;

namespace Qualara.GenBank {
    public class GenbankHeader {
        public string LocusTag;
        public string MoleculeType;
        public string ChromosomeType;
        public string DivisionCode;
        public DateTime? ReleaseDate;
        public string Definition;
        public string Accession;
        public string Version;
        public string Source;
        public string OrganismName;
        public NumId? TaxonomyNumber;
        public IntervalStruct SourceSpan;

        /// <summary>
        /// Order matters: Accession defaults to LocusTag and Version to Accession plus ".1", so a
        /// tag "A1" gives version "A1.1". The generated tag is the letter A followed by the current
        /// time as yyMMddHHmmss.
        /// </summary>
        public void ValidateAndSetDefaults() {
            if (LocusTag == null) LocusTag = DateTime.Now.ToString("'A'yyMMddHHmmss");
            if (MoleculeType == null) MoleculeType = "DNA";
            if (DivisionCode == null) DivisionCode = "PER";
            if (ReleaseDate == null) ReleaseDate = DateTime.Now;
            if (Definition == null) throw new ArgumentException("Definition can't be null");
            if (Accession == null) Accession = LocusTag;
            if (Version == null) Version = Accession + ".1";
            if (OrganismName == null) throw new ArgumentException("OrganismName can't be null");
            if (Source == null) Source = OrganismName;
            if (!SourceSpan.IsValid) throw new ArgumentException("SourceSpan should be set");
        }
    }
}
