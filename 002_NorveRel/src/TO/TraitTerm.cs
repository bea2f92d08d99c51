using System.Drawing;
using Qualara.Db;
using Qualara.GUI;

namespace NorveRel.TO
{
    /// <summary>
    /// One term of the trait ontology, as read from its row: id, accession, display name,
    /// description and the colour given to the trait.
    /// </summary>
    public class TraitTerm
    {
        public NumId TraitId { get; set; }
        public string AccessionNo { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Color Color { get; set; }

        /// <summary>
        /// The colour as an integer, the form in which it travels; 0 reads back as Color.Empty.
        /// </summary>
        public int ColorArgb
        {
            get { return Color.ToArgb(); }
            set { Color = value.FromArgbSafe(); }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
