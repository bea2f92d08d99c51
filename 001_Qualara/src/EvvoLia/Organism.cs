using System;
using Db = Qualara.Db;

namespace EvvoLia
{
    /// <summary>
    /// Equality and identity use only Id, not names or taxonomy.
    /// </summary>
    public class Organism : ICloneable, IEquatable<Organism>
    {
        public Organism(Db.NumId id, int taxonomyId, string name, string commonName)
        {
            // Name must not be null; the commonName argument is not checked.
            if (name == null)
            {
                throw new ArgumentNullException("name", "Organism name cannot be null.");
            }

            this.Id = id;
            this.TaxonomyId = taxonomyId;
            this.Name = name;
            this.CommonName = commonName;
        }

        public Organism(int id, int taxonomyId, string name, string commonName)
            : this(new Db.NumId(id), taxonomyId, name, commonName)
        { }

        /// <summary>
        /// Descriptor of organism. Includes taxonomy id and formal name only.
        /// </summary>
        /// <param name="taxId">Taxonomy id of organism.</param>
        /// <param name="name">Name of organism.</param>
        /// <param name="commonName">Common name of organism.</param>
        public Organism(int taxId, string name, string commonName)
            : this(-1, taxId, name, commonName)
        { }

        /// <summary>
        /// Descriptor of organism. Includes Id only
        /// so for stored organisms only.
        /// </summary>
        /// <param name="id">Unique index in organism table.</param>
        /// <param name="name">Name of organism.</param>
        public Organism(Db.NumId id, string name)
            : this(id, -1, name, String.Empty)
        { }

        /// <summary>
        /// Descriptor of organism. Includes Id only
        /// so for stored organisms only.
        /// </summary>
        /// <param name="id">Unique index in organism table.</param>
        /// <param name="name">Name of organism.</param>
        public Organism(int id, string name)
            : this(id, -1, name, String.Empty)
        { }

        /// <summary>
        /// Unique organism index.
        /// </summary>
        public Db.NumId Id { get; private set; }

        /// <summary>
        /// Id in the NCBI taxonomy.
        /// </summary>        
        public int TaxonomyId { get; private set; }

        /// <summary>
        /// Formal name.
        /// </summary>        
        public string Name { get; private set; }

        /// <summary>
        /// Common name of this organism.
        /// </summary>        
        public string CommonName { get; private set; }

        public Organism Clone()
        {
            return new Organism(Id, TaxonomyId, Name, CommonName);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public bool Equals(Organism other)
        {
            // Throws if other is null.
            return this.Id.Equals(other.Id);
        }

        public override string ToString()
        {
            // Name is never null after construction, so the Id fallback is not reached in
            // practice.
            return Name ?? Id.ToString();
        }
    }
}
