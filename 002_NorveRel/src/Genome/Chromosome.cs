#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using EvvoLia;
using Qualara.Common;
using Qualara.Db;

#endregion

namespace NorveRel.Genome
{
    /// <summary>
    /// Represents a chromosome within a given organsim.
    /// </summary>
    public class Chromosome : ICloneable, IComparable<Chromosome>, IEquatable<Chromosome>
    {
        #region Public properties

        /// <summary>
        /// Database identifier for the entity.
        /// </summary>
        public NumId Id { get; private set; }

        /// <summary>
        /// Name of the chromosome.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Organism this chromosome belongs to.
        /// </summary>
        public Organism Organism { get; private set; }

        /// <summary>
        /// Length of the chromosome in bases.
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// Type of the chromosome. This is derived from the name.
        /// </summary>
        public ChromosomeType Type { get; private set; }

        /// <summary>
        /// Position of the centromere on this chromosome.
        /// </summary>
        public int? CentromerePosition { get; private set; }
        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">Database ID for the entity.</param>
        /// <param name="name">Name of the chromosome, i.e. "1", "2", or "X".</param>
        /// <param name="organism">Organism this chromosome belongs to.</param>
        /// <param name="length">Length of the chromosome in units of bases.</param>
        /// <param name="centromerePosition">Position of the centromere on this chromosome.</param>
        public Chromosome(NumId id, string name, Organism organism, int length, int? centromerePosition = null)
        {
            // Whitespace-only names get past this check, because trimming happens later.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name), "Name cannot be null or empty.");
            }

            Id = id;
            // Names are normalised here: numeric names become autosomes, M, m and any-case MT
            // become "M", and x or y become upper case.
            name = name.Trim();

            // Only names that parse as int count as autosomes, which is what lets CompareTo call
            // int.Parse on them safely.
            if (int.TryParse(name, out int _))
            {
                Type = ChromosomeType.Autosome;
                Name = name;
            }
            else if (string.Equals(name, "MT", StringComparison.CurrentCultureIgnoreCase) ||
                name == "M" ||
                name == "m")
            {
                Type = ChromosomeType.Mitochondrial;
                Name = "M";
            }
            else if (name == "X" || name == "x")
            {
                Type = ChromosomeType.Sex;
                Name = "X";
            }
            else if (name == "Y" || name == "y")
            {
                Type = ChromosomeType.Sex;
                Name = "Y";
            }
            else
            {
                Type = ChromosomeType.Unknown;
                // After the emptiness check a trimmed name can only be empty if the input was
                // blank, and that case becomes "Un".
                Name = string.IsNullOrEmpty(name) ? "Un" : name;
            }

            Organism = organism;
            Length = length;
            CentromerePosition = centromerePosition;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the chromosome, i.e. "1", "2", or "X".</param>
        /// <param name="organism">Organism this chromosome belongs to.</param>
        /// <param name="length">Length of the chromosome in units of bases.</param>
        /// <param name="centromerePosition">Position of the centromere on this chromosome.</param>
        public Chromosome(string name, Organism organism, int length, int? centromerePosition = null) :
            this(new NumId(-1), name, organism, length, centromerePosition)
        {
        }
        #endregion

        #region ICloneable implementation
        /// <summary>
        /// Returns a copy of this Chromosome entity.
        /// </summary>
        /// <returns>Copy of this Chromosome entity.</returns>
        public Chromosome Clone()
        {
            // Passes the normalised name back through the constructor, which yields the same Name
            // and Type.
            return new Chromosome(Id, Name, Organism, Length, CentromerePosition);
        }
        
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion

        #region IComparable implementation
        public int CompareTo(object other)
        {
            if (other == null) 
                throw new ArgumentNullException(nameof(other));
            if (!(other is Chromosome))
                throw new InvalidCastException("The 'other' argument is not a Chromosome object.");
            return CompareTo(other as Chromosome);
        }

        /// <summary>
        /// Chromosomes of different types are ordered by the ChromosomeType enum value. Within a
        /// type, autosomes compare numerically, so "2" comes before "10", and X comes before Y
        /// ordinally. Other types of equal type fall through and compare as equal.
        /// </summary>
        public int CompareTo(Chromosome other)
        {
            // A null other throws NullReferenceException here, whereas the object overload throws
            // ArgumentNullException.
            if (Type == other.Type)
            {
                switch (Type)
                {
                    case ChromosomeType.Autosome:
                        return int.Parse(Name).CompareTo(int.Parse(other.Name));
                    case ChromosomeType.Sex:
                        return string.CompareOrdinal(Name, other.Name);
                }
            }

            return Type.CompareTo(other.Type);
        }
        #endregion

        #region IEquatable<Chromosome> Members
        /// <summary>
        /// Equality is by Id only, so two chromosomes built without an id (-1) are equal whatever
        /// their names. GetHashCode is overridden to match.
        /// </summary>
        public bool Equals(Chromosome other)
        {
            return other != null && Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Chromosome);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
        #endregion

        public override string ToString()
        {
            return string.Format("Chr{0}", Name);
        }
    }

    /// <summary>
    /// Class to compare chromosome names (string).
    /// </summary>
    public class ChromosomeComparer : IComparer<string>
    {
        #region IComparer Members
        public int Compare(string chr1, string chr2)
        {
            return QualaraUtil.NaturalCompare(chr1, chr2, true);
        }
        #endregion
    }
}
