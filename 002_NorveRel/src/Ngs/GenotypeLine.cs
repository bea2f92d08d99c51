using Qualara.Db;

namespace NorveRel.Ngs
{
    using System;

    /// <summary>
    /// Represents/contains one genotype for a certain sample.
    /// </summary>
    public class GenotypeLine : ICloneable
    {

        /// <summary> Name of genotype. </summary>
        public string Name { get; set; }
        
        /// <summary> Database id of the dnaLib the genotype applies to. Not meant for display to users. </summary>
        [System.ComponentModel.Browsable(false)]
        public long DnaLibraryId { get; set; }

        /// <summary>Constructor</summary>
        /// <param name="genotypeName">Name of the genotype from the GenotypeLine.</param>
        /// <param name="libId">Gets or sets the database id of the dnalibrary the genotype belongs to.</param>
        public GenotypeLine(string genotypeName, long libId)
        {
            Name = genotypeName;
            DnaLibraryId = libId;
        }

        /// <summary>Clone</summary>
        public object Clone()
        {
            // Shallow copy: both fields are a string and a long, so the clone shares nothing that
            // can be changed in place.
            return this.MemberwiseClone();
        }
    }
}
